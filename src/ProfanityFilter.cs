/*
 * Replaces listed words in text for the current language, matching through digit and symbol
 * look-alikes, accented letters and punctuation placed between letters. Awake registers the single
 * static instance and builds the accent table. FilterText forwards to that instance, which
 * resolves the language's filter list once. For each filter it then repeatedly calls IndexOf,
 * which checks each character with CharMatch, on a lowercased copy of the text. Each hit is
 * checked against the filter's position flags and, unless allowed, is cut out of both strings and
 * replaced. Awake must run before FilterText, because both the instance and the accent table are
 * set there.
 */
using System;
using System.Collections.Generic;
using UnityEngine;

[ExecuteInEditMode]
public class ProfanityFilter : MonoBehaviour
{
    [Serializable]
    public class LanguageFilter
    {
        /// <summary>
        /// Compared by exact string equality against currentLanguage of the Localization component.
        /// </summary>
        public string Language;
        public List<Filter> Filters;
        public TextAsset LoadEditorWordList;
    }

    public List<LanguageFilter> FiltersForLanguages;

    /// <summary>
    /// Resolved list for the current language. It stays null until a matching LanguageFilter is
    /// found, and while null the text is returned unchanged.
    /// </summary>
    private List<Filter> Filters;

    [Serializable]
    public class Filter
    {
        public string BaseWord;
        /// <summary>
        /// Bit mask of FilterType values. A value of 0 means every match attached to other letters
        /// is still replaced.
        /// </summary>
        [EnumMaskAttr(typeof(FilterType))]
        public int Type;
        public string ReplacementWord;
    }

    /// <summary>
    /// Flag values combined in Filter.Type. They let a match that is joined to other letters
    /// survive, depending on where it sits in that word.
    /// </summary>
    public enum FilterType
    {
        ALLOWATSTART = 1,
        ALLOWATEND = 2,
        ALLOWINMIDDLE = 4
    }

    public static ProfanityFilter instance;
    private Dictionary<char, char> accentedChars;

    // Use this for initialization
    void Awake()
    {
        instance = this;

        // Each character of key maps to the character at the same index of value, so both strings
        // must stay the same length.
        string key = "àèìòùäëïöüâêîôûáéíóúðýãñõšžçåø";
        string value = "aeiouaeiouaeiouaeioudyanoszcao";
        accentedChars = new Dictionary<char, char>();
        for (int i = 0; i < key.Length; i++)
        {
            accentedChars[key[i]] = value[i];
        }
    }

    void ResolveFilters()
    {
        // The first successful lookup is kept for the life of the component, so a later language
        // change does not reload it. A failed lookup is retried on the next call.
        if (Filters != null)
            return;

        string lang = GameObject.Find("Localization").GetComponent<Localization>().currentLanguage;
        var LangFilter = FiltersForLanguages.Find(l => l.Language == lang);
        if (LangFilter != null)
        {
            Filters = LangFilter.Filters;
        }
    }

    public static string FilterText(string inputString)
    {
        return instance.FilterTextInternal(inputString);
    }

    public string FilterTextInternal(string inputString)
    {
        if (string.IsNullOrEmpty(inputString))
            return inputString;

        ResolveFilters();

        if (Filters == null)
            return inputString;

        // Matching runs on a lowercased copy. Replacements are applied to both strings at the same
        // index so positions in the two stay aligned.
        string MatchString = inputString.ToLower();

        foreach (Filter FilterWord in Filters)
        {
            int lastCharMatchResult = -1;
            // Starting at -1 makes the first ++i search from 0. After each match or skip, the
            // search resumes one past the match start.
            int i = -1;

            // Loop through each char in the string
            while (++i < MatchString.Length && (i = IndexOf(MatchString, FilterWord.BaseWord, i, out lastCharMatchResult)) != -1)
            {
                // Check if the preceding and succeeding characters interfere with what we found
                bool NoWordCharBefore = ((i == 0) || !IsWordChar(MatchString[i - 1]));
                // Example with Type 2 (ALLOWATEND) and BaseWord "ab": in "xab" there is a letter
                // before and none after, so NoWordCharBefore is false and NoWordCharAfter is true,
                // and the match is skipped. In "abx" the match is replaced. In "ab" alone it is
                // always replaced.
                bool NoWordCharAfter = ((lastCharMatchResult + 1 >= MatchString.Length) || !IsWordChar(MatchString[lastCharMatchResult + 1]));

                // A standalone word is always replaced; a word attached to other letters may be allowed
                if (!(NoWordCharBefore && NoWordCharAfter))
                {
                    // Skip this match if it is allowed at the start of a word and it is at the start of a word
                    if ((FilterWord.Type & (int)FilterType.ALLOWATSTART) != 0 && NoWordCharBefore)
                        continue;

                    // Skip this match if it is allowed at the end of a word and it is at the end of a word
                    if ((FilterWord.Type & (int)FilterType.ALLOWATEND) != 0 && NoWordCharAfter)
                        continue;

                    // Skip this match if it is allowed in the middle of a word and it is in the middle of a word
                    if ((FilterWord.Type & (int)FilterType.ALLOWINMIDDLE) != 0 &&
                        !NoWordCharAfter && !NoWordCharBefore)
                        continue;
                }

                // Remove our matched string and replace it
                inputString = inputString.Remove(i, 1 + lastCharMatchResult - i).Insert(i, FilterWord.ReplacementWord);
                // Removing 1 + lastCharMatchResult - i characters covers the whole match,
                // including punctuation skipped inside it. For example, a match from 3 to 6
                // removes 4 characters.
                MatchString = MatchString.Remove(i, 1 + lastCharMatchResult - i).Insert(i, FilterWord.ReplacementWord);
            }
        }

        return inputString;
    }

    char GetBaseChar(char inChar)
    {
        // Lowercases the character and maps look-alikes onto letters, such as '4' to 'a' and '$'
        // to 's'. Other characters pass through lowercased.
        inChar = char.ToLower(inChar);

        switch (inChar)
        {
        case '1': case '!': case '|':
            inChar = 'i';
            break;

        case '4':
            inChar = 'a';
            break;

        case '+': case '7':
            inChar = 't';
            break;

        case '5': case '$':
            inChar = 's';
            break;

        case '3':
            inChar = 'e';
            break;

        case '0':
            inChar = 'o';
            break;
        }

        return inChar;
    }

    bool IsWordChar(char inChar)
    {
        // Only letters count, so a digit or symbol next to a match still leaves it standalone.
        return (char.IsLetter(inChar));
    }

    static bool IsIgnoredChar(char c)
    {
        // These are the separators IndexOf may step over between matched letters.
        return c == ',' || c == '.' || c == '_' || char.IsWhiteSpace(c);
    }

    // A unique IndexOf that ignores whitespace and puctuation.
    int IndexOf(string str, string substr, int startIndex, out int lastChar)
    {
        // Returns the start of the first match at or after startIndex, with lastChar set to its
        // final matched character, or -1. Example for substr "ab" in "a.b": the scan starts at 0,
        // 'a' matches, the '.' is stepped over, and 'b' matches, giving 0 with lastChar 2.
        lastChar = -1;
        bool ignoreIgnores = false;

        for (int indexStart = startIndex; indexStart < str.Length; indexStart++)
        {
            // skip whitespace, don't check them
            if (char.IsWhiteSpace(str[indexStart]))
                continue;

            // if the previous character was not punctuation or whitespace, then don't ignore any
            if (indexStart > 0 && !IsIgnoredChar(str[indexStart-1]))
            {
                // Separators are skipped only when the candidate start follows a separator or is
                // the string start. In "xa.b" the start at 1 follows 'x', so the '.' is not
                // skipped and "ab" is not found.
                ignoreIgnores = true;
            }
            else
            {
                ignoreIgnores = false;
            }

            int temp = indexStart;
            int i;

            for (i = 0; i < substr.Length && temp < str.Length; i++)
            {
                if (!CharMatch(substr[i], str[temp]))
                    break;

                // Records the last position that actually matched, so trailing separators fall
                // outside the replaced range.
                lastChar = temp;

                do
                {
                    temp++;
                } while (!ignoreIgnores && temp < str.Length && IsIgnoredChar(str[temp]));
            }

            // if we found all of the characters in the substring, then we found it!
            if (i == substr.Length)
            {
                return indexStart;
            }
        }

        return -1;
    }

    bool CharMatch(char baseChar, char hostileChar)
    {
        // baseChar comes from the filter word and hostileChar from the text. A match is exact
        // equality, equality after accent folding, or one of the look-alike cases below.
        if (baseChar == hostileChar)
            return true;

        // Change accented characters to their simple forms
        char svar = ' ';
        if (accentedChars.ContainsKey(hostileChar))
        {
            svar = accentedChars[hostileChar];
        }
        if (svar == baseChar)
            return true;

        // Substitutions go one way, from text character to filter letter. A '4' in the text
        // matches an 'a' in a filter, but an 'a' in the text does not match a '4'.
        switch (baseChar)
        {
            case 's':
                return ((hostileChar == '5') || (hostileChar == '$') ||(svar == 's'));

            case 'i':
                // 'i' and 'l' also match each other, besides '1', '|' and '!'.
                return ((hostileChar == '1') || (hostileChar == 'l') || (hostileChar == '|') || (hostileChar == '!'));

            case 'l':
                return ((hostileChar == '1') || (hostileChar == 'i') || (hostileChar == '|') || (hostileChar == '!'));

            case 'e':
                return ((hostileChar == '3'));

            case 'a':
                return ((hostileChar == '4'));

            case 'o':
                return ((hostileChar == '0'));

            case 't':
                return ((hostileChar == '7') || (hostileChar == '+'));
        }

        return false;
    }
}
