// Stand-in for Unity's engine (UnityEngine): Screen size (1280 x 720 headless; the start may set it).
namespace UnityEngine
{
    public static class Screen
    {
        public static int width { get; set; } = 1280;
        public static int height { get; set; } = 720;
    }
}
