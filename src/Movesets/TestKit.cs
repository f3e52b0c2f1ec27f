/*
 * Three console commands for trying out movesets. One adds a kit of weapons and shields to the
 * local player's inventory at a chosen quality. One reloads this mod's config and the configs
 * other mods registered with Movesets. One fires an animator trigger on the local player by name.
 * The kit and animation commands are marked as cheats and the reload command is not; each reports
 * its outcome in the console.
 */
using System;
using System.Collections.Generic;
using System.Globalization;
using System.Linq;
using BepInEx.Configuration;
using HarmonyLib;
using Jotunn.Entities;
using Jotunn.Managers;
using UnityEngine;
using ActiveCombat.Movement;

namespace ActiveCombat.Movesets
{
    /// <summary>
    /// <c>activecombat_testkit [quality]</c>: one weapon of every moveset class,
    /// a buckler, a round shield, and a second sword, axe, mace and knife to
    /// dual wield.
    /// </summary>
    internal sealed class TestKitCommand : ConsoleCommand
    {
        /// <summary>
        /// The class in each entry is not read here, because Prefabs yields only the prefab names.
        /// </summary>
        private static readonly (WeaponClass Class, string Prefab)[] Kit =
        {
            (WeaponClass.Fists, "FistFenrirClaw"),
            (WeaponClass.Knives, "KnifeSilver"),
            (WeaponClass.DualKnives, "KnifeSkollAndHati"),
            (WeaponClass.Swords, "SwordIron"),
            (WeaponClass.Greatswords, "THSwordKrom"),
            (WeaponClass.Axes, "AxeIron"),
            (WeaponClass.DualAxes, "AxeBerzerkr"),
            (WeaponClass.Battleaxes, "Battleaxe"),
            (WeaponClass.Maces, "MaceIron"),
            (WeaponClass.Sledges, "SledgeIron"),
            (WeaponClass.Spears, "SpearBronze"),
            (WeaponClass.Atgeirs, "AtgeirIron"),
        };

        private static readonly string[] Shields = { "ShieldBronzeBuckler", "ShieldBanded" };

        // Second weapons for dual wielding: sword, axe, mace and knife.
        private static readonly string[] OffHands = { "SwordBronze", "AxeBronze", "MaceBronze", "KnifeCopper" };

        public override string Name => "activecombat_testkit";
        public override string Help => "[quality 1-4] Gives one weapon of every ActiveCombat moveset class (including those other mods add), a buckler, a round shield, and a second sword, axe, mace and knife for dual wielding.";
        public override bool IsCheat => true;

        public override void Run(string[] args)
        {
            var player = Player.m_localPlayer;
            if (player == null) return;

            // A missing or unparsable argument gives quality 1, and any other number is clamped:
            // "7" becomes 4 and "0" becomes 1.
            int quality = args.Length > 0 && int.TryParse(args[0], NumberStyles.Integer, CultureInfo.InvariantCulture, out int parsed)
                ? parsed
                : 1;
            quality = Mathf.Clamp(quality, 1, 4);

            Inventory inventory = player.GetInventory();
            var missing = new List<string>();
            int added = 0;

            foreach (string prefab in Prefabs())
            {
                // A null result from AddItem is counted as missing, whether the prefab doesn't
                // exist or there is no room. Items go in Prefabs order, so once the inventory
                // fills, every later prefab lands in the missing list.
                if (inventory.AddItem(prefab, 1, quality, 0, player.GetPlayerID(), player.GetPlayerName(), true) != null)
                    added++;
                else
                    missing.Add(prefab);
            }

            string result = $"ActiveCombat test kit: added {added} items at quality {quality}.";

            if (missing.Count > 0)
                result += " Not added (inventory full or item missing): " + string.Join(", ", missing);

            Console.instance.Print(result);
        }

        private static IEnumerable<string> Prefabs()
        {
            // Order is moveset classes, shields, off-hand weapons, then other mods' additions.
            // Being lazy, the enumeration reads AddedTestKit when the command runs, so later
            // additions are included.
            foreach (var (_, prefab) in Kit) yield return prefab;
            foreach (string prefab in Shields) yield return prefab;
            foreach (string prefab in OffHands) yield return prefab;
            foreach (string prefab in Movesets.AddedTestKit) yield return prefab;
        }
    }

    /// <summary>
    /// <c>activecombat_reload</c>: re-reads the config file from disk, so value
    /// changes (and newly added keys) take effect without a restart.
    /// </summary>
    internal sealed class ReloadConfigCommand : ConsoleCommand
    {
        /// <summary>
        /// The config passed in at construction, reloaded before any added ones.
        /// </summary>
        private readonly ConfigFile _config;

        public ReloadConfigCommand(ConfigFile config) { _config = config; }

        public override string Name => "activecombat_reload";
        public override string Help => "Reloads ActiveCombat's config file, and those of mods that add weapon classes to it. On a server, synced settings still use the server's values.";

        public override void Run(string[] args)
        {
            _config.Reload();
            // Added configs are reloaded too, skipping this command's own so it isn't read twice.
            foreach (ConfigFile added in Movesets.AddedConfigs)
                if (added != _config) added.Reload();
            Console.instance.Print("ActiveCombat config reloaded.");
        }
    }

    /// <summary>
    /// <c>activecombat_anim &lt;animation&gt;</c>: plays an attack animation on
    /// the local player, for testing moveset entries.
    /// </summary>
    internal sealed class PlayAnimationCommand : ConsoleCommand
    {
        public override string Name => "activecombat_anim";
        public override string Help => "<animation> Plays a player attack animation, for picking moveset entries. Without one, lists them.";
        public override bool IsCheat => true;

        /// <summary>
        /// Offers every known animation name as a completion for the argument.
        /// </summary>
        public override List<string> CommandOptionList() => MovesetAnimations.All.ToList();

        public override void Run(string[] args)
        {
            var player = Player.m_localPlayer;

            // With no argument, or with no local player, the command lists the animations instead
            // of playing one.
            if (args.Length == 0 || player == null)
            {
                Console.instance.Print("Animations: " + string.Join(", ", MovesetAnimations.All));
                return;
            }

            // The name goes to the trigger without being checked against the list, and the Playing
            // message prints either way.
            player.m_zanim.SetTrigger(args[0]);
            Console.instance.Print($"Playing {args[0]}.");
        }
    }
}
