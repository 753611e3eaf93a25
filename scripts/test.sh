#!/bin/bash
# Builds Back end, starts it with scripts/start.sh, runs all tests against it over HTTP, and ends what it started.
set -e
ROOT="$(cd "$(dirname "$0")/.." && pwd)"
export PORT="${PORT:-8080}"
export RUN_DIR="${RUN_DIR:-/tmp/belnenix-test-run}"
export BELNENIX_URL="http://127.0.0.1:$PORT"
export BELNENIX_MAIL="$RUN_DIR/mail"
export BELNENIX_WEBROOT="$ROOT/src"

"$ROOT/scripts/start.sh" &
START=$!
trap 'kill $START 2>/dev/null; wait $START 2>/dev/null || true' EXIT

for i in $(seq 180); do
    curl -s "$BELNENIX_URL/App/Get_AppVersionCheck?os_type=A" | grep -q ResultCode && break
    kill -0 $START 2>/dev/null || { echo "start failed"; exit 1; }
    sleep 1
done

dotnet test "$ROOT/tests/Belnenix.Tests" -nologo
