using Xunit;

public class LoadTests
{
    [Fact]
    public void HostStartBindsEverySectionAndTurnsNothingOff()
    {
        var (output, config) = Host.RunHost("");
        Assert.DoesNotContain("is off", output);
        foreach (string section in new[] { "[Actions]", "[Magic]", "[Debug]", "[Moveset.Atgeirs.Counter]", "[Stance.MainGauche.Step4]" })
            Assert.Contains(section, config);
    }

    [Fact]
    public void TestKitFillsTheInventory()
    {
        Player player = Host.Fresh();
        string output = Host.Output(() => World.Command("activecombat_testkit 7"));
        Assert.Contains("added 18 items at quality 4", output);
        Assert.Equal(18, player.GetInventory().GetAllItems().Count);
    }
}
