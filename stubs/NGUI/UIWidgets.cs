// Stand-in for NGUI 2's widgets (UIWidget, UILabel, UISprite, UISlicedSprite, UITexture, UIPanel): they keep their state, nothing is drawn.
using System.Collections.Generic;
using System.Text;
using UnityEngine;

/// <summary>Base of everything drawn by NGUI: colour, depth and pivot. Its size is the transform's scale times relativeSize.</summary>
public abstract class UIWidget : MonoBehaviour
{
    public enum Pivot { TopLeft, Top, TopRight, Left, Center, Right, BottomLeft, Bottom, BottomRight }

    [SerializeField] Color mColor = Color.white;
    [SerializeField] Pivot mPivot = Pivot.Center;
    [SerializeField] int mDepth = 0;

    public Color color { get { return mColor; } set { mColor = value; } }

    public float alpha
    {
        get { return mColor.a; }
        set { Color c = mColor; c.a = value; mColor = c; }
    }

    public int depth { get { return mDepth; } set { mDepth = value; } }

    public Pivot pivot { get { return mPivot; } set { mPivot = value; } }

    /// <summary>Sent after a reparent, for NGUI to find the widget's panel again; nothing is drawn here, so it has nothing to do.</summary>
    public void CheckParent() { }

    /// <summary>Where the pivot sits in the widget's rectangle (0..1, y up).</summary>
    public Vector2 pivotOffset
    {
        get
        {
            float x = (mPivot == Pivot.TopLeft || mPivot == Pivot.Left || mPivot == Pivot.BottomLeft) ? 0f :
                (mPivot == Pivot.TopRight || mPivot == Pivot.Right || mPivot == Pivot.BottomRight) ? 1f : 0.5f;
            float y = (mPivot == Pivot.TopLeft || mPivot == Pivot.Top || mPivot == Pivot.TopRight) ? 1f :
                (mPivot == Pivot.BottomLeft || mPivot == Pivot.Bottom || mPivot == Pivot.BottomRight) ? 0f : 0.5f;
            return new Vector2(x, y);
        }
    }

    /// <summary>Size in local units before the transform's scale (1x1 for sprites and textures).</summary>
    public virtual Vector2 relativeSize { get { return new Vector2(1f, 1f); } }
}

/// <summary>Text widget. Headless text metrics: every character is half the font size wide, lines are one font size high; the font size is the transform's scale.</summary>
public class UILabel : UIWidget
{
    const float CharWidth = 0.5f;

    [SerializeField] string mText = "";
    public int lineWidth = 0;
    public int maxLineCount = 0;
    public bool multiLine = true;

    public string text
    {
        get { return mText; }
        set { mText = value ?? ""; }
    }

    /// <summary>The text as printed: wrapped at lineWidth, cut at maxLineCount.</summary>
    public string processedText { get { return string.Join("\n", Wrap().ToArray()); } }

    /// <summary>Printed size in font-size units: (widest line, number of lines).</summary>
    public override Vector2 relativeSize
    {
        get
        {
            if (string.IsNullOrEmpty(mText)) return new Vector2(1f, 1f);
            List<string> lines = Wrap();
            int widest = 0;
            foreach (string l in lines) widest = Mathf.Max(widest, StripSymbols(l).Length);
            return new Vector2(Mathf.Max(1f, widest * CharWidth), Mathf.Max(1, lines.Count));
        }
    }

    List<string> Wrap()
    {
        List<string> lines = new List<string>();
        float scale = Mathf.Abs(transform.localScale.x);
        int maxChars = (lineWidth > 0 && scale > 0f) ? Mathf.Max(1, Mathf.FloorToInt(lineWidth / (scale * CharWidth))) : int.MaxValue;
        string[] paragraphs = multiLine ? mText.Replace("\\n", "\n").Split('\n') : new string[] { mText.Replace("\n", " ") };
        foreach (string para in paragraphs)
        {
            StringBuilder line = new StringBuilder();
            foreach (string word in para.Split(' '))
            {
                if (line.Length > 0 && StripSymbols(line.ToString()).Length + 1 + StripSymbols(word).Length > maxChars)
                {
                    if (!multiLine) break;
                    lines.Add(line.ToString());
                    line.Length = 0;
                }
                if (line.Length > 0) line.Append(' ');
                line.Append(word);
            }
            lines.Add(line.ToString());
        }
        if (maxLineCount > 0 && lines.Count > maxLineCount) lines.RemoveRange(maxLineCount, lines.Count - maxLineCount);
        return lines;
    }

    // Drops NGUI colour codes ([rrggbb] and [-]) that take no room when printed.
    static string StripSymbols(string s)
    {
        StringBuilder sb = new StringBuilder();
        for (int i = 0; i < s.Length; ++i)
        {
            if (s[i] == '[')
            {
                if (i + 2 < s.Length && s[i + 1] == '-' && s[i + 2] == ']') { i += 2; continue; }
                if (i + 7 < s.Length && s[i + 7] == ']') { i += 7; continue; }
            }
            sb.Append(s[i]);
        }
        return sb.ToString();
    }
}

/// <summary>Sprite from an atlas, by name.</summary>
public class UISprite : UIWidget
{
    public enum Type { Simple, Sliced, Tiled, Filled }

    [SerializeField] string mSpriteName = "";
    [SerializeField] Type mType = Type.Simple;

    public string spriteName { get { return mSpriteName; } set { mSpriteName = value; } }

    public virtual Type type { get { return mType; } set { mType = value; } }
}

/// <summary>Nine-sliced sprite.</summary>
public class UISlicedSprite : UISprite
{
    public override Type type { get { return Type.Sliced; } }
}

/// <summary>Widget showing a whole texture.</summary>
public class UITexture : UIWidget
{
    [SerializeField] Texture mTexture;

    public Texture mainTexture { get { return mTexture; } set { mTexture = value; } }
}

/// <summary>Groups widgets into draw calls. Headless: a disabled panel's widgets are not drawn, so they take no touches (see UICamera.CanReceive).</summary>
public class UIPanel : MonoBehaviour
{
}
