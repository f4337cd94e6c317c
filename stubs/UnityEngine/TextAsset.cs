// Stand-in for Unity's engine (UnityEngine): TextAsset.
namespace UnityEngine
{
    public class TextAsset : Object
    {
        readonly string content;

        public TextAsset()
            : this(string.Empty)
        {
        }

        // As in later Unity versions: a text asset made from a string (for the scene builder).
        public TextAsset(string text)
        {
            content = text ?? string.Empty;
        }

        public string text
        {
            get { return content; }
        }
    }
}
