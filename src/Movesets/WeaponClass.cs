using System;
using System.Collections.Generic;
using HarmonyLib;
using ActiveCombat.Core;

namespace ActiveCombat.Movesets
{
    /// <summary>
    /// The class of weapon an item belongs to, which tells ActiveCombat which
    /// attack animations the player's attack input plays.
    /// </summary>
    internal sealed class WeaponClass
    {
        /// <summary>
        /// Keys are upper-cased names, so lookups ignore case. This must stay above the class
        /// fields: static initializers run in textual order, and each constructor below writes into
        /// this map.
        /// </summary>
        private static readonly Dictionary<string, WeaponClass> ByName = new Dictionary<string, WeaponClass>();

        /// <summary>
        /// None is an ordinary registered class, so Named("none") returns it and Add("None")
        /// throws.
        /// </summary>
        public static readonly WeaponClass None = new WeaponClass("None");
        public static readonly WeaponClass Fists = new WeaponClass("Fists");
        public static readonly WeaponClass Knives = new WeaponClass("Knives");
        public static readonly WeaponClass DualKnives = new WeaponClass("DualKnives");
        public static readonly WeaponClass Swords = new WeaponClass("Swords");
        public static readonly WeaponClass Greatswords = new WeaponClass("Greatswords");
        public static readonly WeaponClass Axes = new WeaponClass("Axes");
        public static readonly WeaponClass DualAxes = new WeaponClass("DualAxes");
        public static readonly WeaponClass Battleaxes = new WeaponClass("Battleaxes");
        public static readonly WeaponClass Maces = new WeaponClass("Maces");
        public static readonly WeaponClass Sledges = new WeaponClass("Sledges");
        public static readonly WeaponClass Spears = new WeaponClass("Spears");
        public static readonly WeaponClass Atgeirs = new WeaponClass("Atgeirs");

        /// <summary>The classes a second weapon of which can dual wield, each as itself.</summary>
        public static readonly WeaponClass[] OneHanded = { Swords, Axes, Maces, Knives };

        /// <summary>
        /// This runs after every field initializer, so OneHanded is already filled. Only these four
        /// classes dual wield as themselves; other built-in classes keep a null DualWieldAs.
        /// </summary>
        static WeaponClass()
        {
            foreach (WeaponClass weaponClass in OneHanded)
                weaponClass.DualWieldAs = weaponClass;
        }

        private WeaponClass(string name)
        {
            Name = name;
            // A later class with the same upper-cased name would replace this entry. Add guards
            // against that by checking Named first.
            ByName[name.ToUpperInvariant()] = this;
        }

        public string Name { get; }

        /// <summary>
        /// Recommended movement-speed change of this weight class, as the game
        /// uses it for a weapon's <c>m_movementModifier</c>.
        /// <see cref="CombatConfig.WeightClasses"/> applies it and overrides
        /// whatever a weapon's item config says. <c>null</c> is no opinion.
        /// </summary>
        public float? MovementModifier { get; private set; }

        /// <summary>
        /// The class a weapon of this class becomes when dual wielded: itself
        /// for the one-handed classes, <c>null</c> where there is none.
        /// </summary>
        public WeaponClass DualWieldAs { get; private set; }

        public override string ToString() => Name;

        /// <summary>
        /// The class called <paramref name="name"/>, ignoring case, or
        /// <c>null</c> if there is none.
        /// </summary>
        public static WeaponClass Named(string name)
            => name != null && ByName.TryGetValue(name.ToUpperInvariant(), out WeaponClass weaponClass) ? weaponClass : null;

        /// <summary>
        /// Registers a new weapon class.
        /// </summary>
        /// <param name="name">Unique, ignoring case.</param>
        /// <param name="movementModifier">
        /// Recommended change to movement speed while wielding one, in the
        /// game's own scale; <see cref="CombatConfig.WeightClasses"/> applies
        /// it, overriding what the weapon's item config says. <c>null</c> is no
        /// opinion.
        /// </param>
        /// <param name="dualWieldAs">The class this becomes when dual wielding, or <c>null</c>.</param>
        /// <exception cref="ArgumentException">There's already a class by that name.</exception>
        public static WeaponClass Add(string name, float? movementModifier, WeaponClass dualWieldAs)
        {
            // The check ignores case, so "swords" collides with Swords.
            if (Named(name) != null)
                throw new ArgumentException($"There's already a weapon class named {name}.", nameof(name));

            // The constructor has already put the class in ByName before these properties are set.
            return new WeaponClass(name)
            {
                MovementModifier = movementModifier,
                DualWieldAs = dualWieldAs,
            };
        }
    }
}
