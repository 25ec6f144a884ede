// Stand-in for the SimpleJSON library (outside code not available here): only the members the
// scripts call, with the parsing handed on to System.Text.Json.
using System.Text.Json;

namespace SimpleJSON
{
    public class JSONNode
    {
        readonly JsonElement element;

        JSONNode(JsonElement element)
        {
            this.element = element;
        }

        public static JSONNode Parse(string text)
        {
            using (JsonDocument document = JsonDocument.Parse(text))
                return new JSONNode(document.RootElement.Clone());
        }

        /// <summary>A missing member gives an empty node whose Value is "".</summary>
        public JSONNode this[string name]
        {
            get
            {
                JsonElement child;
                if (element.ValueKind == JsonValueKind.Object && element.TryGetProperty(name, out child))
                    return new JSONNode(child);
                return new JSONNode(default(JsonElement));
            }
        }

        public JSONNode this[int index]
        {
            get { return new JSONNode(element[index]); }
        }

        public int Count
        {
            get { return element.ValueKind == JsonValueKind.Array ? element.GetArrayLength() : 0; }
        }

        public string Value
        {
            get
            {
                switch (element.ValueKind)
                {
                    case JsonValueKind.String: return element.GetString();
                    case JsonValueKind.Undefined:
                    case JsonValueKind.Null: return "";
                    default: return element.GetRawText();
                }
            }
        }
    }
}
