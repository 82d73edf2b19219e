#!/bin/bash
# Starts the directory stand-in (stubs/LdapServer: simple binds checked against its users.txt) on 127.0.0.1:389,
# for agents set to sign in through Active Directory with the domain "localhost". Idempotent; run as root.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PORT="${LDAP_PORT:-389}"
mkdir -p "$ROOT/.run"
dpkg -s libnet-ldap-server-perl >/dev/null 2>&1 || { apt-get update -qq; DEBIAN_FRONTEND=noninteractive apt-get install -y -qq libnet-ldap-server-perl >/dev/null; }
if ! (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
	nohup setsid perl "$ROOT/stubs/LdapServer/ldap_server.pl" "$PORT" >"$ROOT/.run/ldap-stub.log" 2>&1 </dev/null &
	for i in $(seq 1 20); do
		(exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
		sleep 0.25
	done
fi
echo "Directory stand-in on ldap://127.0.0.1:$PORT/ (domain localhost, users in stubs/LdapServer/users.txt)"
