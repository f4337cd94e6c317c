// Stand-in for Mono.Xml.SmallXmlParser (the coroutine variant): incremental XML parsing from a TextReader.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Text;

namespace Mono.Xml
{
    /// <summary>
    /// Parse is a coroutine: it reads one character at a time, yields while the reader has no data
    /// (Peek() == -1), and raises each element's callback as soon as its '&gt;' is read, without
    /// reading further. There are no namespaces: names are passed as written ("stream:features",
    /// attribute "xml:lang"). A new XML declaration and a new root element are accepted at any point,
    /// so an XMPP stream header after a restart simply opens a nested element. Parsing ends when
    /// Close() is called or at the first error (reported through OnError).
    /// </summary>
    public class SmallXmlParser
    {
        public interface IContentHandler
        {
            void OnStartParsing(SmallXmlParser parser);
            void OnEndParsing(SmallXmlParser parser);
            void OnStartElement(string name, IAttrList attrs);
            void OnEndElement(string name);
            void OnProcessingInstruction(string name, string text);
            void OnChars(string text);
            void OnIgnorableWhitespace(string text);
            void OnError(string error);
        }

        public interface IAttrList
        {
            int Length { get; }
            string GetName(int i);
            string GetValue(int i);
        }

        class AttrList : IAttrList
        {
            public readonly List<string> Names = new List<string>();
            public readonly List<string> Values = new List<string>();

            public int Length { get { return Names.Count; } }
            public string GetName(int i) { return Names[i]; }
            public string GetValue(int i) { return Values[i]; }
        }

        enum State { Text, TagOpen, StartTag, EndTag, Markup, Comment, CData, Doctype, PI }

        private IContentHandler handler;
        private bool closed;
        private State state;
        private readonly StringBuilder buffer = new StringBuilder();
        private readonly Stack<string> elements = new Stack<string>();
        private char quote;        // open quote inside a start tag or DOCTYPE, 0 if none
        private int doctypeDepth;  // '[' nesting inside a DOCTYPE
        private string error;

        public IEnumerator Parse(TextReader input, IContentHandler handler)
        {
            this.handler = handler;
            closed = false;
            error = null;
            state = State.Text;
            buffer.Length = 0;
            elements.Clear();

            handler.OnStartParsing(this);
            while (!closed)
            {
                if (input.Peek() < 0)
                {
                    yield return null;
                    continue;
                }
                Feed((char)input.Read());
                if (error != null)
                {
                    handler.OnError(error);
                    yield break;
                }
            }
            handler.OnEndParsing(this);
        }

        public void Close()
        {
            closed = true;
        }

        private void Fail(string message)
        {
            if (error == null)
                error = "XML error: " + message;
        }

        private void Feed(char c)
        {
            switch (state)
            {
            case State.Text:
                if (c == '<')
                {
                    FlushText();
                    state = State.TagOpen;
                }
                else
                    buffer.Append(c);
                break;

            case State.TagOpen:
                if (c == '/')
                    state = State.EndTag;
                else if (c == '?')
                    state = State.PI;
                else if (c == '!')
                    state = State.Markup;
                else
                {
                    state = State.StartTag;
                    quote = '\0';
                    buffer.Append(c);
                }
                break;

            case State.StartTag:
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                    buffer.Append(c);
                }
                else if (c == '"' || c == '\'')
                {
                    quote = c;
                    buffer.Append(c);
                }
                else if (c == '>')
                {
                    string tag = buffer.ToString();
                    buffer.Length = 0;
                    state = State.Text;
                    StartTag(tag);
                }
                else
                    buffer.Append(c);
                break;

            case State.EndTag:
                if (c == '>')
                {
                    string name = buffer.ToString().TrimEnd(' ', '\t', '\r', '\n');
                    buffer.Length = 0;
                    state = State.Text;
                    EndTag(name);
                }
                else
                    buffer.Append(c);
                break;

            case State.PI:
                buffer.Append(c);
                if (c == '>' && buffer.Length >= 2 && buffer[buffer.Length - 2] == '?')
                {
                    string pi = buffer.ToString(0, buffer.Length - 2);
                    buffer.Length = 0;
                    state = State.Text;
                    int split = 0;
                    while (split < pi.Length && !IsSpace(pi[split]))
                        split++;
                    string name = pi.Substring(0, split);
                    if (!IsName(name))
                        Fail("bad processing instruction name '" + name + "'");
                    else
                        handler.OnProcessingInstruction(name, pi.Substring(split).Trim());
                }
                break;

            case State.Markup:
                buffer.Append(c);
                string head = buffer.ToString();
                if (head == "--")
                {
                    buffer.Length = 0;
                    state = State.Comment;
                }
                else if (head == "[CDATA[")
                {
                    buffer.Length = 0;
                    state = State.CData;
                }
                else if (head == "DOCTYPE")
                {
                    buffer.Length = 0;
                    quote = '\0';
                    doctypeDepth = 0;
                    state = State.Doctype;
                }
                else if (!"--".StartsWith(head, StringComparison.Ordinal)
                         && !"[CDATA[".StartsWith(head, StringComparison.Ordinal)
                         && !"DOCTYPE".StartsWith(head, StringComparison.Ordinal))
                    Fail("unknown markup '<!" + head + "'");
                break;

            case State.Comment:
                buffer.Append(c);
                if (c == '>' && buffer.Length >= 3 && buffer[buffer.Length - 2] == '-' && buffer[buffer.Length - 3] == '-')
                {
                    buffer.Length = 0;
                    state = State.Text;
                }
                break;

            case State.CData:
                buffer.Append(c);
                if (c == '>' && buffer.Length >= 3 && buffer[buffer.Length - 2] == ']' && buffer[buffer.Length - 3] == ']')
                {
                    string text = buffer.ToString(0, buffer.Length - 3);
                    buffer.Length = 0;
                    state = State.Text;
                    if (text.Length > 0)
                        handler.OnChars(text);
                }
                break;

            case State.Doctype:
                if (quote != '\0')
                {
                    if (c == quote)
                        quote = '\0';
                }
                else if (c == '"' || c == '\'')
                    quote = c;
                else if (c == '[')
                    doctypeDepth++;
                else if (c == ']')
                    doctypeDepth--;
                else if (c == '>' && doctypeDepth <= 0)
                    state = State.Text;
                break;
            }
        }

        // Text between tags: whitespace only goes to OnIgnorableWhitespace, anything else to OnChars.
        private void FlushText()
        {
            if (buffer.Length == 0)
                return;
            string raw = buffer.ToString();
            buffer.Length = 0;

            bool blank = true;
            foreach (char ch in raw)
            {
                if (!IsSpace(ch))
                {
                    blank = false;
                    break;
                }
            }
            if (blank)
            {
                handler.OnIgnorableWhitespace(raw);
                return;
            }
            string text = Decode(raw);
            if (text != null)
                handler.OnChars(text);
        }

        private void StartTag(string tag)
        {
            bool empty = false;
            int end = tag.Length;
            if (end > 0 && tag[end - 1] == '/')
            {
                empty = true;
                end--;
            }

            int i = 0;
            while (i < end && !IsSpace(tag[i]))
                i++;
            string name = tag.Substring(0, i);
            if (!IsName(name))
            {
                Fail("bad element name '" + name + "'");
                return;
            }

            AttrList attrs = new AttrList();
            while (true)
            {
                int start = i;
                while (i < end && IsSpace(tag[i]))
                    i++;
                if (i >= end)
                    break;
                if (i == start)
                {
                    Fail("missing space before attribute in <" + name + ">");
                    return;
                }

                int nameStart = i;
                while (i < end && tag[i] != '=' && !IsSpace(tag[i]))
                    i++;
                string attrName = tag.Substring(nameStart, i - nameStart);
                while (i < end && IsSpace(tag[i]))
                    i++;
                if (!IsName(attrName) || i >= end || tag[i] != '=')
                {
                    Fail("bad attribute '" + attrName + "' in <" + name + ">");
                    return;
                }
                i++;
                while (i < end && IsSpace(tag[i]))
                    i++;
                if (i >= end || (tag[i] != '"' && tag[i] != '\''))
                {
                    Fail("attribute value not quoted in <" + name + ">");
                    return;
                }
                char q = tag[i++];
                int valueStart = i;
                while (i < end && tag[i] != q)
                    i++;
                if (i >= end)
                {
                    Fail("unterminated attribute value in <" + name + ">");
                    return;
                }
                string raw = tag.Substring(valueStart, i - valueStart);
                i++;
                if (raw.IndexOf('<') >= 0)
                {
                    Fail("'<' in attribute value in <" + name + ">");
                    return;
                }
                if (attrs.Names.Contains(attrName))
                {
                    Fail("duplicate attribute '" + attrName + "' in <" + name + ">");
                    return;
                }
                // Attribute value normalisation: literal tabs and line breaks become spaces.
                string value = Decode(raw.Replace("\r\n", " ").Replace('\t', ' ').Replace('\n', ' ').Replace('\r', ' '));
                if (value == null)
                    return;
                attrs.Names.Add(attrName);
                attrs.Values.Add(value);
            }

            elements.Push(name);
            handler.OnStartElement(name, attrs);
            if (empty && error == null)
                EndTag(name);
        }

        private void EndTag(string name)
        {
            if (elements.Count == 0)
            {
                Fail("end tag </" + name + "> with no open element");
                return;
            }
            if (elements.Peek() != name)
            {
                Fail("end tag </" + name + "> does not match <" + elements.Peek() + ">");
                return;
            }
            elements.Pop();
            handler.OnEndElement(name);
        }

        // Replaces the five predefined entities and character references; null (and an error) on a bad one.
        private string Decode(string raw)
        {
            int amp = raw.IndexOf('&');
            if (amp < 0)
                return raw;

            StringBuilder sb = new StringBuilder(raw.Length);
            int pos = 0;
            while (amp >= 0)
            {
                sb.Append(raw, pos, amp - pos);
                int semi = raw.IndexOf(';', amp);
                if (semi < 0)
                {
                    Fail("unterminated entity reference");
                    return null;
                }
                string entity = raw.Substring(amp + 1, semi - amp - 1);
                switch (entity)
                {
                case "amp": sb.Append('&'); break;
                case "lt": sb.Append('<'); break;
                case "gt": sb.Append('>'); break;
                case "quot": sb.Append('"'); break;
                case "apos": sb.Append('\''); break;
                default:
                    int code;
                    bool ok;
                    if (entity.StartsWith("#x", StringComparison.Ordinal))
                        ok = int.TryParse(entity.Substring(2), NumberStyles.AllowHexSpecifier, CultureInfo.InvariantCulture, out code);
                    else if (entity.StartsWith("#", StringComparison.Ordinal))
                        ok = int.TryParse(entity.Substring(1), NumberStyles.None, CultureInfo.InvariantCulture, out code);
                    else
                    {
                        Fail("unknown entity '&" + entity + ";'");
                        return null;
                    }
                    if (!ok || code < 0 || code > 0x10FFFF || (code >= 0xD800 && code <= 0xDFFF))
                    {
                        Fail("bad character reference '&" + entity + ";'");
                        return null;
                    }
                    sb.Append(char.ConvertFromUtf32(code));
                    break;
                }
                pos = semi + 1;
                amp = raw.IndexOf('&', pos);
            }
            sb.Append(raw, pos, raw.Length - pos);
            return sb.ToString();
        }

        private static bool IsSpace(char c)
        {
            return c == ' ' || c == '\t' || c == '\r' || c == '\n';
        }

        private static bool IsName(string name)
        {
            if (name.Length == 0)
                return false;
            for (int i = 0; i < name.Length; i++)
            {
                char c = name[i];
                bool ok = char.IsLetter(c) || c == '_' || c == ':' || c > 0x7F
                          || (i > 0 && (char.IsDigit(c) || c == '-' || c == '.'));
                if (!ok)
                    return false;
            }
            return true;
        }
    }
}
