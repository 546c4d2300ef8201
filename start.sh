#!/usr/bin/env bash
# Starts the stub backend server (stubs/server) in the background and the host program in the
# foreground, with standard input passed through; the server stops when the host exits.
#   ./start.sh [SCENARIO_FILE]    e.g. ./start.sh example/scenario.json
# Settings: PORT (default 5080), SCENARIO_FILE (the argument wins), RESULTS_DIR, ENROLL_TTL_MS,
# AUTH_MODE for the server; EXP_DATA_DIR, EXP_EYES, EXP_HMD_SERIAL, EXP_HMD_MODEL, EXP_XR_MODEL for
# the host. The server's lines are printed prefixed with "[server] ".
set -euo pipefail
root="$(cd "$(dirname "${BASH_SOURCE[0]}")" && pwd)"
export PORT="${PORT:-5080}"
if [ $# -gt 0 ]; then
  SCENARIO_FILE="$(cd "$(dirname "$1")" && pwd)/$(basename "$1")"
fi
if [ -n "${SCENARIO_FILE:-}" ]; then
  export SCENARIO_FILE
fi
if [ ! -d "$root/stubs/server/node_modules" ]; then
  (cd "$root/stubs/server" && npm ci --no-audit --no-fund >&2)
fi
exec 3> >(sed -u 's/^/[server] /')
(cd "$root/stubs/server" && exec node server.js) >&3 2>&1 &
server=$!
trap 'kill "$server" 2>/dev/null || true' EXIT
# Waits until the server answers, so the app's first request finds it (and stops if it exits,
# e.g. with the port in use).
for _ in $(seq 1 100); do
  kill -0 "$server" 2>/dev/null || { echo "the stub server did not start" >&2; exit 1; }
  if (exec 3<>"/dev/tcp/127.0.0.1/$PORT") 2>/dev/null; then
    sleep 0.2
    kill -0 "$server" 2>/dev/null && break
  fi
  sleep 0.1
done
export EXP_SERVER="http://127.0.0.1:$PORT"
dotnet run --project "$root/host"
