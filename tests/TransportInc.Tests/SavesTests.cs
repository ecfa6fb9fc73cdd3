/*
 * Checks saving and loading through the in-game menu and the main menu's save list, along with the
 * first month's money flow, autosave rotation and menu navigation. StartGame returns the save
 * folder with a trailing slash so tests can build file names by joining strings. SaveAs types a
 * name and presses the menu's save button. Pick selects a list item by its Name label. The tests
 * read, plant and age save files directly to compare bytes and to see what the game lists, keeps
 * or deletes.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class SavesTests
{
    static string StartGame(string region) => Game.StartFreePlay(region) + "/saves/";

    /// Saves under the name typed into the in-game menu's save list, as its Save button does.
    static string SaveAs(string name) => Game.Run("key Escape", "type uiNewSaveName " + name, "call Button@uiSave Select", "call SaveLoadList Save");

    /// Clicks the list item showing that save name; false if the list does not show it.
    static bool Pick(string name)
    {
        // Matches a toggle whose child Name text equals the save name. Toggles without a Name
        // child give null through ?. and are skipped.
        Toggle item = UnityEngine.Object.FindObjectsOfType<Toggle>().FirstOrDefault(t => t.transform.Find("Name")?.GetComponent<Text>().text == name);
        if (item != null)
            item.isOn = true;
        return item != null;
    }

    [Fact]
    public void NewWorldMovesMoneyByItsTransactionsOverAMonth()
    {
        StartGame("Germany");
        Player player = WorldView.Instance.Player;
        var transactions = new List<(long, Player.TransactionType)>();
        player.OnTransaction += (amount, type) => transactions.Add((amount, type));
        long[] opponents = World.Instance.Players.Skip(1).Select(p => p.Money).ToArray();
        // Takes a loan of 30,000 in 10 payments. After a month there must be exactly two
        // transactions: the loan coming in and one payment going out.
        Assert.True(World.Instance.TakeLoan(30000, 10, player));
        long payment = player.Loans[0].MonthPayment;
        Game.Run("call WorldView SetGameSpeed 4", "seconds 45");
        Assert.True(World.Instance.CurrentDay >= 28);
        Assert.Equal(new[] { (30000L, Player.TransactionType.LoanTaken), (-payment, Player.TransactionType.LoanPayments) }, transactions);
        // For example, money ends at 100,000 + 30,000 − payment, with 9 payments left.
        Assert.Equal((100000 + 30000 - payment, 9), (player.Money, player.Loans[0].RemainingPayments));
        // The opponents' money must also have changed over the month.
        Assert.NotEqual(opponents, World.Instance.Players.Skip(1).Select(p => p.Money));
    }

    [Fact]
    public void SavedGameLoadsFromTheMainMenuWithTheSameWorld()
    {
        string saves = StartGame("Germany");
        World world = World.Instance;
        Player player = WorldView.Instance.Player;
        Country country = world.Countries.First(c => !player.IsCountryUnlocked(c) && c.LicenseCost <= player.Money);
        // A loan, the train licence and one affordable country licence give the save non-default
        // values to compare after loading.
        Assert.True(world.TakeLoan(30000, 12, player) && world.BuyTrainsLicence(player) && world.BuyCountryLicense(country, player));
        Game.Run("call WorldView SetGameSpeed 4", "seconds 30");
        long money = player.Money;
        string date = Game.Run("screen Calendar");
        Vector3 camera = Camera.main.transform.position;
        string[] names = world.Players.Select(p => p.Name).ToArray();
        // Sums each station pair's poor-demand pool capacity factor, counting 0 where there is no
        // demand, as a check on demand state.
        float PoolCapacityFactors() => World.Instance.Stations.Sum(a => World.Instance.Stations.Sum(b => Demand.PoorDemand(a.GlobalStationIndex, b.GlobalStationIndex)?.poolCapacityFactor ?? 0));
        float factors = PoolCapacityFactors();
        SaveAs("berlin");
        int vehicles = world.Vehicles.Count, connections = world.Connections.Count;
        Assert.True(vehicles > 0 && connections > 0);
        // A file with the save extension but not a save must not appear in the list.
        File.WriteAllText(saves + "broken.sav", "not a save");

        Game.Run("key Escape", "call IngameMenu MainMenu", "call IngameMenu Yes", "frames 2", "call Toggle@LoadGame set_isOn true");
        Assert.False(Pick("broken"));
        Assert.True(Pick("berlin"));
        Game.Run("call SaveLoadList Load", "frames 3");

        Player loaded = WorldView.Instance.Player;
        Assert.NotSame(world, World.Instance);
        // Money, loan, rail licence, unlocked country, date, camera, map, player names and counts
        // must all match after loading.
        Assert.Equal((money, 1, 30000L, true), (loaded.Money, loaded.Loans.Count, loaded.Loans[0].Amount, loaded.UnlockedRails));
        Assert.Contains(loaded.UnlockedCountries, c => c.Name == country.Name);
        Assert.Equal(date, Game.Run("screen Calendar"));
        Assert.Equal((camera, "europe.map"), (Camera.main.transform.position, WorldView.MapName));
        Assert.Equal(names, World.Instance.Players.Select(p => p.Name));
        Assert.Equal((vehicles, connections), (World.Instance.Vehicles.Count, World.Instance.Connections.Count));
        Assert.Equal(factors, PoolCapacityFactors());
        // Saved again at once, the loaded world writes the same file, but for the random generator's state.
        WorldView.Instance.Save("again.sav");
        byte[] first = File.ReadAllBytes(saves + "berlin.sav"), again = File.ReadAllBytes(saves + "again.sav");
        Assert.Equal(first.Length, again.Length);
        // At most four bytes may differ.
        Assert.True(Enumerable.Range(0, first.Length).Count(i => first[i] != again[i]) <= 4);
    }

    [Fact]
    public void GameIsSavedByNameOverwrittenAndDeleted()
    {
        string saves = StartGame("France");
        SaveAs("first");
        Game.Run("seconds 10");
        SaveAs("\"sec ond!\"");
        // The name typed with quotes, a space and "!" is saved as second.sav, so those characters
        // are left out of the file name.
        Assert.Equal(new[] { "first.sav", "second.sav" }, Directory.GetFiles(saves, "*.sav").Select(Path.GetFileName).OrderBy(n => n));

        Game.Run("key Escape");
        byte[] before = File.ReadAllBytes(saves + "first.sav");
        Assert.True(Pick("first"));
        // Picking a save fills the name field with its name.
        Assert.Equal("first", Game.Run("get InputField@uiNewSaveName text").Trim());
        Game.Run("seconds 10", "call Button@uiSave Select", "call SaveLoadList Save", "key Escape");
        // Saving again under that name, 10 seconds later, overwrites the file with different
        // bytes.
        Assert.NotEqual(before, File.ReadAllBytes(saves + "first.sav"));

        Assert.True(Pick("second"));
        // Deleting twice still leaves first.sav in place.
        Game.Run("call SaveLoadList DeleteSave", "call SaveLoadList DeleteSave");
        Assert.False(File.Exists(saves + "second.sav"));
        Assert.True(File.Exists(saves + "first.sav"));
        Assert.False(Pick("second"));
    }

    [Fact]
    public void AutosaveKeepsTheFiveNewest()
    {
        string saves = StartGame("Germany");
        SaveAs("mine");
        for (int i = 0; i < 5; i++)
        {
            File.Copy(saves + "mine.sav", saves + "autosave" + i + ".sav");
            // The five copies are dated 10 to 6 hours back, so autosave0 is the oldest.
            File.SetLastWriteTime(saves + "autosave" + i + ".sav", DateTime.Now.AddHours(i - 10));
        }
        // Running 31 seconds at speed 4 must produce an autosave. The oldest is then dropped to
        // keep five, and the manual save stays.
        Game.Run("call WorldView SetGameSpeed 4", "seconds 31");
        string[] files = Directory.GetFiles(saves, "*.sav").Select(Path.GetFileName).ToArray();
        Assert.Equal(5, files.Count(f => f.StartsWith("autosave")));
        Assert.DoesNotContain("autosave0.sav", files);
        Assert.Contains("mine.sav", files);
        // The new autosave's name is longer than the numbered copies' names.
        Assert.Contains(files, f => f.StartsWith("autosave") && f.Length > "autosave0.sav".Length);
    }

    [Fact]
    public void IngameMenuContinuesAsksBeforeLeavingAndStartsNewGameMainMenuOrQuits()
    {
        StartGame("Germany");
        Game.Run("key Escape");
        Assert.True(WorldView.Instance != null && HUDMenuOpen());
        Game.Run("call IngameMenu ContinueGame");
        Assert.False(HUDMenuOpen());

        Game.Run("seconds 10", "key Escape", "key Escape", "call IngameMenu QuitGame");
        // Quitting first asks in a message box. Closing that box and continuing leaves the game
        // running.
        Assert.True(HUDMenuOpen() && Game.Run("get IngameMenu IsMessageBoxActive").Contains("True"));
        Game.Run("call IngameMenu CloseExitMessageBox", "call IngameMenu ContinueGame", "frames 5");
        Assert.False(Engine.QuitRequested);

        float time = World.Instance.Time;
        Game.Run("key Escape", "key Escape", "call IngameMenu NewGame", "call IngameMenu Yes", "frames 3");
        // A confirmed new game starts over with an earlier game time.
        Assert.True(World.Instance.Time < time);
        Game.Run("key Escape", "call IngameMenu MainMenu", "call IngameMenu Yes", "frames 2");
        Assert.Contains("MainMenu", Game.Run("find MainMenu"));

        Game.Run("call MainMenu SetFreeModeForce", "call MainMenu StartGame", "frames 5", "key Escape", "call IngameMenu QuitGame", "call IngameMenu Yes");
        Assert.True(Engine.QuitRequested);
        // No exceptions may have been recorded over the whole walk through the menus.
        Assert.Empty(Game.Exceptions);
    }

    /// <summary>
    /// The menu counts as open while any IngameMenu object exists.
    /// </summary>
    static bool HUDMenuOpen() => UnityEngine.Object.FindObjectOfType<IngameMenu>() != null;
}
