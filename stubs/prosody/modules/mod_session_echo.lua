-- Stand-in server fix for the game's XMPP client: answer the session IQ with a <session/> child, which the client waits for (Prosody 0.12 replies empty).
local st = require "util.stanza";

local function session_reply(event)
	event.origin.send(st.reply(event.stanza):tag("session", { xmlns = "urn:ietf:params:xml:ns:xmpp-session" }));
	return true;
end

module:hook("iq/self/urn:ietf:params:xml:ns:xmpp-session:session", session_reply, 10);
module:hook("iq/host/urn:ietf:params:xml:ns:xmpp-session:session", session_reply, 10);
