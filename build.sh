#!/bin/bash
# Builds every part; with "test", starts the servers the tests use and runs all tests,
# one test project after another (the web tests share the started app and its database).
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build EvbeDex.sln -nologo -v q
if [ "$1" = "test" ]; then
	for s in scripts/mariadb.sh scripts/mail.sh scripts/licence-stub.sh scripts/ldap-stub.sh scripts/start.sh; do
		[ -f "$s" ] && bash "$s"
	done
	failed=""
	for t in EvbeDex.Web SetupSqlExpress SmarterTicket.Data SmarterTicket Portal Agent Admin Reports; do
		dotnet test "tests/$t.Tests/$t.Tests.csproj" --no-build -nologo || failed="$failed $t"
	done
	if [ -n "$failed" ]; then
		echo "Failed test projects:$failed" >&2
		exit 1
	fi
fi
