#!/bin/bash
# Starts the database setup wizard (002) under Xvfb, with a local HTTP server that serves the stand-in installer
# (stubs/SqlExpressInstaller) as the download. The wizard's URL argument points at that server.
# The display is :${WIZARD_DISPLAY:-99} with the X authority file /tmp/setup-wizard.Xauthority: drive it with e.g.
#   DISPLAY=:99 XAUTHORITY=/tmp/setup-wizard.Xauthority xdotool key Return
# and look at it with "import -window root shot.png" under the same two variables.
# The stand-in installer writes the arguments it got to 002_SetupSqlExpress/bin/Debug/net48/installer-args.txt.
set -e
cd "$(dirname "$0")/.."
port=${INSTALLER_PORT:-8642}
app=002_SetupSqlExpress/bin/Debug/net48
stub=stubs/SqlExpressInstaller/bin/Debug/net48/SqlExpressInstaller.exe
if [ ! -f "$app/SetupSqlExpress.exe" ] || [ ! -f "$stub" ]; then
	dotnet build 002_SetupSqlExpress/SetupSqlExpress.csproj -nologo -v q
	dotnet build stubs/SqlExpressInstaller/SqlExpressInstaller.csproj -nologo -v q
fi

www=$(mktemp -d)
cp "$stub" "$www/sqlexpr.exe"
python3 -m http.server "$port" --bind 127.0.0.1 --directory "$www" >"$www.log" 2>&1 &
server=$!
trap 'kill $server 2>/dev/null; rm -rf "$www" "$www.log"' EXIT
for i in $(seq 50); do
	(exec 3<>/dev/tcp/127.0.0.1/$port) 2>/dev/null && break
	sleep 0.1
done
echo "stand-in installer served at http://127.0.0.1:$port/sqlexpr.exe"

# The wizard reuses an SQLExpr.exe it finds beside itself: remove the last run's copy so it downloads again.
rm -f "$app/SQLExpr.exe" "$app/installer-args.txt"
MONO_IOMAP=all xvfb-run -n "${WIZARD_DISPLAY:-99}" -f /tmp/setup-wizard.Xauthority -s "-screen 0 1024x768x24" \
	mono "$app/SetupSqlExpress.exe" "http://127.0.0.1:$port/sqlexpr.exe"
