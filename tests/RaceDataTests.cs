/*
 * Runs RaceData.dll as a child dotnet process in three modes: record writes a replay file and
 * prints its path, archive serves a folder at a URL, and live sends a feed. Checks what the app's
 * data scripts build from each. The helpers are shared with the host tests: RaceData starts the
 * process, Record runs it to its end, WaitFor reads its output up to a marker line, and FreeUrl
 * picks a loopback port. Processes that keep running are killed in finally blocks.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using TALVAVEX.Connection;
using TALVAVEX.Default;
using TALVAVEX.IXTEZO.UI.MENU;
using UnityEngine;
using Xunit;

/// <summary>
/// The scripts fed by the race data stand-in: a recorded replay, the replay archive and the live
/// feed.
/// </summary>
public class RaceDataTests
{
    readonly string dir = TestReplay.NewFolder();

    public RaceDataTests()
    {
        Player.Reset();
        Application.persistentDataPath = dir;
    }

    internal static Process RaceData(params string[] args)
    {
        // Standard output is redirected so that Record and WaitFor can read the process's lines.
        var info = new ProcessStartInfo("dotnet") { RedirectStandardOutput = true };
        // ArgumentList passes each argument on its own, so a folder path with spaces arrives
        // whole.
        info.ArgumentList.Add(Path.Combine(AppContext.BaseDirectory, "RaceData.dll"));
        foreach (var a in args)
            info.ArgumentList.Add(a);
        return Process.Start(info);
    }

    /// <summary>Runs the stand-in to its end and answers its last line.</summary>
    internal static string Record(string folder, params string[] options)
    {
        using var p = RaceData(new[] { "record", folder }.Concat(options).ToArray());
        // Reading to the end before WaitForExit keeps the process from blocking on a full output
        // pipe.
        string output = p.StandardOutput.ReadToEnd().Trim();
        p.WaitForExit();
        Assert.Equal(0, p.ExitCode);
        // The last output line is taken as the replay path, and only its file name is kept.
        return Path.GetFileName(output.Split('\n').Last());
    }

    internal static void WaitFor(Process p, string text)
    {
        string line;
        // Lines are read and dropped until one contains the text; a null line means the output
        // ended first, which fails the assert below.
        while ((line = p.StandardOutput.ReadLine()) != null && !line.Contains(text)) { }
        Assert.NotNull(line);
    }

    internal static string FreeUrl()
    {
        // Port 0 lets the system pick a free loopback port, which is read back and then released
        // for the archive process to bind.
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        int port = ((IPEndPoint)listener.LocalEndpoint).Port;
        listener.Stop();
        return "http://127.0.0.1:" + port + "/";
    }

    /// <summary>The menu's replay list of the archive once its index is in.</summary>
    static ReplayDataManager Listing(Process archive, string url)
    {
        WaitFor(archive, "listening");
        var manager = ReplayTests.DataManagerObject().GetComponent<ReplayDataManager>();
        manager.serverUrl = url;
        manager.StartUpdateThread();
        // A jsonDownloadState of 1 together with a non-empty list counts as the index having
        // arrived.
        ReplayTests.StepUntil(() => manager.jsonDownloadState == 1 && manager.archives.Count > 0);
        return manager;
    }

    [Fact]
    public void RecordedRaceLoadsIntoTheReplayRace()
    {
        string name = Record(Path.Combine(dir, "Replays"), "--runners", "4", "--distance", "800", "--seed", "5");
        bool built = false;
        Player.RegisterScene("Randwick", () => built = true);
        var connection = ReplayTests.DataManagerObject();

        connection.LoadFile(name);
        // The load runs until the venue scene's registered callback fires, with a 60 second limit.
        ReplayTests.StepUntil(() => built, 60);

        var race = DataManager.manager.replayRace;
        Assert.Equal(4, race.horses.Count);
        Assert.All(race.horses, h => Assert.True(h.positionData.Count > 100));
        Assert.All(race.horses, h => Assert.Equal(new[] { "600m", "400m", "200m" }, h.interTimes.Take(3).Select(i => i.segmentName)));
        // Keeps a state only where it differs from the one before, so a run such as S S A R R F
        // collapses to S A R F.
        var states = race.states.Select(s => s.state).Where((s, i) => i == 0 || s != race.states[i - 1].state);
        Assert.Equal("S A R F", string.Join(" ", states));
        // Ordering by official rank and ordering by final time must give the same runner order.
        Assert.Equal(race.horses.OrderBy(h => h.finalRank).Select(h => h.id), race.horses.OrderBy(h => h.finalTime).Select(h => h.id));
        Assert.True(race.horses.All(h => h.finalRank > 0 && h.finalTime < TimeSpan.FromMinutes(2)));
    }

    [Fact]
    public void ArchiveIsListedAndDownloaded()
    {
        string remote = TestReplay.NewFolder();
        string first = Record(remote, "--race", "1", "--runners", "2", "--distance", "800");
        string second = Record(remote, "--race", "2", "--runners", "2", "--distance", "800");
        string url = FreeUrl();
        using var archive = RaceData("archive", remote, "--url", url);
        try
        {
            var manager = Listing(archive, url);

            var archived = Assert.Single(manager.archives);
            Assert.Equal("Current", archived.caption);
            var replays = Assert.Single(archived.events).replays;
            // Both races were recorded on the same day, so they fall into one month archive and
            // one event, listed in the order they were recorded.
            Assert.Equal(new[] { first, second }, replays.Select(r => r.fileName));
            Assert.Equal("Randwick", replays[0].venueName);
            Assert.Equal("800m", replays[0].raceLength);

            replays[0].Download(manager);
            // The second file is removed from the served folder after the listing, so its download
            // finds it missing and writes nothing locally.
            File.Delete(Path.Combine(remote, second));
            replays[1].Download(manager);
            ReplayTests.StepUntil(() => replays[0].downloaded && replays[1].remoteFileMissing);

            Assert.True(File.Exists(Path.Combine(dir, "Replays", first + ".m")));
            Assert.True(replays[0].metaDataLoaded);
            Assert.Equal(2, replays[0].metaHorses.Count);
            // The downloaded replay object is the one placed into the local archives, not a copy.
            Assert.Same(replays[0], manager.localArchives[0].events[0].replays[0]);
            Assert.False(File.Exists(Path.Combine(dir, "Replays", second)));
        }
        finally
        {
            archive.Kill();
        }
    }

    [Fact]
    public void OlderReplaysAreListedOnceTheTimeManagerGoesBack()
    {
        string remote = TestReplay.NewFolder();
        var old = DateTime.Today.AddDays(-45);
        Record(remote, "--runners", "2", "--distance", "800");
        Record(remote, "--runners", "2", "--distance", "800", "--date", old.ToString("yyyy-MM-dd"));
        string url = FreeUrl();
        using var archive = RaceData("archive", remote, "--url", url);
        // The time manager moves this static date, so it is saved here and restored in finally for
        // the other tests.
        var earliest = ReplayDataManager.earliestConsideredDate;
        try
        {
            var manager = Listing(archive, url);
            Assert.Equal(new[] { "Current" }, manager.archives.Select(a => a.caption));

            var time = new GameObject("Time").AddComponent<UITimeManager>();
            time.dateText = time.gameObject.AddComponent<UnityEngine.UI.Text>();
            // Stepping the month back widens the range the manager considers, so the replay from
            // 45 days ago gets its own month archive.
            time.OnMonthBackClick();
            ReplayTests.StepUntil(() => manager.archives.Count == 2);

            Assert.Equal(new[] { "Current", old.ToString("MMMM yyyy") }, manager.archives.Select(a => a.caption));
            // The text is expected to name the date two months before today, in the long date
            // format.
            Assert.Equal("Back to " + DateTime.Today.AddMonths(-2).ToString("D"), time.dateText.text);
        }
        finally
        {
            ReplayDataManager.earliestConsideredDate = earliest;
            archive.Kill();
        }
    }

    [Fact]
    public void LiveFeedReachesTheCurrentRace()
    {
        // Points the feed connection's provider address at this machine before any connection
        // object exists.
        Environment.SetEnvironmentVariable("FEED_PROVIDER", "127.0.0.2");
        // A port of its own: a host running on this machine may hold the app's port.
        using var live = RaceData("live", "--runners", "3", "--distance", "800", "--speed", "4", "--port", "60417");
        try
        {
            WaitFor(live, "sending udp");
            var go = new GameObject("DataManager");
            var data = go.AddComponent<DataManager>();
            var connection = go.AddComponent<ConnectionManager>();
            connection.HRData = data;
            var feed = go.AddComponent<HorseRaceConnection>();
            feed.connector = connection;
            feed.port = 60417;

            // Waits until the current race holds all three runners, each with a sample and a
            // jockey, giving the feed up to 60 seconds.
            ReplayTests.StepUntil(() => data.currentRace != null && data.currentRace.horses.Count == 3
                && data.currentRace.horses.All(h => h.positionData.Count > 0 && h.jockey != null), 60);

            Assert.Equal("Randwick", data.currentEvent.venue.name);
            Assert.Equal(data.currentEvent.info.raceIDs[0], data.currentRace.info.id);
            // A trainer record is resolved for every runner, so none is left as "unknown".
            Assert.All(data.currentRace.horses, h => Assert.NotEqual("unknown", h.trainerName));
        }
        finally
        {
            live.Kill();
        }
    }
}
