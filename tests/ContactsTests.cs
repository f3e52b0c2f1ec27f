/*
 * Checks creature contacts and equipment movement modifiers through the host world. It covers
 * walking into a creature with sliding on, off or disabled, and which physics contact pairs lose
 * their friction. It also covers modifiers with weight classes on and off across config reloads,
 * and items registered with no content behind them.
 */
using System;
using System.IO;
using ActiveCombat.Api;
using BepInEx.Configuration;
using UnityEngine;
using Xunit;
using ItemType = ItemDrop.ItemData.ItemType;

public class ContactsTests
{
    // The boar stands 2 m ahead: walking slightly off its centre slides past it, into it head-on never does.
    [Theory]
    [InlineData(0.2f, true, true)]
    [InlineData(0.2f, false, false)]
    [InlineData(0f, true, false)]
    [InlineData(0f, false, false)]
    public void WalkingIntoACreature(float x, bool slide, bool passes)
    {
        Player me = Host.Fresh();
        using (Host.Set("Movement", "SlidePastCharacters", slide))
        {
            World.Move(x, 1f);
            World.Wait(2f);
            World.Move(0f, 0f);
        }
        Assert.Equal(passes, me.transform.position.z > 2.5f);
        // A blocked player ends near z = 1, short of the boar. One that slid past must end beyond
        // 2.5 m.
        Assert.InRange(me.transform.position.z, 0.9f, passes ? 5f : 1.1f);
    }

    [Fact]
    public void TurnedOffItSticks()
    {
        // Runs a whole host from a command script and a config text. With the feature disabled,
        // walking at x 0.2 stops at z 1.02, as in the rows without sliding.
        string output = Host.RunHost("move 0.2 1\nwait 2\nstats\n", "[Debug]\nDisabledFeatures = Sliding past creatures\n").Output;
        Assert.Contains("position (0.20, 0.00, 1.02)", output);
    }

    // Only a contact of the player, on either side, with a creature's body loses its friction.
    [Theory]
    [InlineData(true, false, 0f)]
    [InlineData(false, false, 0f)]
    [InlineData(true, true, 0.6f)]
    public void ContactPairs(bool playerFirst, bool prop, float friction)
    {
        Player me = Host.Fresh();
        GameObject rock = new GameObject("Rock");
        rock.AddComponent<Rigidbody>();
        Collider other = prop ? rock.AddComponent<Collider>() : Character.GetAllCharacters().Find(c => c != me).m_collider;
        // The first pair has the player on the chosen side. The second has no player and must keep
        // its 0.6 in every row.
        var pairs = new[]
        {
            playerFirst ? new ModifiableContactPair(me.m_collider, other, new[] { Vector3.back }, 0.6f) : new ModifiableContactPair(other, me.m_collider, new[] { Vector3.back }, 0.6f),
            new ModifiableContactPair(other, rock.AddComponent<Collider>(), new[] { Vector3.back }, 0.6f),
        };
        Physics.ModifyContacts(pairs);
        // The rock is destroyed before the asserts, so it is gone even when a check fails.
        UnityEngine.Object.Destroy(rock);
        Assert.Equal(friction, pairs[0].GetStaticFriction(0));
        Assert.Equal(friction, pairs[0].GetDynamicFriction(0));
        Assert.Equal(0.6f, pairs[1].GetDynamicFriction(0));
    }

    /// <summary>
    /// Each row gives the modifier with weight classes on, then the item's own with them off. A
    /// class can lower an item's modifier (SledgeIron −0.1 to −0.15) or raise it
    /// (ShieldBronzeBuckler −0.05 to −0.02).
    /// </summary>
    [Theory]
    [InlineData("THSwordKrom", -0.1f, -0.05f)]
    [InlineData("Battleaxe", -0.15f, -0.05f)]
    [InlineData("SledgeIron", -0.15f, -0.1f)]
    [InlineData("ShieldBronzeBuckler", -0.02f, -0.05f)]
    [InlineData("ShieldBanded", -0.05f, -0.05f)]
    [InlineData("AtgeirIron", -0.05f, -0.05f)]
    [InlineData("SwordIron", 0f, 0f)]
    public void WeightClassesAndReload(string prefab, float weighted, float own)
    {
        Player me = Host.Fresh();
        World.Equip(prefab, null);
        Assert.Equal(weighted, me.GetEquipmentMovementModifier(), 3);
        // The file on disk is edited and then reloaded by command, so the setting is read back
        // from the file. The original text is written back and reloaded before the last check.
        string path = Host.Config.ConfigFilePath, text = File.ReadAllText(path);
        File.WriteAllText(path, text.Replace("WeightClasses = true", "WeightClasses = false"));
        World.Command("activecombat_reload");
        Assert.Equal(own, me.GetEquipmentMovementModifier(), 3);
        File.WriteAllText(path, text);
        World.Command("activecombat_reload");
        Assert.Equal(weighted, me.GetEquipmentMovementModifier(), 3);
    }

    // Items that no content has: a light buckler keeps its own; a class added by another mod brings its modifier.
    [Fact]
    public void LightBucklerAndAddedClass()
    {
        Host.Load();
        ActiveCombatApi.AddWeaponClass(new ConfigFile(Path.GetTempFileName(), true), new WeaponClassDefinition("Halberds") { MovementModifier = 0.8f });
        ActiveCombatApi.SetWeaponClass("TestHalberd", "Halberds");
        Assert.Equal(-0.01f, Registered("TestBuckler", ItemType.Shield, -0.01f));
        // The added class's MovementModifier of 0.8 gives −0.2 (that is, 0.8 − 1) in place of the
        // halberd's own −0.05. The buckler, in no class, keeps its −0.01.
        Assert.Equal(-0.2f, Registered("TestHalberd", ItemType.TwoHandedWeapon, -0.05f), 3);
    }

    private static float Registered(string prefab, ItemType type, float own)
    {
        GameObject item = new GameObject(prefab);
        ItemDrop.ItemData.SharedData shared = item.AddComponent<ItemDrop>().m_itemData.m_shared;
        shared.m_itemType = type;
        shared.m_movementModifier = own;
        ObjectDB.instance.m_items.Add(item);
        // The item is in m_items only for this UpdateRegisters call and is taken out again
        // afterwards. The value returned is the modifier that registration left on its shared
        // data.
        ObjectDB.instance.UpdateRegisters(ObjectDB.instance.m_items, true);
        ObjectDB.instance.m_items.Remove(item);
        return shared.m_movementModifier;
    }
}
