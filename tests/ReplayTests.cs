/*
 * Builds the data objects that the menu and playback rely on, feeds them replay files or single
 * lines, and checks the replay race, the archive listing and the file metadata they produce.
 * DataManagerObject puts DataManager, ConnectionManager and ReplayDataManager on one object and
 * steps once. StepUntil steps the player against a wall-clock limit, and the race data and host
 * tests use both helpers. Lines come either through LoadFile, which reads a whole replay and opens
 * its venue, or one by one through SendReplayData.
 */
using System;
using System.IO;
using System.Linq;
using System.Threading;
using TALVAVEX.Default;
using TALVAVEX.Playback;
using UnityEngine;
using UnityEngine.SceneManagement;
using Xunit;

public class ReplayTests
{
    readonly string dir = TestReplay.NewFolder();

    public ReplayTests()
    {
        Player.Reset();
        Application.persistentDataPath = dir;
    }

    internal static ConnectionManager DataManagerObject()
    {
        var go = new GameObject("DataManager");
        var data = go.AddComponent<DataManager>();
        var connection = go.AddComponent<ConnectionManager>();
        connection.HRData = data;
        go.AddComponent<ReplayDataManager>();
        // One step lets the new components start, since the tests read DataManager.manager and the
        // local archives right afterwards.
        Player.Step(0.02f);
        return connection;
    }

    internal static void StepUntil(Func<bool> done, int seconds = 20)
    {
        var end = DateTime.Now.AddSeconds(seconds);
        while (!done())
        {
            Assert.True(DateTime.Now < end, "timed out");
            Player.Step(0.02f);
            // Each pass advances 0.02 s of game time and sleeps 10 ms, so the limit counts the
            // real time spent.
            Thread.Sleep(10);
        }
    }

    [Fact]
    public void LoadedReplayFillsTheReplayRaceAndOpensItsVenue()
    {
        string name = TestReplay.Write(dir, "Canterbury", 3, new DateTime(2026, 3, 21));
        bool built = false;
        Player.RegisterScene("Canterbury", () => built = true);
        var connection = DataManagerObject();

        connection.LoadFile(name);
        StepUntil(() => built);

        Assert.Equal("Canterbury", SceneManager.GetActiveScene().name);
        // The connection's file is cleared once the load is done.
        Assert.Null(connection.file);
        var race = DataManager.manager.replayRace;
        Assert.Equal("Canterbury", DataManager.manager.replayEvent.venue.name);
        Assert.Equal(new[] { "Alpha", "Bravo" }, race.horses.Select(h => h.info.name));
        Assert.Equal("S A R F", string.Join(" ", race.states.Select(s => s.state)));
        // The start stamp is 14:05:01.900, and the first runner's start is its sample at index 5.
        Assert.Equal(new TimeSpan(0, 14, 5, 1, 900), race.startStamp.TimeOfDay);
        Assert.All(race.horses, h => Assert.Equal(16, h.positionData.Count));
        Assert.Equal(5, race.horses[0].startIndex);
        Assert.Equal(new[] { "200m", "0m" }, race.horses[1].interTimes.Select(i => i.segmentName));
        Assert.Equal(new TimeSpan(0, 0, 0, 20, 100), race.horses[1].finalTime);
        Assert.Equal("Jo One", race.horses[0].jockeyName);
        Assert.Equal(2, race.segments.Count);
    }

    [Fact]
    public void UnknownVenueOpensTheSandbox()
    {
        string name = TestReplay.Write(dir, "Moonee Valley", 1, new DateTime(2026, 3, 21));
        Player.RegisterScene("Sandbox", () => { });
        DataManagerObject().LoadFile(name);
        // With only Sandbox registered, a venue that has no scene of its own ends up there.
        StepUntil(() => SceneManager.GetActiveScene().name == "Sandbox");
    }

    [Fact]
    public void OfficialOrderFallsBackToFinalTimesAndFillsMissingSplits()
    {
        var connection = DataManagerObject();
        // Drops Bravo's official rank record and Alpha's first split, so the order must come from
        // the final times and the split must be filled in.
        foreach (var line in TestReplay.Lines("Randwick", 1))
            if (!line.Contains("|R|R1|2|H2|1|") && !line.Contains("|I|R1|H1|1|"))
                connection.SendReplayData(line);

        var race = DataManager.manager.replayRace;
        var order = race.HorseSortByOfficialFinishTime(true);

        Assert.Equal(new[] { "Bravo", "Alpha" }, order.Select(h => h.info.name));
        var alpha = order[1].interTimes;
        Assert.False(alpha[0].isValid);
        Assert.Equal("200m", alpha[0].segmentName);
        // The filled split is marked invalid, keeps the missing segment's name and is stamped 10 s
        // before the next split.
        Assert.Equal(alpha[1].stamp.AddSeconds(-10), alpha[0].stamp);
    }

    [Fact]
    public void OneStateAndOneSampleAreAnsweredAsTheyArrive()
    {
        var connection = DataManagerObject();
        var lines = TestReplay.Lines("Randwick", 1);
        // The first ten lines plus the twelfth, leaving out the eleventh.
        foreach (var line in lines.Take(10).Append(lines[11]))
            connection.SendReplayData(line);
        var race = DataManager.manager.replayRace;
        var alpha = race.horses[0];
        // Playback time zero is anchored to the first sample's stamp, so GetState, GetData and
        // GetPositionLive at zero all land on it.
        PlaybackController.playbackBegin = alpha.positionData[0].data.stamp;

        Assert.Equal("S", race.GetState(TimeSpan.Zero).state);
        Assert.Same(alpha.positionData[0], alpha.GetData(TimeSpan.Zero));
        Assert.Equal(alpha.positionData[0].data.position, alpha.GetPositionLive(TimeSpan.Zero, 5));
    }

    [Fact]
    public void StartOnASampleStampMarksThatSample()
    {
        var connection = DataManagerObject();
        // Swaps the running-state line for one with a running time of zero whose stamp is expected
        // to fall on a sample; every runner must then mark sample 5 as its start.
        foreach (var line in TestReplay.Lines("Randwick", 1))
            connection.SendReplayData(line.Contains("|S|R1|R|") ? TestReplay.Line("P", 10, "S|R1|R|14:05|00:00:00|14:05") : line);

        Assert.All(DataManager.manager.replayRace.horses, h => Assert.Equal(5, h.startIndex));
    }

    [Fact]
    public void MetaDataOrdersByFinalTimeAndFillsMissingSplits()
    {
        string name = TestReplay.Write(dir, "Randwick", 3, new DateTime(2026, 3, 21));
        // The .m metadata file keeps only lines without |L|, without |R| and without H1's 200m
        // split, so the order must fall back to the final times.
        File.WriteAllLines(Path.Combine(dir, "Replays", name + ".m"), TestReplay.Lines("Randwick", 3)
            .Where(l => !l.Contains("|L|") && !l.Contains("|R|") && !l.Contains("|H1|1|200m")));
        DataManagerObject();

        var file = new ReplayFile(name);
        file.LoadMetaData();

        Assert.True(file.metaDataLoaded);
        Assert.Equal(new[] { "Bravo", "Alpha" }, file.metaHorses.Select(h => h.info.name));
        var alpha = file.metaHorses[1];
        Assert.False(alpha.interTimes[0].isValid);
        Assert.Equal("200m", alpha.interTimes[0].segmentName);
        // The distance travelled comes from the T record of 401.5.
        Assert.Equal(401.5f, alpha.distanceTraveled);
        Assert.Equal("Good 4", file.racecondition.trackCondition);

        // A race with no splits and no result yet keeps its runners.
        string unrun = TestReplay.Write(dir, "Randwick", 4, new DateTime(2026, 3, 21));
        // With the live lines and the T lines gone, no split or result exists, and the runners
        // stay in their listed order.
        File.WriteAllLines(Path.Combine(dir, "Replays", unrun + ".m"), TestReplay.Lines("Randwick", 4)
            .Where(l => !l.Contains("|L|") && !l.Contains("|T|")));
        var unrunFile = new ReplayFile(unrun);
        unrunFile.LoadMetaData();
        Assert.Equal(new[] { "Alpha", "Bravo" }, unrunFile.metaHorses.Select(h => h.info.name));
    }

    [Fact]
    public void LocalArchivesGroupReplaysByMonthAndEvent()
    {
        var today = DateTime.Today;
        TestReplay.Write(dir, "Randwick", 5, today);
        TestReplay.Write(dir, "Randwick", 2, today);
        TestReplay.Write(dir, "Warwick", 1, new DateTime(2026, 3, 21));
        // A file that is not a replay sits beside them and must not be listed.
        File.WriteAllText(Path.Combine(dir, "Replays", "notes.txt"), "no replay here");

        var archives = DataManagerObject().GetComponent<ReplayDataManager>().localArchives;

        // Today's replays fall under Current, and the March 2026 one gets its month's name.
        Assert.Equal(new[] { "Current", "March 2026" }, archives.Select(a => a.caption));
        var current = Assert.Single(archives[0].events);
        Assert.Equal("Spring Carnival", current.eventName);
        // Race numbers come out sorted ascending, 2 before 5, though race 5 was written first.
        Assert.Equal(new[] { 2f, 5f }, current.replays.Select(r => r.raceNumber));
        var warwick = archives[1].events[0].replays[0];
        Assert.Equal("Warwick", warwick.venueName);
        Assert.Equal("400m", warwick.raceLength);
        // Replays found locally count as downloaded and have their metadata read when listed.
        Assert.True(warwick.downloaded);
        Assert.True(warwick.metaDataLoaded);
    }
}
