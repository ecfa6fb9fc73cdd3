using Xunit;

public class MenuTests
{
    [Fact]
    public void MainMenuOpensWithItsMissionList()
    {
        Game.Start();
        string screen = Game.Run("screen MainMenu");
        Assert.Contains("CHAPTER 1", screen);
    }
}
