// Stand-in for NGUI 2's Localization: "key = value" text assets per language; Get returns the key when there is no text.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Language tables. A language is a TextAsset named after it, taken from languages or from
/// Resources.Load(name); each line "key = value" ("\n" in a value is a line break, "//" starts a
/// comment line).
/// </summary>
public class Localization : MonoBehaviour
{
    static Localization mInst;

    public string startingLanguage = "English";
    public TextAsset[] languages;

    Dictionary<string, string> mDictionary = new Dictionary<string, string>();
    string mLanguage;

    /// <summary>The one Localization: the scene's, else a new "_Localization" object kept across levels.</summary>
    public static Localization instance
    {
        get
        {
            if (mInst == null)
            {
                Object[] found = Object.FindObjectsOfType(typeof(Localization));
                if (found.Length > 0) mInst = found[0] as Localization;
                if (mInst == null)
                {
                    GameObject go = new GameObject("_Localization");
                    Object.DontDestroyOnLoad(go);
                    mInst = go.AddComponent<Localization>();
                }
            }
            return mInst;
        }
    }

    /// <summary>Name of the loaded language; setting it loads that language's text.</summary>
    public string currentLanguage
    {
        get { return string.IsNullOrEmpty(mLanguage) ? startingLanguage : mLanguage; }
        set
        {
            if (mLanguage == value) return;
            startingLanguage = value;
            mLanguage = value;
            mDictionary.Clear();
            if (string.IsNullOrEmpty(value)) return;
            TextAsset asset = null;
            if (languages != null)
                foreach (TextAsset a in languages)
                    if (a != null && a.name == value) { asset = a; break; }
            if (asset == null) asset = Resources.Load(value, typeof(TextAsset)) as TextAsset;
            if (asset != null) Load(asset.text);
        }
    }

    void Awake()
    {
        if (mInst == null)
        {
            mInst = this;
            DontDestroyOnLoad(gameObject);
        }
        else if (mInst != this) Destroy(gameObject);
    }

    void Start()
    {
        if (mInst == this && string.IsNullOrEmpty(mLanguage) && !string.IsNullOrEmpty(startingLanguage)) currentLanguage = startingLanguage;
    }

    void OnDestroy()
    {
        if (mInst == this) mInst = null;
    }

    void Load(string text)
    {
        foreach (string raw in text.Split('\n'))
        {
            string line = raw.Trim();
            if (line.Length == 0 || line.StartsWith("//")) continue;
            int eq = line.IndexOf('=');
            if (eq < 0) continue;
            string key = line.Substring(0, eq).Trim();
            string val = line.Substring(eq + 1).Trim().Replace("\\n", "\n");
            mDictionary[key] = val;
        }
    }

    /// <summary>The text for key in the current language, or key itself.</summary>
    public string Get(string key)
    {
        if (key == null) return null;
        if (mDictionary.Count == 0 && string.IsNullOrEmpty(mLanguage) && !string.IsNullOrEmpty(startingLanguage)) currentLanguage = startingLanguage;
        string val;
        return mDictionary.TryGetValue(key, out val) ? val : key;
    }
}
