/*
 * Builds a jabber:x:data submit form whose fields are keyed by name, so creating a field that
 * already exists rewrites it instead of adding a second one. The convenience overloads all funnel
 * into the list overload, which manages the field element, its type attribute and its value
 * children.
 */
using System.Collections.Generic;

namespace PriteRen.JabberStanza
{
    public class XForm : XMLElement
    {
        /// <summary>
        /// Maps each var name to its field element, so a repeated name reuses the same element.
        /// </summary>
        private Dictionary<string, XMLElement> fields;

        public XForm(XMLElement parent) : base(parent)
        {
            name = "x";
            attributes["xmlns"] = "jabber:x:data";
            attributes["type"] = "submit";
            fields = new Dictionary<string, XMLElement>();
        }

        public void CreateField(string fieldName, List<string> values)
        {
            CreateField(fieldName, string.Empty, values);
        }

        public void CreateField(string fieldName, string val)
        {
            CreateField(fieldName, string.Empty, val);
        }

        public void CreateField(string fieldName, string fieldType, string val)
        {
            List<string> values = new List<string>();
            values.Add(val);
            CreateField(fieldName, fieldType, values);
        }

        public void CreateField(string fieldName, string fieldType, List<string> values)
        {
            XMLElement field;
            if (!fields.TryGetValue(fieldName, out field))
            {
                field = AddChild(new XMLElement(this));
                field.name = "field";
                field.attributes["var"] = fieldName;
                fields[fieldName] = field;
            }
            else
            {
                // For an existing field the old values are dropped, so the new list replaces them.
                field.RemoveAllChildren();
            }

            // An empty type removes any earlier type; for example, recreating FORM_TYPE without
            // hidden clears that attribute.
            if (fieldType != string.Empty)
            {
                field.attributes["type"] = fieldType;
            }
            else
            {
                field.attributes.Remove("type");
            }

            // Each value becomes its own value child; an empty list leaves the field with none.
            foreach (string value in values)
            {
                XMLElement valueElement = field.AddChild(new XMLElement(field));
                valueElement.name = "value";
                valueElement.SetContents(value);
            }
        }
    }
}
