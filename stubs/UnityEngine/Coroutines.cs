// Stand-in for Unity's engine (UnityEngine): coroutines, yield instructions and Invoke timers.
using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;

namespace UnityEngine
{
    public class YieldInstruction
    {
    }

    // Waits in scaled time (Time.time).
    public sealed class WaitForSeconds : YieldInstruction
    {
        internal float m_Seconds;

        public WaitForSeconds(float seconds)
        {
            m_Seconds = seconds;
        }
    }

    public class AsyncOperation : YieldInstruction
    {
        /// <summary>
        /// Stays false unless a subclass overrides it, so a coroutine that yields a plain
        /// AsyncOperation never resumes here, while Unity's turns true once the operation
        /// completes.
        /// </summary>
        public virtual bool isDone { get; }
    }

    public sealed class Coroutine : YieldInstruction
    {
        internal MonoBehaviour m_host;
        internal IEnumerator m_routine;
        internal string m_name;          // set when started by name
        internal bool m_done;            // finished or stopped
        internal object m_wait;          // what it yielded last
        internal int m_waitFrame;
        internal double m_resumeAt;
        internal List<Coroutine> m_waiters;

        internal Coroutine()
        {
        }
    }

    internal static class Scheduler
    {
        sealed class Timer
        {
            internal MonoBehaviour host;
            internal string name;
            internal double due;
            internal bool cancelled;
        }

        static readonly List<Coroutine> s_running = new List<Coroutine>();
        static readonly List<Timer> s_timers = new List<Timer>();

        internal static Coroutine Finished()
        {
            return new Coroutine { m_done = true };
        }

        internal static Coroutine Start(MonoBehaviour host, IEnumerator routine, string name)
        {
            if (routine == null)
                return Finished();
            if (!host.m_gameObject.LiveActive)
            {
                Debug.LogError("Coroutine couldn't be started because the game object '" + host.name + "' is inactive!");
                return Finished();
            }
            Coroutine c = new Coroutine { m_host = host, m_routine = routine, m_name = name };
            s_running.Add(c);
            Step(c);
            return c;
        }

        static void Step(Coroutine c)
        {
            bool more;
            try
            {
                more = c.m_routine.MoveNext();
            }
            catch (Exception e)
            {
                Debug.LogException(e);
                more = false;
            }
            if (c.m_done)
                return;
            if (!more)
            {
                Finish(c);
                return;
            }
            object y = c.m_routine.Current;
            c.m_wait = y;
            c.m_waitFrame = Engine.s_inFrame ? Time.frameCount : Time.frameCount - 1;   // between frames: resume in the next one
            WaitForSeconds w = y as WaitForSeconds;
            if (w != null)
                c.m_resumeAt = Time.s_time + w.m_Seconds;
            Coroutine child = y as Coroutine;
            if (child != null && !child.m_done)
            {
                if (child.m_waiters == null)
                    child.m_waiters = new List<Coroutine>();
                child.m_waiters.Add(c);
            }
        }

        // A coroutine waiting for this one resumes at once, in the same frame.
        static void Finish(Coroutine c)
        {
            c.m_done = true;
            if (c.m_waiters == null)
                return;
            foreach (Coroutine w in c.m_waiters.ToArray())
                if (!w.m_done && ReferenceEquals(w.m_wait, c))
                    Step(w);
        }

        // Anything yielded waits at least until the next frame.
        static bool Ready(Coroutine c)
        {
            if (Time.frameCount <= c.m_waitFrame)
                return false;
            object y = c.m_wait;
            if (y is WaitForSeconds)
                return Time.s_time >= c.m_resumeAt;
            Coroutine child = y as Coroutine;
            if (child != null)
                return child.m_done;
            WWW www = y as WWW;
            if (www != null)
                return www.isDone;
            AsyncOperation op = y as AsyncOperation;
            if (op != null)
                return op.isDone;
            return true;
        }

        internal static void ResumeAll()
        {
            foreach (Coroutine c in s_running.ToArray())
                if (!c.m_done && Ready(c))
                    Step(c);
            s_running.RemoveAll(c => c.m_done);
        }

        internal static void Stop(MonoBehaviour host, string name)
        {
            foreach (Coroutine c in s_running)
                if (ReferenceEquals(c.m_host, host) && (name == null || c.m_name == name))
                    c.m_done = true;
        }

        internal static void Invoke(MonoBehaviour host, string name, float time)
        {
            s_timers.Add(new Timer { host = host, name = name, due = Time.s_time + time });
        }

        internal static void CancelInvoke(MonoBehaviour host, string name)
        {
            foreach (Timer t in s_timers)
                if (ReferenceEquals(t.host, host) && (name == null || t.name == name))
                    t.cancelled = true;
            s_timers.RemoveAll(t => t.cancelled);
        }

        internal static bool IsInvoking(MonoBehaviour host, string name)
        {
            return s_timers.Exists(t => ReferenceEquals(t.host, host) && t.name == name && !t.cancelled);
        }

        // Due timers in order of their time; the host may be disabled, but not destroyed.
        internal static void RunTimers()
        {
            double now = Time.s_time;
            List<Timer> due = s_timers.Where(t => t.due <= now).OrderBy(t => t.due).ToList();
            if (due.Count == 0)
                return;
            foreach (Timer t in due)
            {
                if (t.cancelled)
                    continue;
                s_timers.Remove(t);
                if (t.host == null)
                    continue;
                Engine.Call(t.host, ScriptInfo.Method0(t.host.GetType(), t.name), null);
            }
        }

        internal static void Clear()
        {
            foreach (Coroutine c in s_running)
                c.m_done = true;
            s_running.Clear();
            s_timers.Clear();
        }
    }
}
