// Stand-in for NGUI 2's drag scripts (UIDraggablePanel, UIDragPanelContents, UIDraggableCamera, UIDragCamera, UIDragObject, UICenterOnChild, SpringPanel). Headless: no clip regions, so no bounds constraints.
using UnityEngine;

/// <summary>A scroll view: dragging its contents moves the panel's transform, with momentum.</summary>
public class UIDraggablePanel : IgnoreTimeScale
{
    public enum DragEffect { None, Momentum, MomentumAndSpring }

    public delegate void OnDragFinished();

    /// <summary>
    /// This stub never reads dragEffect. In NGUI, MomentumAndSpring makes the released panel spring
    /// back inside its clip region.
    /// </summary>
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public Vector3 scale = Vector3.one;
    public float scrollWheelFactor = 0f;
    public float momentumAmount = 35f;
    public OnDragFinished onDragFinished;

    Transform mTrans;
    Plane mPlane;
    Vector3 mLastPos;
    bool mPressed = false;
    Vector3 mMomentum = Vector3.zero;
    float mScroll = 0f;
    Vector3 mStartPos;

    public Vector3 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

    void Awake()
    {
        mTrans = transform;
        mStartPos = mTrans.localPosition;
    }

    /// <summary>Back to where the contents started (NGUI: top-left of the content at the top-left of the clip region).</summary>
    public void ResetPosition()
    {
        SpringPanel sp = GetComponent<SpringPanel>();
        if (sp != null) sp.enabled = false;
        mMomentum = Vector3.zero;
        mScroll = 0f;
        transform.localPosition = mStartPos;
    }

    public void Press(bool pressed)
    {
        if (!enabled || !NGUITools.GetActive(gameObject)) return;
        mPressed = pressed;
        if (pressed)
        {
            mMomentum = Vector3.zero;
            mScroll = 0f;
            SpringPanel sp = GetComponent<SpringPanel>();
            if (sp != null) sp.enabled = false;
            mLastPos = UICamera.lastHit.point;
            mPlane = new Plane(mTrans.rotation * Vector3.back, mLastPos);
        }
        else if (onDragFinished != null) onDragFinished();
    }

    public void Drag()
    {
        if (!enabled || !NGUITools.GetActive(gameObject) || UICamera.currentTouch == null || UICamera.currentCamera == null) return;
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float dist = 0f;
        if (mPlane.Raycast(ray, out dist))
        {
            Vector3 currentPos = ray.GetPoint(dist);
            Vector3 offset = currentPos - mLastPos;
            mLastPos = currentPos;
            if (offset.x != 0f || offset.y != 0f)
                offset = mTrans.TransformDirection(Vector3.Scale(mTrans.InverseTransformDirection(offset), scale));
            mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
            MoveAbsolute(offset);
        }
    }

    public void Scroll(float delta)
    {
        if (!enabled || !NGUITools.GetActive(gameObject) || scrollWheelFactor == 0f) return;
        if (Mathf.Sign(mScroll) != Mathf.Sign(delta)) mScroll = 0f;
        mScroll += delta * scrollWheelFactor;
    }

    /// <summary>Moves the panel by a world-space offset.</summary>
    public void MoveAbsolute(Vector3 absolute)
    {
        Vector3 a = mTrans.InverseTransformPoint(absolute);
        Vector3 b = mTrans.InverseTransformPoint(Vector3.zero);
        mTrans.localPosition += a - b;
    }

    void LateUpdate()
    {
        float delta = UpdateRealTimeDelta();
        if (!mPressed)
        {
            mMomentum -= scale * (mScroll * 0.05f);
            if (mMomentum.magnitude > 0.0001f)
            {
                mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);
                MoveAbsolute(NGUIMath.SpringDampen(ref mMomentum, 9f, delta));
                if (mMomentum.magnitude < 0.0001f && onDragFinished != null) onDragFinished();
                return;
            }
            mScroll = 0f;
            mMomentum = Vector3.zero;
        }
        else mScroll = 0f;
        NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
    }
}

/// <summary>On the contents of a UIDraggablePanel: forwards press, drag and scroll to it.</summary>
public class UIDragPanelContents : MonoBehaviour
{
    public UIDraggablePanel draggablePanel;

    void Start()
    {
        if (draggablePanel == null) draggablePanel = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
    }

    void OnPress(bool pressed)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Press(pressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Drag();
    }

    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggablePanel != null) draggablePanel.Scroll(delta);
    }
}

/// <summary>On a camera: dragging (through UIDragCamera) pans it by the screen delta times -scale, with momentum.</summary>
[RequireComponent(typeof(Camera))]
public class UIDraggableCamera : IgnoreTimeScale
{
    public Vector2 scale = new Vector2(1f, 1f);
    public float scrollWheelFactor = 0f;
    public UIDragObject.DragEffect dragEffect = UIDragObject.DragEffect.MomentumAndSpring;
    public float momentumAmount = 35f;

    bool mPressed = false;
    Vector2 mMomentum = Vector2.zero;
    float mScroll = 0f;

    public Vector2 currentMomentum { get { return mMomentum; } set { mMomentum = value; } }

    public void Press(bool isPressed)
    {
        if (!enabled) return;
        mPressed = isPressed;
        if (isPressed)
        {
            mMomentum = Vector2.zero;
            mScroll = 0f;
        }
    }

    public void Drag(Vector2 delta)
    {
        if (!enabled) return;
        if (UICamera.currentTouch != null) UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
        // Unlike NGUI's UIDraggableCamera, this stub does not multiply the delta by the UIRoot's
        // pixel size adjustment before applying scale.
        Vector2 offset = new Vector2(-delta.x * scale.x, -delta.y * scale.y);
        transform.localPosition += new Vector3(offset.x, offset.y, 0f);
        mMomentum = Vector2.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
    }

    public void Scroll(float delta)
    {
        if (!enabled || !NGUITools.GetActive(gameObject)) return;
        if (Mathf.Sign(mScroll) != Mathf.Sign(delta)) mScroll = 0f;
        mScroll += delta * scrollWheelFactor;
    }

    void Update()
    {
        float delta = UpdateRealTimeDelta();
        if (mPressed)
        {
            mScroll = 0f;
        }
        else if (dragEffect != UIDragObject.DragEffect.None)
        {
            mMomentum += scale * (mScroll * 20f);
            mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);
            if (mMomentum.magnitude > 0.01f)
            {
                Vector2 offset = NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
                transform.localPosition += new Vector3(offset.x, offset.y, 0f);
                return;
            }
            mScroll = 0f;
        }
        NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
    }
}

/// <summary>On a collider: forwards press, drag and scroll to a UIDraggableCamera.</summary>
public class UIDragCamera : MonoBehaviour
{
    public UIDraggableCamera draggableCamera;

    void Awake()
    {
        if (draggableCamera == null) draggableCamera = NGUITools.FindInParents<UIDraggableCamera>(gameObject);
    }

    void OnPress(bool isPressed)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null) draggableCamera.Press(isPressed);
    }

    void OnDrag(Vector2 delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null) draggableCamera.Drag(delta);
    }

    void OnScroll(float delta)
    {
        if (enabled && NGUITools.GetActive(gameObject) && draggableCamera != null) draggableCamera.Scroll(delta);
    }
}

/// <summary>Dragging its object moves target (on the plane facing the camera), axes weighted by scale, with momentum.</summary>
public class UIDragObject : IgnoreTimeScale
{
    public enum DragEffect { None, Momentum, MomentumAndSpring }

    public Transform target;
    public Vector3 scale = Vector3.one;
    public float scrollWheelFactor = 0f;
    public DragEffect dragEffect = DragEffect.MomentumAndSpring;
    public float momentumAmount = 35f;

    Plane mPlane;
    Vector3 mLastPos;
    bool mPressed = false;
    Vector3 mMomentum = Vector3.zero;
    float mScroll = 0f;

    void OnPress(bool pressed)
    {
        if (!enabled || !NGUITools.GetActive(gameObject) || target == null) return;
        mPressed = pressed;
        if (pressed)
        {
            mMomentum = Vector3.zero;
            mScroll = 0f;
            mLastPos = UICamera.lastHit.point;
            Transform cam = UICamera.currentCamera != null ? UICamera.currentCamera.transform : target;
            mPlane = new Plane(cam.rotation * Vector3.back, mLastPos);
        }
    }

    void OnDrag(Vector2 delta)
    {
        if (!enabled || !NGUITools.GetActive(gameObject) || target == null || UICamera.currentTouch == null || UICamera.currentCamera == null) return;
        UICamera.currentTouch.clickNotification = UICamera.ClickNotification.BasedOnDelta;
        Ray ray = UICamera.currentCamera.ScreenPointToRay(UICamera.currentTouch.pos);
        float dist = 0f;
        if (mPlane.Raycast(ray, out dist))
        {
            Vector3 currentPos = ray.GetPoint(dist);
            Vector3 offset = currentPos - mLastPos;
            mLastPos = currentPos;
            if (offset.x != 0f || offset.y != 0f)
                offset = target.TransformDirection(Vector3.Scale(target.InverseTransformDirection(offset), scale));
            mMomentum = Vector3.Lerp(mMomentum, mMomentum + offset * (0.01f * momentumAmount), 0.67f);
            target.position += offset;
        }
    }

    void OnScroll(float delta)
    {
        if (!enabled || !NGUITools.GetActive(gameObject)) return;
        if (Mathf.Sign(mScroll) != Mathf.Sign(delta)) mScroll = 0f;
        mScroll += delta * scrollWheelFactor;
    }

    void LateUpdate()
    {
        float delta = UpdateRealTimeDelta();
        if (target == null) return;
        if (mPressed) mScroll = 0f;
        else if (dragEffect != DragEffect.None)
        {
            mMomentum += scale * (-mScroll * 0.05f);
            mScroll = NGUIMath.SpringLerp(mScroll, 0f, 20f, delta);
            if (mMomentum.magnitude > 0.0001f) target.position += NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
            else mScroll = 0f;
        }
        NGUIMath.SpringDampen(ref mMomentum, 9f, delta);
    }

    /// <summary>Stops any glide left from the last drag.</summary>
    public void KillMomentum()
    {
        mMomentum = Vector3.zero;
        mScroll = 0f;
    }
}

/// <summary>On the grid of a UIDraggablePanel: springs the panel so a child sits at the panel's centre.</summary>
public class UICenterOnChild : MonoBehaviour
{
    public float springStrength = 8f;
    public SpringPanel.OnFinished onFinished;

    UIDraggablePanel mDrag;
    GameObject mCenteredObject;

    public GameObject centeredObject { get { return mCenteredObject; } }

    void OnEnable() { Recenter(); }

    void OnDragFinished() { if (enabled) Recenter(); }

    /// <summary>Centres on the child closest to the panel's centre.</summary>
    public void Recenter()
    {
        if (!FindPanel()) return;
        // With no clip region, the centre is taken as the panel's own position. NGUI's
        // UICenterOnChild uses the middle of the panel's clip region.
        Vector3 center = mDrag.transform.position - mDrag.currentMomentum * (mDrag.momentumAmount * 0.1f);
        mDrag.currentMomentum = Vector3.zero;
        float min = float.MaxValue;
        Transform closest = null;
        Transform trans = transform;
        for (int i = 0; i < trans.childCount; ++i)
        {
            Transform t = trans.GetChild(i);
            if (!NGUITools.GetActive(t.gameObject)) continue;
            float sqrDist = (t.position - center).sqrMagnitude;
            if (sqrDist < min) { min = sqrDist; closest = t; }
        }
        CenterOn(closest);
    }

    /// <summary>Centres on the given child.</summary>
    public void CenterOnSpecificChild(GameObject child)
    {
        if (!FindPanel()) return;
        mDrag.currentMomentum = Vector3.zero;
        CenterOn(child != null ? child.transform : null);
    }

    bool FindPanel()
    {
        if (mDrag == null)
        {
            mDrag = NGUITools.FindInParents<UIDraggablePanel>(gameObject);
            // When no panel is found above, this stub only returns false. NGUI's UICenterOnChild
            // logs a warning and disables itself.
            if (mDrag == null) return false;
            mDrag.onDragFinished = OnDragFinished;
        }
        return true;
    }

    void CenterOn(Transform child)
    {
        if (child == null)
        {
            mCenteredObject = null;
            return;
        }
        mCenteredObject = child.gameObject;
        Transform dt = mDrag.transform;
        Vector3 offset = dt.InverseTransformPoint(child.position) - dt.InverseTransformPoint(dt.position);
        if (mDrag.scale.x == 0f) offset.x = 0f;
        if (mDrag.scale.y == 0f) offset.y = 0f;
        if (mDrag.scale.z == 0f) offset.z = 0f;
        SpringPanel.Begin(mDrag.gameObject, dt.localPosition - Vector3.Scale(offset, dt.localScale), springStrength).onFinished = onFinished;
    }
}

/// <summary>Springs a panel's local position to target, then calls onFinished.</summary>
public class SpringPanel : IgnoreTimeScale
{
    public delegate void OnFinished();

    public Vector3 target = Vector3.zero;
    public float strength = 10f;
    public OnFinished onFinished;

    void Update()
    {
        float delta = UpdateRealTimeDelta();
        Transform t = transform;
        // Only the transform moves here. NGUI's SpringPanel also shifts the panel's clip range by
        // the opposite offset, so the visible area stays in place, and it refreshes the scroll
        // bars.
        t.localPosition = NGUIMath.SpringLerp(t.localPosition, target, strength, delta);
        if ((target - t.localPosition).magnitude < 0.001f)
        {
            t.localPosition = target;
            enabled = false;
            if (onFinished != null) onFinished();
        }
    }

    public static SpringPanel Begin(GameObject go, Vector3 pos, float strength)
    {
        SpringPanel sp = go.GetComponent<SpringPanel>();
        if (sp == null) sp = go.AddComponent<SpringPanel>();
        sp.target = pos;
        sp.strength = strength;
        sp.onFinished = null;
        sp.enabled = true;
        return sp;
    }
}
