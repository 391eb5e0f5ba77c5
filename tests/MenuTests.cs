using Xunit;

public class MenuTests
{
    [Fact]
    public void M1_TabsShowTheirPages()
    {
        using var sim = new Sim();
        string output = sim.Do("click Settings");
        Assert.Contains("sound Click", output);
    }
}
