namespace PriteRen.JabberStanza
{
	public class Presence : XMLElement
	{
		/// <summary>
		/// Apart from ONLINE, these names are lowercased to give the protocol presence type, so
		/// renaming a member changes what is sent on the wire.
		/// </summary>
		public enum PresenceTypes
		{
			ONLINE,
			UNAVAILABLE,
			SUBSCRIBE,
			SUBSCRIBED,
			UNSUBSCRIBE,
			UNSUBSCRIBED,
			PROBE,
			ERROR
		}

		// Creates a default presence. This is usually what you want to send to actually join groupchat.
		public Presence(PresenceTypes type)
			: base(null)
		{
			Init(type);
		}

		// Creates a presence to the specified target.
		public Presence(PresenceTypes type, JID target)
			: base(null)
		{
			Init(type);
			attributes["to"] = target.rawJid;
		}

		void Init(PresenceTypes type)
		{
			name = "presence";

			// Default value (ONLINE) sends no type attribute
			if (type != PresenceTypes.ONLINE)
				attributes["type"] = type.ToString().ToLower();
		}
	}

}
