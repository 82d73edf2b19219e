#!/bin/bash
# Stops the web servers that scripts/start.sh started (nginx and fastcgi-mono-server4).
# MariaDB keeps running; "scripts/mariadb.sh stop" stops it.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
stop_pid() {
	[ -f "$1" ] || return 0
	pid="$(cat "$1")"
	if kill -0 "$pid" 2>/dev/null; then
		kill "$pid"
		for i in $(seq 1 20); do kill -0 "$pid" 2>/dev/null || break; sleep 0.25; done
		kill -0 "$pid" 2>/dev/null && kill -9 "$pid"
	fi
	rm -f "$1"
}
stop_pid "$RUN/nginx/nginx.pid"
stop_pid "$RUN/fastcgi.pid"
echo "The help desk web servers are stopped."
