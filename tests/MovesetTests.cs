// Movesets and the API for other plug-ins: what the player does picks the attack, through
// the plug-in as loaded, then the rules of contexts, entries, plunges and the armour factor.
using System;
using System.Linq;
using System.Text.RegularExpressions;
using ActiveCombat.Api;
using ActiveCombat.Movesets;
using ActiveCombat.Progression;
using BepInEx;
using BepInEx.Bootstrap;
using UnityEngine;
using Xunit;

/// <summary>
/// Drives a fresh player through a scripted world and checks which attack the moveset layer puts in
/// place, and with what factors. Each test arms the player and performs an action such as a sprint,
/// roll, jump, fall or block, which leaves a context to detect. It then attacks and reads the
/// player's current attack and animator speed. Settings changed through Host.Set are scoped by
/// using blocks, so every case returns to the defaults when it ends. The last tests load plug-ins
/// through the public API and check what they register and when a warning is printed.
/// </summary>
public class MovesetTests
{
    /// <summary>A fresh player with the weapon in hand.</summary>
    private static Player Armed(string weapon = "SwordIron")
    {
        // Host.Fresh comes before the equip, so every test starts from a new player rather than
        // one an earlier test left armed or mid-action. The short wait lets the equip settle
        // before the first action.
        Player player = Host.Fresh();
        World.Equip(weapon, null);
        World.Wait(0.1f);
        return player;
    }

    /// <summary>
    /// Each action ends while the state its context is detected from is still live. The sprint
    /// keeps running and moving forward, and the jump and plunge wait only briefly, so the player
    /// is still in the air. The roll waits a full second for the dodge to finish. An unknown action
    /// such as "none" falls through and does nothing.
    /// </summary>
    private static void Do(string action)
    {
        switch (action)
        {
            case "sprint": World.Run(true); World.Move(0f, 1f); World.Wait(0.1f); break;
            case "roll": World.Dodge(); World.Wait(1f); break;
            case "jump": World.Jump(); World.Wait(0.1f); break;
            case "plunge": World.Fall(6f, false); World.Wait(0.3f); break;
            // A hit taken as soon as the block is raised makes a counter. The late block below
            // waits 0.3 s before the same hit, and the theory expects that to give no context at
            // all.
            case "counter": World.Block(true); World.Hit(5f, null); World.Block(false); break;
            case "late block": World.Block(true); World.Wait(0.3f); World.Hit(5f, null); World.Block(false); break;
        }
    }

    /// <summary>
    /// Allows 0.01 either way, since the factors are floats built by multiplication and 1.1 may
    /// come back as 1.0999999.
    /// </summary>
    private static void Near(float expected, float actual) => Assert.InRange(actual, expected - 0.01f, expected + 0.01f);

    [Fact]
    public void ASprintAttackIsTheSwordsSprintMovesetWhileItRuns()
    {
        Player player = Armed();
        Do("sprint");
        Assert.Contains("attack: swing_longsword1", Host.Output(() => World.Attack(false)));
        Attack attack = player.m_currentAttack;
        // Sprint picks the second chain animation, range 1.8 and a stamina factor of 1.1, while
        // damage stays at 1. A tenth of a second into the swing the animator runs at 1.2.
        Near(1f, attack.m_damageMultiplier);
        Near(1.1f, attack.m_staminaMultiplier);
        Near(1.8f, attack.m_attackRange);
        World.Wait(0.1f);
        Near(1.2f, player.m_animator.speed);
        // IsMovesetAttack holds while the sprint swing plays and turns false 1.5 s later, once it
        // has ended.
        Assert.True(ActiveCombatApi.IsMovesetAttack(player));
        World.Wait(1.5f);
        Assert.False(ActiveCombatApi.IsMovesetAttack(player));
    }

    [Theory]
    [InlineData("none", "None", "swing_longsword0")]
    [InlineData("late block", "None", "swing_longsword0")]
    [InlineData("sprint", "Sprint", "swing_longsword1")]
    [InlineData("roll", "Roll", "swing_longsword2")]
    [InlineData("jump", "Jump", "swing_longsword2")]
    [InlineData("plunge", "Plunge", "swing_longsword2")]
    [InlineData("counter", "Counter", "swing_longsword1")]
    public void WhatThePlayerDoesPicksTheContextItsSettingsAndItsMessage(string action, string name, string trigger)
    {
        Player player = Armed();
        AttackContext context = Enum.Parse<AttackContext>(name);
        using (Host.Set("Movesets", "ShowMessages", true))
        {
            Do(action);
            // Detect is asked before the attack, so it sees the state the action left behind; its
            // out value is not needed here.
            Assert.Equal(context, AttackContexts.Detect(player, out _));
            string output = Host.Output(() => World.Attack(false));
            Assert.Contains("attack: " + trigger, output);
            // The message, naming weapon class, context and trigger, appears only when a context
            // was found. A plain attack shows its trigger but no message, even with ShowMessages
            // on.
            Assert.Equal(context != AttackContext.None, output.Contains($"[Message] Swords {name}: {trigger}"));
        }
        // Setting maps a context to the one whose settings it reads: a plunge reads the jump
        // settings, and every other context reads its own.
        Assert.Equal(context == AttackContext.Plunge ? AttackContext.Jump : context, AttackContexts.Setting(context));
    }

    [Fact]
    public void AnEntryStampsItsFactorsAndAnAreaKeepsASledgesRadius()
    {
        Attack attack = new Attack { m_attackAnimation = "swing_longsword", m_attackChainLevels = 3 };
        new MovesetEntry("swing_sledge") { Damage = 2f, Stamina = 0.5f, Stagger = 3f, Force = 2f, Range = 2f, Angle = 30f, Type = MovesetAttackType.Vertical }
            .ApplyTo(attack, 1.5f, 2f);
        Assert.Equal(("swing_sledge", 1, 3f, 1f, 3f, 2f, 3f, 30f, Attack.AttackType.Vertical),
            (attack.m_attackAnimation, attack.m_attackChainLevels, attack.m_damageMultiplier, attack.m_staminaMultiplier,
             attack.m_staggerMultiplier, attack.m_forceMultiplier, attack.m_attackRange, attack.m_attackAngle, attack.m_attackType));
        // MakeArea turns the sword attack into an area hit with a 2.5 m radius; the sledge below
        // keeps its own 4 m.
        MovesetEntry.MakeArea(attack);
        Assert.Equal((Attack.AttackType.Area, 2.5f), (attack.m_attackType, attack.m_attackRadius));
        Attack sledge = ObjectDB.instance.GetItemPrefab("SledgeIron").GetComponent<ItemDrop>().m_itemData.m_shared.m_attack.Clone();
        // A null animation leaves the sledge's own animation in place, and the area type keeps its
        // 4 m radius instead of 2.5 m.
        new MovesetEntry(null) { Type = MovesetAttackType.Area }.ApplyTo(sledge, 1f, 1f);
        Assert.Equal(("swing_sledge", 4f), (sledge.m_attackAnimation, sledge.m_attackRadius));
    }

    [Theory]
    [InlineData(6f, 1.43f)]
    [InlineData(20f, 1.95f)]
    public void APlungeGainsDamageWithHeightUpToTheFullBonusAndHitsAnArea(float metres, float damage)
    {
        Player player = Armed();
        World.Fall(metres, false);
        World.Wait(0.3f);
        World.Attack(false);
        // A 6 m fall multiplies damage by 1.43 and a 20 m fall by 1.95, the full bonus. Either way
        // the plunge lands as an area hit of 2.5 m.
        Near(damage, player.m_currentAttack.m_damageMultiplier);
        Assert.Equal((Attack.AttackType.Area, 2.5f), (player.m_currentAttack.m_attackType, player.m_currentAttack.m_attackRadius));
    }

    [Theory]
    [InlineData(-0.05f, 1.265f)]
    [InlineData(-0.5f, 2.2f)]
    [InlineData(0.5f, 0.55f)]
    public void ArmourWeighsOnSprintStaminaWithinHalfAndDouble(float movement, float stamina)
    {
        Player player = Armed();
        // The chest piece is built in place rather than equipped, so only its movement modifier
        // sets it apart from a bare player.
        player.m_chestItem = new ItemDrop.ItemData { m_shared = new ItemDrop.ItemData.SharedData { m_itemType = ItemDrop.ItemData.ItemType.Chest, m_movementModifier = movement } };
        Do("sprint");
        World.Attack(false);
        // Against the sprint's stamina factor of 1.1, a modifier of -0.05 gives 1.265, a factor of
        // 1.15. A modifier of -0.5 is held at double, 2.2, and a positive 0.5 is held at half,
        // 0.55.
        Near(stamina, player.m_currentAttack.m_staminaMultiplier);
    }

    [Theory]
    [InlineData("THSwordKrom", 1.225f, 1.5f)]
    [InlineData("SwordIron", 1f, 1f)]
    public void ARollAttacksWindupComesFromTheClipsTrail(string weapon, float windup, float swing)
    {
        // The trail at 0.49 s of the greatsword's 1.4 s clip is reached in 0.4 s; the sword's at 0.35 s
        // would be slowed, so it keeps its pace.
        Player player = Armed(weapon);
        Do("roll");
        World.Attack(false);
        World.Wait(0.1f);
        Near(windup, player.m_animator.speed);
        World.Wait(0.4f);
        Near(swing, player.m_animator.speed);
    }

    [Theory]
    [InlineData(false)]
    [InlineData(true)]
    public void APlungeHoldsInTheAirAndHitsAroundWhereItLandsUnlessStaggered(bool stagger)
    {
        Player player = Armed();
        // The first character other than the player is the scene's boar, within reach of the
        // landing. The troll is spawned 6 m off and must stay unhurt.
        Character boar = Character.GetAllCharacters().First(c => c != player);
        World.Spawn("Troll", 6f, 1, false, false);
        Character troll = Character.GetAllCharacters().Last();
        // From 14 m the swing held at its trail would run on long before the landing.
        World.Fall(14f, false);
        World.Wait(0.3f);
        World.Attack(false);
        World.Wait(1f);
        // A second after the attack the animator is frozen at speed 0 while the player is still
        // falling.
        Assert.Equal((0f, false), (player.m_animator.speed, player.IsOnGround()));
        // A stagger while held in the air cancels the plunge, so the landing then hurts nothing.
        if (stagger) player.Stagger(Vector3.back);
        World.Wait(1.5f);
        Assert.Equal((true, !stagger, false), (player.IsOnGround(), boar.GetHealth() < boar.GetMaxHealth(), troll.GetHealth() < troll.GetMaxHealth()));
        // In both cases the attack is cleared once the player has landed.
        Assert.Null(player.m_currentAttack);
    }

    [Theory]
    [InlineData("Movesets", "Animations", false, "swing_longsword0", 1.1f, 1.8f, 1.2f)]
    [InlineData("Movesets", "DamageAndStamina", false, "swing_longsword1", 1f, 1.8f, 1.2f)]
    [InlineData("Movesets", "WeaponModifiers", false, "swing_longsword1", 1.1f, 1.5f, 1.2f)]
    [InlineData("Movesets", "AnimationModifiers", false, "swing_longsword1", 1.1f, 1.8f, 1f)]
    [InlineData("Movesets", "Enabled", false, "swing_longsword0", 1f, 1.5f, 1f)]
    [InlineData("Moveset.Swords.Sprint", "Animation", "Weapon", "swing_longsword0", 1f, 1.5f, 1f)]
    public void EachPartFallsBackOnItsOwn(string section, string key, object value, string trigger, float stamina, float range, float speed)
    {
        // The full sprint result is the second animation, stamina 1.1, range 1.8 and speed 1.2.
        // Each Movesets switch turned off returns only its own value to the sword's: the first
        // animation, stamina 1, range 1.5 or speed 1. Turning movesets off, or setting the
        // sprint's animation to Weapon, returns all four.
        Player player = Armed();
        using (Host.Set(section, key, value))
        {
            Do("sprint");
            Assert.Contains("attack: " + trigger, Host.Output(() => World.Attack(false)));
            Near(stamina, player.m_currentAttack.m_staminaMultiplier);
            Near(range, player.m_currentAttack.m_attackRange);
            World.Wait(0.4f);
            Near(speed, player.m_animator.speed);
        }
    }

    [Fact]
    public void AnUnknownAnimationWarnsOnceAndPlaysTheWeaponsOwn()
    {
        Armed();
        using (Host.Set("Moveset.Swords.Counter", "Animation", "swing_elsewhere"))
        using (Host.Set("Moveset.Swords.Sprint", "Animation", "swing_elsewhere"))
        {
            // Two contexts name the same unknown animation. The warning appears once across all
            // the output, and both attacks play the sword's first animation.
            string output = Host.Output(() => { Do("counter"); World.Attack(false); World.Wait(1.5f); Do("sprint"); World.Attack(false); });
            Assert.Single(Regex.Matches(output, "no attack animation 'swing_elsewhere'"));
            Assert.Equal(2, Regex.Matches(output, "attack: swing_longsword0").Count);
        }
    }

    [Fact]
    public void AnotherPluginsAwakeAddsAScytheClassThatPlaysItsMoveset()
    {
        // Runs a whole session in a host started with the scythes argument, equipping, sprinting,
        // attacking and printing stats by script.
        string output = Host.RunHost("activecombat_testkit\nequip SwordIron\nequip Scythe ctrl\nstats\nequip Scythe\nequip Scythe\n" +
            "run on\nmove 0 1\nwait 0.1\nattack\nstats\nwait 1.5\n", arguments: "scythes").Output;
        // Exactly four refusals are logged under the Scythes source, and the late-animation
        // warning appears only once.
        Assert.Equal(4, Regex.Matches(output, @"\[Info   :Scythes\] Refused: ").Count);
        Assert.Single(Regex.Matches(output, "Animations were added after"));
        foreach (string shown in new[] { "added 19 items", "left Scythe (-0.05) pose DualAxes", "attack scythe_swing damage x1.2", "IsMovesetAttack True", "IsMovesetAttack False" })
            Assert.Contains(shown, output);
    }

    [BepInPlugin("tests.hooks", "Hooks", "1.0.0")]
    public class HooksPlugin : BaseUnityPlugin
    {
        private void Awake()
        {
            // Everything is registered from Awake against the plug-in's own Config: a Hooks class
            // with a sprint entry, its animation, and skill type 99 as a combat skill.
            ActiveCombatApi.AddWeaponClass(Config, new WeaponClassDefinition("Hooks") { Sprint = new MovesetEntry("hook_pull") });
            ActiveCombatApi.AddAnimations("hook_pull");
            ActiveCombatApi.AddCombatSkill((Skills.SkillType)99);
        }
    }

    [Fact]
    public void AClassAddedOnceBoundIsBoundAtOnceAndALateAnimationWarns()
    {
        // The host is loaded first, so the plug-in's animation arrives after the animations were
        // taken and the warning is printed.
        Host.Load();
        BaseUnityPlugin hooks = null;
        Assert.Contains("Animations were added after", Host.Output(() => hooks = Chainloader.LoadPlugin(typeof(HooksPlugin))));
        // The class binds its settings into the plug-in's config at once; the sprint's Animation
        // key holds the entry's animation.
        Assert.Equal("hook_pull", hooks.Config.First(pair => pair.Key.Section == "Moveset.Hooks.Sprint" && pair.Key.Key == "Animation").Value.BoxedValue);
        Assert.True(CombatSkills.Contains((Skills.SkillType)99));
    }
}
