using ActiveCombat.Core;

namespace ActiveCombat.Food
{
    /// <summary>
    /// Eating fills the bars by as much as it raised their maximums.
    /// </summary>
    internal static class FoodFill
    {
        /// <summary>
        /// The player's maximums, for capturing before <c>Player.EatFood</c>
        /// and diffing after.
        /// </summary>
        public readonly struct Maximums
        {
            public readonly float Health, Stamina, Eitr;

            public Maximums(float health, float stamina, float eitr)
            {
                Health = health;
                Stamina = stamina;
                Eitr = eitr;
            }

            /// <summary>
            /// Capture this before Player.EatFood, then pass it to Apply afterwards.
            /// </summary>
            public static Maximums Of(Player player) => new Maximums(player.GetMaxHealth(), player.GetMaxStamina(), player.GetMaxEitr());
        }

        /// <summary>
        /// Adds to each bar whatever its maximum rose by since
        /// <paramref name="before"/>. Nothing is taken where a maximum fell.
        /// </summary>
        public static void Apply(Player player, Maximums before)
        {
            // The setting is read here, so capturing Maximums costs nothing when it's off.
            if (!CombatConfig.FoodFillsBars.Value) return;

            Maximums after = Maximums.Of(player);

            // Example: max health 100 → 130 heals 30. A lower maximum takes nothing away.
            if (after.Health > before.Health) player.Heal(after.Health - before.Health);
            if (after.Stamina > before.Stamina) player.AddStamina(after.Stamina - before.Stamina);
            if (after.Eitr > before.Eitr) player.AddEitr(after.Eitr - before.Eitr);
        }
    }
}
