// Stand-in for NGUI's HUDText add-on (HUDText, UIFollowTarget): floating texts and UI that follows a world object.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Floating texts: each Add makes a label child that stays for stayDuration, then rises 40 units
/// over 3 s while fading out after the first second, and is removed. Numbers added within a
/// second of a previous number of the same sign are summed into it.
/// </summary>
public class HUDText : MonoBehaviour
{
    public float fontSize = 20f;

    class Entry
    {
        public float time;
        public float stay;
        public float offset;
        public float val;
        public UILabel label;
        public float movementStart { get { return time + stay; } }
    }

    readonly List<Entry> mList = new List<Entry>();

    public bool isVisible { get { return mList.Count != 0; } }

    public void Add(object obj, Color c, float stayDuration)
    {
        if (!enabled) return;
        float time = IgnoreTimeScale.Clock;
        bool isNumeric = false;
        float val = 0f;
        if (obj is float) { isNumeric = true; val = (float)obj; }
        else if (obj is int) { isNumeric = true; val = (int)obj; }

        if (isNumeric)
        {
            if (val == 0f) return;
            for (int i = mList.Count; i > 0; )
            {
                Entry ent = mList[--i];
                if (ent.time + 1f < time || ent.val == 0f) continue;
                if ((ent.val < 0f && val < 0f) || (ent.val > 0f && val > 0f))
                {
                    ent.val += val;
                    ent.label.text = Format(ent.val);
                    return;
                }
            }
        }

        GameObject go = NGUITools.AddChild(gameObject);
        go.name = "HUDText " + mList.Count;
        go.transform.localScale = new Vector3(fontSize, fontSize, 1f);
        Entry ne = new Entry();
        ne.time = time;
        ne.stay = stayDuration;
        ne.val = val;
        ne.label = go.AddComponent<UILabel>();
        ne.label.color = c;
        ne.label.text = isNumeric ? Format(val) : (obj != null ? obj.ToString() : "");
        mList.Add(ne);
    }

    static string Format(float val)
    {
        int v = Mathf.RoundToInt(val);
        return val < 0f ? v.ToString() : "+" + v;
    }

    void OnDisable()
    {
        for (int i = mList.Count; i > 0; )
        {
            Entry ent = mList[--i];
            if (ent.label != null) Object.Destroy(ent.label.gameObject);
        }
        mList.Clear();
    }

    void Update()
    {
        float time = IgnoreTimeScale.Clock;
        for (int i = mList.Count; i > 0; )
        {
            Entry ent = mList[--i];
            if (ent.label == null) { mList.RemoveAt(i); continue; }
            float t = Mathf.Max(0f, time - ent.movementStart);
            // The label's rise and fade follow fixed formulas here, while NGUI's HUDText reads
            // them from editable AnimationCurves (offsetCurve, alphaCurve). These lines match
            // those curves' defaults: at t = 2 the offset is 40 × 2/3 ≈ 26.7 and alpha is 0.5. The
            // stub also leaves the label's scale at fontSize, with no pop-in from zero that NGUI's
            // scaleCurve gives.
            ent.offset = 40f * Mathf.Clamp01(t / 3f);
            ent.label.alpha = 1f - Mathf.Clamp01((t - 1f) / 2f);
            if (t > 3f)
            {
                Object.Destroy(ent.label.gameObject);
                mList.RemoveAt(i);
            }
        }
        // Newer texts stack on top of older ones.
        float offset = 0f;
        for (int i = mList.Count; i > 0; )
        {
            Entry ent = mList[--i];
            offset = Mathf.Max(offset, ent.offset);
            ent.label.transform.localPosition = new Vector3(0f, offset, 0f);
            offset += Mathf.Round(ent.label.transform.localScale.y * ent.label.relativeSize.y);
        }
    }
}

/// <summary>Keeps a UI object over a world object (target) as seen by the game camera; its children are hidden while the target is off-screen.</summary>
public class UIFollowTarget : MonoBehaviour
{
    public Transform target;
    public Camera gameCamera;
    public Camera uiCamera;
    public bool disableIfInvisible = true;

    bool mIsVisible = true;

    void Start()
    {
        if (target == null)
        {
            Debug.LogError("Expected to have 'target' set to a valid transform", this);
            enabled = false;
            return;
        }
        if (gameCamera == null) gameCamera = Camera.main;
        if (uiCamera == null)
        {
            UICamera cam = UICamera.FindCameraForLayer(gameObject.layer);
            uiCamera = (cam != null) ? cam.cachedCamera : UICamera.mainCamera;
        }
        SetVisible(false);
    }

    void SetVisible(bool val)
    {
        mIsVisible = val;
        Transform t = transform;
        for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(val);
    }

    void Update()
    {
        if (target == null || gameCamera == null || uiCamera == null) return;
        Vector3 pos = gameCamera.WorldToViewportPoint(target.position);
        bool isVisible = (gameCamera.orthographic || pos.z > 0f) && (!disableIfInvisible || (pos.x > 0f && pos.x < 1f && pos.y > 0f && pos.y < 1f));
        if (mIsVisible != isVisible) SetVisible(isVisible);
        if (isVisible)
        {
            transform.position = uiCamera.ViewportPointToRay(new Vector3(pos.x, pos.y, 0f)).origin;
            Vector3 lp = transform.localPosition;
            lp.x = Mathf.FloorToInt(lp.x);
            lp.y = Mathf.FloorToInt(lp.y);
            lp.z = 0f;
            transform.localPosition = lp;
        }
    }
}
