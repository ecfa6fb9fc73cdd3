using System;
using System.IO;
using System.Linq;
using System.Text;
using System.Text.RegularExpressions;
using System.Threading;
using UnityEngine.UI;
using Xunit;

public class ServicesTests
{
    static void StartFreeGame()
    {
        Game.Start();
        Game.Run("call MainMenu SetFreeModeForce", "call MainMenu SelectRegion europe", "call MainMenu SetStartRegion Germany", "call MainMenu StartGame", "frames 5");
    }

    [Fact]
    public void FeedbackMailsTextLogAndSaveThroughTheMailServer()
    {
        string maildir = Environment.GetEnvironmentVariable("TRANSPORTINC_MAILDIR");
        Assert.False(string.IsNullOrEmpty(maildir), "TRANSPORTINC_MAILDIR names the Maildir the mail server for mailer.example delivers to (.ci/run sets it up)");
        StartFreeGame();
        Game.Run("call HUD ShowIngameMenu Normal");
        ((Button)Host.Find("Button@Feedback")).onClick.Invoke();
        string subject = "Bus stuck " + Guid.NewGuid().ToString("N");
        Game.Run($"type uiSubject \"{subject}\"", "type uiEmail tester@example.org", "type uiText \"The bus stops at every depot\"", "call Feedback Send");

        string mail = null;
        for (int i = 0; i < 300 && mail == null; i++, Thread.Sleep(100))
            mail = Directory.GetFiles(Path.Combine(maildir, "new")).Select(File.ReadAllText).FirstOrDefault(m => m.Contains(subject));
        Assert.NotNull(mail);
        string body = Regex.Replace(mail, "=\r?\n", "").Replace("=0A", "\n");
        Assert.Contains("Sender: \"tester@example.org\"", body);
        Assert.Contains("Text: The bus stops at every depot", body);
        Assert.Contains("Save.sav", mail);
        Match log = Regex.Match(mail, "name=Log.txt(?:.|\n)*?\r?\n\r?\n([A-Za-z0-9+/=\r\n]+)");
        string text = Encoding.ASCII.GetString(Convert.FromBase64String(log.Groups[1].Value));
        Assert.Contains("Max Unlocked mission:", text);

        Game.Run("call Feedback Clear");
        Assert.Contains("uiSubject: []", Game.Run("screen"));
        Assert.Contains("uiEmail: [tester@example.org]", Game.Run("screen"));
    }
}
