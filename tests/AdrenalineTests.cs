using ActiveCombat.Adrenaline;
using UnityEngine;
using Xunit;

public class AdrenalineTests
{
    /// <summary>A trinket and a sword, turned away from the boar, with these creatures ahead, the combo run out.</summary>
    private static Player Armed(bool alerted, params string[] creatures)
    {
        Player player = Host.Fresh();
        World.Equip("TrinketAdrenaline", null);
        World.Equip("SwordIron", null);
        World.Move(0f, -1f);
        World.Move(0f, 0f);
        foreach (string creature in creatures) World.Spawn(creature, 1.5f, 1, false, alerted);
        World.Wait(3.1f);
        return player;
    }

    private static void Swing()
    {
        World.Attack(false);
        World.Wait(1.2f);
    }

    [Theory]
    [InlineData(3f, 6.75f)]
    [InlineData(1f, 2.25f)]
    public void HitsChargeTheBarByGainAndComboAndItDrainsSlowerWithSkill(float gain, float expected)
    {
        using var _ = Host.Set("Adrenaline", "HitGainMultiplier", gain);
        Player player = Armed(true, "Troll");
        Swing();
        Swing();
        Assert.Equal(expected, player.m_adrenaline, 3);
        World.Skill("Swords", 100f);
        player.m_adrenalineDegenTimer = 0f;
        World.Wait(0.1f);
        // Skill 100 drains at a quarter of the curve's rate, 1 + 4 × fill per second.
        Assert.Equal(0.25f * (1f + 4f * expected / 30f) * 0.1f, expected - player.m_adrenaline, 2);
    }

    [Fact]
    public void AnotherCharactersGainIsNotScaled()
    {
        Player player = Host.Fresh();
        Player other = new GameObject("Other").AddComponent<Player>();
        other.EquipItem(player.m_inventory.AddItem("TrinketAdrenaline", 1, 1, 0, 0L, ""));
        other.EquipItem(player.m_inventory.AddItem("SwordIron", 1, 1, 0, 0L, ""));
        World.Wait(3.1f);
        other.StartAttack(null, false);
        World.Wait(1.2f);
        Assert.Equal(1f, other.m_adrenaline);
        Assert.Equal(0f, player.m_adrenaline);
    }

    [Theory]
    [InlineData(0f, 3f)]      // the same swing: no step
    [InlineData(0.1f, 3f)]    // closer than 0.15 s: still the same swing
    [InlineData(1f, 3.75f)]   // the next hit within the window: 25% more
    [InlineData(3.5f, 3f)]    // after the window: the combo starts over
    public void ComboStepsByHitsApartWithinTheWindow(float gap, float second)
    {
        Player player = Armed(true);
        AdrenalineFlow.AddHitAdrenaline(player, 1f);
        float first = player.m_adrenaline;
        World.Wait(gap);
        AdrenalineFlow.AddHitAdrenaline(player, 1f);
        Assert.Equal(3f, first);
        Assert.Equal(second, player.m_adrenaline - first, 3);
    }

    [Theory]
    [InlineData("Skeleton", true, 0.5f, 2f, 2.12f)]       // resists slash: (0.5)^0.5
    [InlineData("Skeleton", true, 0f, 2f, 3f)]            // scaling off
    [InlineData("Skeleton", true, 0.5f, 1f, 3f)]          // cap 1 bounds it from below
    [InlineData("Boar", false, 0.5f, 2f, 5.2f)]           // a backstab: 3^0.5
    [InlineData("Boar", false, 0.5f, 1.5f, 4.5f)]         // bounded from above
    [InlineData("Skeleton Troll", true, 0.5f, 2f, 3f)]    // one swing, one gain: the hardest hit counts
    public void HitDamageScalesTheGainWithinTheCap(string creatures, bool alerted, float scaling, float cap, float expected)
    {
        using var a = Host.Set("Adrenaline", "DamageScaling", scaling);
        using var b = Host.Set("Adrenaline", "DamageGainCap", cap);
        Player player = Armed(alerted, creatures.Split(' '));
        Swing();
        Assert.Equal(expected, player.m_adrenaline, 2);
    }

    [Theory]
    [InlineData(20f, 5f, 0.3f, 25f)]    // not full: kept
    [InlineData(20f, 10f, 0.3f, 9f)]    // filled: spent, then 30% left
    [InlineData(0f, 30f, 0.3f, 9f)]     // filled by one gain from empty
    [InlineData(20f, 10f, 0f, 0f)]      // share 0: empty as the game leaves it
    public void AFilledBarIsSpentAndSetToTheShare(float before, float amount, float share, float expected)
    {
        using var _ = Host.Set("Adrenaline", "ProcResetShare", share);
        Player player = Armed(true);
        player.m_adrenaline = before;
        player.AddAdrenaline(amount);
        Assert.Equal(expected, player.m_adrenaline, 3);
        // The drain waits twice the game's 10 s (6 s when full).
        Assert.Equal(Mathf.Lerp(10f, 6f, Mathf.Min(before + amount, 30f) / 30f) * 2f, player.m_adrenalineDegenTimer, 3);
    }
}
