// Stand-in for NGUI 2's tweens (IgnoreTimeScale, UITweener, TweenPosition/Scale/Rotation/FOV/Alpha/Color), run over the frames of Engine.Frame.
using AnimationOrTween;
using UnityEngine;

/// <summary>
/// Base for scripts that keep running when the game's time is scaled. Headless, "real time" is the
/// unscaled frame time (each frame adds Time.deltaTime / Time.timeScale), so it follows Engine.Frame.
/// </summary>
public class IgnoreTimeScale : MonoBehaviour
{
    static float sClock;
    static float sLastTime = -1f;

    float mRt = 0f;
    float mTimeStart = 0f;
    float mTimeDelta = 0f;
    float mActual = 0f;
    bool mTimeStarted = false;

    /// <summary>Unscaled seconds, advanced by each frame's delta (seen as a change of Time.time).</summary>
    internal static float Clock
    {
        get
        {
            if (Time.time != sLastTime)
            {
                sLastTime = Time.time;
                // With Time.timeScale at 0, this clock stands still, so these scripts pause along
                // with the game. In NGUI, real time keeps running while time is scaled to zero.
                if (Time.timeScale > 0f) sClock += Time.deltaTime / Time.timeScale;
            }
            return sClock;
        }
    }

    public float realTimeDelta { get { return mTimeDelta; } }

    public float realTime { get { return mRt; } }

    protected virtual void OnEnable()
    {
        mTimeStarted = true;
        mTimeDelta = 0f;
        mTimeStart = Clock;
    }

    /// <summary>Real time passed since the last call (at most 1 s).</summary>
    protected float UpdateRealTimeDelta()
    {
        mRt = Clock;
        if (mTimeStarted)
        {
            float delta = mRt - mTimeStart;
            mActual += Mathf.Max(0f, delta);
            mTimeDelta = 0.001f * Mathf.Round(mActual * 1000f);
            mActual -= mTimeDelta;
            if (mTimeDelta > 1f) mTimeDelta = 1f;
            mTimeStart = mRt;
        }
        else
        {
            mTimeStarted = true;
            mTimeStart = mRt;
            mTimeDelta = 0f;
        }
        return mTimeDelta;
    }
}

/// <summary>Base of the tweens: a factor runs from 0 to 1 over duration and is sampled through method.</summary>
public abstract class UITweener : IgnoreTimeScale
{
    public enum Method { Linear, EaseIn, EaseOut, EaseInOut, BounceIn, BounceOut }
    public enum Style { Once, Loop, PingPong }

    public delegate void OnFinished(UITweener tween);

    public Method method = Method.Linear;
    public Style style = Style.Once;
    public bool ignoreTimeScale = true;
    public float delay = 0f;
    public float duration = 1f;
    public bool steeperCurves = false;
    public int tweenGroup = 0;
    public OnFinished onFinished;
    public GameObject eventReceiver;
    public string callWhenFinished;

    bool mStarted = false;
    float mStartTime = 0f;
    float mDuration = 0f;
    float mAmountPerDelta = 1000f;
    float mFactor = 0f;

    public float amountPerDelta
    {
        get
        {
            if (mDuration != duration)
            {
                mDuration = duration;
                mAmountPerDelta = Mathf.Abs((duration > 0f) ? 1f / duration : 1000f) * Mathf.Sign(mAmountPerDelta);
            }
            return mAmountPerDelta;
        }
    }

    public float tweenFactor { get { return mFactor; } set { mFactor = Mathf.Clamp01(value); } }

    public Direction direction { get { return mAmountPerDelta < 0f ? Direction.Reverse : Direction.Forward; } }

    void Start() { Update(); }

    void Update()
    {
        float delta = ignoreTimeScale ? UpdateRealTimeDelta() : Time.deltaTime;
        float time = ignoreTimeScale ? realTime : Time.time;

        if (!mStarted)
        {
            mStarted = true;
            mStartTime = time + delay;
        }
        if (time < mStartTime) return;

        mFactor += amountPerDelta * delta;

        if (style == Style.Loop)
        {
            if (mFactor > 1f) mFactor -= Mathf.Floor(mFactor);
        }
        else if (style == Style.PingPong)
        {
            if (mFactor > 1f)
            {
                mFactor = 1f - (mFactor - Mathf.Floor(mFactor));
                mAmountPerDelta = -mAmountPerDelta;
            }
            else if (mFactor < 0f)
            {
                mFactor = -mFactor;
                mFactor -= Mathf.Floor(mFactor);
                mAmountPerDelta = -mAmountPerDelta;
            }
        }

        if (style == Style.Once && (mFactor > 1f || mFactor < 0f))
        {
            mFactor = Mathf.Clamp01(mFactor);
            Sample(mFactor, true);

            if (onFinished != null) onFinished(this);
            if (eventReceiver != null && !string.IsNullOrEmpty(callWhenFinished))
                eventReceiver.SendMessage(callWhenFinished, this, SendMessageOptions.DontRequireReceiver);

            // Stays enabled when a callback started it again.
            if ((mFactor == 1f && mAmountPerDelta > 0f) || (mFactor == 0f && mAmountPerDelta < 0f)) enabled = false;
        }
        else Sample(mFactor, false);
    }

    /// <summary>Applies the tween at factor (0..1) through the easing method.</summary>
    public void Sample(float factor, bool isFinished)
    {
        float val = Mathf.Clamp01(factor);
        if (method == Method.EaseIn)
        {
            val = 1f - Mathf.Sin(0.5f * Mathf.PI * (1f - val));
            if (steeperCurves) val *= val;
        }
        else if (method == Method.EaseOut)
        {
            val = Mathf.Sin(0.5f * Mathf.PI * val);
            if (steeperCurves) { val = 1f - val; val = 1f - val * val; }
        }
        else if (method == Method.EaseInOut)
        {
            const float pi2 = Mathf.PI * 2f;
            val = val - Mathf.Sin(val * pi2) / pi2;
            if (steeperCurves)
            {
                val = val * 2f - 1f;
                float sign = Mathf.Sign(val);
                val = 1f - Mathf.Abs(val);
                val = 1f - val * val;
                val = sign * val * 0.5f + 0.5f;
            }
        }
        else if (method == Method.BounceIn) val = BounceLogic(val);
        else if (method == Method.BounceOut) val = 1f - BounceLogic(1f - val);
        OnUpdate(val, isFinished);
    }

    static float BounceLogic(float val)
    {
        if (val < 0.363636f) val = 7.5685f * val * val;
        else if (val < 0.727272f) val = 7.5625f * (val -= 0.545454f) * val + 0.75f;
        else if (val < 0.909090f) val = 7.5625f * (val -= 0.818181f) * val + 0.9375f;
        else val = 7.5625f * (val -= 0.9545454f) * val + 0.984375f;
        return val;
    }

    /// <summary>Plays forward (true) or backward (false) from where it is.</summary>
    public void Play(bool forward)
    {
        mAmountPerDelta = Mathf.Abs(amountPerDelta);
        if (!forward) mAmountPerDelta = -mAmountPerDelta;
        enabled = true;
        Update();
    }

    /// <summary>Back to the start of the current direction.</summary>
    public void Reset()
    {
        mStarted = false;
        mFactor = (mAmountPerDelta < 0f) ? 1f : 0f;
        Sample(mFactor, false);
    }

    /// <summary>Reverses the direction.</summary>
    public void Toggle()
    {
        if (mFactor > 0f) mAmountPerDelta = -amountPerDelta;
        else mAmountPerDelta = Mathf.Abs(amountPerDelta);
        enabled = true;
    }

    protected abstract void OnUpdate(float factor, bool isFinished);

    /// <summary>Adds (or reuses) a T on go and starts it forward from the beginning.</summary>
    public static T Begin<T>(GameObject go, float duration) where T : UITweener
    {
        T comp = go.GetComponent<T>();
        if (comp == null) comp = go.AddComponent<T>();
        comp.mStarted = false;
        comp.duration = duration;
        comp.mFactor = 0f;
        comp.mAmountPerDelta = Mathf.Abs(comp.mAmountPerDelta);
        comp.style = Style.Once;
        comp.eventReceiver = null;
        comp.callWhenFinished = null;
        comp.onFinished = null;
        comp.enabled = true;
        return comp;
    }

    // Shared end of the Begin methods: a zero duration jumps to the end.
    protected static void FinishBegin(UITweener comp, float duration)
    {
        if (duration <= 0f)
        {
            comp.Sample(1f, true);
            comp.enabled = false;
        }
    }
}

/// <summary>Tweens the local position.</summary>
public class TweenPosition : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Vector3 position { get { return transform.localPosition; } set { transform.localPosition = value; } }

    protected override void OnUpdate(float factor, bool isFinished) { position = from * (1f - factor) + to * factor; }

    public static TweenPosition Begin(GameObject go, float duration, Vector3 pos)
    {
        TweenPosition comp = UITweener.Begin<TweenPosition>(go, duration);
        comp.from = comp.position;
        comp.to = pos;
        FinishBegin(comp, duration);
        return comp;
    }
}

/// <summary>Tweens the local scale (and asks the parent UITable to reposition when updateTable is set).</summary>
public class TweenScale : UITweener
{
    public Vector3 from = Vector3.one;
    public Vector3 to = Vector3.one;
    public bool updateTable = false;

    UITable mTable;

    public Vector3 scale { get { return transform.localScale; } set { transform.localScale = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        scale = from * (1f - factor) + to * factor;
        if (updateTable)
        {
            if (mTable == null) mTable = NGUITools.FindInParents<UITable>(gameObject);
            if (mTable == null) updateTable = false;
            else mTable.repositionNow = true;
        }
    }

    public static TweenScale Begin(GameObject go, float duration, Vector3 scale)
    {
        TweenScale comp = UITweener.Begin<TweenScale>(go, duration);
        comp.from = comp.scale;
        comp.to = scale;
        FinishBegin(comp, duration);
        return comp;
    }
}

/// <summary>Tweens the local rotation between two sets of Euler angles.</summary>
public class TweenRotation : UITweener
{
    public Vector3 from;
    public Vector3 to;

    public Quaternion rotation { get { return transform.localRotation; } set { transform.localRotation = value; } }

    protected override void OnUpdate(float factor, bool isFinished)
    {
        rotation = Quaternion.Slerp(Quaternion.Euler(from), Quaternion.Euler(to), factor);
    }

    public static TweenRotation Begin(GameObject go, float duration, Quaternion rot)
    {
        TweenRotation comp = UITweener.Begin<TweenRotation>(go, duration);
        comp.from = comp.rotation.eulerAngles;
        comp.to = rot.eulerAngles;
        FinishBegin(comp, duration);
        return comp;
    }
}

/// <summary>Tweens the field of view of the camera on the object.</summary>
public class TweenFOV : UITweener
{
    public float from = 45f;
    public float to = 45f;

    public float fov
    {
        get { Camera cam = camera; return cam != null ? cam.fieldOfView : 0f; }
        set { Camera cam = camera; if (cam != null) cam.fieldOfView = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { fov = from * (1f - factor) + to * factor; }

    public static TweenFOV Begin(GameObject go, float duration, float to)
    {
        TweenFOV comp = UITweener.Begin<TweenFOV>(go, duration);
        comp.from = comp.fov;
        comp.to = to;
        FinishBegin(comp, duration);
        return comp;
    }
}

/// <summary>Tweens the alpha of the first widget on the object or below it.</summary>
public class TweenAlpha : UITweener
{
    public float from = 1f;
    public float to = 1f;

    UIWidget mWidget;

    /// <summary>
    /// Only a widget is used here. NGUI's TweenAlpha tweens a UIPanel's alpha instead when the
    /// object has one.
    /// </summary>
    UIWidget widget { get { if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>(); return mWidget; } }

    public float alpha
    {
        get { return widget != null ? widget.alpha : 0f; }
        set { if (widget != null) widget.alpha = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { alpha = Mathf.Lerp(from, to, factor); }

    public static TweenAlpha Begin(GameObject go, float duration, float alpha)
    {
        TweenAlpha comp = UITweener.Begin<TweenAlpha>(go, duration);
        comp.from = comp.alpha;
        comp.to = alpha;
        FinishBegin(comp, duration);
        return comp;
    }
}

/// <summary>Tweens the colour of the first widget on the object or below it.</summary>
public class TweenColor : UITweener
{
    public Color from = Color.white;
    public Color to = Color.white;

    UIWidget mWidget;

    /// <summary>
    /// Only a widget's colour is tweened here. When there is no widget, NGUI's TweenColor drives a
    /// light's colour or a renderer's material colour instead.
    /// </summary>
    UIWidget widget { get { if (mWidget == null) mWidget = GetComponentInChildren<UIWidget>(); return mWidget; } }

    public Color color
    {
        get { return widget != null ? widget.color : Color.black; }
        set { if (widget != null) widget.color = value; }
    }

    protected override void OnUpdate(float factor, bool isFinished) { color = Color.Lerp(from, to, factor); }

    public static TweenColor Begin(GameObject go, float duration, Color color)
    {
        TweenColor comp = UITweener.Begin<TweenColor>(go, duration);
        comp.from = comp.color;
        comp.to = color;
        FinishBegin(comp, duration);
        return comp;
    }
}
