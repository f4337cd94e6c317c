// Stand-in for NGUI 2's helpers (NGUITools, NGUIMath, UpdateManager's delayed destroy).
using UnityEngine;

/// <summary>Helpers for building and querying UI hierarchies.</summary>
public static class NGUITools
{
    /// <summary>New empty child of parent, at its origin, on its layer.</summary>
    public static GameObject AddChild(GameObject parent)
    {
        GameObject go = new GameObject();
        if (parent != null)
        {
            Transform t = go.transform;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            t.localRotation = Quaternion.identity;
            t.localScale = Vector3.one;
            go.layer = parent.layer;
        }
        return go;
    }

    /// <summary>Instantiates prefab as a child of parent, with an identity local transform and parent's layer. The name keeps "(Clone)".</summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab)
    {
        return AddChild(parent, prefab, false);
    }

    /// <summary>
    /// The project's three-argument form. keepPrefabTransform false: as AddChild(parent, prefab).
    /// true (used to put a building into the world): the clone keeps the prefab's layer, local
    /// rotation and local scale; only its local position is reset.
    /// </summary>
    public static GameObject AddChild(GameObject parent, GameObject prefab, bool keepPrefabTransform)
    {
        GameObject go = Object.Instantiate(prefab) as GameObject;
        if (go != null && parent != null)
        {
            Transform t = go.transform;
            Quaternion rot = t.localRotation;
            Vector3 scale = t.localScale;
            t.parent = parent.transform;
            t.localPosition = Vector3.zero;
            if (keepPrefabTransform)
            {
                t.localRotation = rot;
                t.localScale = scale;
            }
            else
            {
                t.localRotation = Quaternion.identity;
                t.localScale = Vector3.one;
                go.layer = parent.layer;
            }
        }
        return go;
    }

    /// <summary>Destroys obj at the end of the frame; a GameObject leaves its parent at once, so layouts no longer see it.</summary>
    public static void Destroy(Object obj)
    {
        if (obj == null) return;
        GameObject go = obj as GameObject;
        if (go != null) go.transform.parent = null;
        Object.Destroy(obj);
    }

    public static bool GetActive(GameObject go)
    {
        return go != null && go.activeInHierarchy;
    }

    /// <summary>Activates or deactivates the direct children of go.</summary>
    public static void SetActiveChildren(GameObject go, bool state)
    {
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) t.GetChild(i).gameObject.SetActive(state);
    }

    /// <summary>Sets the layer of go and everything below it.</summary>
    public static void SetLayer(GameObject go, int layer)
    {
        go.layer = layer;
        Transform t = go.transform;
        for (int i = 0; i < t.childCount; ++i) SetLayer(t.GetChild(i).gameObject, layer);
    }

    /// <summary>Whether child is parent or below it.</summary>
    public static bool IsChild(Transform parent, Transform child)
    {
        if (parent == null || child == null) return false;
        while (child != null)
        {
            if (child == parent) return true;
            child = child.parent;
        }
        return false;
    }

    /// <summary>The first T on go or one of its parents.</summary>
    public static T FindInParents<T>(GameObject go) where T : Component
    {
        if (go == null) return null;
        T comp = go.GetComponent<T>();
        Transform t = go.transform.parent;
        while (comp == null && t != null)
        {
            comp = t.gameObject.GetComponent<T>();
            t = t.parent;
        }
        return comp;
    }

    /// <summary>One more than the highest widget depth under go.</summary>
    public static int CalculateNextDepth(GameObject go)
    {
        int depth = -1;
        UIWidget[] widgets = go.GetComponentsInChildren<UIWidget>();
        for (int i = 0; i < widgets.Length; ++i) depth = Mathf.Max(depth, widgets[i].depth);
        return depth + 1;
    }

    /// <summary>Gives go a trigger BoxCollider around its widgets (replacing another collider type).</summary>
    public static BoxCollider AddWidgetCollider(GameObject go)
    {
        if (go == null) return null;
        Collider col = go.GetComponent<Collider>();
        BoxCollider box = col as BoxCollider;
        if (box == null)
        {
            if (col != null) Object.Destroy(col);
            box = go.AddComponent<BoxCollider>();
        }
        int depth = CalculateNextDepth(go);
        Bounds b = NGUIMath.CalculateRelativeWidgetBounds(go.transform);
        box.isTrigger = true;
        box.center = b.center + Vector3.back * (depth * 0.25f);
        box.size = new Vector3(b.size.x, b.size.y, 0f);
        return box;
    }
}

/// <summary>Maths helpers: widget bounds and frame-rate independent springs.</summary>
public static class NGUIMath
{
    /// <summary>World-space bounds of the widgets under trans.</summary>
    public static Bounds CalculateAbsoluteWidgetBounds(Transform trans)
    {
        return WidgetBounds(trans, null);
    }

    /// <summary>Bounds of the widgets under root, in root's local space.</summary>
    public static Bounds CalculateRelativeWidgetBounds(Transform root)
    {
        return WidgetBounds(root, root);
    }

    static Bounds WidgetBounds(Transform trans, Transform space)
    {
        UIWidget[] widgets = trans.GetComponentsInChildren<UIWidget>();
        if (widgets.Length == 0) return new Bounds(space == null ? trans.position : Vector3.zero, Vector3.zero);
        Vector3 vMin = new Vector3(float.MaxValue, float.MaxValue, float.MaxValue);
        Vector3 vMax = new Vector3(float.MinValue, float.MinValue, float.MinValue);
        foreach (UIWidget w in widgets)
        {
            Vector2 size = w.relativeSize;
            Vector2 offset = w.pivotOffset;
            float cx = (0.5f - offset.x) * size.x;
            float cy = (offset.y - 0.5f) * size.y;
            Transform wt = w.transform;
            for (int i = 0; i < 4; ++i)
            {
                Vector3 corner = new Vector3(cx + ((i & 1) == 0 ? -0.5f : 0.5f) * size.x, cy + ((i & 2) == 0 ? -0.5f : 0.5f) * size.y, 0f);
                Vector3 v = wt.TransformPoint(corner);
                if (space != null) v = space.InverseTransformPoint(v);
                vMin = Vector3.Min(vMin, v);
                vMax = Vector3.Max(vMax, v);
            }
        }
        Bounds b = new Bounds(vMin, Vector3.zero);
        b.Encapsulate(vMax);
        return b;
    }

    /// <summary>Moves from toward to by strength over deltaTime, in 1 ms steps.</summary>
    public static float SpringLerp(float from, float to, float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        float step = 0.001f * strength;
        for (int i = 0; i < ms; ++i) from = Mathf.Lerp(from, to, step);
        return from;
    }

    public static Vector3 SpringLerp(Vector3 from, Vector3 to, float strength, float deltaTime)
    {
        return Vector3.Lerp(from, to, 1f - SpringLerp(1f, 0f, strength, deltaTime));
    }

    /// <summary>Distance covered by velocity over deltaTime while it is damped by strength.</summary>
    public static Vector3 SpringDampen(ref Vector3 velocity, float strength, float deltaTime)
    {
        if (deltaTime > 1f) deltaTime = 1f;
        float dampeningFactor = 1f - strength * 0.001f;
        int ms = Mathf.RoundToInt(deltaTime * 1000f);
        Vector3 offset = Vector3.zero;
        for (int i = 0; i < ms; ++i)
        {
            offset += velocity * 0.06f;
            velocity *= dampeningFactor;
        }
        return offset;
    }

    public static Vector2 SpringDampen(ref Vector2 velocity, float strength, float deltaTime)
    {
        Vector3 v = new Vector3(velocity.x, velocity.y, 0f);
        Vector3 offset = SpringDampen(ref v, strength, deltaTime);
        velocity = new Vector2(v.x, v.y);
        return new Vector2(offset.x, offset.y);
    }
}

/// <summary>NGUI's update manager; only its delayed destroy is used: AddDestroy destroys obj after delay seconds of real time.</summary>
public class UpdateManager : MonoBehaviour
{
    struct DestroyEntry
    {
        public Object obj;
        public float time;
    }

    static UpdateManager mInst;

    readonly System.Collections.Generic.List<DestroyEntry> mDest = new System.Collections.Generic.List<DestroyEntry>();

    public static void AddDestroy(Object obj, float delay)
    {
        if (obj == null) return;
        if (delay <= 0f)
        {
            Object.Destroy(obj);
            return;
        }
        if (mInst == null)
        {
            GameObject go = new GameObject("_UpdateManager");
            Object.DontDestroyOnLoad(go);
            mInst = go.AddComponent<UpdateManager>();
        }
        DestroyEntry item = new DestroyEntry();
        item.obj = obj;
        item.time = IgnoreTimeScale.Clock + delay;
        mInst.mDest.Add(item);
    }

    void LateUpdate()
    {
        float time = IgnoreTimeScale.Clock;
        for (int i = mDest.Count; i > 0; )
        {
            DestroyEntry de = mDest[--i];
            if (de.time < time)
            {
                if (de.obj != null) NGUITools.Destroy(de.obj);
                mDest.RemoveAt(i);
            }
        }
    }

    void OnDestroy()
    {
        if (mInst == this) mInst = null;
    }
}
