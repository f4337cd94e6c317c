-- Stand-in server fix for the game's XMPP client: ordinary users may create pubsub nodes (clan, gift and trade nodes; Prosody 0.12 lets only admins) and retract items on open-publish nodes.
local service = module:depends("pubsub").service;

local capabilities = {};
for affiliation, caps in pairs(service.config.capabilities) do
	capabilities[affiliation] = setmetatable({}, { __index = caps });
end
for _, affiliation in ipairs({ "none", "member", "publisher" }) do
	capabilities[affiliation].create = true;
end
service.config.capabilities = capabilities;

-- Any player may retract items on an open-publish node (a gift's receiver, a trade's accepter), as any may publish there.
local may = service.may;
function service:may(node, actor, action)
	if action == "retract" then
		local node_obj = self.nodes[node];
		if node_obj and node_obj.config.publish_model == "open" then
			return true;
		end
	end
	return may(self, node, actor, action);
end
