using System;
using System.Globalization;
using System.Text.RegularExpressions;
using Jotunn.Managers;
using UnityEngine;
using ActiveCombat.Core;

namespace ActiveCombat.Magic
{
    /// <summary>
    /// Scales what a spell costs in health by
    /// <see cref="CombatConfig.BloodMagicHealthMultiplier"/>. 1 is vanilla.
    /// </summary>
    /// <remarks>
    /// The health-use line of an item's tooltip is rewritten to the scaled
    /// cost, from the same multiplier; a multiplier of 0 or less removes the
    /// line.
    /// </remarks>
    internal static class BloodMagicCost
    {
        public const string Feature = "Blood magic cost";

        public static float Scale(float cost)
            => cost * CombatConfig.BloodMagicHealthMultiplier.Value;

        /// <summary>
        /// The match includes the leading newline, so removing it removes the whole line. Value
        /// uses a dot decimal and an optional %.
        /// </summary>
        private static readonly Regex HealthUse = new Regex(
            @"\n\$item_healthuse: <color=orange>(?<value>[0-9]+(?:\.[0-9]+)?)(?<percent>%?)</color>",
            RegexOptions.Compiled);

        public static string AdjustTooltip(string tooltip)
        {
            float multiplier = CombatConfig.BloodMagicHealthMultiplier.Value;

            // A multiplier of 1 leaves the tooltip exactly as the game built it.
            if (tooltip == null || Mathf.Approximately(multiplier, 1f)
                // Nothing to find on a tooltip without a health cost.
                || tooltip.IndexOf("$item_healthuse", StringComparison.Ordinal) < 0)
                return tooltip;

            return HealthUse.Replace(tooltip, match =>
            {
                // Zero or a negative multiplier drops the line, newline included.
                if (multiplier <= 0f) return "";

                // Percentages keep one decimal, flat costs up to two.
                float scaled = float.Parse(match.Groups["value"].Value, CultureInfo.InvariantCulture) * multiplier;
                string percent = match.Groups["percent"].Value;
                // Example at 1.5: "10%" becomes "15.0%", a flat 12 becomes "18", and 12.5 at 0.5
                // becomes "6.25".
                string format = percent.Length > 0 ? "0.0" : "0.##";

                return $"\n$item_healthuse: <color=orange>{scaled.ToString(format, CultureInfo.InvariantCulture)}{percent}</color>";
            });
        }
    }
}
