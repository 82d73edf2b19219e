#!/bin/bash
# Starts the activation-service stand-in (stubs/LicenceServer, always refuses) on 127.0.0.1:8089,
# the address Config/SystemSettings.xml's ActivationUrl names. Idempotent.
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
PORT="${LICENCE_PORT:-8089}"
mkdir -p "$ROOT/.run"
if ! (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
	nohup setsid python3 "$ROOT/stubs/LicenceServer/licence_server.py" "$PORT" >"$ROOT/.run/licence-stub.log" 2>&1 </dev/null &
	for i in $(seq 1 20); do
		(exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null && break
		sleep 0.25
	done
fi
echo "Licence stand-in (always refuses) on http://127.0.0.1:$PORT/"
