-- Stand-in for the game's chat server: Prosody 0.12 on 127.0.0.1:5222 for the client in src/PriteRen.
-- Start it with run.sh (or: prosody -F --config <absolute path of this file>). Environment:
--   PROSODY_DATA     directory for data, log and pid (default: $TMPDIR/game-prosody)
--   GAME_SERVER_URL  the game server stand-in that checks login tickets (default: http://127.0.0.1:8642)
local here = prosody.paths.config -- this file's directory
local data = ENV_PROSODY_DATA or ((ENV_TMPDIR or "/tmp") .. "/game-prosody")

data_path = data
pidfile = data .. "/prosody.pid"
log = { { levels = { min = ENV_PROSODY_LOGLEVEL or "info" }, to = "file", filename = data .. "/prosody.log" } }
run_as_root = true

plugin_paths = { here .. "/modules" }
modules_enabled = { "disco", "saslauth", "tls", "ping", "posix", "session_echo" }

interfaces = { "127.0.0.1" }
c2s_ports = { 5222 }
s2s_ports = {}
c2s_require_encryption = true
certificates = here -- localhost.crt and localhost.key

-- The password is the login ticket; auth_gameticket asks the game server whose ticket it is.
authentication = "gameticket"
game_server_url = ENV_GAME_SERVER_URL or "http://127.0.0.1:8642"

VirtualHost "localhost"

Component "conference.localhost" "muc"
    modules_enabled = { "muc_formtype_fix" }
    muc_room_default_public = true
    muc_room_default_public_jids = true

Component "pubsub.localhost" "pubsub"
    modules_enabled = { "pubsub_opencreate" }
