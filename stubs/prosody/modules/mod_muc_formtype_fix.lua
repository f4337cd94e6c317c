-- Stand-in server fix for the game's XMPP client: add the FORM_TYPE its MUC room-config form lacks, so Prosody 0.12 accepts the form.
local st = require "util.stanza";
local dataforms = require "util.dataforms";

module:hook("iq-set/bare/http://jabber.org/protocol/muc#owner:query", function (event)
	local form = event.stanza.tags[1]:get_child("x", "jabber:x:data");
	if form and form.attr.type == "submit" and form.tags[1] and dataforms.get_type(form) == "" then
		form:add_direct_child(st.stanza("field", { var = "FORM_TYPE", type = "hidden" })
			:text_tag("value", "http://jabber.org/protocol/muc#roomconfig"));
	end
end, 10);
