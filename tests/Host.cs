// Test helpers: the plug-in loaded once for the whole run through the host's own start, a fresh
// player and creature for each test, settings changed for one test, the host example run as a process.
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using ActiveCombat;
using BepInEx;
using BepInEx.Bootstrap;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

[assembly: CollectionBehavior(DisableTestParallelization = true)]

public static class Host
{
    private static BaseUnityPlugin _plugin;

    public static ConfigFile Config { get { Load(); return _plugin.Config; } }

    /// <summary>The world and the plug-in, started as the host example starts them, once.</summary>
    public static void Load()
    {
        if (_plugin != null) return;
        Directory.SetCurrentDirectory(Directory.CreateTempSubdirectory("activecombat").FullName);
        World.Start();
        _plugin = Chainloader.LoadPlugin(typeof(ActiveCombatPlugin));
        World.Enter();
    }

    /// <summary>Takes every character away and enters the world again: a new player and one creature ahead.</summary>
    public static Player Fresh()
    {
        Load();
        foreach (Character character in Character.GetAllCharacters().ToList())
            UnityEngine.Object.Destroy(character.gameObject);
        // A moment passes before the new player enters, so what the last one did is over (a roll's
        // or a perfect block's window).
        PlayerLoop.Run(1.5f);
        World.Enter();
        return Player.m_localPlayer;
    }

    /// <summary>Sets a setting until the returned object is disposed.</summary>
    public static IDisposable Set(string section, string key, object value)
    {
        ConfigEntryBase entry = Config.First(pair => pair.Key.Section == section && pair.Key.Key == key).Value;
        object old = entry.BoxedValue;
        entry.BoxedValue = value;
        return new Restore(() => entry.BoxedValue = old);
    }

    /// <summary>What the game and the plug-in print while the action runs.</summary>
    public static string Output(Action action)
    {
        TextWriter console = System.Console.Out;
        StringWriter captured = new StringWriter();
        System.Console.SetOut(captured);
        try { action(); }
        finally { System.Console.SetOut(console); }
        return captured.ToString();
    }

    /// <summary>Runs the host example in a new folder, with a config file written there first if given.</summary>
    public static (string Output, string Config) RunHost(string input, string config = null, string arguments = "")
    {
        string folder = Directory.CreateTempSubdirectory("activecombat-host").FullName;
        string path = Path.Combine(folder, "BepInEx", "config", ActiveCombatPlugin.PluginGUID + ".cfg");
        if (config != null)
        {
            Directory.CreateDirectory(Path.GetDirectoryName(path));
            File.WriteAllText(path, config);
        }
        ProcessStartInfo start = new ProcessStartInfo("dotnet", Path.Combine(AppContext.BaseDirectory, "Example.dll") + " " + arguments)
        {
            WorkingDirectory = folder, RedirectStandardInput = true, RedirectStandardOutput = true
        };
        using Process process = Process.Start(start);
        process.StandardInput.Write(input);
        process.StandardInput.Close();
        string output = process.StandardOutput.ReadToEnd();
        process.WaitForExit();
        return (output, File.ReadAllText(path));
    }

    private sealed class Restore : IDisposable
    {
        private readonly Action _undo;
        public Restore(Action undo) { _undo = undo; }
        public void Dispose() => _undo();
    }
}
