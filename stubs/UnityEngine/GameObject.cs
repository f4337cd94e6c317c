// Stand-in for Unity's engine (UnityEngine): GameObject (components, active state, tags, Find, messages).
using System;
using System.Collections.Generic;

namespace UnityEngine
{
    public sealed class GameObject : Object
    {
        internal readonly List<Component> m_components = new List<Component>();
        internal Transform m_transform;
        internal bool m_active = true;
        internal bool m_asset;          // set on prefab roots (Engine.NewPrefab); children inherit it from the root
        internal bool m_dontDestroy;
        internal string m_tag = "Untagged";
        internal int m_layer;

        public GameObject() : this("New Game Object")
        {
        }

        public GameObject(string name)
        {
            this.name = name;
            m_transform = new Transform();
            Attach(m_transform);
            Engine.s_objects.Add(this);
        }

        public Transform transform { get { return m_transform; } }
        public GameObject gameObject { get { return this; } }

        public string tag
        {
            get { return m_tag; }
            // Any string is stored here, while Unity throws when the tag is not defined in the
            // project.
            set { m_tag = value; }
        }

        public int layer
        {
            get { return m_layer; }
            // Any int is stored here, while Unity rejects a layer outside 0 to 31 with an error.
            set { m_layer = value; }
        }

        public bool activeSelf { get { return m_active; } }

        public bool activeInHierarchy
        {
            get
            {
                for (Transform t = m_transform; !ReferenceEquals(t, null); t = t.m_parent)
                    if (!t.m_gameObject.m_active)
                        return false;
                return true;
            }
        }

        public bool active
        {
            get { return activeInHierarchy; }
            set { SetActive(value); }
        }

        // An asset is a prefab root or anything parented under one: never part of the scene.
        internal bool IsAsset { get { return m_transform.root.m_gameObject.m_asset; } }

        // In the scene, alive and active in the hierarchy: only such objects get lifecycle calls.
        internal bool LiveActive
        {
            get
            {
                if (m_destroyed)
                    return false;
                for (Transform t = m_transform; ; t = t.m_parent)
                {
                    GameObject g = t.m_gameObject;
                    if (!g.m_active)
                        return false;
                    if (ReferenceEquals(t.m_parent, null))
                        return !g.m_asset;
                }
            }
        }

        public void SetActive(bool value)
        {
            if (m_active == value)
                return;
            bool was = LiveActive;
            m_active = value;
            Engine.LiveChanged(this, was);
        }

        internal void Attach(Component c)
        {
            c.m_gameObject = this;
            m_components.Add(c);
        }

        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public T AddComponent<T>() where T : Component
        {
            return (T)AddComponent(typeof(T));
        }

        public Component AddComponent(Type componentType)
        {
            // Only the first required type is added here, while Unity's RequireComponent adds
            // every type it names, up to three.
            foreach (RequireComponent rc in componentType.GetCustomAttributes(typeof(RequireComponent), true))
                if (rc.m_Type0 != null && GetComponent(rc.m_Type0) == null)
                    AddComponent(rc.m_Type0);
            Component c = (Component)Activator.CreateInstance(componentType, true);
            Attach(c);
            MonoBehaviour b = c as MonoBehaviour;
            if (b != null && LiveActive)
                Engine.Wake(b);
            return c;
        }

        public T GetComponent<T>()
        {
            foreach (Component c in m_components)
                if (c is T)
                    return (T)(object)c;
            return default(T);
        }

        // Accepts interface types too.
        public Component GetComponent(Type type)
        {
            foreach (Component c in m_components)
                if (type.IsInstanceOfType(c))
                    return c;
            return null;
        }

        // By class name, as given in data.
        public Component GetComponent(string type)
        {
            foreach (Component c in m_components)
                if (c.GetType().Name == type || c.GetType().FullName == type)
                    return c;
            return null;
        }

        public T[] GetComponents<T>()
        {
            List<T> list = new List<T>();
            foreach (Component c in m_components)
                if (c is T)
                    list.Add((T)(object)c);
            return list.ToArray();
        }

        public Component[] GetComponents(Type type)
        {
            List<Component> list = new List<Component>();
            if (type != null)
                foreach (Component c in m_components)
                    if (type.IsInstanceOfType(c))
                        list.Add(c);
            return list.ToArray();
        }

        // Depth first, this object included, active objects only.
        public T GetComponentInChildren<T>()
        {
            T[] all = GetComponentsInChildren<T>(false);
            return all.Length > 0 ? all[0] : default(T);
        }

        public T[] GetComponentsInChildren<T>()
        {
            return GetComponentsInChildren<T>(false);
        }

        public T[] GetComponentsInChildren<T>(bool includeInactive)
        {
            List<T> list = new List<T>();
            if (includeInactive || activeInHierarchy)
                Collect(this, includeInactive, list);
            return list.ToArray();
        }

        static void Collect<T>(GameObject go, bool includeInactive, List<T> list)
        {
            foreach (Component c in go.m_components)
                if (c is T)
                    list.Add((T)(object)c);
            foreach (Transform child in go.m_transform.m_children)
                if (includeInactive || child.m_gameObject.m_active)
                    Collect(child.m_gameObject, includeInactive, list);
        }

        public void SendMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, Messages.Self); }
        public void SendMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options, Messages.Self); }
        public void SendMessage(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, Messages.Self); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options, Messages.Self); }
        public void SendMessageUpwards(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, Messages.Upwards); }
        public void SendMessageUpwards(string methodName, object value) { Messages.Send(this, methodName, value, true, SendMessageOptions.RequireReceiver, Messages.Upwards); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { Messages.Send(this, methodName, value, true, options, Messages.Upwards); }
        public void BroadcastMessage(string methodName) { Messages.Send(this, methodName, null, false, SendMessageOptions.RequireReceiver, Messages.Down); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { Messages.Send(this, methodName, null, false, options, Messages.Down); }
        public void BroadcastMessage(string methodName, object parameter) { Messages.Send(this, methodName, parameter, true, SendMessageOptions.RequireReceiver, Messages.Down); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { Messages.Send(this, methodName, parameter, true, options, Messages.Down); }

        // Active scene objects only; "a/b" matches an object b whose parent is named a ("/a/b": a is a root).
        public static GameObject Find(string name)
        {
            string[] path = name.Split('/');
            bool rooted = name.StartsWith("/");
            string last = path[path.Length - 1];
            foreach (GameObject go in Engine.s_objects)
            {
                if (go.name != last || !go.LiveActive)
                    continue;
                Transform t = go.m_transform;
                int i = path.Length - 2;
                for (; i >= 0 && path[i].Length > 0; i--)
                {
                    t = t.m_parent;
                    if (ReferenceEquals(t, null) || t.m_gameObject.name != path[i])
                        break;
                }
                if (i >= 0 && path[i].Length > 0)
                    continue;
                if (rooted && !ReferenceEquals(t.m_parent, null))
                    continue;
                return go;
            }
            return null;
        }

        /// <summary>
        /// Any tag string just gives the matching objects or an empty array here, while Unity
        /// throws for a tag that is not defined.
        /// </summary>
        public static GameObject[] FindGameObjectsWithTag(string tag)
        {
            List<GameObject> list = new List<GameObject>();
            foreach (GameObject go in Engine.s_objects)
                if (go.m_tag == tag && go.LiveActive)
                    list.Add(go);
            return list.ToArray();
        }

        // MeshFilter, MeshRenderer and the matching collider, as Unity builds them.
        public static GameObject CreatePrimitive(PrimitiveType type)
        {
            GameObject go = new GameObject(type.ToString());
            go.AddComponent<MeshFilter>();
            go.AddComponent<MeshRenderer>();
            // Any other primitive type gets no collider here, while Unity gives a Plane or a Quad
            // a MeshCollider.
            switch (type)
            {
                case PrimitiveType.Cube:
                    go.AddComponent<BoxCollider>();
                    break;
                case PrimitiveType.Sphere:
                    go.AddComponent<SphereCollider>();
                    break;
                case PrimitiveType.Capsule:
                case PrimitiveType.Cylinder:
                    go.AddComponent<CapsuleCollider>();
                    break;
            }
            return go;
        }
    }
}
