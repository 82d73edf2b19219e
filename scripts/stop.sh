#!/bin/bash
# Stops the web servers that scripts/start.sh started (nginx and fastcgi-mono-server4).
# MariaDB keeps running; "scripts/mariadb.sh stop" stops it.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
stop_pid() {
	[ -f "$1" ] || return 0
	pid="$(cat "$1")"
	running() { case "$(ps -o stat= -p "$pid" 2>/dev/null)" in ""|Z*) false ;; esac; }
	if running; then
		kill "$pid"
		for i in $(seq 1 20); do running || break; sleep 0.25; done
		running && kill -9 "$pid"
	fi
	rm -f "$1"
}
stop_pid "$RUN/nginx/nginx.pid"
stop_pid "$RUN/fastcgi.pid"
echo "The help desk web servers are stopped."
