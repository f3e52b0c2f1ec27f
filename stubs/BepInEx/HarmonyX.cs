// Stand-in for the member that BepInEx's own Harmony build adds and the NuGet package lacks.
namespace HarmonyLib
{
    public static class HarmonyXExtensions
    {
        /// <summary>Takes off every patch this Harmony instance made.</summary>
        public static void UnpatchSelf(this Harmony harmony) => harmony.UnpatchAll(harmony.Id);
    }
}
