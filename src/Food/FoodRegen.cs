using ActiveCombat.Regen;
using HarmonyLib;
using UnityEngine;
using ActiveCombat.Core;

namespace ActiveCombat.Food
{
    /// <summary>
    /// Stamina and eitr regeneration from the foods eaten, in proportion to
    /// each food's health regen, scaled by
    /// <see cref="CombatConfig.FoodStaminaRegen"/>/
    /// <see cref="CombatConfig.FoodEitrRegen"/>, per <see cref="TickSeconds"/>.
    /// </summary>
    internal static class FoodRegen
    {
        public const string Feature = "Food regen";
        public const float TickSeconds = 10f;
        
        /// <summary>
        /// A food's health regen per tick, times <paramref name="amount"/> over
        /// its health bonus.
        /// </summary>
        private static float PerTick(ItemDrop.ItemData.SharedData food, float amount)
            => food.m_food > 0f ? food.m_foodRegen * amount / food.m_food : 0f;

        /// <summary>
        /// Example: a food with 50 health, 3 hp/tick and 40 stamina gives 3 × 40 / 50 = 2.4 stamina
        /// per tick, times FoodStaminaRegen. A food with no health bonus gives 0.
        /// </summary>
        public static float Stamina(ItemDrop.ItemData.SharedData food)
            => PerTick(food, food.m_foodStamina) * CombatConfig.FoodStaminaRegen.Value;

        public static float Eitr(ItemDrop.ItemData.SharedData food)
            => PerTick(food, food.m_foodEitr) * CombatConfig.FoodEitrRegen.Value;

        public static bool Continuous => CombatConfig.FoodContinuousRegen.Value;

        /// <summary>
        /// <paramref name="seconds"/> worth of food regen: health, when
        /// <see cref="Continuous"/>, through SEMan's health regen multiplier,
        /// stamina unless <see cref="ActionRegen.StaminaRegenBlocked"/>, and
        /// eitr.
        /// </summary>
        public static void Restore(Player player, float seconds)
        {
            // Fraction of a tick: 2 s gives 0.2.
            float tick = seconds / TickSeconds;

            float health = 0f, stamina = 0f, eitr = 0f;

            for (int i = 0; i < player.m_foods.Count; i++)
            {
                Player.Food food = player.m_foods[i];

                // Health uses each food's own regen as it is; only stamina and eitr are derived
                // from it.
                health += food.m_item.m_shared.m_foodRegen;
                stamina += Stamina(food.m_item.m_shared);
                eitr += Eitr(food.m_item.m_shared);
            }

            // Health is restored only while Continuous is on; stamina and eitr are restored either
            // way.
            if (Continuous && health > 0f)
            {
                float multiplier = 1f;
                // Starts at 1 so that status effects can scale it.
                player.m_seman.ModifyHealthRegen(ref multiplier);
                player.Heal(health * multiplier * tick, false);
            }

            stamina *= tick;
            eitr *= tick;

            // While blocked, this call's stamina is dropped, not saved for later.
            if (stamina > 0f && !ActionRegen.StaminaRegenBlocked(player))
                player.AddStamina(stamina);

            if (eitr > 0f)
                player.AddEitr(eitr);
        }
    }
    /// <summary>
    /// Appends the food's stamina/eitr per-tick gain to its tooltip, after the
    /// health-regen line (<c>$item_food_regen</c>).
    /// </summary>
    internal static class FoodTooltip
    {
        public static string AddRegen(string tooltip, ItemDrop.ItemData.SharedData food)
        {
            float stamina = FoodRegen.Stamina(food);
            float eitr = FoodRegen.Eitr(food);
            // A food with no stamina or eitr gain keeps its tooltip unchanged.
            if (stamina <= 0f && eitr <= 0f)
                return tooltip;

            string extra = "";
            if (stamina > 0f)
                extra += ", <color=#ffff80ff>" + Format(stamina) + " $activecombat_stamina_per_tick</color>";
            if (eitr > 0f)
                extra += ", <color=#9090ffff>" + Format(eitr) + " $activecombat_eitr_per_tick</color>";

            // Only the first matching line is extended. A tooltip without one is returned
            // unchanged.
            return HealthRegenLine.Replace(tooltip, match => match.Value + extra, 1);
        }

        /// <summary>
        /// One decimal at most: 2.4 gives "2.4", 2.0 gives "2".
        /// </summary>
        private static string Format(float value)
            => value.ToString("0.#", System.Globalization.CultureInfo.InvariantCulture);

        /// <summary>
        /// Needs the line to end exactly in "hp/tick&lt;/color&gt;".
        /// </summary>
        private static readonly System.Text.RegularExpressions.Regex HealthRegenLine = new System.Text.RegularExpressions.Regex(@"(\$item_food_regen: <color=orange>[^<]*hp/tick</color>)");
    }
}
