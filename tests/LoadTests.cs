/*
 * Tests of start-up, config handling and console commands. Many run a separate host through
 * Host.RunHost with a script and starting config text, then read back its output and the config it
 * saved. Others bind settings in throwaway files from TempConfig, or call the migration steps
 * directly. The cases cover DisabledFeatures, moving settings left at an old default, removing old
 * moveset keys, the testkit, reload and anim commands, and what a patch failure turns off.
 * StartupHook empties a named game method before the plug-in loads.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Reflection;
using System.Text.RegularExpressions;
using ActiveCombat.Api;
using ActiveCombat.Core;
using ActiveCombat.Movesets;
using BepInEx.Configuration;
using HarmonyLib;
using Xunit;

public class LoadTests
{
    [Fact]
    public void HostStartBindsEverySectionAndTurnsNothingOff()
    {
        var (output, config) = Host.RunHost("");
        Assert.DoesNotContain("is off", output);
        // A sample of sections, from general ones to per-stance steps, that must exist in the
        // config the host saves.
        foreach (string section in new[] { "[Actions]", "[Magic]", "[Debug]", "[Moveset.Atgeirs.Counter]", "[Stance.MainGauche.Step4]" })
            Assert.Contains(section, config);
    }

    [Fact]
    public void DisabledFeaturesTurnsAdrenalineOffAndWarnsOfUnknownNames()
    {
        var (output, _) = Host.RunHost("equip TrinketAdrenaline\nequip SwordIron\nwait 1\nattack\nwait 1.5\nstats\n",
            "[Debug]\nDisabledFeatures = adrenaline, Nope\n");
        Assert.Contains("Feature \"Adrenaline\" is off: turned off in the config.", output);
        Assert.Contains("there is no feature called \"Nope\"", output);
        // The unknown name only warns, so Adrenaline is the one feature reported off.
        Assert.Single(Regex.Matches(output, "is off"));
        // Vanilla's one point for the hit, not the plug-in's multiplied gain.
        Assert.Contains("adrenaline 1/30", output);
    }

    [Theory]
    [InlineData("2", "3", true)]
    [InlineData("5", "5", false)]
    public void OldDefaultMovesAndAHandEditStays(string saved, string expected, bool moved)
    {
        // A value equal to the saved default of 2 moves to the current default of 3, and the host
        // reports the move. A hand-edited 5 stays.
        var (output, config) = Host.RunHost("", "[Adrenaline]\n# Default value: 2\nHitGainMultiplier = " + saved + "\n");
        Assert.Contains("HitGainMultiplier = " + expected + "\n", config);
        Assert.Equal(moved, output.Contains("Moved 1 setting left at an old default"));
    }

    [Fact]
    public void StartRemovesOldMovesetEntries()
    {
        // The whole-class section, the Plunge section and the Sprint Reach key are removed, while
        // Sprint's Damage is kept.
        var (_, config) = Host.RunHost("", "[Moveset.Swords]\nDamage = 1.5\n[Moveset.Swords.Plunge]\nDamage = 2\n"
            + "[Moveset.Swords.Sprint]\nReach = 3\nDamage = 1.4\n");
        Assert.DoesNotContain("[Moveset.Swords]", config);
        Assert.DoesNotContain("[Moveset.Swords.Plunge]", config);
        Assert.DoesNotContain("Reach =", config);
        Assert.Contains("Damage = 1.4", config);
    }

    [Fact]
    public void TestKitFillsTheInventory()
    {
        Player player = Host.Fresh();
        // Asking for quality 7 adds every item at quality 4. A second run adds 14 and names the
        // four that no longer fit.
        string output = Host.Output(() => World.Command("activecombat_testkit 7"));
        Assert.Contains("added 18 items at quality 4", output);
        Assert.Equal(18, player.GetInventory().GetAllItems().Count);
        Assert.All(player.GetInventory().GetAllItems(), item => Assert.Equal(4, item.m_quality));
        Assert.Contains("added 14 items at quality 4. Not added (inventory full or item missing): SwordBronze, AxeBronze, MaceBronze, KnifeCopper",
            Host.Output(() => World.Command("activecombat_testkit 7")));
    }

    [Theory]
    [InlineData("activecombat_testkit")]
    [InlineData("activecombat_testkit x")]
    public void TestKitWithoutANumberIsQualityOne(string line)
    {
        Host.Fresh();
        // With no number, or one that does not parse, the kit is quality 1.
        Assert.Contains("added 18 items at quality 1.", Host.Output(() => World.Command(line)));
    }

    [Fact]
    public void ReloadTakesEditedValuesFromThePluginsAndAnAddedClassesFile()
    {
        ConfigFile added = TempConfig("");
        // The class's file is registered with the API, so the reload picks it up alongside the
        // plug-in's own config.
        ActiveCombatApi.AddWeaponClass(added, new WeaponClassDefinition("ReloadTestClass"));
        string path = Host.Config.ConfigFilePath;
        using (Host.Set("Adrenaline", "HitGainMultiplier", 3f))
        {
            // The file on disk is edited from 3 to 1 after Host.Set wrote 3, so only a reload from
            // disk can make the value 1.
            File.WriteAllText(path, File.ReadAllText(path).Replace("HitGainMultiplier = 3", "HitGainMultiplier = 1"));
            File.WriteAllText(added.ConfigFilePath, "[Moveset.ReloadTestClass.Sprint]\nAnimation = swing_axe1\n");
            Assert.Contains("ActiveCombat config reloaded.", Host.Output(() => World.Command("activecombat_reload")));
            Assert.Equal(1f, CombatConfig.AdrenalineHitGain.Value);
            Assert.Equal("swing_axe1", added.First(pair => pair.Key.Section == "Moveset.ReloadTestClass.Sprint" && pair.Key.Key == "Animation").Value.BoxedValue);
        }
    }

    [Fact]
    public void AnimCommandListsAndPlays()
    {
        Player player = Host.Fresh();
        Assert.Contains("Animations: " + string.Join(", ", MovesetAnimations.All), Host.Output(() => World.Command("activecombat_anim")));
        Assert.Contains("Playing swing_axe1.", Host.Output(() => World.Command("activecombat_anim swing_axe1")));
        World.Wait(0.3f);
        Assert.Equal("swing_axe1", player.m_animator.GetCurrentAnimatorClipInfo(0)[0].clip.name);
    }

    [Fact]
    public void DisabledFeaturesMatchIgnoringCaseAndSpaces()
    {
        Host.Load();
        ConfigFile config = TempConfig("[Debug]\nDisabledFeatures =  FOOD REGEN ,,movesets , Nope\n");
        HashSet<string> off = null;
        // ReadDisabledFeatures is private, so it is called by reflection. Case, extra spaces and
        // empty entries are ignored, names come back in their own spelling, and unknown names only
        // warn.
        string output = Host.Output(() => off = (HashSet<string>)typeof(SafePatcher)
            .GetMethod("ReadDisabledFeatures", BindingFlags.NonPublic | BindingFlags.Static).Invoke(null, new object[] { config }));
        Assert.Equal(new[] { "Food regen", "Movesets" }, off.Order());
        Assert.Contains("no feature called \"Nope\"", output);
    }

    [Theory]
    [InlineData("Player.RPC_HitWhileDodging", "Feature \"Dodge experience\" is off: Player_RPC_HitWhileDodging_XpPatch couldn't be patched", "adrenaline 5.2/30")]
    [InlineData("Player.UseStamina", "The mod is off: Player_UseStamina_Patch couldn't be patched", "adrenaline 1/30")]
    public void AFailedPatchTurnsOffItsFeatureOrForTheCoreTheMod(string method, string log, string adrenaline)
    {
        // The host runs StartupHook before the plug-in loads.
        Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", typeof(StartupHook).Assembly.Location);
        Environment.SetEnvironmentVariable("ACTIVECOMBAT_EMPTY", method);
        try
        {
            // The adrenaline read differs by case. When only a feature's patch fails, adrenaline
            // keeps the plug-in's 5.2. When a core patch fails, the whole mod is off and vanilla's
            // 1 remains. Dodge experience is vanilla's in both.
            var (output, _) = Host.RunHost("equip TrinketAdrenaline\nequip SwordIron\nwait 1\nattack\nwait 1.5\ndodge\nwait 1.5\nstats\n");
            Assert.Contains(log, output);
            Assert.Single(Regex.Matches(output, "is off"));
            // Adrenaline stays on only after a feature's failure; the dodge patch, patched before
            // the failing one, is off too: vanilla's dodge experience.
            Assert.Contains(adrenaline, output);
            Assert.Contains("Dodge 0 (0.03/", output);
        }
        finally { Environment.SetEnvironmentVariable("DOTNET_STARTUP_HOOKS", null); }
    }

    /// <summary>
    /// "1" and "1.0" both match the saved value, so X moves to the new default of 5. A saved
    /// default goes to the first setting after it in its section, so with W in between, or in
    /// another section, X keeps 1.
    /// </summary>
    [Theory]
    [InlineData("[A]\n# Default value: 1\nX = 1\n", 5f)]
    [InlineData("[A]\n# Default value: 1.0\nX = 1\n", 5f)]
    [InlineData("[A]\n# Default value: 1\nW = 1\nX = 1\n", 1f)]
    [InlineData("[B]\n# Default value: 1\n[A]\nX = 1\n", 1f)]
    public void ASavedDefaultBelongsToTheNextSettingOfItsSection(string file, float expected)
    {
        Host.Load();
        ConfigFile config = TempConfig(file);
        ConfigMigration.ReadSavedDefaults(config);
        ConfigEntry<float> x = config.Bind("A", "X", 5f, "");
        Host.Output(() => ConfigMigration.MoveOldDefaults(config));
        Assert.Equal(expected, x.Value);
    }

    /// <summary>
    /// Only known moveset keys in Moveset or Stance sections are dropped. An unknown key, a key a
    /// stance section does not use, and sections outside both prefixes stay.
    /// </summary>
    [Theory]
    [InlineData("Moveset.Swords", "Animation", true)]
    [InlineData("Moveset.Swords.Plunge", "Damage", true)]
    [InlineData("Stance.TwinBlades.Step1", "Reach", true)]
    [InlineData("Moveset.Swords.Sprint", "OldKey", false)]
    [InlineData("Stance.TwinBlades", "Damage", false)]
    [InlineData("Movesets", "Reach", false)]
    public void RemoveOldEntriesDropsOnlyOldMovesetKeys(string section, string key, bool removed)
    {
        ConfigFile config = TempConfig($"[{section}]\n{key} = 1\n");
        Movesets.RemoveOldEntries(config);
        Assert.Equal(removed, !File.ReadAllText(config.ConfigFilePath).Contains(key));
    }

    private static ConfigFile TempConfig(string text)
    {
        // A new temp subdirectory per call keeps each test's file apart.
        string path = Path.Combine(Directory.CreateTempSubdirectory("activecombat-cfg").FullName, "test.cfg");
        File.WriteAllText(path, text);
        return new ConfigFile(path, false);
    }
}

// Run in the host process when a test names this assembly in DOTNET_STARTUP_HOOKS: before the
// plug-in loads, the method named in ACTIVECOMBAT_EMPTY loses its body, as a game update might change it.
internal static class StartupHook
{
    /// <summary>
    /// The variable holds "Type.Method": the type is looked up in the game's assembly, the one
    /// holding Player.
    /// </summary>
    public static void Initialize()
    {
        string[] method = Environment.GetEnvironmentVariable("ACTIVECOMBAT_EMPTY").Split('.');
        new Harmony("test.update").Patch(AccessTools.Method(typeof(Player).Assembly.GetType(method[0]), method[1]),
            transpiler: new HarmonyMethod(typeof(StartupHook), nameof(Empty)));
    }

    /// <summary>
    /// The transpiler replaces the whole body with a single ret, so the method returns at once.
    /// </summary>
    private static IEnumerable<CodeInstruction> Empty(IEnumerable<CodeInstruction> code) => new[] { new CodeInstruction(System.Reflection.Emit.OpCodes.Ret) };
}
