// Stand-in for Unity's engine (UnityEngine): the headless player loop and object lifecycle (stand-in extra, not Unity API).
using System;
using System.Collections;
using System.Collections.Generic;
using System.Reflection;

namespace UnityEngine
{
    public static class Engine
    {
        // Set by Application.Quit().
        public static bool QuitRequested;
        // Receives every Debug line when set; otherwise Debug writes to the console.
        public static Action<string> LogSink;
        // Called with the level name after Application.LoadLevel has cleared the old scene, to build the new one.
        public static Action<string> LevelBuilder;

        internal static readonly List<GameObject> s_objects = new List<GameObject>();
        internal static readonly List<MonoBehaviour> s_behaviours = new List<MonoBehaviour>();
        internal static string s_pendingLevel;
        internal static bool s_inFrame;
        static readonly List<MonoBehaviour> s_pendingStart = new List<MonoBehaviour>();
        static readonly List<Object> s_pendingDestroy = new List<Object>();
        static readonly List<KeyValuePair<Object, double>> s_delayedDestroy = new List<KeyValuePair<Object, double>>();

        // A prefab: an asset GameObject, outside the scene (no lifecycle, not found by Find). Objects parented
        // under it are assets too. Object.Instantiate of it gives a live scene object.
        public static GameObject NewPrefab(string name)
        {
            GameObject go = new GameObject(name);
            go.m_asset = true;
            return go;
        }

        // One frame: Start for newly enabled scripts, FixedUpdate, physics messages, the host's input (where UICamera's
        // Update handles a touch, after the frame's Starts), Update, Invoke timers, coroutines, LateUpdate, then the end
        // of frame (Destroy, level load, input reset, frameCount++).
        public static void Frame(float deltaTime, Action input = null)
        {
            s_inFrame = true;
            Time.Advance(deltaTime);
            RunStarts();
            RunPhase(2);
            try
            {
                Physics.Step();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
            }
            if (input != null)
                input();
            RunPhase(0);
            Scheduler.RunTimers();
            Scheduler.ResumeAll();
            RunPhase(1);
            EndOfFrame();
            s_inFrame = false;
        }

        // For tests: destroys every scene object (DontDestroyOnLoad ones too) and clears coroutines, timers,
        // pending work and Time. Assets (prefabs) and the Resources registry are kept.
        public static void Reset()
        {
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null) && !go.m_asset)
                    DestroyNow(go);
            s_pendingStart.Clear();
            s_pendingDestroy.Clear();
            s_delayedDestroy.Clear();
            s_pendingLevel = null;
            Scheduler.Clear();
            Time.Reset();
            QuitRequested = false;
            Application.loadedLevelName = "";
            Input.EndFrame();
            Compact();
        }

        static void RunStarts()
        {
            for (int i = 0; i < s_pendingStart.Count; i++)
            {
                MonoBehaviour b = s_pendingStart[i];
                b.m_startQueued = false;
                if (b.m_destroyed || b.m_started || !b.m_onEnabled)
                    continue;
                b.m_started = true;
                IEnumerator routine = Call(b, b.Info.Start, null) as IEnumerator;
                if (routine != null)
                    b.StartCoroutine(routine);
            }
            s_pendingStart.Clear();
        }

        // 0 Update, 1 LateUpdate, 2 FixedUpdate: for running scripts whose Start has been called.
        static void RunPhase(int phase)
        {
            foreach (MonoBehaviour b in s_behaviours.ToArray())
            {
                if (!b.m_onEnabled || !b.m_started || b.m_destroyed)
                    continue;
                ScriptInfo info = b.Info;
                MethodInfo m = phase == 0 ? info.Update : phase == 1 ? info.LateUpdate : info.FixedUpdate;
                if (m != null)
                    Call(b, m, null);
            }
        }

        static void EndOfFrame()
        {
            double now = Time.s_time;
            s_delayedDestroy.RemoveAll(d =>
            {
                if (d.Value > now)
                    return false;
                s_pendingDestroy.Add(d.Key);
                return true;
            });
            while (s_pendingDestroy.Count > 0)
            {
                Object[] batch = s_pendingDestroy.ToArray();
                s_pendingDestroy.Clear();
                foreach (Object o in batch)
                    DestroyNow(o);
            }
            if (s_pendingLevel != null)
                LoadLevelNow();
            Input.EndFrame();
            Time.frameCount++;
            Compact();
        }

        static void Compact()
        {
            s_objects.RemoveAll(g => g.m_destroyed);
            s_behaviours.RemoveAll(b => b.m_destroyed);
        }

        static void LoadLevelNow()
        {
            string level = s_pendingLevel;
            s_pendingLevel = null;
            foreach (GameObject go in s_objects.ToArray())
                if (!go.m_destroyed && ReferenceEquals(go.m_transform.m_parent, null) && !go.m_asset && !go.m_dontDestroy)
                    DestroyNow(go);
            Time.s_levelTime = 0;
            Application.loadedLevelName = level;
            if (LevelBuilder != null)
            {
                try
                {
                    LevelBuilder(level);
                }
                catch (Exception e)
                {
                    Debug.LogException(e);
                }
            }
        }

        // Calls a script method; exceptions are logged, never propagated (as Unity does).
        internal static object Call(Object target, MethodInfo m, object[] args)
        {
            if (m == null)
                return null;
            try
            {
                return m.Invoke(target, BindingFlags.DoNotWrapExceptions, null, args, null);
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                return null;
            }
        }

        // Awake once, then OnEnable if enabled; Start is queued for the next frame.
        internal static void Wake(MonoBehaviour b)
        {
            if (!b.m_awoken)
            {
                b.m_awoken = true;
                s_behaviours.Add(b);
                Call(b, b.Info.Awake, null);
            }
            if (b.m_enabled && !b.m_onEnabled && !b.m_destroyed && b.m_gameObject.LiveActive)
            {
                b.m_onEnabled = true;
                if (!b.m_started && !b.m_startQueued)
                {
                    b.m_startQueued = true;
                    s_pendingStart.Add(b);
                }
                Call(b, b.Info.OnEnable, null);
            }
        }

        // After SetActive or a parent change: wakes or disables the hierarchy when its live state changed.
        internal static void LiveChanged(GameObject go, bool wasLive)
        {
            bool now = go.LiveActive;
            if (now && !wasLive)
                Activate(go);
            else if (!now && wasLive)
                Deactivate(go);
        }

        // A scene's load: its inactive roots all become active first, then their scripts wake, so an Awake finds
        // every object of the scene.
        public static void LoadScene(IEnumerable<GameObject> roots)
        {
            List<GameObject> woken = new List<GameObject>();
            foreach (GameObject root in roots)
                if (!root.m_active)
                {
                    root.m_active = true;
                    woken.Add(root);
                }
            foreach (GameObject root in woken)
                if (root.LiveActive)
                    Activate(root);
        }

        internal static void Activate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (b != null && go.LiveActive)
                    Wake(b);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (ReferenceEquals(child.m_parent, go.m_transform) && child.m_gameObject.LiveActive)
                    Activate(child.m_gameObject);
        }

        // OnDisable for running scripts; coroutines of every script in the hierarchy stop.
        internal static void Deactivate(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (ReferenceEquals(b, null))
                    continue;
                if (b.m_onEnabled)
                {
                    b.m_onEnabled = false;
                    Call(b, b.Info.OnDisable, null);
                }
                Scheduler.Stop(b, null);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
                if (child.m_gameObject.m_active)
                    Deactivate(child.m_gameObject);
        }

        internal static void ScheduleDestroy(Object obj, float t)
        {
            if (obj == null)
                return;
            if (obj is Transform)
            {
                Debug.LogError("Can't destroy Transform component of '" + obj.name + "'. Destroy the GameObject instead.");
                return;
            }
            if (t > 0f)
                s_delayedDestroy.Add(new KeyValuePair<Object, double>(obj, Time.s_time + t));
            else
                s_pendingDestroy.Add(obj);
        }

        internal static void DestroyNow(Object obj)
        {
            if (obj.m_destroyed)
                return;
            GameObject go = obj as GameObject;
            if (!ReferenceEquals(go, null))
            {
                if (go.LiveActive)
                    Deactivate(go);
                CallOnDestroy(go);
                MarkDestroyed(go);
                Transform t = go.m_transform;
                if (!ReferenceEquals(t.m_parent, null))
                    t.m_parent.m_children.Remove(t);
                t.m_parent = null;
                return;
            }
            MonoBehaviour b = obj as MonoBehaviour;
            if (!ReferenceEquals(b, null))
            {
                if (b.m_onEnabled)
                {
                    b.m_onEnabled = false;
                    Call(b, b.Info.OnDisable, null);
                }
                Scheduler.Stop(b, null);
                if (b.m_awoken)
                    Call(b, b.Info.OnDestroy, null);
            }
            obj.m_destroyed = true;
            Component c = obj as Component;
            if (!ReferenceEquals(c, null) && !ReferenceEquals(c.m_gameObject, null))
                c.m_gameObject.m_components.Remove(c);
        }

        static void CallOnDestroy(GameObject go)
        {
            foreach (Component c in go.m_components.ToArray())
            {
                MonoBehaviour b = c as MonoBehaviour;
                if (ReferenceEquals(b, null) || b.m_destroyed)
                    continue;
                Scheduler.Stop(b, null);
                if (b.m_awoken)
                    Call(b, b.Info.OnDestroy, null);
            }
            foreach (Transform child in go.m_transform.m_children.ToArray())
                CallOnDestroy(child.m_gameObject);
        }

        static void MarkDestroyed(GameObject go)
        {
            go.m_destroyed = true;
            foreach (Component c in go.m_components)
            {
                c.m_destroyed = true;
                MonoBehaviour b = c as MonoBehaviour;
                if (!ReferenceEquals(b, null))
                    b.m_onEnabled = false;
            }
            foreach (Transform child in go.m_transform.m_children)
                MarkDestroyed(child.m_gameObject);
        }

        // An array whose element type is the type asked for (so "as GiftBox[]" works), else Object[].
        internal static Object[] TypedArray(List<Object> items, Type type)
        {
            Type element = type != null && typeof(Object).IsAssignableFrom(type) ? type : typeof(Object);
            Array a = Array.CreateInstance(element, items.Count);
            for (int i = 0; i < items.Count; i++)
                a.SetValue(items[i], i);
            return (Object[])a;
        }
    }
}
