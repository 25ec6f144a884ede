/*
 * Builds a fixed replay as pipe-separated "HR|" lines and writes it to disk for tests. Lines puts
 * the meta records first, then race status changes, per-tick location lines for both runners,
 * split and finish times, and results. Write saves those lines under Replays with a ".m" copy that
 * leaves out the location lines. NewFolder gives each test its own empty directory to write into.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;

/// <summary>
/// A small replay made by hand for the tests: one race (R1) of two runners over 400 m with a
/// split at 200 m; Alpha (H1) leads at the split, Bravo (H2) wins.
/// </summary>
static class TestReplay
{
    public static string Stamp(double tick)
    {
        // Each tick is 0.2 s after 14:05:00 with a fixed +11:00 offset, so tick 20 stamps
        // 14:05:04.000.
        return "2026-03-21T" + new TimeSpan(14, 5, 0).Add(TimeSpan.FromSeconds(tick * 0.2)).ToString(@"hh\:mm\:ss\.fff") + "+11:00";
    }

    public static string Line(string package, double tick, string fields)
    {
        return "HR|" + package + "|" + Stamp(tick) + "|" + fields;
    }

    public static List<string> Lines(string venue, int raceNumber)
    {
        var lines = new List<string>
        {
            Line("M", 0, "E|E1|Spring Carnival|2026-03-21|V1|1|R1"),
            Line("M", 0, "V|V1|" + venue),
            Line("M", 0, "R|R1|" + raceNumber + "|Maiden Plate|14:05|400|2000|30|2|H1|H2"),
            Line("M", 0, "H|H1|Alpha|ACK|1|255,0,0|255,255,255|58|400|1|255,0,0|4|AUS|J1|T1|0"),
            Line("M", 0, "H|H2|Bravo|ACK|2|0,0,255|255,255,255|57|400|2|0,0,255|5|AUS|J2|T1|0"),
            Line("M", 0, "J|J1|Jo One|AUS|0|0|255,0,0|255,255,255|0,0,0"),
            Line("M", 0, "T|T1|Tess Trainer|AUS|0"),
            Line("M", 0, "S|R1|1|200m|0|0|200|0|0|200|10|0"),
            Line("M", 0, "S|R1|2|0m|0|0|400|0|0|400|10|0"),
            Line("P", 0, "S|R1|S|14:05|00:00:00|14:05"),
            Line("P", 5, "S|R1|A|14:05|00:00:00|14:05"),
        };
        for (int tick = 5; tick <= 20; tick++)
        {
            // This status line is stamped at tick 9.5 and added before tick 10's locations, so it
            // falls between ticks 9 and 10.
            if (tick == 10)
                lines.Add(Line("P", 9.5, "S|R1|R|14:05|00:00:00|14:05"));
            // The distance run stays 0 through tick 10, then grows 4 m a tick to 40 at tick 20; H1
            // is always reported one metre further than H2.
            float run = Math.Max(0, tick - 10) * 4f;
            lines.Add(Line("P", tick, "L|H1|" + (run + 1) + "|1|0|20|0|R1|RUN|1|0|" + (400 - run) + "|" + (400 - run) + "|1|1"));
            lines.Add(Line("P", tick, "L|H2|" + run + "|2|0|20|0|R1|RUN|2|1|" + (400 - run) + "|" + (400 - run) + "|1|1"));
        }
        // H1 is quicker to the split (10.000 against 10.200), but H2 finishes first (20.100
        // against 20.300), which matches the result line.
        lines.Add(Line("T", 20, "I|R1|H1|1|200m|00:10.000|00:10.000|1|20|21.5"));
        lines.Add(Line("T", 20, "I|R1|H2|1|200m|00:10.200|00:10.200|2|19.6|21"));
        lines.Add(Line("T", 21, "I|R1|H2|2|0m|00:20.100|00:09.900|1|20.2|22"));
        lines.Add(Line("T", 21, "I|R1|H1|2|0m|00:20.300|00:10.300|2|19.4|21"));
        lines.Add(Line("P", 21, "S|R1|F|14:05|00:00:20|14:05"));
        lines.Add(Line("T", 22, "F|R1|2|H1|0:20.30|H2|0:20.10"));
        lines.Add(Line("T", 22, "R|R1|2|H2|1|H1|2"));
        lines.Add(Line("T", 22, "T|R1|H1|401.5"));
        lines.Add(Line("T", 22, "A|R1|Fine|Good 4|True"));
        return lines;
    }

    /// <summary>
    /// Writes the replay and its ".m" into dir/Replays, named as the archive names replays.
    /// </summary>
    public static string Write(string dir, string venue, int raceNumber, DateTime date)
    {
        // For venue "X", race 3 and the date 2026-03-21, this gives "X_R3_on_2026-03-21_1405.txt".
        string name = venue + "_R" + raceNumber + "_on_" + date.ToString("yyyy-MM-dd") + "_1405.txt";
        Directory.CreateDirectory(Path.Combine(dir, "Replays"));
        var lines = Lines(venue, raceNumber);
        File.WriteAllLines(Path.Combine(dir, "Replays", name), lines);
        // Location lines are recognised by their "|L|" field, so the ".m" file keeps every other
        // line.
        File.WriteAllLines(Path.Combine(dir, "Replays", name + ".m"), lines.Where(l => !l.Contains("|L|")));
        return name;
    }

    public static string NewFolder()
    {
        // Format "N" writes the Guid as 32 hex digits without hyphens, so each call gets a
        // separate folder name.
        string dir = Path.Combine(Path.GetTempPath(), "program-tests-" + Guid.NewGuid().ToString("N"));
        Directory.CreateDirectory(dir);
        return dir;
    }
}
