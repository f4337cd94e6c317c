/*
 * Builds a get-type IQ that holds a service discovery query element; the namespace suffix comes
 * from the enum name.
 */
namespace PriteRen.JabberStanza.IQ
{
	public class Disco : XMLElement
	{
		public enum DiscoType
		{
			INFO,
			ITEMS
		}

		public Disco(XMLElement parent, DiscoType type)
			: base(parent)
		{
			name = "query";
			// INFO becomes the disco#info namespace and ITEMS becomes disco#items.
			attributes["xmlns"] = "http://jabber.org/protocol/disco#" + GetTypeString(type);
		}

		static string GetTypeString(DiscoType type)
		{
			return type.ToString().ToLower();
		}

		public static IQ CreateIQ(DiscoType type, string idBase = "disco")
		{
			IQ newIQ = new IQ(null, iqtype.GET, idBase + "_" + IQ.IDIndex);
			var discoElement = new Disco(newIQ, type);

			newIQ.AddChild(discoElement);
			return newIQ;
		}
	}
}
