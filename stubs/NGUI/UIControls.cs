// Stand-in for NGUI 2's controls (UIInput, UICheckbox, UISlider, UIPopupList).
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Text field. Headless typing goes through the stand-in extras Type(chars) (sends OnInputChanged)
/// and Submit() (sends functionName, "OnSubmit" by default, with the text to eventReceiver).
/// </summary>
public class UIInput : MonoBehaviour
{
    public static UIInput current;

    public UILabel label;
    public int maxChars = 0;
    public GameObject eventReceiver;
    public string functionName = "OnSubmit";

    string mText = "";
    bool mSelected = false;
    // Whether the text shown was typed, not set by the game (its default, which typing replaces).
    bool mTyped = false;

    public string text
    {
        get { return mText; }
        set
        {
            mText = value ?? "";
            mTyped = false;
            if (label != null) label.text = mText;
        }
    }

    public bool selected
    {
        get { return mSelected; }
        set { if (UICamera.selectedObject == gameObject && !value) UICamera.selectedObject = null; mSelected = value; }
    }

    // Selected, the label shows the input's own text (whatever else was written to the label).
    void OnSelect(bool isSelected)
    {
        mSelected = isSelected;
        if (isSelected && label != null) label.text = mText;
    }

    /// <summary>
    /// Stand-in extra: types chars at the end of the text (up to maxChars), then sends OnInputChanged(this) on the object.
    /// Text that the game set and nobody typed into is the input's default: typing replaces it.
    /// </summary>
    public void Type(string chars)
    {
        if (!enabled || !NGUITools.GetActive(gameObject) || string.IsNullOrEmpty(chars)) return;
        string before = mText;
        string s = mTyped ? mText : "";
        foreach (char c in chars)
        {
            if (c == '\b') { if (s.Length > 0) s = s.Substring(0, s.Length - 1); }
            else if (c >= ' ' && (maxChars <= 0 || s.Length < maxChars)) s += c;
        }
        text = s;
        mTyped = true;
        if (mText != before) SendMessage("OnInputChanged", this, SendMessageOptions.DontRequireReceiver);
    }

    /// <summary>Stand-in extra: the Return key. Sends functionName(text) to eventReceiver (this object when unset) and deselects.</summary>
    public void Submit()
    {
        if (!enabled || !NGUITools.GetActive(gameObject)) return;
        current = this;
        if (eventReceiver == null) eventReceiver = gameObject;
        if (!string.IsNullOrEmpty(functionName)) eventReceiver.SendMessage(functionName, mText, SendMessageOptions.DontRequireReceiver);
        current = null;
        selected = false;
    }
}

/// <summary>Checkbox; with radioButtonRoot set it is one of a group where only one is checked.</summary>
public class UICheckbox : MonoBehaviour
{
    public static UICheckbox current;

    public UISprite checkSprite;
    public bool startsChecked = true;
    public Transform radioButtonRoot;
    public bool optionCanBeNone = false;
    public GameObject eventReceiver;
    public string functionName = "OnActivate";

    bool mChecked = true;
    bool mStarted = false;

    public bool isChecked
    {
        get { return mChecked; }
        set { if (radioButtonRoot == null || value || optionCanBeNone || !mStarted) Set(value); }
    }

    void Awake()
    {
        if (checkSprite != null) checkSprite.alpha = startsChecked ? 1f : 0f;
    }

    void Start()
    {
        if (eventReceiver == null) eventReceiver = gameObject;
        mChecked = !startsChecked;
        mStarted = true;
        Set(startsChecked);
    }

    void OnClick()
    {
        if (enabled) isChecked = !isChecked;
    }

    void Set(bool state)
    {
        if (!mStarted)
        {
            mChecked = state;
            startsChecked = state;
            if (checkSprite != null) checkSprite.alpha = state ? 1f : 0f;
        }
        else if (mChecked != state)
        {
            if (radioButtonRoot != null && state)
            {
                UICheckbox[] cbs = radioButtonRoot.GetComponentsInChildren<UICheckbox>(true);
                for (int i = 0; i < cbs.Length; ++i)
                {
                    UICheckbox cb = cbs[i];
                    if (cb != this && cb.radioButtonRoot == radioButtonRoot) cb.Set(false);
                }
            }
            mChecked = state;
            if (checkSprite != null) TweenAlpha.Begin(checkSprite.gameObject, 0.15f, mChecked ? 1f : 0f);
            current = this;
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                eventReceiver.SendMessage(functionName, mChecked, SendMessageOptions.DontRequireReceiver);
            current = null;
        }
    }
}

/// <summary>Progress bar / slider: the foreground is scaled by the value; changes send functionName(value) to eventReceiver.</summary>
public class UISlider : MonoBehaviour
{
    public enum Direction { Horizontal, Vertical }

    public static UISlider current;

    public Transform foreground;
    public Direction direction = Direction.Horizontal;
    public GameObject eventReceiver;
    public string functionName = "OnSliderChange";
    public int numberOfSteps = 0;
    public Vector2 fullSize = Vector2.zero;

    [SerializeField] float rawValue = 1f;
    bool mInitDone = false;

    public float sliderValue
    {
        get
        {
            float val = rawValue;
            if (numberOfSteps > 1) val = Mathf.Round(val * (numberOfSteps - 1)) / (numberOfSteps - 1);
            return val;
        }
        set { Set(value, false); }
    }

    void Start()
    {
        Init();
        Set(rawValue, true);
    }

    void Init()
    {
        if (mInitDone) return;
        mInitDone = true;
        if (foreground != null && fullSize == Vector2.zero) fullSize = foreground.localScale;
    }

    void Set(float input, bool force)
    {
        Init();
        float val = Mathf.Clamp01(input);
        if (val < 0.001f) val = 0f;
        float prevStep = sliderValue;
        rawValue = val;
        float nextStep = sliderValue;
        if (force || prevStep != nextStep)
        {
            if (foreground != null)
            {
                Vector3 scale = new Vector3(fullSize.x, fullSize.y, foreground.localScale.z);
                if (direction == Direction.Horizontal) scale.x *= nextStep;
                else scale.y *= nextStep;
                foreground.localScale = scale;
            }
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
            {
                current = this;
                eventReceiver.SendMessage(functionName, nextStep, SendMessageOptions.DontRequireReceiver);
                current = null;
            }
        }
    }
}

/// <summary>Drop-down list: items and the selected one; a change sets textLabel and sends functionName(selection) to eventReceiver.</summary>
public class UIPopupList : MonoBehaviour
{
    public static UIPopupList current;

    public UILabel textLabel;
    public List<string> items = new List<string>();
    public bool isLocalized = false;
    public GameObject eventReceiver;
    public string functionName = "OnSelectionChange";

    [SerializeField] string mSelectedItem;

    public string selection
    {
        get { return mSelectedItem; }
        set
        {
            if (mSelectedItem == value) return;
            mSelectedItem = value;
            if (textLabel != null) textLabel.text = isLocalized ? Localization.instance.Get(value) : value;
            current = this;
            if (eventReceiver != null && !string.IsNullOrEmpty(functionName))
                eventReceiver.SendMessage(functionName, mSelectedItem, SendMessageOptions.DontRequireReceiver);
            current = null;
        }
    }

    void Start()
    {
        if (string.IsNullOrEmpty(mSelectedItem))
        {
            if (items.Count > 0) selection = items[0];
        }
        else
        {
            string s = mSelectedItem;
            mSelectedItem = null;
            selection = s;
        }
    }
}
