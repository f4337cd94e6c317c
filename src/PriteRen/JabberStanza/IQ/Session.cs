/*
 * Builds the session-establishment element in the xmpp-session namespace and wraps it in a SET IQ
 * whose id joins "session_" with IQ.IDIndex.
 */
namespace PriteRen.JabberStanza.IQ
{
    public class Session : XMLElement
    {
        public Session(XMLElement parent) : base(parent)
        {
            name = "session";
            attributes["xmlns"] = "urn:ietf:params:xml:ns:xmpp-session";
        }

        public static IQ CreateIQ()
        {
            IQ iq = new IQ(null, iqtype.SET, "session_" + IQ.IDIndex);
            Session session = new Session(iq);
            iq.AddChild(session);
            return iq;
        }
    }
}
