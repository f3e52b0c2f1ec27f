using Xunit;

public class ActionTests
{
    [Fact]
    public void DefaultsEquipAndSheatheAtOnceAndLoadInHalfTheTimeWithoutStamina()
    {
        Player player = Host.Fresh();
        World.Equip("ArmorIronChest", null);
        Assert.NotNull(player.m_chestItem);
        // Drives the host world to check the Actions settings: how long equipping, sheathing and
        // crossbow loading take, what loading costs in stamina, and whether running, jumping or
        // dodging cancels an action. Each test starts from Host.Fresh. Each Host.Set is held in a
        // using declaration, so it is disposed when the test ends.
        World.Equip("SwordIron", null);
        World.Sheathe();
        Assert.DoesNotContain("refused", Host.Output(() => World.Attack(false)));
        World.Wait(1f);
        player.m_stamina = 40f;
        World.Equip("Crossbow", null);
        // At defaults the load ends between 1.55 s and 1.65 s. That is half the 3.2 s the last
        // theory expects at a time multiplier of 1.
        World.Wait(1.55f);
        Assert.False(player.IsWeaponLoaded());
        World.Wait(0.1f);
        Assert.True(player.IsWeaponLoaded());
        // Stamina was set to 40, below full, so any gain shows. Ending above 40 means regeneration
        // outran whatever loading cost.
        Assert.True(player.GetStamina() > 40f);
    }

    [Theory]
    [InlineData(true, "run")]
    [InlineData(true, "jump")]
    [InlineData(true, "dodge")]
    [InlineData(false, "run")]
    [InlineData(false, "jump")]
    [InlineData(false, "dodge")]
    public void MovingKeepsOrCancelsEquippingAndLoading(bool keep, string action)
    {
        Player player = Host.Fresh();
        using var equip = Host.Set("Actions", "EquipTimeMultiplier", 1f);
        using var keeps = Host.Set("Actions", "MovementKeepsActions", keep);
        World.Equip("Crossbow", null);
        World.Equip("ArmorIronChest", null);
        // At an equip time multiplier of 1 the armour isn't on straight after Equip, unlike the
        // first test at defaults.
        Assert.Null(player.m_chestItem);
        World.Wait(0.5f);
        if (action == "run") World.Run(true);
        else if (action == "jump") World.Jump();
        else World.Dodge();
        // 0.5 s + 1.2 s = 1.7 s, which passes the default load of about 1.6 s. So a kept load is
        // done by then, and a cancelled one is not.
        World.Wait(1.2f);
        Assert.Equal(keep, player.m_chestItem != null);
        Assert.Equal(keep, player.IsWeaponLoaded());
    }

    [Fact]
    public void SheathingHoldsToAWalkWithNoAttacksForTheSheatheTime()
    {
        Player player = Host.Fresh();
        using var sheathe = Host.Set("Actions", "SheatheTimeMultiplier", 1f);
        World.Equip("SwordIron", null);
        World.Move(0f, 1f);
        World.Run(true);
        World.Sheathe();
        World.Wait(0.1f);
        Assert.False(player.IsRunning());
        Assert.Contains("refused", Host.Output(() => World.Attack(false)));
        // At multiplier 1 the sheathe time lies between 0.1 s and 1.1 s. Running and attacks
        // return only once it is over.
        World.Wait(1f);
        Assert.True(player.IsRunning());
        Assert.DoesNotContain("refused", Host.Output(() => World.Attack(false)));
    }

    [Theory]
    [InlineData(1f, 1f, 0f, 3.2f)]
    [InlineData(0.5f, 2f, 100f, 0.8f)]
    public void LoadTakesTheScaledTimeAfterSkillAndTheScaledStamina(float time, float stamina, float skill, float seconds)
    {
        Player player = Host.Fresh();
        using var times = Host.Set("Actions", "ReloadTimeMultiplier", time);
        using var drains = Host.Set("Actions", "ReloadStaminaMultiplier", stamina);
        World.Skill("crossbows", skill);
        World.Equip("Crossbow", null);
        World.Wait(seconds - 0.05f);
        Assert.False(player.IsWeaponLoaded());
        World.Wait(0.1f);
        Assert.True(player.IsWeaponLoaded());
        // The drain is 3 stamina per second of loading times the multiplier, within 0.2. The first
        // row gives 3 × 1 × 3.2 = 9.6. In the second row, half the time and skill 100 take the
        // load from 3.2 s to 0.8 s, so it gives 3 × 2 × 0.8 = 4.8.
        Assert.Equal(player.GetMaxStamina() - 3f * stamina * seconds, player.GetStamina(), 0.2f);
    }
}
