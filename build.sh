#!/bin/bash
# Builds every part; with "test", starts the servers the tests use and runs all tests.
set -e
cd "$(dirname "$0")"
export MONO_IOMAP=all
dotnet build EvbeDex.sln -nologo -v q
if [ "$1" = "test" ]; then
	for s in scripts/mariadb.sh scripts/mail.sh scripts/licence-stub.sh scripts/start.sh; do
		[ -f "$s" ] && bash "$s"
	done
	dotnet test EvbeDex.sln --no-build -nologo
fi
