/*
 * Drives the running game through Game.Run command strings and checks what its outside services
 * do: the music system's clip order, a Steam achievement, login and analytics log lines, and
 * feedback mail delivered to a Maildir. Until advances one frame at a time and records which clips
 * started, and the music test matches that record against a pattern. The tests share the game's
 * singletons and Steam stats, so the achievement test first removes its entry so that it starts
 * unearned.
 */
using System.Reflection;
using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using DRAVOVIA.Adaptos;
using Steamworks;
using UnityEngine;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
    /// Runs frames until the condition holds (at most the given seconds of game time) and returns each clip Adaptos started meanwhile.
    static string Until(Func<bool> done, float seconds)
    {
        var clips = new StringBuilder();
        // Runs 30 frames per second of game time, so 15 seconds allows up to 450 frames, and stops
        // early once done holds.
        for (int i = 0; i < seconds * 30 && !done(); i++)
        {
            Game.Run("frames 1");
            string clip = Adaptos.Instance.playingClip?.name;
            // Appends a clip only when it differs from the last one recorded, so MenuIntro,
            // MenuIntro, MenuLoop yields "MenuIntro MenuLoop ".
            if (clip != null && !clips.ToString().EndsWith(clip + " "))
                clips.Append(clip + " ");
        }
        // Fails the test when the time ran out before the condition held.
        Assert.True(done());
        return clips.ToString();
    }

    [Fact]
    public void AdaptosPlaysEachScenesPlaylistPartByPartWithStingers()
    {
        Game.Start();
        Assert.Equal("MenuIntro MenuLoop ", Until(() => Adaptos.Instance.playingClip?.name == "MenuLoop", 15));
        Assert.Equal("Menu", Adaptos.Instance.playingSong.name);
        Game.Run("call MainMenu SetFreeModeForce", "call MainMenu SelectRegion europe", "call MainMenu SetStartRegion Germany", "call MainMenu StartGame");
        // Game.Run returns the value followed by a newline, so the wait ends once the stinger
        // source holds the fill clip.
        string clips = Until(() => Game.Run("get Adaptos stingers.clip") == "Song1Fill (AudioClip)\n", 90);
        // The menu loop may still be playing when recording starts, and the A part may be either
        // of two variants.
        Assert.Matches("^(MenuLoop )?Song2 Song1A[12] Song1B Song1A[12] $", clips);
        Assert.Equal("GamePlaylist", Adaptos.Instance.actualPlaylist.name);
        Assert.Equal("1\n", Game.Run("get Adaptos stingers.volume"));
        Assert.Equal("True\n", Game.Run("get Adaptos stingers.isPlaying"));
    }

    [Fact]
    public void SteamAchievementIsSetOnceItsConditionIsMetInPlay()
    {
        // A Steam account that has not earned it yet (achievements outlive a program's run, as on Steam).
        ((System.Collections.Generic.Dictionary<string, bool>)typeof(SteamUserStats).GetField("achievements", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null)).Remove("a_tycoon");
        Game.StartFreePlay();
        Assert.True(SteamUserStats.GetAchievement("a_tycoon", out bool achieved));
        Assert.False(achieved);
        // Nine calls must leave the achievement unset and the tenth must set it, which pins the
        // threshold at ten calls.
        Game.Run(Enumerable.Repeat("call HUD CheatMoney", 9).ToArray());
        SteamUserStats.GetAchievement("a_tycoon", out achieved);
        Assert.False(achieved);
        Game.Run("call HUD CheatMoney");
        SteamUserStats.GetAchievement("a_tycoon", out achieved);
        Assert.True(achieved);
    }

    [Fact]
    public void PlayFabLoginAndAnalyticsEventsAreLogged()
    {
        var log = new StringBuilder();
        Application.LogCallback write = (text, stack, type) => log.AppendLine(text);
        Application.logMessageReceived += write;
        try
        {
            Game.StartFreePlay();
            Game.Run("call HUD ShowIngameMenu Normal", "call IngameMenu MainMenu", "call IngameMenu Yes", "frames 2");
        }
        finally
        {
            // Removing the handler in finally stops later tests from writing into this builder.
            Application.logMessageReceived -= write;
        }
        Assert.Contains("Success login", log.ToString());
        Assert.Contains("Analytics: StartFreePlay difficulty=Normal", log.ToString());
        Assert.Contains("map=europe.map startRegion=Germany", log.ToString());
        Assert.Contains("Analytics: EndGame reason=MainMenu type=Quit", log.ToString());
    }

    [Fact]
    public void FeedbackMailsTextLogAndSaveThroughTheMailServer()
    {
        string maildir = Environment.GetEnvironmentVariable("TRANSPORTINC_MAILDIR");
        Assert.False(string.IsNullOrEmpty(maildir), "TRANSPORTINC_MAILDIR names the Maildir the mail server for mailer.example delivers to (.ci/run sets it up)");
        Game.StartFreePlay();
        Game.Run("call HUD ShowIngameMenu Normal");
        ((Button)Host.Find("Button@Feedback")).onClick.Invoke();
        string subject = "Bus stuck " + Guid.NewGuid().ToString("N");
        // The GUID makes this run's mail distinguishable from older mails in the same Maildir.
        Game.Run($"type uiSubject \"{subject}\"", "type uiEmail tester@example.org", "type uiText \"The bus stops at every depot\"", "call Feedback Send");

        string mail = null;
        // Polls the Maildir's new folder every 100 ms, up to 300 times (about 30 seconds).
        for (int i = 0; i < 300 && mail == null; i++, Thread.Sleep(100))
            mail = Directory.GetFiles(Path.Combine(maildir, "new")).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(subject));
        Assert.NotNull(mail);
        // Undoes quoted-printable soft line breaks and encoded newlines so that whole field texts
        // can be matched.
        string body = Regex.Replace(mail, "=\r?\n", "").Replace("=0A", "\n");
        Assert.Contains("Sender: \"tester@example.org\"", body);
        Assert.Contains("Text: The bus stops at every depot", body);
        Assert.Contains("Save.sav", mail);
        // Skips lazily to the first blank line after the Log.txt part name and captures the base64
        // body, whose line breaks Convert.FromBase64String ignores as whitespace.
        Match log = Regex.Match(mail, "name=Log.txt(?:.|\n)*?\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)");
        string text = Encoding.ASCII.GetString(Convert.FromBase64String(log.Groups[1].Value));
        Assert.Contains("Max Unlocked mission:", text);

        // Clear empties the subject but keeps the sender's address.
        Game.Run("call Feedback Clear");
        Assert.Contains("uiSubject: []", Game.Run("screen"));
        Assert.Contains("uiEmail: [tester@example.org]", Game.Run("screen"));
    }
}
