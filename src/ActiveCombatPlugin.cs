/*
 * Sets up the mod when it loads and undoes it when it is destroyed. Awake reads the saved defaults
 * before binding the combat config, then registers the console commands, loads translations and
 * applies patches through SafePatcher. The creature contact subscription checks SafePatcher's
 * feature state, so it has to come after PatchAll. Start binds weapon movesets and dual wield
 * stances once other mods have registered their weapons, then prunes old moveset entries and moves
 * old defaults.
 */
using BepInEx;
using HarmonyLib;
using ActiveCombat.Adrenaline;
using ActiveCombat.Core;
using ActiveCombat.Food;
using ActiveCombat.Magic;
using ActiveCombat.Movement;
using ActiveCombat.Movesets;
using ActiveCombat.Progression;
using Jotunn.Entities;
using Jotunn.Managers;
using Jotunn.Utils;

namespace ActiveCombat
{
    [BepInPlugin(PluginGUID, PluginName, PluginVersion)]
    [BepInDependency(Jotunn.Main.ModGuid)]
    [NetworkCompatibility(CompatibilityLevel.EveryoneMustHaveMod, VersionStrictness.Minor)]
    public class ActiveCombatPlugin : BaseUnityPlugin
    {
        public const string PluginGUID = "norvedor.activecombat";
        public const string PluginName = "Active Combat";
        public const string PluginVersion = "0.6.1";

        internal static BepInEx.Logging.ManualLogSource Log { get; private set; }

        private Harmony _harmony;

        private void Awake()
        {
            Log = Logger;

            // ReadSavedDefaults runs before CombatConfig.Bind, and its counterpart MoveOldDefaults
            // runs only at the end of Start, once every binding exists.
            ConfigMigration.ReadSavedDefaults(Config);
            CombatConfig.Bind(Config);

            CommandManager.Instance.AddConsoleCommand(new TestKitCommand());
            CommandManager.Instance.AddConsoleCommand(new ReloadConfigCommand(Config));
            CommandManager.Instance.AddConsoleCommand(new PlayAnimationCommand());

            Translations.Load();

            _harmony = new Harmony(PluginGUID);
            SafePatcher.PatchAll(_harmony, Config, Logger);

            // The contacts subscription is tied to SafePatcher's view of the sliding feature,
            // which is why it follows PatchAll.
            if (SafePatcher.IsOn("Sliding past creatures")) { CharacterContacts.Subscribe(); }

            WeightClasses.Subscribe();
        }

        private void Start()
        {
            // Weapons are registered by other mods during their Awake so need to be in Start.

            Movesets.Movesets.BindConfig(Config);
            DualWield.Stances.BindConfig(Config);
            Movesets.Movesets.RemoveOldEntries(Config);
            ConfigMigration.MoveOldDefaults(Config);
        }

        private void OnDestroy()
        {
            CharacterContacts.Unsubscribe();
            WeightClasses.Unsubscribe();

            // The null check covers the case where Awake stopped before the Harmony instance was
            // created.
            _harmony?.UnpatchSelf();
        }
    }
}
