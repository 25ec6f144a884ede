/*
 * Runs the host example's menu scenes through text commands, as a user would type them: it clicks
 * buttons by name, reads the screen as text and waits in game time. Start registers the scenes
 * against a server URL and loads a scene, and Click, Shows and WaitFor then check each step.
 * Replays are written into a new folder that becomes the persistent data path, so each test sees
 * only its own files. The test that needs the remote archive starts the RaceData process and kills
 * it in a finally block, so a failed assertion does not leave it running.
 */
using System;
using System.IO;
using Host;
using TALVAVEX.IXTEZO.UI.MENU;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

// The host example's scenes driven through its commands, as a user types them.
public partial class HostTests
{
    /// <summary>
    /// A new folder for each instance, and xUnit builds one instance per test.
    /// </summary>
    readonly string dir = TestReplay.NewFolder();

    public HostTests()
    {
        Player.Reset();
        // The menu's feed connection asks this machine, not the fixed provider address.
        Environment.SetEnvironmentVariable("FEED_PROVIDER", "127.0.0.2");
        Application.persistentDataPath = dir;
        UIMainMenu.DISPLAY_PUNTER_LOGO = false;
        UIReplayManager.preserveState = false;
    }

    void Start(string serverUrl = "http://127.0.0.1:9/", string scene = "Welcome2")
    {
        Scenes.Register(serverUrl);
        SceneManager.LoadScene(scene);
        // A short wait lets the loaded scene run its first frames before any command arrives.
        Commands.Wait(0.1f);
    }

    static void Click(params string[] names)
    {
        foreach (var name in names)
        {
            // A command answers null when it went through; any other answer shows up in the failed
            // assertion.
            Assert.Null(Commands.Run("click " + name));
            Commands.Wait(0.05f);
        }
    }

    static string Screen()
    {
        return Commands.Run("screen");
    }

    static void Shows(params string[] texts)
    {
        var screen = Screen();
        // All texts are checked against one snapshot of the screen, and a failure prints that
        // snapshot.
        foreach (var text in texts)
            Assert.True(screen.Contains(text), "not on the screen: " + text + "\n" + screen);
    }

    static void WaitFor(Func<bool> done)
    {
        // The limit is 20 seconds of wall clock, polled every 0.1 s of game time.
        var end = DateTime.Now.AddSeconds(20);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out on:\n" + Screen());
            Commands.Wait(0.1f);
        }
    }

    [Fact]
    public void MenuShowsItsPanelsAndTheReplayBrowserLevels()
    {
        TestReplay.Write(dir, "Randwick", 1, DateTime.Today);
        Start();
        Shows("[Replays Global] | [Replays Local] | [About] | [Help] | [Mobile]");
        Click("About");
        Shows("Program replays horse races");
        Click("Back", "Help");
        Shows("[Back] | [Home] | Help");
        Click("Home", "Replays Local");
        Shows("Calendar");
        Shows("[Month] Current");
        Click("Month");
        // The date row names the venue and the weekday in upper case, for example "RANDWICK -
        // SATURDAY" for a replay dated on a Saturday.
        Shows("[Date] RANDWICK - " + DateTime.Today.DayOfWeek.ToString().ToUpper());
        Click("Date");
        Shows("Race 1 - Maiden Plate | [Replay] Replay | [Data] Data | [Delete] Delete");
        Click("Back", "Back");
        Shows("[Month] Current");
        Click("Back");
        Shows("[Replays Local]");
        // Back from the month list returns to the main menu, so no month button remains.
        Assert.DoesNotContain("[Month]", Screen());
    }

    [Fact]
    public void LocalReplayOpenedFromTheMenuRunsToItsFinishList()
    {
        OpenRace();
        Click("Start", "FFW");
        WaitFor(() => Screen().Contains("BRAVO"));
        Shows("1 | 2 | BRAVO | 2 | 79.2", "2 | 1 | ALPHA | 1 | 75.6", "0:20.10 [1]");
        Assert.DoesNotContain("[Start]", Screen());
    }

    [Fact]
    public void LocalReplayShowsItsRaceDataAndIsDeleted()
    {
        string name = TestReplay.Write(dir, "Randwick", 2, DateTime.Today);
        Start();
        Click("Replays Local", "Month", "Date", "Data");
        Shows("Randwick | Track: Good 4 Rail: True | Race 2 | Maiden Plate | 400m", "1 | 2 | BRAVO | 2 | 79.2");
        Click("Section");
        Shows("(0:09.90)");
        Click("Back", "Delete");
        Shows("[Replay] Cancel | [Delete] Confirm");
        Click("Delete");
        // The delete removes the replay file from Replays under the data path, and with its only
        // replay gone the calendar has no month left.
        Assert.False(File.Exists(Path.Combine(dir, "Replays", name)));
        Shows("Calendar");
        Assert.DoesNotContain("[Month]", Screen());
    }

    [Fact]
    public void RemoteArchiveIsDownloadedAndBrowsed()
    {
        string remote = TestReplay.NewFolder();
        string name = TestReplay.Write(remote, "Canterbury", 7, DateTime.Today);
        string url = RaceDataTests.FreeUrl();
        using var archive = RaceDataTests.RaceData("archive", Path.Combine(remote, "Replays"), "--url", url);
        try
        {
            RaceDataTests.WaitFor(archive, "listening");
            Start(url);
            Click("Replays Global");
            WaitFor(() => Screen().Contains("[Month] Current"));
            Shows("[Refresh]");
            Click("Month", "Date");
            Shows("Race 7 - Maiden Plate | [Download] Download");
            Click("Download");
            WaitFor(() => Screen().Contains("[Download] View"));
            // The download lands locally under the same name with a ".m" suffix; the button then
            // reads View, and a second press opens the venue's scene.
            Assert.True(File.Exists(Path.Combine(dir, "Replays", name + ".m")));
            Click("Download");
            WaitFor(() => SceneManager.GetActiveScene().name == "Canterbury");
        }
        finally
        {
            archive.Kill();
        }
    }

    [Fact]
    public void MenuCaptionFollowsItsPanelsWithoutTheDataManager()
    {
        Start();
        // With the DataManager object destroyed, the menu caption must still follow the change of
        // panel.
        UnityEngine.Object.Destroy(GameObject.Find("DataManager"));
        Commands.Wait(0.1f);
        Click("Help");
        Shows("[Back] | [Home] | Help");
    }
}
