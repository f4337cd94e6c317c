namespace PriteRen.JabberStanza.IQ
{
	public class IQ : XMLElement
	{
		protected static int IDCounter = 0;
		public static int IDIndex
		{
			// Each read increments the counter before returning, so the first id is 1. The counter
			// is shared by IQs and messages, so ids increase across all stanza kinds. It is not
			// thread-safe.
			get { return ++IDCounter; }
		}

		// Derived classes use this to help create their IDs etc
		public IQ(XMLElement parent, iqtype typ, string id)
			: base(parent)
		{
			name = "iq";
			// Only GET and SET are mapped. Any other iqtype leaves the type attribute unset.
			switch (typ)
			{
				case iqtype.GET:
					attributes["type"] = "get";
					break;
				case iqtype.SET:
					attributes["type"] = "set";
					break;
			}
			attributes["id"] = id;
		}

		// CHecks if it's a response with type result
		public static bool IsSuccess(XMLElement e)
		{
			string responseType;
			// Only type "result" counts as success, so error replies and any element without a
			// type return false.
			return (e.attributes.TryGetValue("type", out responseType) && responseType == "result");
		}
	}
}
