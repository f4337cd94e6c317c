// Stand-in for Unity's engine (UnityEngine): SendMessageOptions enum.
namespace UnityEngine
{
    public enum SendMessageOptions
    {
        RequireReceiver = 0,
        DontRequireReceiver = 1
    }
}
