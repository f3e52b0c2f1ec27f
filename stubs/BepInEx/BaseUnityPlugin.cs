// Stand-in for BepInEx's plug-in base class, its attributes, its paths and the loader's start of a
// plug-in (Chainloader).
using System;
using System.IO;
using System.Reflection;
using BepInEx.Configuration;
using BepInEx.Logging;
using UnityEngine;

namespace BepInEx
{
    [AttributeUsage(AttributeTargets.Class)]
    public class BepInPlugin : Attribute
    {
        public BepInPlugin(string GUID, string Name, string Version)
        {
            this.GUID = GUID;
            this.Name = Name;
        }

        public string GUID { get; }
        public string Name { get; }
    }

    [AttributeUsage(AttributeTargets.Class, AllowMultiple = true)]
    public class BepInDependency : Attribute
    {
        public BepInDependency(string DependencyGUID) { }
    }

    public static class Paths
    {
        /// <summary>BepInEx/config under the working directory.</summary>
        public static string ConfigPath => Path.Combine(Directory.GetCurrentDirectory(), "BepInEx", "config");
    }

    /// <summary>A plug-in: its log is named after it and its settings live in BepInEx/config/&lt;GUID&gt;.cfg.</summary>
    public abstract class BaseUnityPlugin : MonoBehaviour
    {
        protected BaseUnityPlugin()
        {
            BepInPlugin metadata = GetType().GetCustomAttribute<BepInPlugin>()!;
            Logger = new ManualLogSource(metadata.Name);
            Config = new ConfigFile(Path.Combine(Paths.ConfigPath, metadata.GUID + ".cfg"), true);
        }

        public ManualLogSource Logger { get; }
        public ConfigFile Config { get; }
    }
}

namespace BepInEx.Bootstrap
{
    public static class Chainloader
    {
        /// <summary>Starts a plug-in as the loader does: its component on a new GameObject (constructor, then Awake), then Start.</summary>
        public static BaseUnityPlugin LoadPlugin(Type pluginType) => LoadPlugins(pluginType)[0];

        /// <summary>Starts plug-ins in the order given: every one's Awake, then their Start.</summary>
        public static BaseUnityPlugin[] LoadPlugins(params Type[] pluginTypes)
        {
            BaseUnityPlugin[] plugins = Array.ConvertAll(pluginTypes,
                type => (BaseUnityPlugin)new GameObject(type.GetCustomAttribute<BepInPlugin>()!.Name).AddComponent(type));
            PlayerLoop.StartPending();
            return plugins;
        }
    }
}
