// Stand-in for NGUI 2's UICamera: the event system that turns touches into OnPress/OnClick/OnDrag/OnSelect/OnScroll messages.
using System.Collections.Generic;
using UnityEngine;

/// <summary>
/// Put on a camera that draws UI. Events go to the object under the touch by SendMessage, with the
/// statics (currentTouch, currentTouchID, currentCamera, lastHit) set while the handlers run.
/// Headless, the touches come from the stand-in extras Press/Move/Release/Click/Drag/Scroll.
/// </summary>
[RequireComponent(typeof(Camera))]
public class UICamera : MonoBehaviour
{
    public enum ClickNotification { None, Always, BasedOnDelta }

    /// <summary>State of one touch (or the mouse).</summary>
    public class MouseOrTouch
    {
        public Vector2 pos;
        public Vector2 delta;
        public Vector2 totalDelta;
        public Camera pressedCam;
        public GameObject current;
        public GameObject pressed;
        public GameObject dragged;
        public float clickTime;
        public ClickNotification clickNotification = ClickNotification.Always;
        public bool touchBegan = true;
        public bool pressStarted;
        public bool dragStarted;
    }

    /// <summary>Layers whose colliders this camera sends events to.</summary>
    public LayerMask eventReceiverMask = -1;
    public float touchDragThreshold = 40f;
    public float touchClickThreshold = 40f;

    public static MouseOrTouch currentTouch;
    public static int currentTouchID = -1;
    public static Camera currentCamera;
    public static RaycastHit lastHit;

    static readonly List<UICamera> mList = new List<UICamera>();
    static GameObject mSel;
    // The stand-in's finger between Press and Release (null when up).
    static MouseOrTouch sTouch;
    static UICamera sTouchCam;
    // The rest of a Drag's finger path, one step a frame (run by UICamera.Update), and the frame of the last step.
    static readonly Queue<System.Action> sPath = new Queue<System.Action>();
    static int sStepFrame = -1;
    // The frame a held tap was pressed in (-1 when none is held).
    static int sTapFrame = -1;

    Camera mCam;

    public Camera cachedCamera { get { if (mCam == null) mCam = camera; return mCam; } }

    /// <summary>The deepest enabled UICamera's camera (null when the scene has none).</summary>
    public static Camera mainCamera
    {
        get { UICamera ev = eventHandler; return (ev != null) ? ev.cachedCamera : null; }
    }

    static UICamera eventHandler
    {
        get
        {
            for (int i = 0; i < mList.Count; ++i)
            {
                UICamera cam = mList[i];
                if (cam != null && cam.enabled && NGUITools.GetActive(cam.gameObject)) return cam;
            }
            return null;
        }
    }

    /// <summary>Number of touches currently held down.</summary>
    public static int touchCount { get { return (sTouch != null && sTouch.pressed != null) ? 1 : 0; } }

    /// <summary>Selection: the old object gets OnSelect(false), the new one OnSelect(true).</summary>
    public static GameObject selectedObject
    {
        get { return mSel; }
        set
        {
            if (mSel == value) return;
            if (mSel != null)
            {
                UICamera cam = FindCameraForLayer(mSel.layer);
                if (cam != null) currentCamera = cam.cachedCamera;
                GameObject old = mSel;
                mSel = null;
                Notify(old, "OnSelect", false);
            }
            mSel = value;
            if (mSel != null)
            {
                UICamera cam = FindCameraForLayer(mSel.layer);
                if (cam != null) currentCamera = cam.cachedCamera;
                Notify(mSel, "OnSelect", true);
            }
        }
    }

    void Awake()
    {
        mList.Add(this);
        mList.Sort((a, b) => b.cachedCamera.depth.CompareTo(a.cachedCamera.depth)); // the deepest camera first
    }

    void OnDestroy()
    {
        mList.Remove(this);
    }

    void Update()
    {
        if (sPath.Count == 0 || sStepFrame == Time.frameCount) return;
        sStepFrame = Time.frameCount;
        sPath.Dequeue()();
    }

    /// <summary>The UICamera whose event mask includes the layer.</summary>
    public static UICamera FindCameraForLayer(int layer)
    {
        int mask = 1 << layer;
        for (int i = 0; i < mList.Count; ++i)
        {
            UICamera cam = mList[i];
            if (cam != null && (cam.eventReceiverMask.value & mask) != 0) return cam;
        }
        return null;
    }

    /// <summary>SendMessage to an active object, receiver optional.</summary>
    public static void Notify(GameObject go, string funcName, object obj)
    {
        if (!NGUITools.GetActive(go)) return;
        if (obj == null) go.SendMessage(funcName, SendMessageOptions.DontRequireReceiver);
        else go.SendMessage(funcName, obj, SendMessageOptions.DontRequireReceiver);
    }

    // ---- Stand-in extras: the headless input path (one finger, touch ID 0) ----

    /// <summary>
    /// Whether a touch on go would reach it: active, with an enabled collider (UIButton.isEnabled
    /// turns it off), and not inside a disabled UIPanel.
    /// </summary>
    public static bool CanReceive(GameObject go)
    {
        if (!NGUITools.GetActive(go)) return false;
        Collider col = go.GetComponent<Collider>();
        if (col == null || !col.enabled) return false;
        UIPanel panel = NGUITools.FindInParents<UIPanel>(go);
        return panel == null || panel.enabled;
    }

    /// <summary>Finger down on go: OnPress(true) (and OnSelect(false) to the old selection). False when go cannot receive touches.</summary>
    public static bool Press(GameObject go)
    {
        sPath.Clear();
        sTapFrame = -1;
        if (sTouch != null) Release();
        if (!CanReceive(go)) return false;
        sTouch = new MouseOrTouch();
        sTouchCam = FindCameraForLayer(go.layer);
        if (sTouchCam == null) sTouchCam = eventHandler;
        Begin(0);
        Camera cam = currentCamera;
        Collider col = go.GetComponent<Collider>();
        Vector3 center = col.bounds.center;
        RaycastHit hit = new RaycastHit();
        if (cam != null)
        {
            Vector3 sp = cam.WorldToScreenPoint(center);
            sTouch.pos = new Vector2(sp.x, sp.y);
            Input.mousePosition = sTouch.pos; // the mouse follows the first touch
            col.Raycast(cam.ScreenPointToRay(sTouch.pos), out hit, float.MaxValue);
        }
        if (hit.collider == null) hit.point = center;
        lastHit = hit;
        sTouch.pressedCam = cam;
        sTouch.current = go;

        sTouch.pressStarted = true;
        sTouch.pressed = go;
        sTouch.dragged = go;
        sTouch.clickNotification = ClickNotification.Always;
        sTouch.totalDelta = Vector2.zero;
        sTouch.dragStarted = false;
        Notify(go, "OnPress", true);
        if (sTouch.pressed != mSel) selectedObject = null;
        End();
        return true;
    }

    /// <summary>Finger moves by delta pixels: OnDrag(delta) to the pressed object once past the drag threshold.</summary>
    public static void Move(Vector2 delta)
    {
        if (sTouch == null || sTouch.pressed == null) return;
        Begin(0);
        sTouch.delta = delta;
        sTouch.pos += delta;
        Input.mousePosition = sTouch.pos;
        sTouch.current = Under(sTouch.pressed, sTouch.pos) ? sTouch.pressed : null;
        float drag = (sTouchCam != null) ? sTouchCam.touchDragThreshold : 40f;
        float click = (sTouchCam != null) ? sTouchCam.touchClickThreshold : 40f;
        if (delta.magnitude != 0f)
        {
            sTouch.totalDelta += delta;
            float mag = sTouch.totalDelta.magnitude;
            if (!sTouch.dragStarted && drag < mag)
            {
                sTouch.dragStarted = true;
                sTouch.delta = sTouch.totalDelta;
            }
            if (sTouch.dragStarted)
            {
                Notify(sTouch.dragged, "OnDrag", sTouch.delta);
                if (sTouch.clickNotification == ClickNotification.BasedOnDelta && click < mag)
                    sTouch.clickNotification = ClickNotification.None;
            }
        }
        End();
    }

    /// <summary>Finger up: OnPress(false), then OnSelect(true) and OnClick when it counts as a click, else OnDrop.</summary>
    public static void Release()
    {
        if (sTouch == null) return;
        Begin(0);
        MouseOrTouch t = sTouch;
        float drag = (sTouchCam != null) ? sTouchCam.touchDragThreshold : 40f;
        t.pressStarted = false;
        if (t.pressed != null)
        {
            Notify(t.pressed, "OnPress", false);
            if (t.dragged == t.current || (t.clickNotification != ClickNotification.None && t.totalDelta.magnitude < drag))
            {
                if (t.pressed != mSel)
                {
                    mSel = t.pressed;
                    Notify(t.pressed, "OnSelect", true);
                }
                if (t.clickNotification != ClickNotification.None)
                {
                    Notify(t.pressed, "OnClick", null);
                    t.clickTime = Time.realtimeSinceStartup;
                }
            }
            else if (t.current != null) Notify(t.current, "OnDrop", t.dragged);
        }
        t.dragStarted = false;
        t.pressed = null;
        t.dragged = null;
        End();
        sTouch = null;
        sTouchCam = null;
    }

    /// <summary>
    /// Tap on go: pressed now, so this frame's scripts see the finger down (touchCount 1), and released in the next frame
    /// before the host's input step. False when go cannot receive touches (inactive, collider off).
    /// </summary>
    public static bool Click(GameObject go)
    {
        if (!Press(go)) return false;
        sTapFrame = Time.frameCount;
        return true;
    }

    // A held tap lifts in the frame after its press, at FixedUpdate (which the stand-in engine runs once a frame, just
    // before the host's input step), so its click is handled before the next command.
    void FixedUpdate()
    {
        if (sTapFrame < 0 || sTapFrame == Time.frameCount) return;
        sTapFrame = -1;
        Release();
    }

    /// <summary>
    /// A finger's drag by delta from go: pressed now, then on the following frames moved up or down (a hand card is
    /// lifted), moved across, held still one frame, and released, so scripts' Update runs between the steps.
    /// The finger is down (touchCount 1) until the release.
    /// </summary>
    public static bool Drag(GameObject go, Vector2 delta)
    {
        if (!Press(go)) return false;
        sPath.Enqueue(() => Move(new Vector2(0f, delta.y)));
        sPath.Enqueue(() => Move(new Vector2(delta.x, 0f)));
        sPath.Enqueue(() => { });
        sPath.Enqueue(Release);
        return true;
    }

    /// <summary>Mouse wheel over go: OnScroll(delta), with the mouse as current touch (ID -1).</summary>
    public static bool Scroll(GameObject go, float delta)
    {
        if (!CanReceive(go)) return false;
        UICamera cam = FindCameraForLayer(go.layer);
        if (cam == null) cam = eventHandler;
        currentCamera = (cam != null) ? cam.cachedCamera : Camera.main;
        currentTouchID = -1;
        currentTouch = new MouseOrTouch();
        currentTouch.current = go;
        currentTouch.clickNotification = ClickNotification.BasedOnDelta;
        Notify(go, "OnScroll", delta);
        currentTouch = null;
        return true;
    }

    static void Begin(int id)
    {
        currentTouchID = id;
        currentTouch = sTouch;
        currentCamera = (sTouchCam != null) ? sTouchCam.cachedCamera : Camera.main;
    }

    static void End()
    {
        currentTouch = null;
    }

    // Whether the ray through screen position pos still hits go's collider.
    static bool Under(GameObject go, Vector2 pos)
    {
        if (!CanReceive(go) || currentCamera == null) return false;
        RaycastHit hit;
        return go.GetComponent<Collider>().Raycast(currentCamera.ScreenPointToRay(pos), out hit, float.MaxValue);
    }
}
