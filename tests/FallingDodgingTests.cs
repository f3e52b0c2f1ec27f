/*
 * Tests of fall damage and of how dodge rolls and attacks gate each other. FallDamage gives a
 * fresh player 500 health so no fall kills, drops him with World.Fall, waits three seconds for the
 * landing and returns what was lost. DodgeProgress reads the Dodge skill accumulator so dodge
 * experience can be compared. Settings are changed with Host.Set only around the calls that need
 * them. The cases cover the damage curve, jumps off ledges, broken falls, roll and attack
 * blocking, and combat or perfect dodges.
 */
using System.Linq;
using ActiveCombat.Movement;
using Xunit;

public class FallingDodgingTests
{
    /// <summary>Health a fresh player with 500 of it loses to a fall from that ledge.</summary>
    private static float FallDamage(float metres, bool jump = false)
    {
        Player player = Host.Fresh();
        // Setting both base and current health makes the loss simply 500 minus what remains.
        player.m_baseHP = player.m_health = 500f;
        World.Fall(metres, jump);
        World.Wait(3f);
        return 500f - player.GetHealth();
    }

    private static float DodgeProgress() => Player.m_localPlayer.m_skills.GetSkill(Skills.SkillType.Dodge).m_accumulator;

    [Fact]
    public void FallDamageFollowsTheCurveFromFourMetres()
    {
        // The free-fall clamp reads the speed a frame before the landing, so 12 m counts as about 11.6.
        Assert.InRange(FallDamage(12f), 38f, 42.5f);
        // 3.9 m is below the four-metre start of the curve, so nothing is lost.
        Assert.Equal(0f, FallDamage(3.9f));
    }

    /// <summary>
    /// At 12 m a curve of 1 gives 50, while steeper curves give less: 42 at 1.25 and 25 at 2. At 24
    /// m, 1.25 gives 125.
    /// </summary>
    [Theory]
    [InlineData(12f, 1f, 50f)]
    [InlineData(12f, 1.25f, 42f)]
    [InlineData(12f, 2f, 25f)]
    [InlineData(24f, 1.25f, 125f)]
    public void TheCurveReshapesFallsBetweenFourAndTwentyMetres(float metres, float curve, float damage)
    {
        // Fair fall damage is off here, so the drop is measured in the way the curve expects and
        // the damage matches to one decimal.
        using (Host.Set("Falling", "FairFallDamage", false))
        using (Host.Set("Falling", "FallDamageCurve", curve))
            Assert.Equal(damage, FallDamage(metres), 1);
    }

    [Theory]
    [InlineData(true, 7.4f)]
    [InlineData(false, 13.5f)]
    public void AJumpOffALedgeCountsFromTheLedgeOnlyWhenFair(bool fair, float damage)
    {
        // A 6 m jump costs 7.4 when fair and 13.5 otherwise.
        using (Host.Set("Falling", "FairFallDamage", fair))
            Assert.Equal(damage, FallDamage(6f, jump: true), 0);
    }

    [Fact]
    public void ABrokenFallCountsOnlyWhatTheLandingSpeedShows()
    {
        Player player = Host.Fresh();
        player.m_baseHP = player.m_health = 500f;
        World.Fall(12f, false);
        World.Wait(1.1f);
        // Caught half way: the rest is a 6 m fall from a standstill, though the take-off was 12 m up.
        player.m_body.linearVelocity = UnityEngine.Vector3.zero;
        World.Wait(3f);
        Assert.InRange(500f - player.GetHealth(), 5f, 10f);
    }

    /// <summary>
    /// At full Dodge skill with AttackOutOfRoll on, an attack 0.6 s after the roll starts. At no
    /// skill, or with that switch off, it is refused.
    /// </summary>
    [Theory]
    [InlineData(100f, true, true)]
    [InlineData(0f, true, false)]
    [InlineData(100f, false, false)]
    public void AnAttackStartsAfterTheTumbleBySkill(float dodge, bool outOfRoll, bool starts)
    {
        Host.Fresh();
        World.Skill("Dodge", dodge);
        using (Host.Set("Dodge", "AttackDelay", 0.5f))
        using (Host.Set("Dodge", "AttackOutOfRoll", outOfRoll))
        {
            World.Dodge();
            World.Wait(0.6f);
            // Refusal is detected by the word "refused" in the host output.
            Assert.Equal(!starts, Host.Output(() => World.Attack(false)).Contains("refused"));
        }
    }

    /// <summary>
    /// Only the local player's own free tumble lets attacks through. Invincibility frames, a
    /// stagger transition, or another character's dodge all block.
    /// </summary>
    [Theory]
    [InlineData("free", false)]
    [InlineData("invincible", true)]
    [InlineData("transition", true)]
    [InlineData("other", true)]
    public void ARollKeepsBlockingOutsideTheLocalPlayersTumble(string situation, bool blocks)
    {
        Player player = Host.Fresh();
        Character boar = Character.GetAllCharacters().First(c => c != player);
        World.Skill("Dodge", 100f);
        boar.m_animator.SetTrigger("dodge");
        World.Dodge();
        World.Wait(0.6f);
        if (situation == "invincible") player.m_dodgeInvincible = true;
        if (situation == "transition") player.m_animator.SetTrigger("stagger");
        Assert.Equal(blocks, DodgeRoll.BlocksAttack(situation == "other" ? boar : player));
    }

    [Fact]
    public void ARollWaitsWhileAStartedAttackWindsUp()
    {
        Player player = Host.Fresh();
        World.Attack(false);
        // The dodge is pressed while the attack is winding up. 0.04 s later no roll has begun, and
        // at 0.14 s the player is still attacking.
        World.Dodge();
        World.Wait(0.04f);
        Assert.False(player.InDodge());
        World.Wait(0.1f);
        Assert.True(player.InAttack());
        // Off, the roll fires in that moment and its clip takes the attack's place.
        string output = Host.RunHost("attack\ndodge\nwait 0.04\nstats\n", "[Debug]\nDisabledFeatures = Roll waits for a started attack\n").Output;
        Assert.Contains("-> dodge", output);
    }

    [Fact]
    public void AStartedAttackHoldsARollBackForHalfASecondAtMost()
    {
        Player player = Host.Fresh();
        World.Attack(false);
        Assert.True(DodgeRoll.BlocksRoll(player));
        // Once the attack has run 0.5 s it no longer holds the roll back.
        player.m_currentAttack.m_time = 0.5f;
        Assert.False(DodgeRoll.BlocksRoll(player));
    }

    [Fact]
    public void ACombatDodgeAndAPerfectDodgeEarnMoreAndNoStaminaNothing()
    {
        Player player = Host.Fresh();
        World.Skill("Dodge", 10f);
        // An alerted skeleton five metres away makes this a combat dodge.
        World.Spawn("Skeleton", 5f, 1, false, true);
        World.Dodge();
        World.Wait(0.1f);
        // A hit landing during the roll leaves health full, and the accumulator shows 0.5 for the
        // combat dodge plus 1 for the perfect dodge.
        World.Hit(10f, null);
        World.Wait(1f);
        Assert.Equal(player.GetMaxHealth(), player.GetHealth());
        Assert.Equal(0.5f + 1f, DodgeProgress(), 3);
        // With stamina drained the roll earns nothing, and the accumulator stays at 1.5.
        player.UseStamina(player.GetStamina());
        World.Dodge();
        World.Wait(1f);
        Assert.Equal(1.5f, DodgeProgress(), 3);
    }

    /// <summary>
    /// An alerted enemy at 5 m gives the combat dodge's 0.5. At 16 m or unalerted, only the plain
    /// 0.025 is earned.
    /// </summary>
    [Theory]
    [InlineData(5f, true, 0.5f)]
    [InlineData(16f, true, 0.025f)]
    [InlineData(5f, false, 0.025f)]
    public void OnlyAnAlertedEnemyWithinFifteenMetresMakesADodgeACombatDodge(float distance, bool alerted, float progress)
    {
        Host.Fresh();
        World.Skill("Dodge", 10f);
        World.Spawn("Skeleton", distance, 1, false, alerted);
        World.Dodge();
        World.Wait(1f);
        Assert.Equal(progress, DodgeProgress(), 3);
    }
}
