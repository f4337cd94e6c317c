// Stand-in for Unity's engine (UnityEngine): Space (World or Self) for Transform operations.
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }
}
