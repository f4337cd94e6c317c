namespace PriteRen.JabberStanza.IQ
{
	public class Pubsub : XMLElement
	{
		/// <summary>
		/// Builds the bare pubsub child. Callers add the specific operation elements and may switch
		/// xmlns to the owner namespace.
		/// </summary>
		public Pubsub(XMLElement parent)
			: base(parent)
		{
			// Almost the canned case. 
			this.name = "pubsub";
			this.attributes["xmlns"] = "http://jabber.org/protocol/pubsub";
		}

		// Boilerplate - potentially used by multiple functions
		public static IQ CreateIQ(iqtype typ, string idBase = "pubsub")
		{
			// Ids combine the operation base with the shared counter, for example "publish_14", so
			// replies can be matched to their requests.
			IQ newIQ = new IQ(null, typ, idBase + "_" + IQ.IDIndex);
			var pubsubElement = new Pubsub(newIQ);

			newIQ.AddChild(pubsubElement);
			return newIQ;
		}
	}
}
