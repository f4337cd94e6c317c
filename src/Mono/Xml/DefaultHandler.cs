/*
 * Provides a SmallXmlParser content handler whose every callback, OnError included, does nothing,
 * so parsing with it walks the input and discards all element, character and error events.
 */
using System.Xml;

namespace Mono.Xml {
	internal class DefaultHandler : SmallXmlParser.IContentHandler {
		public DefaultHandler () {}

		public void OnStartParsing (SmallXmlParser parser) {}
		public void OnEndParsing (SmallXmlParser parser) {}
		public void OnStartElement (string name, SmallXmlParser.IAttrList attrs) {}
		public void OnEndElement (string name) {}
		public void OnChars (string s) {}
		public void OnIgnorableWhitespace (string s) {}
		public void OnProcessingInstruction (string name, string text) {}
		public void OnError (string error) {}
	}
}
