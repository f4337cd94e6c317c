#!/usr/bin/env bash
# Starts the game headless with what it needs from stubs/: the game server stand-in, Prosody, then the start.
# The player's input is read from standard input (see README.md).
set -euo pipefail
cd "$(dirname "$0")"
dotnet build Game.sln -v q -nologo >&2
export GAME_SERVER_URL="${GAME_SERVER_URL:-http://127.0.0.1:8642}" GAME_XMPP_HOST="${GAME_XMPP_HOST:-localhost}"
export SSL_CERT_FILE="$PWD/stubs/prosody/localhost.crt" # the client trusts the test certificate
dotnet stubs/GameServer/bin/Debug/net10.0/GameServer.dll "${GAME_SERVER_URL##*:}" "${GAMESERVER_DATA:-$PWD/gameserver-data.json}" >&2 &
server=$!
trap 'kill $server 2>/dev/null || true' EXIT
# Listening (read off /proc/net/tcp: a connection while .NET's HttpListener starts can break its start).
until grep -q "0100007F:$(printf '%04X' "${GAME_SERVER_URL##*:}") 00000000:0000 0A" /proc/net/tcp; do sleep 0.1; done
stubs/prosody/run.sh >&2
dotnet Start/bin/Debug/net10.0/Start.dll
