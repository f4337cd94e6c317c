// Stand-in for Unity's engine (UnityEngine): Debug log, written to the console or to Engine.LogSink.
using System;

namespace UnityEngine
{
    public static class Debug
    {
        public static bool isDebugBuild { get { return false; } } // a release player: cheats and debug-only paths stay off

        public static void Log(object message) { Write("", message, false); }
        /// <summary>
        /// The context object is ignored here, while Unity uses it to link the logged message to
        /// that object.
        /// </summary>
        public static void Log(object message, Object context) { Write("", message, false); }
        public static void LogWarning(object message) { Write("Warning: ", message, false); }
        public static void LogWarning(object message, Object context) { Write("Warning: ", message, false); }
        public static void LogError(object message) { Write("Error: ", message, true); }
        public static void LogError(object message, Object context) { Write("Error: ", message, true); }
        public static void LogException(Exception exception) { Write("Exception: ", exception, true); }
        public static void LogException(Exception exception, Object context) { Write("Exception: ", exception, true); }

        static void Write(string prefix, object message, bool error)
        {
            string text = prefix + (message == null ? "Null" : message.ToString());
            Action<string> sink = Engine.LogSink;
            if (sink != null)
                sink(text);
            else if (error)
                Console.Error.WriteLine(text);
            else
                Console.WriteLine(text);
        }
    }
}
