-- Stand-in for the game's chat login: the password is the login ticket, valid when the game server's UserInfo names this user.
local new_sasl = require "util.sasl".new;
local http = require "net.http";
local async = require "util.async";
local json = require "util.json";
local urlencode = require "util.http".urlencode;

local base_url = module:get_option_string("game_server_url", "http://127.0.0.1:8642"):gsub("/$", "");
local provider = {};

-- Asks the game server whose ticket this is; runs in the session's async thread, so the wait does not block the server.
function provider.test_password(username, password)
	local response, err = async.wait_for(http.request(base_url .. "/GC/UserInfo?ticket=" .. urlencode(password)));
	if not response or response.code ~= 200 then
		module:log("warn", "Ticket check failed: %s", response and response.code or tostring(err));
		return nil, "Ticket check failed";
	end
	local info = json.decode(response.body);
	local id = type(info) == "table" and info.UberIdString;
	return type(id) == "string" and id:lower() == username:lower();
end

-- Accounts live on the game server; any user name may log in with its ticket.
function provider.user_exists(username)
	return true;
end

function provider.get_sasl_handler()
	return new_sasl(module.host, {
		plain_test = function (sasl, username, password, realm)
			return provider.test_password(username, password), true;
		end
	});
end

module:provides("auth", provider);
