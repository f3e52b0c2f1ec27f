/*
 * Tests of blood-magic health costs, the item tooltips and the eitr shield. Tooltips show food's
 * stamina and eitr ticks and the halved health use, and BloodMagicCost.AdjustTooltip scales or
 * removes that line by the configured multiplier. A staff costs the player the reduced share and a
 * creature the full cost. While eitr lasts, the shield pays part of each hit from eitr and
 * throttles its effects.
 */
using System.Linq;
using ActiveCombat.Magic;
using Xunit;

public class MagicTests
{
    [Fact]
    public void TooltipsShowFoodTicksAndHalfTheHealthUse()
    {
        Host.Load();
        string output = Host.Output(() => { World.Tooltip("MagicJam", 1); World.Tooltip("StaffBlood", 1); });
        Assert.Contains("Health regen: <color=orange>2 hp/tick</color>, <color=#ffff80ff>2 stamina/tick</color>, <color=#9090ffff>4.4 eitr/tick</color>", output);
        Assert.Contains("Health use: <color=orange>5.0%</color>", output);

        // With Item tooltips off, the staff shows its full 10.0% and the food shows no stamina
        // ticks.
        string off = Host.RunHost("tooltip StaffBlood\ntooltip MagicJam\n", "[Debug]\nDisabledFeatures = Item tooltips\n").Output;
        Assert.Contains("Health use: <color=orange>10.0%</color>", off);
        Assert.DoesNotContain("stamina/tick", off);
    }

    /// <summary>
    /// The value is scaled and any % kept: 10.0% at 0.75 becomes 7.5%, and 12.5 at 0.5 becomes
    /// 6.25. A multiplier of 0 removes the line and its newline.
    /// </summary>
    [Theory]
    [InlineData(0.75f, "10.0%", "\n$item_healthuse: <color=orange>7.5%</color>")]
    [InlineData(0.75f, "12", "\n$item_healthuse: <color=orange>9</color>")]
    [InlineData(0.5f, "12.5", "\n$item_healthuse: <color=orange>6.25</color>")]
    [InlineData(1f, "12.5", "\n$item_healthuse: <color=orange>12.5</color>")]
    [InlineData(0f, "12", "")]
    public void HealthUseLineIsScaledOrRemoved(float multiplier, string value, string line)
    {
        using (Host.Set("Magic", "BloodMagicHealthMultiplier", multiplier))
            Assert.Equal("Staff" + line + "\nEnd", BloodMagicCost.AdjustTooltip("Staff\n$item_healthuse: <color=orange>" + value + "</color>\nEnd"));
    }

    [Fact]
    public void StaffCostsThePlayerHalfAndACreatureAll()
    {
        Player player = Host.Fresh();
        World.Equip("StaffBlood", null);
        World.Attack(false);
        // One cast from a fresh player leaves 23.75 health.
        Assert.Equal(23.75f, player.GetHealth(), 2);

        // A BloodMage fifteen metres off, alerted, casts in the next 0.1 s and pays the full cost.
        World.Spawn("BloodMage", 15f, 1, false, true);
        World.Wait(0.1f);
        Assert.Equal(180f, Character.GetAllCharacters().Single(c => c.m_name == "BloodMage").GetHealth(), 2);
    }

    [Fact]
    public void ShieldPaysAQuarterFromEitrWithOneShimmerPerHalfSecond()
    {
        Player player = Host.Fresh();
        World.Eat("MagicJam");
        World.Wait(0.6f);
        // The 40 hit takes 10 from eitr, a quarter, bringing it from 40 to 30, and shows the
        // shimmer.
        Assert.Contains("fx_StaffShield_Hit", Host.Output(() => World.Hit(40f, null)));
        Assert.Equal(13f, player.GetHealth(), 2);
        Assert.Equal(30f, player.GetEitr(), 2);

        // A second hit inside half a second spawns no shimmer. Later, with the effects switch off,
        // none spawns either, while each 4 hit still takes 1 eitr, leaving 28.
        Assert.DoesNotContain("[Spawn]", Host.Output(() => World.Hit(4f, null)));
        World.Wait(0.6f);
        using (Host.Set("Magic", "ManaShieldEffects", false))
            Assert.DoesNotContain("[Spawn]", Host.Output(() => World.Hit(4f, null)));
        Assert.Equal(28f, player.GetEitr(), 0);
    }

    [Theory]
    [InlineData("MagicJam", 5f, 8f, "fx_StaffShield_Break")]
    [InlineData("CookedMeat", 0f, 15f, null)]
    public void ShieldIsCappedByTheEitrLeft(string food, float eitr, float health, string? effect)
    {
        Player player = Host.Fresh();
        World.Eat(food);
        player.m_eitr = eitr;
        string output = Host.Output(() => World.Hit(40f, null));
        Assert.Equal(health, player.GetHealth(), 2);
        Assert.Equal(0f, player.GetEitr());
        if (effect != null) Assert.Contains(effect, output);
        else Assert.DoesNotContain("[Spawn]", output);
    }
}
