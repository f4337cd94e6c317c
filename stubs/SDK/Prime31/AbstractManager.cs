// Stand-in for Prime31's AbstractManager: the "prime[31]" object that delivers plugin events on the main thread.
using System;
using System.Collections.Generic;
using UnityEngine;

namespace Prime31
{
    /// <summary>
    /// The native plugins answer later through UnitySendMessage; here a call queues its answer and the
    /// managers' object raises it in its next Update, so the events arrive a frame after the call.
    /// </summary>
    public class AbstractManager : MonoBehaviour
    {
        private static readonly Queue<Action> pending = new Queue<Action>();
        private static AbstractManager host;

        internal static void Post(Action raise)
        {
            lock (pending)
                pending.Enqueue(raise);

            if (host == null)
            {
                GameObject go = new GameObject("prime[31]");
                host = go.AddComponent<AbstractManager>();
                DontDestroyOnLoad(go);
            }
        }

        // Answers queued while raising wait for the next frame.
        void Update()
        {
            int count;
            lock (pending)
                count = pending.Count;

            for (int i = 0; i < count; i++)
            {
                Action raise;
                lock (pending)
                    raise = pending.Dequeue();
                raise();
            }
        }
    }
}
