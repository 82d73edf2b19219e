#!/bin/bash
# Starts Debian's MariaDB for SmarterTicket on 127.0.0.1:3306 with a data directory
# of its own (.run/mariadb), created with lower_case_table_names=1, and makes sure the
# database `smarterticket` and its user (password `smarterticket`) exist.
# Safe to call when the server is already running.  "scripts/mariadb.sh stop" stops it.
set -e

ROOT="$(cd "$(dirname "$0")/.." && pwd)"
RUN="$ROOT/.run"
DATADIR="$RUN/mariadb"
CNF="$RUN/mariadb.cnf"
SOCK="$RUN/mariadb.sock"
LOG="$RUN/mariadb.log"
PORT=3306

if [ "$(id -u)" = 0 ]; then RUNAS=root; else RUNAS="$(id -un)"; fi

client() { mariadb --no-defaults --socket="$SOCK" -u "$RUNAS" "$@"; }
ping_ours() { mariadb-admin --no-defaults --socket="$SOCK" -u "$RUNAS" ping >/dev/null 2>&1; }

if [ "$1" = "stop" ]; then
	if ping_ours; then mariadb-admin --no-defaults --socket="$SOCK" -u "$RUNAS" shutdown; fi
	exit 0
fi

if ! command -v mariadbd >/dev/null 2>&1; then
	echo "mariadbd not found: install Debian's mariadb-server (apt-get install mariadb-server)" >&2
	exit 1
fi

mkdir -p "$RUN"
cat > "$CNF" <<EOF
[mysqld]
user=$RUNAS
datadir=$DATADIR
socket=$SOCK
pid-file=$RUN/mariadb.pid
log-error=$LOG
bind-address=127.0.0.1
port=$PORT
lower_case_table_names=1
character-set-server=utf8mb4
collation-server=utf8mb4_unicode_ci
max_allowed_packet=64M
EOF

if ! ping_ours; then
	if (exec 3<>/dev/tcp/127.0.0.1/$PORT) 2>/dev/null; then
		# Another server holds the port; Debian's own service (started by apt) is stopped.
		if [ "$RUNAS" = root ] && [ -S /run/mysqld/mysqld.sock ]; then
			echo "stopping the system MariaDB service that holds port $PORT"
			service mariadb stop >/dev/null 2>&1 || mariadb-admin --no-defaults --socket=/run/mysqld/mysqld.sock -u root shutdown
		else
			echo "port $PORT on 127.0.0.1 is taken by another server" >&2
			exit 1
		fi
	fi
	if [ ! -d "$DATADIR/mysql" ]; then
		mariadb-install-db --defaults-file="$CNF" --auth-root-authentication-method=socket \
			--auth-root-socket-user="$RUNAS" --skip-test-db >"$RUN/mariadb-install.log" 2>&1 \
			|| { cat "$RUN/mariadb-install.log" >&2; exit 1; }
	fi
	nohup setsid mariadbd --defaults-file="$CNF" >/dev/null 2>&1 < /dev/null &
	for i in $(seq 1 60); do
		ping_ours && break
		sleep 1
	done
	ping_ours || { echo "MariaDB did not start; see $LOG" >&2; tail -n 20 "$LOG" >&2; exit 1; }
fi

client <<'EOF'
CREATE DATABASE IF NOT EXISTS smarterticket CHARACTER SET utf8mb4 COLLATE utf8mb4_unicode_ci;
CREATE USER IF NOT EXISTS 'smarterticket'@'127.0.0.1' IDENTIFIED BY 'smarterticket';
CREATE USER IF NOT EXISTS 'smarterticket'@'localhost' IDENTIFIED BY 'smarterticket';
GRANT ALL PRIVILEGES ON smarterticket.* TO 'smarterticket'@'127.0.0.1', 'smarterticket'@'localhost';
GRANT ALL PRIVILEGES ON `smarterticket\_test%`.* TO 'smarterticket'@'127.0.0.1', 'smarterticket'@'localhost';
EOF
echo "MariaDB is running on 127.0.0.1:$PORT (database smarterticket, user smarterticket)"
