/*
 * Measures how far a bar fills in a tenth of a second and compares it with what the game alone
 * would give. The stamina tests vary the delay multiplier, agility skills, Rested and an attack in
 * progress. The eitr tests vary a magic skill and gear. A pure case checks how SkillRegen.Combine
 * joins an effect factor with a skill factor. The last test sets each blocking state by hand.
 */
using ActiveCombat.Regen;
using Xunit;

public class RegenTests
{
    /// <summary>
    /// All five skills are raised to the same level.
    /// </summary>
    private static readonly string[] Agility = { "Run", "Jump", "Swim", "Sneak", "Dodge" };

    /// <summary>The regen over 0.1 s against the game's own (6, or 2 for eitr, faster when lower).</summary>
    private static float Rate(System.Func<float> bar, float max, float regen)
    {
        float start = bar();
        World.Wait(0.1f);
        // Divides the gain by the game's own amount for 0.1 s: the base rate plus the same again
        // scaled by the missing fraction. At 40 of 50 stamina with a base of 6, that is 6 + 0.2 ×
        // 6 = 7.2 a second, or 0.72 in the tenth, so a gain of 0.72 reads as 1.
        return (bar() - start) / (0.1f * (regen + (1f - start / max) * regen));
    }

    [Theory]
    [InlineData(0.5f, 0f, false, 1f)]
    [InlineData(1f, 0f, false, 1f)]
    [InlineData(0.5f, 100f, false, 1.5f)]
    [InlineData(0.5f, 0f, true, 2f)]
    [InlineData(0.5f, 100f, true, 2.125f)]   // Rested in full, the skill's +50% at the stack share
    public void StaminaWaitsTheShorterDelayAndRegensFasterWithAgility(float delay, float level, bool rested, float expected)
    {
        using var _ = Host.Set("Stamina", "RegenDelayMultiplier", delay);
        Player player = Host.Fresh();
        foreach (string skill in Agility) World.Skill(skill, level);
        if (rested) player.m_seman.AddStatusEffect(SEMan.NewRested());
        // A jump spends 10 of the 50 stamina. At 0.06 s short of the delay the bar still reads 40,
        // and 0.1 s later it is filling.
        World.Jump();
        World.Wait(delay - 0.06f);
        Assert.Equal(40f, player.GetStamina());
        World.Wait(0.1f);
        Assert.InRange(Rate(player.GetStamina, 50f, 6f), expected - 0.03f, expected + 0.03f);
    }

    [Theory]
    [InlineData(100f, 0.5f)]
    [InlineData(0f, 0f)]
    public void StaminaRegensDuringAnAttackBySkill(float level, float share)
    {
        Player player = Host.Fresh();
        World.Equip("SwordIron", null);
        World.Skill("Swords", level);
        World.Attack(false);
        World.Wait(0.6f);
        Assert.True(player.InAttack());
        // Mid-swing, skill 100 lets half the game's rate through and skill 0 lets none.
        Assert.InRange(Rate(player.GetStamina, 50f, 6f), share - 0.03f, share + 0.03f);
    }

    [Theory]
    [InlineData("ElementalMagic", false, 1.5f)]
    [InlineData("BloodMagic", false, 1.5f)]
    [InlineData("BloodMagic", true, 2f)]   // the gear's +50% added in full
    public void EitrRegensFasterWithMagicSkill(string skill, bool gear, float expected)
    {
        using var _ = Host.Set("Food", "EitrRegen", 0f);
        Player player = Host.Fresh();
        World.Skill(skill, 100f);
        if (gear) World.Equip("ArmorMageChest", null);
        World.Eat("MagicJam");
        player.m_eitr = 10f;
        // Eitr at 10 of 40 with a base of 2. Skill 100 gives 1.5, and the mage chest adds its 0.5
        // to reach 2.
        Assert.InRange(Rate(player.GetEitr, 40f, 2f), expected - 0.03f, expected + 0.03f);
    }

    [Theory]
    [InlineData(0.8f, 0.2f, 0.96f)]   // effects below 1: scaled by the skill
    [InlineData(1.5f, 0.2f, 1.55f)]   // effects bigger: the skill at the share
    [InlineData(1.2f, 0.5f, 1.55f)]   // skill bigger: the effects at the share
    public void CombineTakesTheBiggerInFullAndTheSmallerAtTheShare(float effects, float skill, float expected)
    {
        // Below 1, 0.8 times the skill's 1.2 gives 0.96. Above 1, 1.5 plus a quarter of the
        // skill's 0.2 gives 1.55, and a 1.5 skill plus a quarter of the effects' 0.2 gives the
        // same.
        Assert.Equal(expected, SkillRegen.Combine(effects, skill), 4);
    }

    [Theory]
    [InlineData("", false)]
    [InlineData("swimming", true)]
    [InlineData("wall", true)]
    [InlineData("encumbered", true)]
    public void StaminaRegenBlockedBySwimmingWallRunningOrWeight(string state, bool blocked)
    {
        Player player = Host.Fresh();
        World.Equip("SwordIron", null);
        float water = ZoneSystem.instance.m_waterLevel;
        // Raising the water to 10 m and dropping ground contact puts the player in water. A carry
        // limit of 1 is below the carried sword's weight.
        if (state == "swimming") { ZoneSystem.instance.m_waterLevel = 10f; player.m_groundContact = false; }
        player.m_wallRunning = state == "wall";
        if (state == "encumbered") player.m_maxCarryWeight = 1f;
        bool result = ActionRegen.StaminaRegenBlocked(player);
        // The water level is restored before the assert, so a failure still leaves the shared zone
        // system as it was for later tests.
        ZoneSystem.instance.m_waterLevel = water;
        Assert.Equal(blocked, result);
    }
}
