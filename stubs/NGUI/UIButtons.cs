// Stand-in for NGUI 2's button scripts (UIButtonColor, UIButton, UIButtonScale, UIButtonOffset, UIButtonMessage, UIForwardEvents, UIEventListener).
using UnityEngine;

/// <summary>Tweens the target widget's colour while pressed.</summary>
public class UIButtonColor : MonoBehaviour
{
    public GameObject tweenTarget;
    /// <summary>
    /// Only a pressed colour exists here. NGUI's UIButtonColor also has a hover colour that it
    /// tweens to on OnHover, and this stub never handles hover.
    /// </summary>
    public Color pressed = new Color(0.5f, 0.5f, 0.5f, 1f);
    public float duration = 0.2f;

    protected Color mColor = Color.white;
    protected bool mStarted = false;

    /// <summary>Colour when neither pressed nor disabled.</summary>
    public Color defaultColor
    {
        get { Start(); return mColor; }
        set { Start(); mColor = value; }
    }

    void Start()
    {
        if (!mStarted) { mStarted = true; Init(); }
    }

    protected virtual void OnEnable() { }

    void OnDisable()
    {
        if (mStarted && tweenTarget != null)
        {
            TweenColor tc = tweenTarget.GetComponent<TweenColor>();
            if (tc != null) { tc.color = mColor; tc.enabled = false; }
        }
    }

    protected void Init()
    {
        if (tweenTarget == null) tweenTarget = gameObject;
        // Only a UIWidget's colour becomes the default here. NGUI's UIButtonColor falls back to
        // the colour of a renderer's material or of a light on the target.
        UIWidget widget = tweenTarget.GetComponent<UIWidget>();
        if (widget != null) mColor = widget.color;
        OnEnable();
    }

    protected virtual void OnPress(bool isPressed)
    {
        if (!enabled) return;
        Start();
        TweenColor.Begin(tweenTarget, duration, isPressed ? pressed : mColor);
    }
}

/// <summary>A button: isEnabled switches its collider (so it takes no touches) and its colour.</summary>
public class UIButton : UIButtonColor
{
    public Color disabledColor = new Color(0.5f, 0.5f, 0.5f, 1f);

    public bool isEnabled
    {
        get { Collider col = collider; return col != null && col.enabled; }
        set
        {
            Collider col = collider;
            if (col == null) return;
            if (col.enabled != value)
            {
                col.enabled = value;
                UpdateColor(value, false);
            }
        }
    }

    protected override void OnEnable()
    {
        if (!isEnabled) UpdateColor(false, true);
    }

    protected override void OnPress(bool isPressed)
    {
        if (isEnabled) base.OnPress(isPressed);
    }

    public void UpdateColor(bool shouldBeEnabled, bool immediate)
    {
        if (!mStarted) { mStarted = true; Init(); }
        if (tweenTarget == null) return;
        Color c = shouldBeEnabled ? defaultColor : disabledColor;
        TweenColor tc = TweenColor.Begin(tweenTarget, 0.15f, c);
        if (immediate) { tc.color = c; tc.enabled = false; }
    }
}

/// <summary>Scales the target while pressed.</summary>
public class UIButtonScale : MonoBehaviour
{
    public Transform tweenTarget;
    /// <summary>
    /// There is no hover scale and no OnHover handling here. NGUI's UIButtonScale also scales the
    /// target on hover.
    /// </summary>
    public Vector3 pressed = new Vector3(1.05f, 1.05f, 1.05f);
    public float duration = 0.2f;

    Vector3 mScale;
    bool mStarted = false;

    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        if (tweenTarget == null) tweenTarget = transform;
        mScale = tweenTarget.localScale;
    }

    void OnDisable()
    {
        if (mStarted && tweenTarget != null)
        {
            TweenScale tc = tweenTarget.GetComponent<TweenScale>();
            if (tc != null) { tc.scale = mScale; tc.enabled = false; }
        }
    }

    void OnPress(bool isPressed)
    {
        if (!enabled) return;
        Start();
        TweenScale.Begin(tweenTarget.gameObject, duration, isPressed ? Vector3.Scale(mScale, pressed) : mScale).method = UITweener.Method.EaseInOut;
    }
}

/// <summary>Offsets the target while pressed.</summary>
public class UIButtonOffset : MonoBehaviour
{
    public Transform tweenTarget;
    /// <summary>
    /// As with the scale, there is no hover offset here. NGUI's UIButtonOffset also moves the
    /// target on hover.
    /// </summary>
    public Vector3 pressed = new Vector3(2f, -2f, 0f);
    public float duration = 0.2f;

    Vector3 mPos;
    bool mStarted = false;

    void Start()
    {
        if (mStarted) return;
        mStarted = true;
        if (tweenTarget == null) tweenTarget = transform;
        mPos = tweenTarget.localPosition;
    }

    void OnDisable()
    {
        if (mStarted && tweenTarget != null)
        {
            TweenPosition tc = tweenTarget.GetComponent<TweenPosition>();
            if (tc != null) { tc.position = mPos; tc.enabled = false; }
        }
    }

    void OnPress(bool isPressed)
    {
        if (!enabled) return;
        Start();
        TweenPosition.Begin(tweenTarget.gameObject, duration, isPressed ? mPos + pressed : mPos).method = UITweener.Method.EaseInOut;
    }
}

/// <summary>On its trigger, sends target.SendMessage(functionName, this gameObject).</summary>
public class UIButtonMessage : MonoBehaviour
{
    public enum Trigger { OnClick, OnMouseOver, OnMouseOut, OnPress, OnRelease, OnDoubleClick }

    public GameObject target;
    public string functionName;
    public Trigger trigger = Trigger.OnClick;
    public bool includeChildren = false;

    void OnPress(bool isPressed)
    {
        // OnMouseOver, OnMouseOut and OnDoubleClick never send anything here, because this stub
        // has no OnHover or OnDoubleClick handler. NGUI's UIButtonMessage sends for those
        // triggers.
        if (enabled && ((isPressed && trigger == Trigger.OnPress) || (!isPressed && trigger == Trigger.OnRelease))) Send();
    }

    void OnClick()
    {
        if (enabled && trigger == Trigger.OnClick) Send();
    }

    void Send()
    {
        if (string.IsNullOrEmpty(functionName)) return;
        if (target == null) target = gameObject;
        if (includeChildren)
        {
            Transform[] transforms = target.GetComponentsInChildren<Transform>();
            for (int i = 0; i < transforms.Length; ++i)
                transforms[i].gameObject.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
        }
        else target.SendMessage(functionName, gameObject, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Re-sends the chosen UI events to target.</summary>
public class UIForwardEvents : MonoBehaviour
{
    public GameObject target;
    public bool onPress = false;
    public bool onClick = false;
    public bool onSelect = false;
    public bool onDrag = false;
    public bool onScroll = false;
    public bool onSubmit = false;

    void OnPress(bool pressed)
    {
        if (onPress && target != null) target.SendMessage("OnPress", pressed, SendMessageOptions.DontRequireReceiver);
    }

    void OnClick()
    {
        if (onClick && target != null) target.SendMessage("OnClick", SendMessageOptions.DontRequireReceiver);
    }

    void OnSelect(bool selected)
    {
        if (onSelect && target != null) target.SendMessage("OnSelect", selected, SendMessageOptions.DontRequireReceiver);
    }

    void OnDrag(Vector2 delta)
    {
        if (onDrag && target != null) target.SendMessage("OnDrag", delta, SendMessageOptions.DontRequireReceiver);
    }

    void OnScroll(float delta)
    {
        if (onScroll && target != null) target.SendMessage("OnScroll", delta, SendMessageOptions.DontRequireReceiver);
    }

    void OnSubmit(string text)
    {
        if (onSubmit && target != null) target.SendMessage("OnSubmit", text, SendMessageOptions.DontRequireReceiver);
    }
}

/// <summary>Turns the UI events of its object into delegates.</summary>
public class UIEventListener : MonoBehaviour
{
    public delegate void VoidDelegate(GameObject go);
    public delegate void BoolDelegate(GameObject go, bool state);

    /// <summary>
    /// Only click, press and select delegates exist here. NGUI's UIEventListener also has delegates
    /// such as onHover, onDrag, onDrop and onScroll.
    /// </summary>
    public object parameter;
    public VoidDelegate onClick;
    public BoolDelegate onPress;
    public BoolDelegate onSelect;

    void OnClick() { if (onClick != null) onClick(gameObject); }
    void OnPress(bool isPressed) { if (onPress != null) onPress(gameObject, isPressed); }
    void OnSelect(bool selected) { if (onSelect != null) onSelect(gameObject, selected); }

    /// <summary>The listener on go, added when missing.</summary>
    public static UIEventListener Get(GameObject go)
    {
        UIEventListener listener = go.GetComponent<UIEventListener>();
        if (listener == null) listener = go.AddComponent<UIEventListener>();
        return listener;
    }
}
