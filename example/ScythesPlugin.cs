// Another author's plug-in calling ActiveCombatApi from its Awake, as the README shows, to try the API
// from outside: a scythe weapon class, refused definitions, a late animation, and a log line each
// time a moveset attack starts or ends.
using System;
using ActiveCombat;
using ActiveCombat.Api;
using ActiveCombat.Movesets;
using BepInEx;

[BepInPlugin("example.scythes", "Scythes", "1.0.0")]
[BepInDependency(ActiveCombatPlugin.PluginGUID)]
public class ScythesPlugin : BaseUnityPlugin
{
    private bool _movesetAttack;

    private void Awake()
    {
        ActiveCombatApi.AddAnimations("scythe_swing");
        ActiveCombatApi.AddWeaponClass(Config, new WeaponClassDefinition("Scythes")
        {
            Sprint = new MovesetEntry("scythe_swing") { Damage = 1.2f },
            MovementModifier = 0.95f,
            DualWieldAs = "Swords",
            TestKitPrefab = "Scythe"
        });
        ActiveCombatApi.SetWeaponClass("Scythe", "Scythes");
        ActiveCombatApi.AddCombatSkill(Skills.SkillType.Pickaxes);
        foreach (WeaponClassDefinition refused in new[]
                 { new("2Hand"), new("none"), new(null), new WeaponClassDefinition("Sickles") { DualWieldAs = "Greatswords" } })
        {
            try { ActiveCombatApi.AddWeaponClass(Config, refused); }
            catch (ArgumentException e) { Logger.LogInfo("Refused: " + e.Message); }
        }
    }

    // Start runs after Active Combat has bound its movesets, so this one comes too late.
    private void Start() => ActiveCombatApi.AddAnimations("scythe_spin");

    private void Update()
    {
        if (ActiveCombatApi.IsMovesetAttack(Player.m_localPlayer) == _movesetAttack) return;
        _movesetAttack = !_movesetAttack;
        Logger.LogInfo("IsMovesetAttack " + _movesetAttack);
    }
}
