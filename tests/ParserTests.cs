/*
 * Feeds HRParser text lines built by TestReplay.Line and binary packets built here, and checks the
 * typed records that come out. Text lines carry a package letter and a record letter; packets
 * carry the package and the record type as numbers in an 11 byte header. An unknown record letter
 * gives null, while malformed input of either kind gives a VersionInfo whose version holds an
 * error text.
 */
using System;
using System.Linq;
using System.Text;
using TALVAVEX.Playback;
using UnityEngine;
using Xunit;

public class ParserTests
{
    static T Parse<T>(string package, string fields) where T : ParserData
    {
        // IsType fails the test unless the record is exactly of type T, and then returns it
        // already cast.
        return Assert.IsType<T>(HRParser.ParseString(TestReplay.Line(package, 0, fields)));
    }

    [Fact]
    public void MasterLinesBecomeEventRaceAndRunnerRecords()
    {
        var ev = Parse<EventInfo>("M", "E|E1|Spring Carnival|2026-03-21|V1|2|R1|R2");
        Assert.Equal(new DateTime(2026, 3, 21), ev.date);
        Assert.Equal(new[] { "R1", "R2" }, ev.raceIDs);
        Assert.Equal(11, ev.timeZone);
        Assert.Equal(PackageType.MasterData, ev.package);
        Assert.Equal("Randwick", Parse<VenueInfo>("M", "V|V1|Randwick").name);

        var race = Parse<RaceInfo>("M", "R|R1|3|Maiden Plate|14:05|1200|2000|30|2|H1|H2");
        Assert.Equal(3, race.number);
        Assert.Equal(1200, race.length);
        Assert.Equal(new[] { "H1", "H2" }, race.horseIDs);

        var horse = Parse<HorseInfo>("M", "H|H1|Alpha|ACK|1|0,0,0|255,255,255|58|1200|4|1,2|4|AUS|J1|T1|2|O1|O2");
        Assert.Equal(new Color(0.235f, 0.235f, 0.235f), horse.raceColor);
        Assert.Equal(Color.black, horse.color);
        Assert.Equal(4, horse.lane);
        Assert.Equal(new[] { "O1", "O2" }, horse.ownerIDs);
        Assert.Equal(HRHorse.HorseState.ACK, new HRHorse(horse).state);
        // State text is matched without regard to case: "dns" gives DNS.
        Assert.Equal(HRHorse.HorseState.DNS, new HRHorse(Parse<HorseInfo>("M", "H|H2|Bravo|dns|2|0,0,255|0,0,0|57|1200|2|0,0,255|5|AUS|J2|T1|0")).state);

        var jockey = Parse<JockeyInfo>("M", "J|J1|Jo One|AUS");
        Assert.Equal("AUS", jockey.nation);
        Assert.Equal("Tess", Parse<TrainerInfo>("M", "T|T1|Tess|AUS|0").name);

        var segment = Parse<Segment>("M", "S|R1|2|800m|0|0|1|2|3|4|5|6");
        // Each point's three fields are read as x, z, y: "1|2|3" gives (1, 3, 2).
        Assert.Equal(new Vector3(1, 3, 2), segment.Point0);
        Assert.Equal(new Vector3(4, 6, 5), segment.Point1);

        Assert.Equal("2.1", Parse<VersionInfo>("S", "V|2.1").version);
        // A line with no field separator, such as "RR1", becomes a heartbeat; an unknown record
        // letter gives null rather than the error record.
        Assert.IsType<HeartBeat>(HRParser.ParseString(TestReplay.Line("M", 0, "RR1")));
        Assert.Null(HRParser.ParseString(TestReplay.Line("M", 0, "X|1")));
    }

    [Fact]
    public void PermanentAndTriggeredLinesBecomeRunningRecords()
    {
        var state = Parse<RaceState>("P", "S|R1|R|14:05|00:01:02|14:06");
        Assert.Equal("R", state.state);
        // "00:01:02" is a running time of 62 seconds; the stamp comes from the first clock field
        // and the start time from the last.
        Assert.Equal(TimeSpan.FromSeconds(62), state.rnTime);
        Assert.Equal(new TimeSpan(14, 6, 0), state.startTime.TimeOfDay);
        Assert.Equal(new TimeSpan(14, 5, 0), state.stamp.TimeOfDay);

        var live = Parse<LiveData>("P", "L|H1|10.5|20|1|16.2|90|R1|RUN|3|2|NaN|350|4|1");
        // Position fields are read as x, z, y, as with segments: "10.5|20|1" gives (10.5, 1, 20).
        Assert.Equal(new Vector3(10.5f, 1, 20), live.position);
        // A distance of "NaN" is stored as -1.
        Assert.Equal(-1d, live.distanceToFinish);
        Assert.Equal(350d, live.distanceToFinish2);
        Assert.Equal(3, live.rank);

        var split = Parse<IntermediateTime>("T", "I|R1|H1|1|200m|01:23.450|00:12.100|2|16.5|17.25");
        Assert.Equal(new TimeSpan(0, 0, 1, 23, 450), split.intermediateTime);
        Assert.Equal(2, split.rank);

        var final = Parse<FinalTime>("T", "F|R1|2|H1|1:35.42|H2|bad");
        Assert.Equal(new TimeSpan(0, 0, 1, 35, 420), final.finishTimes[0].finishTime);
        // An unreadable time such as "bad" becomes 59:59.
        Assert.Equal(new TimeSpan(0, 0, 59, 59), final.finishTimes[1].finishTime);
        Assert.Equal(2, Parse<FinalRanking>("T", "R|R1|1|H2|2").finishRanks[0].rank);
        Assert.Equal(401.5f, Parse<DistanceInfo>("T", "T|R1|H1|401.5").distance);
        Assert.Equal("Good 4", Parse<TrackCondition>("T", "A|R1|Fine|Good 4|True").trackCondition);
    }

    static byte[] Packet(byte package, byte type, params byte[][] payload)
    {
        // Byte 0 stays zero, byte 1 holds the package, bytes 2 to 9 hold the stamp's ticks and
        // byte 10 the record type; the payload parts follow in the order given.
        var header = new byte[11];
        header[1] = package;
        BitConverter.GetBytes(new DateTime(2026, 3, 21, 14, 5, 0).Ticks).CopyTo(header, 2);
        header[10] = type;
        return header.Concat(payload.SelectMany(p => p)).ToArray();
    }

    /// <summary>
    /// Four bytes in the machine's byte order, as BitConverter writes them.
    /// </summary>
    static byte[] I(int v) { return BitConverter.GetBytes(v); }

    [Fact]
    public void BinaryPacketsBecomeStateFrameAndSplitRecords()
    {
        var state = Assert.IsType<RaceState>(HRParser.ParseByteArray(Packet(1, 0, I(7), new byte[] { 2 }, I(36000000), I(62000), I(36060000))));
        Assert.Equal("7", state.id);
        Assert.Equal("R", state.state);
        Assert.Equal(TimeSpan.FromSeconds(62), state.rnTime);
        // Times are milliseconds: 62000 is 62 s of running time and 36060000 is 10:01:00 as the
        // start time, while the stamp comes from the header's 14:05.
        Assert.Equal(new TimeSpan(10, 1, 0), state.startTime.TimeOfDay);
        Assert.Equal(new DateTime(2026, 3, 21, 14, 5, 0), state.stamp);

        var live = Assert.IsType<LiveData>(HRParser.ParseByteArray(Packet(1, 1, I(3), I(12345), I(500), I(-200), I(1650), I(90), I(7),
            new byte[] { 3 }, I(2), I(1), I(15025), I(15000), new byte[] { 4, 1 })));
        // Coordinates arrive in hundredths and are read as x, z, y: 12345, 500 and -200 give
        // (123.45, -2, 5); speed 1650 gives 16.5.
        Assert.Equal(new Vector3(123.45f, -2f, 5f), live.position);
        Assert.Equal(16.5, live.SoG, 3);
        Assert.Equal(90f, live.CoG);
        Assert.Equal("FIN", live.state);
        Assert.Equal(150.25, live.distanceToFinish, 3);
        Assert.Equal(4, live.segment);

        byte[] name = Encoding.UTF8.GetBytes("800m");
        // The segment name is written as a length byte followed by its UTF-8 bytes.
        var split = Assert.IsType<IntermediateTime>(HRParser.ParseByteArray(Packet(2, 0, I(7), I(3), new byte[] { 2, (byte)name.Length }, name,
            I(83450), I(12100), I(1650), I(1725), new byte[] { 2 })));
        Assert.Equal("800m", split.segmentName);
        Assert.Equal(TimeSpan.FromMilliseconds(83450), split.intermediateTime);
        Assert.Equal(TimeSpan.FromMilliseconds(12100), split.sectionTime);
        Assert.Equal(2, split.rank);
        Assert.Equal(17.25, split.topSpeed, 3);
    }

    [Fact]
    public void BrokenInputGivesTheErrorRecord()
    {
        // Text with no header still parses to a record, the error VersionInfo.
        Assert.Equal("THERE HAS BEEN AN UNEXPECTED ERROR", Assert.IsType<VersionInfo>(HRParser.ParseString("no header")).version);
        Assert.IsType<VersionInfo>(HRParser.ParseString(TestReplay.Line("P", 0, "L|H1|x")));
        // Five zero bytes are shorter than the 11 byte header, and the next packet ends right
        // after its first payload int.
        Assert.IsType<VersionInfo>(HRParser.ParseByteArray(new byte[5]));
        Assert.IsType<VersionInfo>(HRParser.ParseByteArray(Packet(1, 1, I(3))));
    }
}
