// Stand-in for the game's string hashing: a hash of a name that is the same on every run.
public static partial class StringExtensionMethods
{
    public static int GetStableHashCode(this string text) => UnityEngine.Animator.StringToHash(text);
}
