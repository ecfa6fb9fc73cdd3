/*
 * Starts a free game on the europe map from Germany, then checks the calendar, map name and
 * starting money, and that 60 seconds of game time advance the calendar one week.
 */
using Xunit;

public class StartTests
{
    [Fact]
    public void ReadmeSessionStartsAFreeGameThatTicks()
    {
        Game.Start();
        string before = Game.Run("call MainMenu SetFreeModeForce", "call MainMenu SelectRegion europe", "call MainMenu SetStartRegion Germany",
            "call MainMenu StartGame", "frames 5", "screen Calendar");
        Assert.Contains("Y01 - M01 - W01", before);
        Assert.Equal("europe.map", WorldView.MapName);
        Assert.Contains("uiMoney: 100,000", Game.Run("screen MoneyPanel"));
        Assert.Contains("Y01 - M01 - W02", Game.Run("seconds 60", "screen Calendar"));
    }
}
