/*
 * Represents a mutable XML element tree used to build stanzas, holding a name, attributes, text
 * content and ordered children. ToString serializes the subtree recursively and escapes attribute
 * values and text. It writes a self-closing tag when both content and children are empty. Parent
 * links are set only by the constructor and Clone; AddChild and RemoveChild leave a child's parent
 * unchanged.
 */
using System.Collections.Generic;
using System.Text;

namespace PriteRen
{
    public class XMLElement
    {
        public string name;
        public Dictionary<string, string> attributes;
        public string contentStr;
        public List<XMLElement> children;
        public XMLElement parent;

        public XMLElement(XMLElement Parent)
        {
            name = string.Empty;
            attributes = new Dictionary<string, string>();
            parent = Parent;
            contentStr = string.Empty;
            children = new List<XMLElement>();
        }

        public void SetContents(string newContents)
        {
            contentStr = newContents;
        }

        /// <summary>
        /// Returns its argument so callers can add and configure a child in one expression; the
        /// child's parent field is not updated.
        /// </summary>
        public XMLElement AddChild(XMLElement newChild)
        {
            children.Add(newChild);
            return newChild;
        }

        public XMLElement RemoveChild(XMLElement oldChild)
        {
            children.Remove(oldChild);
            return oldChild;
        }

        public void RemoveAllChildren()
        {
            children.Clear();
        }

        /// <summary>
        /// A read-only wrapper over the live list: callers see later changes but cannot add through
        /// it.
        /// </summary>
        public IList<XMLElement> Children
        {
            get { return children.AsReadOnly(); }
        }

        public override string ToString()
        {
            string tagName = name;
            string result = "<" + tagName;
            foreach (KeyValuePair<string, string> attribute in attributes)
            {
                // Attribute values use single quotes and appear in dictionary enumeration order.
                result += " " + attribute.Key + "='" + XMLEncodeStr(attribute.Value) + "'";
            }

            // For example, an element named x with only an xmlns attribute gives <x xmlns='...'
            // />; any text or child switches to separate open and close tags.
            if (contentStr == string.Empty && children.Count == 0)
            {
                result += " />";
            }
            else
            {
                result += ">";
                // Text is written before all children, so text placed between children cannot be
                // represented.
                result += XMLEncodeStr(contentStr);
                foreach (XMLElement child in children)
                {
                    result += child.ToString();
                }
                result += "</" + tagName + ">";
            }
            return result;
        }

        /// <summary>
        /// Depth-first: each child is tested and, when bDeep is set, its subtree is searched before
        /// the next sibling, so the first match in document order wins. Without bDeep only direct
        /// children are checked.
        /// </summary>
        public XMLElement FindFirstChild(string name, bool bDeep = false)
        {
            foreach (XMLElement child in children)
            {
                if (child.name == name)
                {
                    return child;
                }
                if (bDeep)
                {
                    XMLElement found = child.FindFirstChild(name, bDeep);
                    if (found != null)
                    {
                        return found;
                    }
                }
            }
            return null;
        }

        /// <summary>
        /// Makes a deep copy: attributes get a new dictionary and each child is cloned with the
        /// copy as its parent, so edits to the copy do not touch the source. The root's parent is
        /// cloneParent, which defaults to null.
        /// </summary>
        public XMLElement Clone(XMLElement cloneParent = null)
        {
            XMLElement copy = new XMLElement(cloneParent);
            copy.name = name;
            copy.attributes = new Dictionary<string, string>(attributes);
            foreach (XMLElement child in Children)
            {
                copy.AddChild(child.Clone(copy));
            }
            copy.contentStr = contentStr;
            return copy;
        }

        /// <summary>
        /// Replaces the five XML special characters with entities, one character at a time, so an
        /// existing entity is escaped again; for example, &amp;amp; becomes &amp;amp;amp;.
        /// </summary>
        private static string XMLEncodeStr(string str)
        {
            StringBuilder encoded = new StringBuilder();
            foreach (char ch in str)
            {
                switch (ch)
                {
                    case '"':
                        encoded.Append("&quot;");
                        break;
                    case '&':
                        encoded.Append("&amp;");
                        break;
                    case '\'':
                        encoded.Append("&apos;");
                        break;
                    case '<':
                        encoded.Append("&lt;");
                        break;
                    case '>':
                        encoded.Append("&gt;");
                        break;
                    default:
                        encoded.Append(ch);
                        break;
                }
            }
            return encoded.ToString();
        }
    }
}
