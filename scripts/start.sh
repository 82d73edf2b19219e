#!/bin/bash
# Starts the help desk web application and prints its URL:
#   builds the web application if one of its sources is newer than its assembly (or it is missing),
#   starts MariaDB (scripts/mariadb.sh), the mail servers (scripts/mail.sh) and the licence
#   stand-in (scripts/licence-stub.sh) and the directory stand-in (scripts/ldap-stub.sh) when those scripts are there,
#   creates the folders the application writes to,
#   starts fastcgi-mono-server4 (MONO_IOMAP=all) for 003_EvbeDexSmarterTicket/src and nginx in front of it,
#   and requests the login page once, so that Application_Start has run when this returns.
# Safe to run again: what is already running is kept. scripts/stop.sh stops the web servers.
# HTTP_PORT (default 8080) and FCGI_PORT (default 9000) choose the ports on 127.0.0.1.
set -e

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
APP="$ROOT/003_EvbeDexSmarterTicket/src"
RUN="$ROOT/.run"
LOG="$RUN/start.log"
HTTP_PORT="${HTTP_PORT:-8080}"
FCGI_PORT="${FCGI_PORT:-9000}"
URL="http://127.0.0.1:$HTTP_PORT/"
export MONO_IOMAP=all

mkdir -p "$RUN"
: > "$LOG"

fail() {
	echo "start.sh: $1" >&2
	[ -n "$2" ] && [ -f "$2" ] && tail -n 30 "$2" >&2
	exit 1
}

# A pid file whose process runs (a zombie does not count).
alive() { [ -f "$1" ] && case "$(ps -o stat= -p "$(cat "$1")" 2>/dev/null)" in ""|Z*) false ;; esac; }

listening() { (exec 3<>"/dev/tcp/127.0.0.1/$1") 2>/dev/null; }

for c in dotnet mono fastcgi-mono-server4 nginx; do
	command -v "$c" >/dev/null 2>&1 || fail "$c not found: apt-get install -y mono-complete mono-fastcgi-server4 nginx-light (and the .NET SDK)"
done

# Build the web application (and the projects it references) when its assembly is missing
# or one of their source or project files changed since the last build made here.
DLL="$APP/bin/SmarterTicket.dll"
STAMP="$RUN/web-build.stamp"
SRC="$ROOT/001_EvbeDexWeb $ROOT/003_EvbeDexSmarterTicket $ROOT/004_EvbeDexSmarterTicketData $ROOT/EvbeDex.Common $ROOT/stubs $ROOT/Directory.Build.props"
if [ ! -f "$DLL" ] || [ ! -f "$STAMP" ] || [ -n "$(find $SRC \( -name bin -o -name obj \) -prune -o \( -name '*.cs' -o -name '*.csproj' -o -name '*.props' -o -name '*.sql' \) -newer "$STAMP" -print -quit)" ]; then
	touch "$STAMP.new"
	(cd "$ROOT" && dotnet build 003_EvbeDexSmarterTicket/SmarterTicket.csproj -nologo -v q) >>"$LOG" 2>&1 || fail "the build failed (see $LOG)" "$LOG"
	[ -f "$DLL" ] || fail "the build made no $DLL"
	mv "$STAMP.new" "$STAMP"
fi

# Servers of the other parts, when their scripts are there.
for s in mariadb.sh mail.sh licence-stub.sh ldap-stub.sh; do
	if [ -f "$ROOT/scripts/$s" ]; then
		bash "$ROOT/scripts/$s" >>"$LOG" 2>&1 || fail "scripts/$s failed (see $LOG)" "$LOG"
	fi
done

# Folders the application writes to (not kept in git).
for d in Attachments Archives ChartImages Config Config/Temp; do
	mkdir -p "$APP/$d"
	[ "$d" = Archives ] || [ -f "$APP/$d/AboutThisFolder.txt" ] \
		|| echo "This folder is written by the help desk application; it must stay writable." > "$APP/$d/AboutThisFolder.txt"
done

# ASP.NET under Mono: one application at the site root.
FCGI_PID="$RUN/fastcgi.pid"
if ! alive "$FCGI_PID"; then
	listening "$FCGI_PORT" && fail "port $FCGI_PORT on 127.0.0.1 is taken (set FCGI_PORT)"
	(cd "$APP" && exec nohup setsid fastcgi-mono-server4 --applications="/:$APP" --socket="tcp:127.0.0.1:$FCGI_PORT" \
		--logfile="$RUN/fastcgi.log" --loglevels=Standard >"$RUN/fastcgi.out" 2>&1 </dev/null) &
	echo $! >"$FCGI_PID"
	for i in $(seq 1 60); do
		listening "$FCGI_PORT" && break
		alive "$FCGI_PID" || fail "fastcgi-mono-server4 stopped (see $RUN/fastcgi.out)" "$RUN/fastcgi.out"
		sleep 0.5
	done
	listening "$FCGI_PORT" || fail "fastcgi-mono-server4 does not listen on port $FCGI_PORT" "$RUN/fastcgi.out"
fi

# nginx in front, with the project's configuration filled in.
NGINX_PID="$RUN/nginx/nginx.pid"
mkdir -p "$RUN/nginx"
sed -e "s|@APP_DIR@|$APP|g; s|@RUN_DIR@|$RUN/nginx|g; s|@HTTP_PORT@|$HTTP_PORT|g; s|@FCGI_PORT@|$FCGI_PORT|g" \
	"$ROOT/scripts/nginx.conf" >"$RUN/nginx.conf"
if alive "$NGINX_PID"; then
	nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" -s reload >>"$LOG" 2>&1 || fail "nginx did not reload (see $LOG)" "$LOG"
else
	listening "$HTTP_PORT" && fail "port $HTTP_PORT on 127.0.0.1 is taken (set HTTP_PORT)"
	nginx -c "$RUN/nginx.conf" -p "$RUN/nginx" >>"$LOG" 2>&1 || fail "nginx did not start (see $LOG)" "$LOG"
fi

# The first request compiles the markup and runs Application_Start.
code=$(curl -s -o "$RUN/first-response.html" -w '%{http_code}' --max-time 600 "${URL}Login.aspx" || true)
[ "$code" = 000 ] && fail "no answer from $URL (see $RUN/fastcgi.out and $RUN/nginx/nginx-error.log)" "$RUN/fastcgi.out"
[ "$code" = 200 ] || echo "start.sh: ${URL}Login.aspx answered HTTP $code (see $RUN/first-response.html)" >&2

echo "The help desk is running at $URL"
