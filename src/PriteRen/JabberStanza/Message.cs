/*
 * Builds a message stanza with a body child holding the text; type is the enum name lowercased
 * (GROUPCHAT gives groupchat), and from is set only when a source is given.
 */
namespace PriteRen.JabberStanza
{
	public class Message : XMLElement
	{
		public enum MessageTypes
		{
			GROUPCHAT,
			NORMAL,
		}

		public Message(string text, Message.MessageTypes msgType, JID target, JID source)
			: base(null)
		{
			name = "message";

			attributes["type"] = msgType.ToString().ToLower();
			attributes["to"] = target.rawJid;
			attributes["id"] = "message_" + IQ.IQ.IDIndex;
			if (source != null)
				attributes["from"] = source.rawJid;

			var bodyElement = new XMLElement(this);
			this.AddChild(bodyElement);
			bodyElement.name = "body";
			bodyElement.SetContents(text);
		}
	}
}
