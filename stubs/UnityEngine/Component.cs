// Stand-in for Unity's engine (UnityEngine): Component, and message delivery by name (SendMessage family).
using System;
using System.Reflection;

namespace UnityEngine
{
    public class Component : Object
    {
        internal GameObject m_gameObject;

        public GameObject gameObject { get { return m_gameObject; } }
        public Transform transform { get { return m_gameObject.transform; } }

        public string tag
        {
            get { return m_gameObject.tag; }
            set { m_gameObject.tag = value; }
        }

        internal override string GetName() { return ReferenceEquals(m_gameObject, null) ? base.GetName() : m_gameObject.name; }
        internal override void SetName(string value) { if (ReferenceEquals(m_gameObject, null)) base.SetName(value); else m_gameObject.name = value; }

        public Collider collider { get { return GetComponent<Collider>(); } }
        public Renderer renderer { get { return GetComponent<Renderer>(); } }
        public Rigidbody rigidbody { get { return GetComponent<Rigidbody>(); } }
        public AudioSource audio { get { return GetComponent<AudioSource>(); } }
        public Animation animation { get { return GetComponent<Animation>(); } }
        public Camera camera { get { return GetComponent<Camera>(); } }
        public ParticleSystem particleSystem { get { return GetComponent<ParticleSystem>(); } }

        public T GetComponent<T>() { return m_gameObject.GetComponent<T>(); }
        public Component GetComponent(Type type) { return m_gameObject.GetComponent(type); }
        public T GetComponentInChildren<T>() { return m_gameObject.GetComponentInChildren<T>(); }
        public T[] GetComponents<T>() { return m_gameObject.GetComponents<T>(); }
        public T[] GetComponentsInChildren<T>() { return m_gameObject.GetComponentsInChildren<T>(false); }
        public T[] GetComponentsInChildren<T>(bool includeInactive) { return m_gameObject.GetComponentsInChildren<T>(includeInactive); }

        public void SendMessage(string methodName) { m_gameObject.SendMessage(methodName); }
        public void SendMessage(string methodName, SendMessageOptions options) { m_gameObject.SendMessage(methodName, options); }
        public void SendMessage(string methodName, object value) { m_gameObject.SendMessage(methodName, value); }
        public void SendMessage(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessage(methodName, value, options); }
        public void SendMessageUpwards(string methodName) { m_gameObject.SendMessageUpwards(methodName); }
        public void SendMessageUpwards(string methodName, object value) { m_gameObject.SendMessageUpwards(methodName, value); }
        public void SendMessageUpwards(string methodName, object value, SendMessageOptions options) { m_gameObject.SendMessageUpwards(methodName, value, options); }
        public void BroadcastMessage(string methodName) { m_gameObject.BroadcastMessage(methodName); }
        public void BroadcastMessage(string methodName, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, options); }
        public void BroadcastMessage(string methodName, object parameter) { m_gameObject.BroadcastMessage(methodName, parameter); }
        public void BroadcastMessage(string methodName, object parameter, SendMessageOptions options) { m_gameObject.BroadcastMessage(methodName, parameter, options); }
    }

    // Messages reach every MonoBehaviour (disabled ones too) of active GameObjects, through a method of that
    // name with 0 or 1 parameter; a 0-parameter method also takes a message sent with an argument.
    internal static class Messages
    {
        internal const int Self = 0, Upwards = 1, Down = 2;

        internal static void Send(GameObject go, string name, object arg, bool hasArg, SendMessageOptions options, int mode)
        {
            bool received = false;
            if (mode == Upwards)
            {
                for (Transform t = go.transform; t != null; t = t.m_parent)
                    received |= Deliver(t.m_gameObject, name, arg, hasArg);
            }
            else if (mode == Down)
            {
                received = Broadcast(go, name, arg, hasArg);
            }
            else
            {
                received = Deliver(go, name, arg, hasArg);
            }
            if (!received && options == SendMessageOptions.RequireReceiver)
                Debug.LogError("SendMessage " + name + " has no receiver! (" + go.name + ")");
        }

        static bool Broadcast(GameObject go, string name, object arg, bool hasArg)
        {
            if (!go.activeInHierarchy)
                return false;
            bool received = Deliver(go, name, arg, hasArg);
            foreach (Transform child in go.transform.m_children.ToArray())
                received |= Broadcast(child.m_gameObject, name, arg, hasArg);
            return received;
        }

        static bool Deliver(GameObject go, string name, object arg, bool hasArg)
        {
            if (go.m_destroyed || !go.activeInHierarchy)
                return false;
            bool received = false;
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b == null)
                    continue;
                object[] args;
                MethodInfo m = Pick(ScriptInfo.Methods(b.GetType(), name), arg, hasArg, false, out args);
                if (m == null)
                    continue;
                received = true;
                // A message to a method returning IEnumerator starts it as a coroutine, as Unity does.
                var routine = Engine.Call(b, m, args) as System.Collections.IEnumerator;
                if (routine != null)
                    b.StartCoroutine(routine);
            }
            return received;
        }

        // Prefers a 1-parameter method that accepts the argument when one was sent, else the 0-parameter one.
        internal static MethodInfo Pick(MethodInfo[] methods, object arg, bool hasArg, bool coroutine, out object[] args)
        {
            MethodInfo none = null, one = null;
            object converted = null;
            foreach (MethodInfo m in methods)
            {
                if (coroutine && !typeof(System.Collections.IEnumerator).IsAssignableFrom(m.ReturnType))
                    continue;
                ParameterInfo[] ps = m.GetParameters();
                if (ps.Length == 0)
                {
                    if (none == null)
                        none = m;
                }
                else if (one == null && Accepts(ps[0].ParameterType, arg, hasArg, out converted))
                {
                    one = m;
                }
            }
            args = null;
            if (one != null && (hasArg || none == null))
            {
                args = new object[] { converted };
                return one;
            }
            return none;
        }

        static bool Accepts(Type type, object arg, bool hasArg, out object converted)
        {
            converted = null;
            if (!hasArg || arg == null)
            {
                if (type.IsValueType)
                    converted = Activator.CreateInstance(type);
                return !hasArg || !type.IsValueType || Nullable.GetUnderlyingType(type) != null;
            }
            if (type.IsInstanceOfType(arg))
            {
                converted = arg;
                return true;
            }
            if (type.IsPrimitive && arg is IConvertible && arg.GetType().IsPrimitive)
            {
                converted = Convert.ChangeType(arg, type);
                return true;
            }
            return false;
        }
    }
}
