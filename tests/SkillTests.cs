/*
 * Sets levels and progress on a fresh player and reads back the accumulator to check skill
 * experience, the level curve and death penalties. Swings, blocks and a tame's projectile land on
 * the scene's boar, and the experience is compared with worked figures. Settings are scoped with
 * using. The last test registers a new skill through the API and sees both its curve and its death
 * penalty change.
 */
using System;
using System.Linq;
using ActiveCombat.Api;
using UnityEngine;
using Xunit;
using Type = Skills.SkillType;

public class SkillTests
{
    /// <summary>
    /// The first character that is not the player is the scene's boar, the target of every hit
    /// here.
    /// </summary>
    private static Character Boar(Player me) => Character.GetAllCharacters().First(c => c != me);
    private static Skills.Skill Skill(Player me, Type type) => me.GetSkills().GetSkill(type);

    [Fact]
    public void SwingEarnsByDamageAndDeathKeepsTheLevel()
    {
        Player me = Host.Fresh();
        Boar(me).m_baseAI.SetAlerted(true);
        World.Equip("SwordIron", null);
        World.Skill("swords", 10f);
        World.Attack(false);
        World.Wait(1.5f);
        // One swing at level 10 earns 1.35 toward 16.29. A normal death keeps level 10 and drops
        // that progress to 0.
        Assert.Contains("Swords 10 (1.35/16.29)", Host.Output(World.Stats));
        World.Die("normal");
        Assert.Contains("Swords 10 (0/16.29)", Host.Output(World.Stats));
    }

    [Theory]
    [InlineData(Type.Swords, 0f, 1.05f)]
    [InlineData(Type.Dodge, 10f, 16.29f)]
    [InlineData(Type.Cooking, 10f, 18.74f)]
    public void LevelCurve(Type type, float level, float requirement)
    {
        Player me = Host.Fresh();
        Skill(me, type).m_level = level;
        // Combat skills and others follow different curves: at level 10, Dodge needs 16.29 and
        // Cooking 18.74, and Swords at 0 needs 1.05.
        Assert.Equal(requirement, Skill(me, type).GetNextLevelRequirement(), 2);
    }

    // Swords at 10 with 12 of 16.29 progress, Cooking at 20.
    [Theory]
    [InlineData("normal", 10f, 3.31f, 15f)]
    [InlineData("easy", 10f, 7.66f, 17.5f)]
    [InlineData("casual", 10f, 10.7f, 19.25f)]
    [InlineData("hard", 10f, 0f, 12.5f)]
    [InlineData("hardcore", 0f, 0f, 0f)]
    public void DeathPenalty(string penalty, float level, float progress, float cooking)
    {
        Player me = Host.Fresh();
        Skill(me, Type.Swords).m_level = 10f;
        Skill(me, Type.Swords).m_accumulator = 12f;
        Skill(me, Type.Cooking).m_level = 20f;
        // Swords keeps its level under every penalty but hardcore, losing only progress: 12 falls
        // to 3.31 on normal, 7.66 on easy, 10.7 on casual and 0 on hard. Cooking at 20 loses level
        // instead: 5 on normal, 2.5 on easy, 0.75 on casual and 7.5 on hard. Hardcore wipes both.
        World.Die(penalty);
        Assert.Equal(level, Skill(me, Type.Swords).m_level);
        Assert.Equal(progress, Skill(me, Type.Swords).m_accumulator, 1);
        Assert.Equal(cooking, Skill(me, Type.Cooking).m_level, 2);
    }

    // One swing on the boar: landed damage (capped by its health; backstab on an unalerted one), its stars and boss.
    [Theory]
    [InlineData("SwordIron", true, 300f, 1, false, 0.5f, 1.354f)]
    [InlineData("SwordIron", true, 5f, 1, false, 0.5f, 0.5f)]
    [InlineData("THSwordKrom", false, 300f, 1, false, 0.5f, 3f)]
    [InlineData("SwordIron", true, 300f, 1, false, 0f, 1f)]
    [InlineData("SwordIron", true, 300f, 2, false, 0.5f, 2.031f)]
    [InlineData("SwordIron", true, 300f, 3, true, 0.5f, 5.416f)]
    public void SwingExperience(string weapon, bool alerted, float health, int level, bool boss, float scaling, float xp)
    {
        Player me = Host.Fresh();
        Character boar = Boar(me);
        boar.m_baseAI.SetAlerted(alerted);
        boar.m_health = health;
        boar.m_level = level;
        boar.m_boss = boss;
        World.Equip(weapon, null);
        World.Skill("swords", 10f);
        using (Host.Set("Skills", "XpDamageScaling", scaling))
        {
            World.Attack(false);
            World.Wait(1.5f);
        }
        // At scaling 0.5 a full-health swing earns 1.354, while a 5-health boar caps the damage
        // and gives 0.5. Scaling 0 gives 1, and the greatsword's backstab gives 3. Stars and boss
        // multiply: two stars give 1.5 times, 2.031, and three stars with boss give 4 times,
        // 5.416.
        Assert.Equal(xp, Skill(me, Type.Swords).m_accumulator, 2);
    }

    // A hit of the frame before is not counted; of two boars hit by one swing the better counts in full, the other half.
    [Fact]
    public void SwingOnTwoCreatures()
    {
        Player me = Host.Fresh();
        World.Spawn("Boar", 1.5f, 2, false, true);
        Boar(me).m_baseAI.SetAlerted(true);
        Character far = Content.Creature("Troll", new Vector3(0f, 0f, -20f), Quaternion.identity);
        HitData earlier = new HitData { m_skill = Type.Swords };
        earlier.m_damage.m_damage = 500f;
        earlier.SetAttacker(me);
        far.Damage(earlier);
        World.Wait(0.02f);
        World.Equip("SwordIron", null);
        World.Skill("swords", 10f);
        World.Attack(false);
        World.Wait(1.5f);
        // The spawned boar earns 2.031, the two-star figure, in full. The scene's boar adds half
        // its 1.354, 0.677, and the troll hit 20 m off adds nothing.
        Assert.Equal(2.031f + 0.677f, Skill(me, Type.Swords).m_accumulator, 2);
    }

    [Theory]
    [InlineData(10f, 0.577f)]
    [InlineData(60f, 1.414f)]
    public void BlockExperience(float damage, float xp)
    {
        Player me = Host.Fresh();
        World.Skill("blocking", 10f);
        World.Equip("ShieldBanded", null);
        World.Block(true);
        World.Wait(1f);
        World.Hit(damage, null);
        World.Block(false);
        // Blocking 10 damage earns 0.577 and blocking 60 earns 1.414, the same weight that 60
        // damage gives the tame's shot below.
        Assert.Equal(xp, Skill(me, Type.Blocking).m_accumulator, 2);
    }

    // A tame's shot levels its owner's skill, weighted only when it follows the local player.
    [Theory]
    [InlineData(true, 1.414f)]
    [InlineData(false, 1f)]
    public void TameShot(bool followsLocal, float xp)
    {
        Player me = Host.Fresh();
        // The other owner is a bare player object, never the local player.
        Player owner = followsLocal ? me : new GameObject("Other").AddComponent<Player>();
        Character wolf = Content.Creature("Boar", new Vector3(5f, 0f, 0f), Quaternion.identity);
        wolf.m_tamed = true;
        wolf.gameObject.AddComponent<Tameable>().m_levelUpOwnerSkill = Type.BloodMagic;
        ((MonsterAI)wolf.m_baseAI).SetFollowTarget(owner.gameObject);
        owner.GetSkills().GetSkill(Type.BloodMagic).m_level = 10f;
        HitData hit = new HitData { m_skill = Type.BloodMagic };
        hit.m_damage.m_slash = 60f;
        hit.SetAttacker(wolf);
        Character boar = Boar(me);
        boar.m_baseAI.SetAlerted(true);
        Projectile shot = new GameObject("shot").AddComponent<Projectile>();
        shot.Setup(wolf, Vector3.back, hit, 1f);
        shot.OnHit(boar.m_collider, boar.GetCenterPoint(), false, Vector3.forward);
        // When the wolf follows the local player, the 60 slash weighs 1.414; otherwise the shot
        // earns a flat 1.
        Assert.Equal(xp, owner.GetSkills().GetSkill(Type.BloodMagic).m_accumulator, 2);
    }

    [Fact]
    public void AddedCombatSkill()
    {
        Player me = Host.Fresh();
        Type added = (Type)100;
        Skills.Skill skill = me.GetSkills().m_skillData[added] = new Skills.Skill(new Skills.SkillDef { m_skill = added });
        // Unregistered, the skill needs 1 at level 0. Once added as a combat skill it needs 1.05,
        // as Swords does, and it keeps level 10 through a normal death.
        Assert.Equal(1f, skill.GetNextLevelRequirement(), 2);
        ActiveCombatApi.AddCombatSkill(added);
        Assert.Equal(1.05f, skill.GetNextLevelRequirement(), 2);
        skill.m_level = 10f;
        World.Die("normal");
        Assert.Equal(10f, skill.m_level);
    }
}
