// Stand-in for Jotunn's ItemManager: the events fired when the game's item database is filled.
using System;

namespace Jotunn.Managers
{
    public static class ItemManager
    {
        public static event Action OnItemsRegistered;
        public static event Action OnItemsRegisteredFejd;

        internal static void InvokeItemsRegistered() => OnItemsRegistered?.Invoke();
        internal static void InvokeItemsRegisteredFejd() => OnItemsRegisteredFejd?.Invoke();
    }
}
