/*
 * Tests of the dual-wield feature, driven through a scripted host. Play turns a
 * semicolon-separated script into World calls and returns what the host printed. Attacks filters
 * that output down to attack starts and hits, and Hands reports the two hands by prefab name. Each
 * test starts from Host.Fresh, or from Close, which also alerts the other character so hits are
 * not backstabs. The tests then check the hands, pose and stance, the order and damage of a combo,
 * and settings changed with Host.Set for the length of a test.
 */
using System.Globalization;
using System.IO;
using System.Linq;
using ActiveCombat.DualWield;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;

public class DualWieldTests
{
    /// <summary>Host lines separated by ';', as the host runs them; what they print.</summary>
    private static string Play(string script) => Host.Output(() =>
    {
        // Each line is trimmed and split on single spaces: w[0] is the verb, w[1] the item or the
        // seconds, and w[2] an optional modifier such as ctrl or shift. A verb that matches no
        // case, including the empty word left by a trailing ';', does nothing.
        foreach (string[] w in script.Split(';').Select(line => line.Trim().Split(' ')))
            switch (w[0])
            {
                case "equip": World.Equip(w[1], w.Length > 2 ? w[2] : null); break;
                case "attack": World.Attack(false); break;
                case "secondary": World.Attack(true); break;
                case "dodge": World.Dodge(); break;
                // Running while moving forward makes the next attack in the script start during a
                // sprint.
                case "run": World.Run(true); World.Move(0f, 1f); break;
                case "sheathe": World.Sheathe(); break;
                // The invariant culture makes "0.9" parse the same on any machine locale.
                case "wait": World.Wait(float.Parse(w[1], CultureInfo.InvariantCulture)); break;
                // Steps the world in 0.02 s ticks until the current attack is cleared, so the next
                // attack starts a fresh swing rather than queuing behind this one.
                case "done": while (Player.m_localPlayer.m_currentAttack != null) World.Wait(0.02f); break;
            }
    });

    /// <summary>The attacks started and the hits dealt, one a line.</summary>
    private static string Attacks(string output) => string.Join("|", output.Split('\n')
        .Where(line => line.StartsWith("attack:") || line.StartsWith("[Hit]")).Select(line => line.Replace("[Hit] ", "").Trim()));

    /// <summary>
    /// An empty hand prints as "-", so a lone sword reads "SwordIron -".
    /// </summary>
    private static string Hands(Player me) => $"{me.m_rightItem?.m_dropPrefab.name ?? "-"} {me.m_leftItem?.m_dropPrefab.name ?? "-"}";

    /// <summary>A fresh player a metre from the creature, which is alert (no backstab).</summary>
    private static Player Close()
    {
        Player me = Host.Fresh();
        me.transform.position = new Vector3(0f, 0f, 1f);
        // Takes the first character that is not the player, which in these expected outputs is the
        // Boar.
        Character.GetAllCharacters().First(c => c != me).m_baseAI.SetAlerted(true);
        return me;
    }

    [Fact]
    public void DualWieldEquipsTheOffHandAndSheathesItMirrored()
    {
        Player me = Host.Fresh();
        // Holding ctrl on the second equip puts the axe in the left hand instead of replacing the
        // sword.
        Play("equip SwordIron; equip AxeBronze ctrl");
        Assert.Equal("SwordIron AxeBronze", Hands(me));
        Assert.Equal(ItemDrop.ItemData.AnimationState.DualAxes, me.m_animationState);
        Play("sheathe");
        VisEquipment vis = me.m_visEquipment;
        // The left back item hangs from an extra attach transform, mirrored across x from
        // m_backMelee, while the right one stays on m_backMelee itself.
        Transform slot = vis.m_leftBackItemInstance.transform.parent;
        Assert.Equal("activecombat_BackOneHandedLeft_attach", slot.name);
        Assert.Equal(-vis.m_backMelee.localPosition.x, slot.localPosition.x);
        Assert.Same(vis.m_backMelee, vis.m_rightBackItemInstance.transform.parent);
        // A second sheathe draws both weapons again, with the axe still in the left hand.
        Play("sheathe");
        Assert.Equal("SwordIron AxeBronze", Hands(me));
    }

    [Fact]
    public void StancesPlayTheirCombosHeavyAndSprintAttacks()
    {
        Close();
        // Three attacks 0.9 s apart walk steps 0, 1 and 2. The 1.5 s waits let the chain lapse
        // before the secondary and again before the sprint attack. Step 2 strikes four times,
        // alternating hands, and the secondary strikes once with each knife.
        string output = Play("equip KnifeCopper; equip KnifeSilver ctrl; attack; wait 0.9; attack; wait 0.9; attack; wait 1.5; secondary; wait 1.5; run; wait 0.1; attack");
        Assert.Equal("attack: dual_knives0|KnifeCopper hits Boar for 14|attack: dual_knives1|KnifeSilver hits Boar for 30|" +
            "attack: dual_knives2|KnifeSilver hits Boar for 15|KnifeCopper hits Boar for 7|KnifeSilver hits Boar for 15|KnifeCopper hits Boar for 7|" +
            "attack: dual_knives_secondary|KnifeSilver hits Boar for 30|KnifeCopper hits Boar for 14|attack: dual_knives2", Attacks(output));
    }

    /// <summary>
    /// The stance depends on both items and the pose follows it. A knife in either hand gives the
    /// Knives pose, and a shield in the left gives no stance and the plain OneHanded pose.
    /// </summary>
    [Theory]
    [InlineData("KnifeCopper", "KnifeSilver", "TwinBlades", "Knives")]
    [InlineData("KnifeSilver", "AxeBronze", "TwinBlades", "Knives")]
    [InlineData("SwordIron", "KnifeSilver", "MainGauche", "Knives")]
    [InlineData("AxeBronze", "MaceIron", "TwinChops", "DualAxes")]
    [InlineData("SwordIron", "AxeBronze", "SwordPair", "DualAxes")]
    [InlineData("SwordIron", "ShieldBanded", "None", "OneHanded")]
    public void StanceAndPoseFollowTheHands(string right, string left, string stance, string pose)
    {
        Player me = Host.Fresh();
        Play($"equip {right}; equip {left} ctrl");
        Assert.Equal(stance, DualStances.Of(me).ToString());
        Assert.Equal(pose, me.m_animationState.ToString());
    }

    /// <summary>
    /// Without the modifier the axe replaces the sword. During an attack or a dodge the off-hand
    /// equip is refused, and so it is with a two-handed main weapon. A new right weapon keeps the
    /// left one.
    /// </summary>
    [Theory]
    [InlineData("equip SwordIron; equip AxeBronze", "AxeBronze -")]
    [InlineData("equip SwordIron; attack; wait 0.2; equip AxeBronze ctrl", "SwordIron -")]
    [InlineData("equip SwordIron; dodge; wait 0.1; equip AxeBronze ctrl", "SwordIron -")]
    [InlineData("equip THSwordKrom; equip AxeBronze ctrl", "AxeBronze -")]
    [InlineData("equip SwordIron; equip AxeBronze ctrl; equip SwordBronze", "SwordBronze AxeBronze")]
    public void OffHandEquipRules(string script, string hands)
    {
        Player me = Host.Fresh();
        Play(script);
        Assert.Equal(hands, Hands(me));
        // Whatever path led here, the right-hand item never carries the off-hand mark.
        Assert.False(OffHand.IsMarked(me.m_rightItem));
    }

    [Theory]
    [InlineData("OffHandKey", "ctrl", "AxeBronze -")]
    [InlineData("OffHandKey", "shift", "SwordIron AxeBronze")]
    [InlineData("Enabled", "ctrl", "AxeBronze -")]
    public void OffHandKeyAndSwitch(string key, string held, string hands)
    {
        // The disposable from Host.Set lives until the method ends. With Enabled set to false,
        // ctrl simply replaces the weapon; with the key set to Shift, ctrl replaces and shift
        // dual-wields.
        using var _ = Host.Set("Dual Wield", key, key == "Enabled" ? false : OffHandModifier.Shift);
        Player me = Host.Fresh();
        Play($"equip SwordIron; equip AxeBronze {held}");
        Assert.Equal(hands, Hands(me));
    }

    [Theory]
    [InlineData("AxeBronze", "MaceIron", "attack: dualaxes0|MaceIron hits Boar for 55|attack: dualaxes1|MaceIron hits Boar for 55|" +
        "attack: dualaxes2|MaceIron hits Boar for 41.25|AxeBronze hits Boar for 22.5|attack: dualaxes3|AxeBronze hits Boar for 18|MaceIron hits Boar for 33")]
    [InlineData("SwordIron", "AxeBronze", "attack: swing_longsword0|SwordIron hits Boar for 55|attack: dualaxes1|AxeBronze hits Boar for 30|" +
        "attack: dualaxes2|AxeBronze hits Boar for 18|SwordIron hits Boar for 33|attack: swing_longsword0|SwordIron hits Boar for 55")]
    [InlineData("SwordIron", "KnifeSilver", "attack: swing_longsword0|SwordIron hits Boar for 55|attack: dual_knives1|KnifeSilver hits Boar for 30|" +
        "attack: swing_longsword2|SwordIron hits Boar for 55|attack: swing_longsword0|SwordIron hits Boar for 55")]
    public void EachHitUsesTheHandItsStepNames(string right, string left, string expected)
    {
        // Every step below is followed by the hits of the hand or hands it names. MaceIron hits
        // for 55 on steps 0 and 1 but for 41.25 on step 2, and the sword pairs use the sword's own
        // swing_longsword clips for their right-hand steps.
        Close();
        string output = Play($"equip {right}; equip {left} ctrl; attack; done; attack; done; attack; done; attack; done");
        Assert.Equal(expected, Attacks(output));
    }

    [Theory]
    [InlineData("dual_knives2", "1.5", "dual_knives0|dual_knives0|dual_knives0")]
    [InlineData("None", "0.9", "dual_knives0|dual_knives1|dual_knives0")]
    public void ChainRestartsAfterItsWindowAndEndsAtNone(string step3, string gap, string expected)
    {
        // With a 1.5 s gap every attack lapses back to step 0. With a 0.9 s gap and Step3 set to
        // None, the chain ends after step 1, so the third attack is step 0 again.
        using var _ = Host.Set("Stance.TwinBlades.Step3", "Animation", step3);
        Host.Fresh();
        string output = Play($"equip KnifeCopper; equip KnifeSilver ctrl; attack; wait {gap}; attack; wait {gap}; attack");
        // l[8..] drops the 8 characters of "attack: ", leaving the clip name.
        Assert.Equal(expected, string.Join("|", output.Split('\n').Where(l => l.StartsWith("attack:")).Select(l => l[8..].Trim())));
    }

    [Theory]
    [InlineData("WeaponStep3", "SwordIron", "swing_longsword2")]
    [InlineData("WeaponStep3", "PlayerUnarmed", "unarmed_attack1")]
    [InlineData("WeaponStep2", "SpearBronze", "spear_poke")]
    [InlineData("WeaponStep1", null, "WeaponStep1")]
    [InlineData(" None ", "SwordIron", null)]
    public void WeaponStepsResolveToTheMainWeaponsChain(string animation, string? prefab, string? expected)
    {
        Host.Load();
        // A config file at a random temp path, so the step binds in isolation from the plug-in's
        // own file.
        ConfigFile config = new ConfigFile(Path.Combine(Path.GetTempPath(), Path.GetRandomFileName()), false);
        // Step resolves the step against the given main weapon; a WeaponStepN entry becomes that
        // weapon's own chain clip, such as swing_longsword2 for step 3 of SwordIron or spear_poke
        // for step 2 of SpearBronze.
        var step = new StanceStepSettings(config, "Stance", "step", animation, StanceHands.Right, 1f, 1f)
            .Step(prefab == null ? null : ObjectDB.instance.GetItemPrefab(prefab).GetComponent<ItemDrop>().m_itemData);
        // With no weapon the name stays as written. " None ", spaces and all, gives no step at
        // all.
        Assert.Equal(expected, step?.Entry.Animation);
    }
}
