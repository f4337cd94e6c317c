-- Stand-in server fix for the game's XMPP client: ordinary users may create pubsub nodes (clan, gift and trade nodes); Prosody 0.12 lets only admins.
local service = module:depends("pubsub").service;

local capabilities = {};
for affiliation, caps in pairs(service.config.capabilities) do
	capabilities[affiliation] = setmetatable({}, { __index = caps });
end
for _, affiliation in ipairs({ "none", "member", "publisher" }) do
	capabilities[affiliation].create = true;
end
service.config.capabilities = capabilities;
