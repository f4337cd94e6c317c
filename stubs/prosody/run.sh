#!/usr/bin/env bash
# Starts the chat server stand-in (Prosody, stubs/prosody/prosody.cfg.lua) in the background and waits until 127.0.0.1:5222 answers.
# Environment: PROSODY_DATA (data, log, pid; default $TMPDIR/game-prosody), GAME_SERVER_URL (checks tickets; default http://127.0.0.1:8642).
# Stop it with: kill "$(cat "$PROSODY_DATA/prosody.pid")"
set -euo pipefail
here="$(cd "$(dirname "$0")" && pwd)"
export PROSODY_DATA="${PROSODY_DATA:-${TMPDIR:-/tmp}/game-prosody}"
mkdir -p "$PROSODY_DATA"
if [ -f "$PROSODY_DATA/prosody.pid" ] && kill -0 "$(cat "$PROSODY_DATA/prosody.pid")" 2>/dev/null; then
    echo "prosody already running (pid $(cat "$PROSODY_DATA/prosody.pid"))"
    exit 0
fi
nohup prosody -F --config "$here/prosody.cfg.lua" >"$PROSODY_DATA/stdout.log" 2>&1 &
pid=$!
for _ in $(seq 100); do
    if (exec 3<>/dev/tcp/127.0.0.1/5222) 2>/dev/null; then
        echo "prosody $pid on 127.0.0.1:5222 (data in $PROSODY_DATA)"
        exit 0
    fi
    kill -0 "$pid" 2>/dev/null || break
    sleep 0.1
done
echo "prosody did not start; see $PROSODY_DATA/prosody.log and stdout.log" >&2
cat "$PROSODY_DATA/stdout.log" >&2
exit 1
