// Stand-in for UnityEngine's KeyCode: the keys the plug-in reads.
namespace UnityEngine
{
    public enum KeyCode { LeftShift, RightShift, LeftControl, RightControl, LeftAlt, RightAlt }
}
