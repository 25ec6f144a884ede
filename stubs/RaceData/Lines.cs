// Stands in for the race data provider's encoder: the feed's text lines
// ("HR|<package>|<stamp>|<type>|fields...") and binary packets, laid out field by field as the
// app's HRParser.ParseString and ParseByteArray read them.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Text;

namespace RaceData
{
	static class Lines
	{
		static readonly CultureInfo Inv = CultureInfo.InvariantCulture;

		// "2024-05-01T12:30:05.200+10:00": the parser reads the clock after 'T' and the hours of
		// the zone offset, its sign from whether a '+' is present.
		public static string Stamp(DateTime t)
		{
			TimeSpan off = TimeZoneInfo.Local.GetUtcOffset(t);
			return t.ToString("yyyy-MM-dd'T'HH:mm:ss.fff", Inv) + (off < TimeSpan.Zero ? "-" : "+") + off.Duration().ToString(@"hh\:mm", Inv);
		}

		static string Line(char package, DateTime t, string type, params object[] fields)
		{
			var sb = new StringBuilder("HR|").Append(package).Append('|').Append(Stamp(t)).Append('|').Append(type);
			foreach (object f in fields)
				sb.Append('|').Append(f is double ? ((double)f).ToString("0.00", Inv) : Convert.ToString(f, Inv));
			return sb.ToString();
		}

		static string Rgb(int[] c) { return c[0] + "," + c[1] + "," + c[2]; }
		static string Clock(DateTime t) { return t.ToString("HH:mm", Inv); }

		// mm:ss.fff, read by the parser after an "00:" prefix.
		static string Split(double seconds)
		{
			long ms = (long)Math.Round(seconds * 1000);
			return (ms / 60000).ToString("00") + ":" + (ms / 1000 % 60).ToString("00") + "." + (ms % 1000).ToString("000");
		}

		// m:ss.cc, the part after the dot read as hundredths.
		static string Final(double seconds)
		{
			long cs = (long)Math.Round(seconds * 100);
			return (cs / 6000) + ":" + (cs / 100 % 60).ToString("00") + "." + (cs % 100).ToString("00");
		}

		// Line 1 EventInfo, line 2 VenueInfo, then race, horses, jockeys, trainers, segments.
		// Segment fields 7 and 8 (distance from the start, section length) are not read by the
		// app; then come the inner and outer rail points, x, y, z each.
		public static List<string> Master(Race r, DateTime t)
		{
			var race = new List<object> { r.Id, r.O.Number, r.Name, Clock(r.Scheduled), (double)r.O.Distance, r.Track.Length, Track.Width, r.Runners.Count };
			race.AddRange(r.Runners.Select(h => (object)h.Id));
			// The meeting lists races 1 to this one (ids differ by race number), so the app counts
			// this race's place in the list as its number.
			var meeting = new List<object> { r.EventId, r.EventName, r.O.Date.ToString("yyyy-MM-dd", Inv), r.VenueId, r.O.Number };
			meeting.AddRange(Enumerable.Range(1, r.O.Number).Select(k => (object)(r.Id - (uint)(r.O.Number - k))));
			var l = new List<string>
			{
				Line('M', t, "E", meeting.ToArray()),
				Line('M', t, "V", r.VenueId, r.Venue),
				Line('M', t, "R", race.ToArray())
			};
			l.AddRange(r.Runners.Select(h => Line('M', t, "H", h.Id, h.Name, "ACK", h.Draw, Rgb(h.Colour), Rgb(h.Text), h.Weight.ToString("0.0", Inv),
				(double)r.O.Distance, h.Lane, Rgb(h.Coat), h.Age, h.Nation, h.JockeyId, h.TrainerId, 0)));
			l.AddRange(r.Runners.Select(h => Line('M', t, "J", h.JockeyId, h.Jockey, "AUS", "J" + h.JockeyId, "S" + h.Id, Rgb(h.Colour), Rgb(h.Sleeves), Rgb(h.Cap))));
			l.AddRange(r.Runners.GroupBy(h => h.TrainerId).Select(g => Line('M', t, "T", g.Key, g.First().Trainer, "AUS", "T" + g.Key)));
			l.AddRange(r.Gates.Select(g => Line('M', t, "S", r.Id, g.Index, g.Name, g.At, g.Length, g.X0, g.Y0, 0.0, g.X1, g.Y1, 0.0)));
			return l;
		}

		public static List<string> Text(Race r, Item it, DateTime t)
		{
			switch (it.Kind)
			{
				case 'S':
					string run = TimeSpan.FromSeconds(Math.Round(it.Run, 3)).ToString(@"hh\:mm\:ss\.fff", Inv);
					return new List<string> { Line('P', t, "S", r.Id, it.State, Clock(r.Scheduled), run, Clock(r.Scheduled)) };
				case 'L':
					var f = it.F;
					return new List<string> { Line('P', t, "L", f.R.Id, f.X, f.Y, 0.0, f.Sog, f.Cog.ToString("0.0", Inv), r.Id,
						f.Fin ? "FIN" : "RUN", f.Rank, f.Rank - 1, f.Dtf, f.Dtf, f.Seg, 1) };
				case 'I':
					var s = it.Sp;
					return new List<string> { Line('T', t, "I", r.Id, s.R.Id, s.G.Index, s.G.Name, Split(s.Inter), Split(s.Section), s.Rank, s.Avg, s.Top) };
				default:
					return Results(r, t);
			}
		}

		// After the finish: FinalTime, FinalRanking, a Distance line per runner, TrackCondition.
		public static List<string> Results(Race r, DateTime t)
		{
			var times = new List<object> { r.Id, r.Order.Count };
			var ranks = new List<object> { r.Id, r.Order.Count };
			foreach (var h in r.Order)
			{
				times.Add(h.Id); times.Add(Final(h.Finish));
				ranks.Add(h.Id); ranks.Add(h.Place);
			}
			var l = new List<string> { Line('T', t, "F", times.ToArray()), Line('T', t, "R", ranks.ToArray()) };
			l.AddRange(r.Order.Select(h => Line('T', t, "T", r.Id, h.Id, h.Travel.ToString("0.0", Inv))));
			l.Add(Line('T', t, "A", r.Id, r.Weather, r.Condition, r.Rail));
			return l;
		}

		public static string HeartBeat(DateTime t) { return "HR|H|" + Stamp(t); }

		// Binary: byte 0 unread, 1 package (1 permanent, 2 triggered), 2-9 the stamp as DateTime
		// ticks, 10 the data type (0 race state or intermediate, 1 live data), payload from 11.
		// Little-endian, as BitConverter reads it on this machine.
		public static byte[] Binary(Race r, Item it, DateTime t)
		{
			if (it.Kind != 'S' && it.Kind != 'L' && it.Kind != 'I') return null;
			var m = new MemoryStream();
			var w = new BinaryWriter(m);
			w.Write((byte)0); w.Write((byte)(it.Kind == 'I' ? 2 : 1)); w.Write(t.Ticks); w.Write((byte)(it.Kind == 'L' ? 1 : 0));
			w.Write(it.Kind == 'L' ? it.F.R.Id : r.Id);
			if (it.Kind == 'S')
			{
				// after the race id: state 0-3 (S A R F), schedule in ms since midnight, running
				// time in ms, start in ms since midnight: exactly 28 bytes, or the parser drops
				// the start time.
				int sched = (int)r.Scheduled.TimeOfDay.TotalMilliseconds;
				w.Write((byte)"SARF".IndexOf(it.State)); w.Write(sched); w.Write((int)Math.Round(it.Run * 1000)); w.Write(sched);
			}
			else if (it.Kind == 'L')
			{
				// after the horse id: positions, speed and distances in hundredths; course as a
				// 16-bit integer in degrees and two unread bytes; race id; state 0 RUN, 3 FIN;
				// rank, rank index, segment, lap: 58 bytes.
				var f = it.F;
				w.Write(Cent(f.X)); w.Write(Cent(f.Y)); w.Write(0); w.Write(Cent(f.Sog));
				w.Write((short)(Math.Round(f.Cog) % 360)); w.Write((short)0); w.Write(r.Id); w.Write((byte)(f.Fin ? 3 : 0));
				w.Write(f.Rank); w.Write(f.Rank - 1); w.Write(Cent(f.Dtf)); w.Write(Cent(f.Dtf)); w.Write((byte)f.Seg); w.Write((byte)1);
			}
			else
			{
				// after the race id: horse id, section, name length and UTF-8 name, intermediate
				// and section time in ms, average and top speed in hundredths, rank at 37+n:
				// 38+n bytes.
				var s = it.Sp;
				byte[] name = Encoding.UTF8.GetBytes(s.G.Name);
				w.Write(s.R.Id); w.Write((byte)s.G.Index); w.Write((byte)name.Length); w.Write(name);
				w.Write((uint)Math.Round(s.Inter * 1000)); w.Write((uint)Math.Round(s.Section * 1000));
				w.Write((uint)Cent(s.Avg)); w.Write((uint)Cent(s.Top)); w.Write((byte)s.Rank);
			}
			w.Flush();
			return m.ToArray();
		}

		static int Cent(double v) { return (int)Math.Round(v * 100); }

		// UDP framing as the app reads it: 0x1B escapes the next byte, 0x04 ends the packet.
		public static byte[] Frame(byte[] packet)
		{
			var o = new List<byte>(packet.Length + 8);
			foreach (byte x in packet)
			{
				if (x == 0x1B || x == 0x04) o.Add(0x1B);
				o.Add(x);
			}
			o.Add(0x04);
			return o.ToArray();
		}
	}
}
