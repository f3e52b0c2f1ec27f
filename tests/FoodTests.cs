/*
 * Tests of food effects. Eating can fill the current bars by what the maxima rose. Regen can run
 * continuously or in ticks, and food can restore stamina and eitr. The food tooltip shows extra
 * per-tick gains. Each test starts from a fresh player, and switches are set only around the
 * eating or waiting they affect.
 */
using ActiveCombat.Food;
using Xunit;

public class FoodTests
{
    [Theory]
    [InlineData(true, 43f, 68f, 40f)]
    [InlineData(false, 25f, 50f, 0f)]
    public void EatingFillsTheBarsByWhatTheMaximaRose(bool fills, float health, float stamina, float eitr)
    {
        Player player = Host.Fresh();
        using (Host.Set("Food", "FoodFillsBars", fills))
        {
            World.Eat("MagicJam");
            World.Eat("MagicJam");
        }
        // Two MagicJams raise the maxima to 43, 68 and 40 either way; only the current values
        // depend on the fill switch.
        Assert.Equal((43f, 68f, 40f), (player.GetMaxHealth(), player.GetMaxStamina(), player.GetMaxEitr()));
        Assert.Equal((health, stamina, eitr), (player.GetHealth(), player.GetStamina(), player.GetEitr()));
    }

    [Theory]
    [InlineData(true, 0.5f)]
    [InlineData(false, 1f)]
    public void FastHealthBarHasNoDelayWhileRegenIsContinuous(bool continuous, float fast)
    {
        Host.Fresh();
        using (Host.Set("Food", "ContinuousRegen", continuous))
        {
            World.Eat("Honey");
            World.Wait(1f);
            World.Hit(16.5f, null);
            World.Wait(0.1f);
        }
        // With continuous regen the fast bar has already fallen to 0.5 0.1 s after a 16.5 hit;
        // without it, it still reads 1.
        Assert.Equal(fast, Hud.instance.m_healthBarFast.GetValue(), 2);
    }

    // The game's own stamina and eitr regen are held off, so only food's shows.
    [Theory]
    [InlineData(true, 1f, false, 5f, 11f, 11f, 12.22f)]
    [InlineData(true, 0f, false, 5f, 11f, 10f, 12.22f)]
    [InlineData(true, 1f, true, 5f, 11f, 10f, 12.22f)]
    [InlineData(false, 1f, false, 5f, 10f, 10f, 10f)]
    [InlineData(false, 1f, false, 10.1f, 12f, 12f, 14.44f)]
    public void FoodRestoresHealthStaminaAndEitr(bool continuous, float staminaRegen, bool encumbered, float seconds, float health, float stamina, float eitr)
    {
        Player player = Host.Fresh();
        World.Eat("MagicJam");
        // The boulder makes the player encumbered, which the third case needs.
        if (encumbered) World.Equip("Boulder", null);
        player.m_health = player.m_stamina = player.m_eitr = 10f;
        // All three bars start at 10. The game's stamina and eitr regen are zeroed so any gain is
        // food's.
        player.m_staminaRegen = player.m_eitrRegen = 0f;
        // MagicJam ticks 2 health, 2 stamina and about 4.44 eitr every 10 s. Continuous regen
        // spreads that, so 5 s gives 11, 11 and 12.22, with stamina held at 10 when its multiplier
        // is 0 or the player is encumbered. Ticked regen shows nothing at 5 s and one whole tick
        // by 10.1 s.
        using (Host.Set("Food", "ContinuousRegen", continuous))
        using (Host.Set("Food", "StaminaRegen", staminaRegen))
            World.Wait(seconds);
        Assert.Equal(health, player.GetHealth(), 2);
        Assert.Equal(stamina, player.GetStamina(), 2);
        Assert.Equal(eitr, player.GetEitr(), 2);
    }

    [Theory]
    [InlineData(40f, 0f, ", <color=#ffff80ff>2.4 $activecombat_stamina_per_tick</color>")]
    [InlineData(0f, 20f, ", <color=#9090ffff>1.2 $activecombat_eitr_per_tick</color>")]
    [InlineData(0f, 0f, "")]
    public void TooltipGainsAppearOnlyWhenPositive(float stamina, float eitr, string extra)
    {
        Host.Load();
        // Each gain is 6% of its stat: 40 stamina gives 2.4 a tick and 20 eitr gives 1.2. A zero
        // gain adds nothing, and any text is inserted right after the regen line, before the rest
        // of the tooltip.
        ItemDrop.ItemData.SharedData food = new() { m_food = 50f, m_foodRegen = 3f, m_foodStamina = stamina, m_foodEitr = eitr };
        string line = "\n$item_food_regen: <color=orange>3 hp/tick</color>";
        Assert.Equal(line + extra + "\nEnd", FoodTooltip.AddRegen(line + "\nEnd", food));
    }
}
