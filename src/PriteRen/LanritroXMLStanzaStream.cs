/*
 * Turns socket bytes into a character stream for SmallXmlParser and turns parse events into
 * element trees for listeners. Socket callbacks decode UTF-8 chunks into a locked queue. The
 * parser, run as a coroutine on the host behaviour, pulls characters through Read and Peek.
 * ParserHandler builds an element tree only for elements that an OnStartElement listener marks
 * with Capture, plus everything nested inside them, and raises OnCaptureComplete when each
 * captured element closes. UseSocket must be called before BeginProcessing or any SendRaw, since
 * those use the socket.
 */
using System;
using System.IO;
using System.Text;
using System.Collections.Generic;
using System.Collections;

using Mono.Xml;
using UnityEngine;

namespace PriteRen
{
	public class LanritroXMLStanzaStream : TextReader
	{
		private LanritroXMPPSocket socket;
		/// <summary>
		/// The decoder throws on invalid or incomplete byte sequences, so a partial character is
		/// caught in OnSocketData instead of turning into replacement characters.
		/// </summary>
		private UTF8Encoding encoder;
		private SmallXmlParser parser;
		private int CurrentOffset;
		/// <summary>
		/// CurrentString is the chunk being read, and CurrentOffset is the index of the next
		/// character to return from it.
		/// </summary>
		private string CurrentString;
		/// <summary>
		/// Filled by the socket callback and drained by the parser through GetStreamString, so
		/// every access takes a lock on the queue.
		/// </summary>
		private Queue<string> strings;
		private MonoBehaviour CoroutineHost;
		private byte[] cachedBytes;
		private ParserHandler parserHandler;
		
		protected static readonly bool bAllowPrint = true;
		protected static void print(string str)
		{ if (bAllowPrint) MonoBehaviour.print("LanritroXMLStanzaStream " + str); }
		
		public class XMLElementDecoded : XMLElement
		{
			/// <summary>
			/// Set by an OnStartElement listener to keep this element and its descendants, and to
			/// get OnCaptureComplete when it closes.
			/// </summary>
			public bool        Capture;
			
			public XMLElementDecoded(XMLElement parent) : base(parent) {}
		}
		
		public delegate void OnStartElementDelegate(XMLElementDecoded element);
		public delegate void OnCaptureCompleteDelegate(XMLElementDecoded element);
		
		public         LanritroXMLStanzaStream(MonoBehaviour coroutineHost)
		{
			this.CoroutineHost = coroutineHost;
			this.parserHandler = new ParserHandler(this);
			
			CurrentString  = string.Empty;
			strings        = new Queue<string>();
			
			encoder = new UTF8Encoding( false, true );
			parser  = new SmallXmlParser();
		}
		
		public event OnStartElementDelegate 	OnStartElement;
		public event OnCaptureCompleteDelegate 	OnCaptureComplete;
		
		public void UseSocket(LanritroXMPPSocket pSocket)
		{
			this.socket = pSocket;
			this.socket.OnDataReceived += this.OnSocketData;
			this.socket.StartReading();
		}
		
		public void BeginProcessing()
		{
			CoroutineHost.StartCoroutine( parser.Parse(this, parserHandler) );
		}
		
		public void SendRaw(string str)
		{
			socket.Send( System.Text.Encoding.UTF8.GetBytes(str) );
		}
		
		public void SendRaw(byte[] data)
		{
			socket.Send( data );
		}
		
		public void SendStanza(XMLElement element)
		{
			SendRaw( element.ToString() );
		}
		
		/// <summary>
		/// Only the first count bytes of data are valid. Bytes that failed to decode last time are
		/// put in front of the new bytes.
		/// </summary>
		private void OnSocketData(byte[] data, int count, LanritroXMPPSocket socket)
		{
			string decoded = string.Empty;
			
			if (cachedBytes != null)
			{
				byte[] com = new byte[cachedBytes.Length + data.Length];
				Array.ConstrainedCopy(cachedBytes, 0, com, 0, cachedBytes.Length);
				Array.ConstrainedCopy(data, 0, com, cachedBytes.Length, data.Length);
				// For example, 1 cached byte plus 3 new bytes gives count 4, which covers the
				// combined valid range.
				count += cachedBytes.Length;
				data = com;
			}
			
			try
			{
				decoded = encoder.GetString( data, 0, count );
				cachedBytes = null;
			}
			catch (System.Exception e)
			{
				// Decoding failed, for example on a multi-byte character split across reads, so
				// the bytes are kept and retried with the next chunk.
				cachedBytes = new byte[count];
				Array.Copy(data, cachedBytes, count);
			}
			
			// Nothing is queued when decoding failed or the chunk was empty.
			if (decoded != string.Empty)
			{
				print("Received data: " + decoded);
				lock (strings)
				{
					strings.Enqueue(decoded);
				}
			}
		}
		
		private string GetStreamString()
		{
			// When the current chunk is used up, the next one is dequeued. If the queue is empty,
			// an empty string is used and Peek and Read report -1.
			if (CurrentString.Length <= CurrentOffset)
			{
				lock (strings)
				{
					if (strings.Count == 0)
					{
						CurrentString = string.Empty;
					}
					else
					{
						CurrentString = strings.Dequeue();
					}
				}
				CurrentOffset = 0;
			}
			return CurrentString;
		}
		
		public override int Peek()
		{
			if (GetStreamString().Length <= CurrentOffset)
			{
				// Having no data buffered asks the socket to read again, so that more chunks reach
				// OnSocketData.
				socket.StartReading();
				return -1;
			}
			return CurrentString[CurrentOffset];
		}
		
		public override int Read()
		{
			if (GetStreamString().Length <= CurrentOffset)
			{
				socket.StartReading();
				return -1;
			}
			CurrentOffset++;
			return CurrentString[CurrentOffset - 1];
		}
		
		public override void Close()
		{
			if (parser != null)
			{
				parser.Close();
			}
			if (socket != null)
			{
				// Unsubscribing stops later socket data from being queued for a stream that is
				// closed.
				socket.OnDataReceived -= this.OnSocketData;
			}
			base.Close();
		}
		
		class ParserHandler : SmallXmlParser.IContentHandler
		{
			/// <summary>
			/// contentStack is the innermost open captured element, or null when no captured
			/// element is open.
			/// </summary>
			private         XMLElementDecoded contentStack;
			private    		LanritroXMLStanzaStream stream;
			
			public ParserHandler(LanritroXMLStanzaStream inStream)
			{
				stream = inStream;
			}
			
			public void OnStartParsing(SmallXmlParser parser)
			{
			}
			
			public void OnEndParsing(SmallXmlParser parser)
			{
			}
			
			public void OnStartElement (string name, SmallXmlParser.IAttrList attrs)
			{
				// The new element gets the open captured element as its parent and is attached to
				// it as a child. At top level its parent is null.
				XMLElementDecoded element = new XMLElementDecoded(contentStack);
				if (contentStack != null)
				{
					contentStack.AddChild(element);
				}
				element.name = name;
				for (int i = 0; i < attrs.Length; i++)
				{
					element.attributes[attrs.GetName(i)] = attrs.GetValue(i);
				}
				if (stream.OnStartElement != null)
				{
					stream.OnStartElement(element);
				}
				// Uncaptured elements outside any capture are never pushed, so their end tags
				// leave the stack null.
				if (contentStack != null || element.Capture)
				{
					contentStack = element;
				}
			}
		
			public void OnEndElement (string name)
			{
				// When a capture is open, every end tag must close the innermost open element.
				if (contentStack != null && contentStack.name != name)
				{
					throw new Exception("ContentStack mismatch");
				}
				// A nested child that a listener also marked Capture gets its own
				// OnCaptureComplete before its parent does.
				if (contentStack != null && contentStack.Capture && stream.OnCaptureComplete != null)
				{
					stream.OnCaptureComplete(contentStack);
				}
				if (contentStack != null)
				{
					contentStack = (XMLElementDecoded)contentStack.parent;
				}
			}
		
			public void OnProcessingInstruction (string name, string text)
			{
			}
		
			public void OnChars (string text)
			{
				if (contentStack != null)
				{
					contentStack.contentStr += text;
				}
			}
	
			public void OnIgnorableWhitespace (string text)
			{
			}
		
			public void OnError (string err)
			{
				MonoBehaviour.print(err);
			}
		}
	}
}
