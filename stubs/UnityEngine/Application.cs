// Stand-in for Unity's engine (UnityEngine): Application (headless player).
namespace UnityEngine
{
    public static class Application
    {
        public static bool isEditor { get { return false; } }
        public static bool isPlaying { get { return true; } }
        public static bool isWebPlayer { get { return false; } }
        public static int targetFrameRate { get; set; } = -1;
        public static string loadedLevelName { get; internal set; } = "";

        public static void Quit()
        {
            Engine.QuitRequested = true;
        }

        // As in Unity the switch happens at the end of the current frame (see Engine.Frame).
        public static void LoadLevel(string name)
        {
            Engine.s_pendingLevel = name;
        }

        public static void OpenURL(string url)
        {
            Debug.Log("Application.OpenURL: " + url);
        }
    }
}
