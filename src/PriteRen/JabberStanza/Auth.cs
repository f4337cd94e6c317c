/*
 * Builds two XMPP stanzas as XMLElement trees: a SASL PLAIN auth element whose text content is the
 * base64 of the credentials, and a set-type IQ that wraps a bind element naming the client
 * resource.
 */
using System.IO;
using System.Text;

namespace PriteRen.JabberStanza
{
	public class Auth : XMLElement
	{
		public Auth(string username, string password)
			:
			base(null)
		{
			name = "auth";
			attributes["xmlns"] = "urn:ietf:params:xml:ns:xmpp-sasl";
			attributes["mechanism"] = "PLAIN";
			// Component is created from username and password!

			MemoryStream stream = new MemoryStream();
			// PLAIN layout is NUL, username, NUL, password with an empty authorization identity
			// first; for example, user "a" and password "b" give the bytes 00 61 00 62 before
			// encoding.
			stream.WriteByte(0);
			byte[] usernameBytes = Encoding.UTF8.GetBytes(username);
			stream.Write(usernameBytes, 0, usernameBytes.Length);
			stream.WriteByte(0);
			byte[] passwordBytes = Encoding.UTF8.GetBytes(password);
			stream.Write(passwordBytes, 0, passwordBytes.Length);

			contentStr = System.Convert.ToBase64String(stream.ToArray());

			UnityEngine.MonoBehaviour.print(System.Text.Encoding.UTF8.GetString(usernameBytes));
		}
	}

	namespace IQ
	{
		// Used by app to create resource name bind.
		public class Bind : XMLElement
		{
			public Bind(XMLElement parent, string resource)
				: base(parent)
			{
				this.name = "bind";
				this.attributes["xmlns"] = "urn:ietf:params:xml:ns:xmpp-bind";

				var resourceElement = new XMLElement(this);
				this.AddChild(resourceElement);
				resourceElement.name = "resource";
				resourceElement.SetContents(resource);
			}

			// Generates an XMLElement for use by the device to send to the server
			public static IQ CreateIQ(string resource)
			{
				// Reading IQ.IDIndex increments the shared counter, so each call gets a fresh id
				// such as bind_3.
				var newIQ = new IQ(null, iqtype.SET, "bind_" + IQ.IDIndex);
				var newPresence = new Bind(newIQ, resource);
				newIQ.AddChild(newPresence);
				return newIQ;
			}
		}
	}
}
