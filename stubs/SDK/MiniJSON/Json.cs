// Stand-in for MiniJSON (MiniJSON.Json): Deserialize and Serialize with MiniJSON's value types.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Globalization;
using System.Text;
using System.Text.Json;

namespace MiniJSON
{
    /// <summary>
    /// Objects come back as Dictionary&lt;string,object&gt;, arrays as List&lt;object&gt;, whole numbers as
    /// long, fractions as double, true/false as bool and null as null. Invalid text gives null.
    /// </summary>
    public static class Json
    {
        public static object Deserialize(string json)
        {
            if (json == null)
                return null;

            try
            {
                // JsonDocument.Parse rejects text after the root value, so this stub returns null
                // for it. MiniJSON parses the first value and ignores whatever follows it.
                using (JsonDocument doc = JsonDocument.Parse(json))
                {
                    return ToValue(doc.RootElement);
                }
            }
            catch (JsonException)
            {
                return null;
            }
        }

        static object ToValue(JsonElement e)
        {
            switch (e.ValueKind)
            {
            case JsonValueKind.Object:
                Dictionary<string, object> table = new Dictionary<string, object>();
                foreach (JsonProperty p in e.EnumerateObject())
                    table[p.Name] = ToValue(p.Value);
                return table;
            case JsonValueKind.Array:
                List<object> array = new List<object>();
                foreach (JsonElement item in e.EnumerateArray())
                    array.Add(ToValue(item));
                return array;
            case JsonValueKind.String:
                return e.GetString();
            case JsonValueKind.Number:
                string text = e.GetRawText();
                long whole;
                // A whole number that does not fit in a long becomes a double here, and so do
                // forms like 1e5. MiniJSON instead treats any number without '.' as a long and
                // gives 0 when that parse fails.
                if (text.IndexOfAny(new char[] { '.', 'e', 'E' }) == -1 && long.TryParse(text, NumberStyles.AllowLeadingSign, CultureInfo.InvariantCulture, out whole))
                    return whole;
                return double.Parse(text, NumberStyles.Float, CultureInfo.InvariantCulture);
            case JsonValueKind.True:
                return true;
            case JsonValueKind.False:
                return false;
            default:
                return null;
            }
        }

        public static string Serialize(object obj)
        {
            StringBuilder builder = new StringBuilder();
            SerializeValue(obj, builder);
            return builder.ToString();
        }

        static void SerializeValue(object value, StringBuilder builder)
        {
            string asStr;
            IList asList;
            IDictionary asDict;

            if (value == null)
                builder.Append("null");
            else if ((asStr = value as string) != null)
                SerializeString(asStr, builder);
            else if (value is bool)
                builder.Append((bool)value ? "true" : "false");
            else if ((asList = value as IList) != null)
                SerializeArray(asList, builder);
            else if ((asDict = value as IDictionary) != null)
                SerializeObject(asDict, builder);
            else if (value is char)
                SerializeString(new string((char)value, 1), builder);
            else
                SerializeOther(value, builder);
        }

        static void SerializeObject(IDictionary obj, StringBuilder builder)
        {
            bool first = true;
            builder.Append('{');
            foreach (object key in obj.Keys)
            {
                if (!first)
                    builder.Append(',');
                SerializeString(key.ToString(), builder);
                builder.Append(':');
                SerializeValue(obj[key], builder);
                first = false;
            }
            builder.Append('}');
        }

        static void SerializeArray(IList array, StringBuilder builder)
        {
            bool first = true;
            builder.Append('[');
            foreach (object item in array)
            {
                if (!first)
                    builder.Append(',');
                SerializeValue(item, builder);
                first = false;
            }
            builder.Append(']');
        }

        // As MiniJSON: printable ASCII is written as is, everything else as an escape.
        static void SerializeString(string str, StringBuilder builder)
        {
            builder.Append('\"');
            foreach (char c in str)
            {
                switch (c)
                {
                case '"': builder.Append("\\\""); break;
                case '\\': builder.Append("\\\\"); break;
                case '\b': builder.Append("\\b"); break;
                case '\f': builder.Append("\\f"); break;
                case '\n': builder.Append("\\n"); break;
                case '\r': builder.Append("\\r"); break;
                case '\t': builder.Append("\\t"); break;
                default:
                    if (c >= 32 && c <= 126)
                        builder.Append(c);
                    else
                        builder.Append("\\u").Append(((int)c).ToString("x4"));
                    break;
                }
            }
            builder.Append('\"');
        }

        // Numbers in the invariant culture; any other value (enums included) as its ToString() text.
        static void SerializeOther(object value, StringBuilder builder)
        {
            if (value is float)
                builder.Append(((float)value).ToString("R", CultureInfo.InvariantCulture));
            else if (value is int || value is uint || value is long || value is sbyte
                     || value is byte || value is short || value is ushort || value is ulong)
                builder.Append(Convert.ToString(value, CultureInfo.InvariantCulture));
            else if (value is double || value is decimal)
                builder.Append(Convert.ToDouble(value).ToString("R", CultureInfo.InvariantCulture));
            else
                SerializeString(value.ToString(), builder);
        }
    }
}
