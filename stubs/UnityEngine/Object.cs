// Stand-in for Unity's engine (UnityEngine): base Object with fake null, Instantiate (deep clone) and deferred Destroy.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.CompilerServices;
using System.Threading;

namespace UnityEngine
{
    public class Object
    {
        static int s_nextId;
        internal int m_id = Interlocked.Increment(ref s_nextId);
        internal bool m_destroyed;
        string m_name = "";

        public string name
        {
            get { return GetName(); }
            set { SetName(value); }
        }

        internal virtual string GetName() { return m_name; }
        internal virtual void SetName(string value) { m_name = value; }

        public int GetInstanceID()
        {
            return m_id;
        }

        public override string ToString()
        {
            return name + " (" + GetType().FullName + ")";
        }

        public override int GetHashCode()
        {
            return m_id;
        }

        public override bool Equals(object other)
        {
            Object o = other as Object;
            if (o == null && other != null && !(other is Object))
                return false;
            return this == o;
        }

        // Fake null: a destroyed object compares equal to null.
        static bool IsDead(Object o)
        {
            return ReferenceEquals(o, null) || o.m_destroyed;
        }

        public static bool operator ==(Object x, Object y)
        {
            bool xd = IsDead(x), yd = IsDead(y);
            if (xd || yd)
                return xd && yd;
            return ReferenceEquals(x, y);
        }

        public static bool operator !=(Object x, Object y)
        {
            return !(x == y);
        }

        public static implicit operator bool(Object exists)
        {
            return !IsDead(exists);
        }

        public static Object Instantiate(Object original)
        {
            return Cloner.Clone(original, false, Vector3.zero, Quaternion.identity);
        }

        public static Object Instantiate(Object original, Vector3 position, Quaternion rotation)
        {
            return Cloner.Clone(original, true, position, rotation);
        }

        // Deferred to the end of the frame (or t seconds of scaled time later): OnDisable, then OnDestroy.
        public static void Destroy(Object obj)
        {
            Engine.ScheduleDestroy(obj, 0f);
        }

        public static void Destroy(Object obj, float t)
        {
            Engine.ScheduleDestroy(obj, t);
        }

        public static void DontDestroyOnLoad(Object target)
        {
            GameObject go = target as GameObject;
            Component c = target as Component;
            if (ReferenceEquals(go, null) && !ReferenceEquals(c, null))
                go = c.gameObject;
            if (!ReferenceEquals(go, null))
                go.transform.root.gameObject.m_dontDestroy = true;
        }

        // Scene objects only (no assets), on active GameObjects; the array has the element type asked for.
        public static Object[] FindObjectsOfType(Type type)
        {
            List<Object> found = new List<Object>();
            foreach (GameObject go in Engine.s_objects)
            {
                if (!go.LiveActive)
                    continue;
                if (type.IsInstanceOfType(go))
                    found.Add(go);
                foreach (Component c in go.m_components)
                    if (type.IsInstanceOfType(c))
                        found.Add(c);
            }
            return Engine.TypedArray(found, type);
        }

        internal Object CloneShallow()
        {
            Object copy = (Object)MemberwiseClone();
            copy.m_id = Interlocked.Increment(ref s_nextId);
            copy.m_destroyed = false;
            return copy;
        }
    }

    // Instantiate: new instances through Activator, then the serialized state is copied the way Unity's
    // serializer would, with object references inside the cloned hierarchy remapped to the clones.
    internal static class Cloner
    {
        static readonly Dictionary<Type, FieldInfo[]> s_serializedFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Dictionary<Type, FieldInfo[]> s_allFields = new Dictionary<Type, FieldInfo[]>();
        static readonly Assembly s_engine = typeof(Object).Assembly;

        internal static Object Clone(Object original, bool place, Vector3 position, Quaternion rotation)
        {
            if (original == null)
                throw new ArgumentException("The Object you want to instantiate is null.");
            Component srcComp = original as Component;
            GameObject src = srcComp != null ? srcComp.gameObject : original as GameObject;
            if (src == null)
            {
                Object copy = original.CloneShallow();
                CopyFields(original, copy, AllFields(original.GetType()), null, false);
                copy.name = original.name + "(Clone)";
                return copy;
            }

            Dictionary<Object, Object> map = new Dictionary<Object, Object>();
            GameObject root = CloneTree(src, null, map);
            foreach (KeyValuePair<Object, Object> pair in map)
            {
                Component s = pair.Key as Component;
                if (s == null || s is Transform)
                    continue;
                Behaviour sb = s as Behaviour;
                if (sb != null)
                    ((Behaviour)pair.Value).m_enabled = sb.m_enabled;
                bool engineType = s.GetType().Assembly == s_engine;
                FieldInfo[] fields = engineType ? AllFields(s.GetType()) : SerializedFields(s.GetType());
                CopyFields(s, pair.Value, fields, map, !engineType);
            }
            root.name = src.name + "(Clone)";
            root.m_asset = false;
            if (place)
            {
                root.transform.position = position;
                root.transform.rotation = rotation;
            }
            if (root.LiveActive)
                Engine.Activate(root);
            return srcComp != null ? map[srcComp] : root;
        }

        // Builds the GameObjects and components without lifecycle: the root is flagged as an asset meanwhile.
        static GameObject CloneTree(GameObject src, GameObject parent, Dictionary<Object, Object> map)
        {
            GameObject go = new GameObject(src.name);
            Transform st = src.transform, dt = go.transform;
            if (parent == null)
            {
                go.m_asset = true;
            }
            else
            {
                dt.m_parent = parent.transform;
                parent.transform.m_children.Add(dt);
            }
            go.m_active = src.m_active;
            go.m_tag = src.m_tag;
            go.m_layer = src.m_layer;
            dt.m_localPosition = st.m_localPosition;
            dt.m_localRotation = st.m_localRotation;
            dt.m_localScale = st.m_localScale;
            map[src] = go;
            map[st] = dt;
            foreach (Component c in src.m_components)
            {
                if (c is Transform)
                    continue;
                Component copy = (Component)Activator.CreateInstance(c.GetType(), true);
                go.Attach(copy);
                map[c] = copy;
            }
            foreach (Transform child in st.m_children)
                CloneTree(child.gameObject, go, map);
            return go;
        }

        static void CopyFields(object src, object dst, FieldInfo[] fields, Dictionary<Object, Object> map, bool serialized)
        {
            foreach (FieldInfo f in fields)
            {
                object v = f.GetValue(src);
                f.SetValue(dst, serialized ? Copy(v, map, 0) : Shallow(v, map));
            }
        }

        static Object Remap(Object o, Dictionary<Object, Object> map)
        {
            Object mapped;
            if (map != null && !ReferenceEquals(o, null) && map.TryGetValue(o, out mapped))
                return mapped;
            return o;
        }

        // Engine-type components: every field, collections duplicated, object references remapped.
        static object Shallow(object v, Dictionary<Object, Object> map)
        {
            if (v == null || v is Object)
                return Remap((Object)v, map);
            try
            {
                Array a = v as Array;
                if (a != null)
                {
                    Array n = (Array)a.Clone();
                    if (n.Rank == 1 && !n.GetType().GetElementType().IsValueType)
                        for (int i = 0; i < n.Length; i++)
                            n.SetValue(Remap(n.GetValue(i) as Object, map) ?? n.GetValue(i), i);
                    return n;
                }
                IDictionary d = v as IDictionary;
                if (d != null)
                {
                    IDictionary n = (IDictionary)Activator.CreateInstance(v.GetType());
                    foreach (DictionaryEntry e in d)
                        n.Add(e.Key, e.Value is Object ? Remap((Object)e.Value, map) : e.Value);
                    return n;
                }
                IList l = v as IList;
                if (l != null)
                {
                    IList n = (IList)Activator.CreateInstance(v.GetType());
                    foreach (object x in l)
                        n.Add(x is Object ? Remap((Object)x, map) : x);
                    return n;
                }
            }
            catch (MissingMethodException)
            {
            }
            return v;
        }

        // Script fields: Unity serialization rules (new arrays/lists, [Serializable] classes deep-copied).
        static object Copy(object v, Dictionary<Object, Object> map, int depth)
        {
            if (v == null || v is Object)
                return Remap((Object)v, map);
            Type t = v.GetType();
            if (IsPlain(t))
                return v;
            Array a = v as Array;
            if (a != null)
            {
                if (IsPlain(t.GetElementType()))
                    return a.Clone();
                Array n = Array.CreateInstance(t.GetElementType(), a.Length);
                for (int i = 0; i < a.Length; i++)
                    n.SetValue(Copy(a.GetValue(i), map, depth + 1), i);
                return n;
            }
            IList l = v as IList;
            if (l != null)
            {
                IList n = (IList)Activator.CreateInstance(t);
                foreach (object x in l)
                    n.Add(Copy(x, map, depth + 1));
                return n;
            }
            if (depth > 7)
                return null;
            object c = t.IsValueType || t.GetConstructor(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, Type.EmptyTypes, null) != null
                ? Activator.CreateInstance(t, true)
                : RuntimeHelpers.GetUninitializedObject(t);
            foreach (FieldInfo f in SerializedFields(t))
                f.SetValue(c, Copy(f.GetValue(v), map, depth + 1));
            return c;
        }

        static bool IsPlain(Type t)
        {
            return t.IsPrimitive || t.IsEnum || t == typeof(string) || (t.IsValueType && t.Assembly == s_engine);
        }

        static bool IsSerializable(Type t, bool element)
        {
            if (t.IsPrimitive || t.IsEnum || t == typeof(string) || typeof(Object).IsAssignableFrom(t))
                return true;
            if (t.IsArray)
                return !element && t.GetArrayRank() == 1 && IsSerializable(t.GetElementType(), true);
            if (t.IsGenericType)
                return !element && t.GetGenericTypeDefinition() == typeof(List<>) && IsSerializable(t.GetGenericArguments()[0], true);
            if (t.Assembly == s_engine)
                return t.IsValueType;
            return t.IsDefined(typeof(SerializableAttribute), false) && !t.IsAbstract && !typeof(Delegate).IsAssignableFrom(t)
                && (t.Namespace == null || !t.Namespace.StartsWith("System"));
        }

        static FieldInfo[] SerializedFields(Type t)
        {
            return Fields(t, true, s_serializedFields);
        }

        static FieldInfo[] AllFields(Type t)
        {
            return Fields(t, false, s_allFields);
        }

        // Instance fields declared below the engine's Object/Component/Behaviour/MonoBehaviour bases.
        static FieldInfo[] Fields(Type t, bool serialized, Dictionary<Type, FieldInfo[]> cache)
        {
            FieldInfo[] result;
            if (cache.TryGetValue(t, out result))
                return result;
            List<FieldInfo> list = new List<FieldInfo>();
            for (Type k = t; k != null && k != typeof(object) && k != typeof(Object) && k != typeof(Component)
                && k != typeof(Behaviour) && k != typeof(MonoBehaviour); k = k.BaseType)
            {
                foreach (FieldInfo f in k.GetFields(BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic | BindingFlags.DeclaredOnly))
                {
                    if (serialized && (f.IsInitOnly || f.IsNotSerialized || !IsSerializable(f.FieldType, false)
                        || !(f.IsPublic || f.IsDefined(typeof(SerializeField), false))))
                        continue;
                    list.Add(f);
                }
            }
            result = list.ToArray();
            cache[t] = result;
            return result;
        }
    }
}
