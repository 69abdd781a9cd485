// Stand-in for UnityEngine.Space and WrapMode (not Unity's code).
namespace UnityEngine
{
    public enum Space
    {
        World = 0,
        Self = 1
    }

    public enum WrapMode
    {
        Loop = 2,
        PingPong = 4
    }
}
