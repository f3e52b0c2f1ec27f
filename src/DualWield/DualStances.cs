/*
 * Picks a dual-wield stance for a humanoid from the class each hand's item becomes when dual
 * wielded. Knives take precedence over axes and maces.
 */
using UnityEngine;
using Jotunn.Managers;
using ActiveCombat.Core;
using ActiveCombat.Movesets;

namespace ActiveCombat.DualWield
{
    internal static class DualStances
    {
        public static DualStance Of(Humanoid humanoid)
        {
            if (!OffHand.IsDualWielding(humanoid))
                return DualStance.None;

            bool main = WeaponClasses.DualWieldAs(humanoid.m_rightItem) == WeaponClass.Knives;
            bool off = WeaponClasses.DualWieldAs(humanoid.m_leftItem) == WeaponClass.Knives;

            // A knife in the right hand gives TwinBlades whatever the left holds. A knife only in
            // the left gives MainGauche.
            if (main)
                return DualStance.TwinBlades;
            if (off)
                return DualStance.MainGauche;

            bool mainChop = IsChopper(WeaponClasses.DualWieldAs(humanoid.m_rightItem)); // Axes or Maces
            bool offChop = IsChopper(WeaponClasses.DualWieldAs(humanoid.m_leftItem));

            // Any mix of axes and maces, such as an axe with a mace, is TwinChops. Every other
            // pair, a sword with an axe for one, falls to SwordPair.
            return mainChop && offChop
                ? DualStance.TwinChops
                : DualStance.SwordPair;
        }

        private static bool IsChopper(WeaponClass weapon) => weapon == WeaponClass.Axes || weapon == WeaponClass.Maces;
    }
}
