-- Stand-in server fix for the game's XMPP client: ordinary users may create pubsub nodes (clan, gift and trade nodes; Prosody 0.12 lets only admins), retract items on open-publish nodes, and learn their own affiliations.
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

-- A user's own affiliations across all nodes (XEP-0060 5.7, which Prosody 0.12 leaves unanswered): the game finds the nodes it owns by them.
local st = require "util.stanza";
local jid_bare = require "util.jid".bare;
module:hook("iq-get/host/http://jabber.org/protocol/pubsub:pubsub", function (event)
	local origin, stanza = event.origin, event.stanza;
	if not stanza.tags[1]:get_child("affiliations") then
		return;
	end
	local actor = jid_bare(stanza.attr.from);
	local reply = st.reply(stanza):tag("pubsub", { xmlns = "http://jabber.org/protocol/pubsub" }):tag("affiliations");
	for node, node_obj in pairs(service.nodes) do
		if node_obj.affiliations[actor] then
			reply:tag("affiliation", { node = node, affiliation = node_obj.affiliations[actor] }):up();
		end
	end
	origin.send(reply);
	return true;
end, 10);
