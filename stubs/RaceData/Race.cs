// Stands in for the race data provider's timing system: it simulates one race from the
// command-line options (track, runners, positions 5 times a second, split times at each
// segment line, results). The recorder, the replay archive and the live feed only encode
// what this file computes.
using System;
using System.Collections.Generic;
using System.Linq;

namespace RaceData
{
	class Options
	{
		public string Venue = "Randwick", Name, Url = "http://127.0.0.1:8181/";
		public int Number = 1, Runners = 8, Distance = 1200, Seed = 1, Wait = 30, Port = 60317;
		public DateTime Date = DateTime.Today;
		public TimeSpan? Time;
		public double Speed = 1;
	}

	class Runner
	{
		public uint Id;
		public int Draw, Lane, Age;
		public string Name, JockeyId, Jockey, TrainerId, Trainer, Nation;
		public int[] Colour, Cap, Sleeves, Text, Coat;
		public double Weight;
		// Simulation: character, then state.
		public double Cruise, Accel, Kick, KickAt, Fade, Wave, Phase, React, Pref;
		public double S, Off, V, Travel, Top, Finish = -1;
		public int Passed, Place;
	}

	// A segment line across the track, named by the distance still to run.
	class Gate { public int Index; public string Name; public double At, Length, X0, Y0, X1, Y1; }

	class Frame { public Runner R; public double X, Y, Sog, Cog, Dtf; public int Rank, Seg; public bool Fin; }

	class Split { public Runner R; public Gate G; public double Inter, Section, Avg, Top; public int Rank; }

	// One thing that happens at time T (seconds from the start): a race state ('S'), a frame
	// ('L'), a split ('I') or the results ('E').
	class Item { public double T, Run; public char Kind, State; public Frame F; public Split Sp; }

	// The rail as a polyline in metres (points 2 m apart): a straight along +x from the start,
	// a bend to the left, the home straight and a run-out past the finish.
	class Track
	{
		public const double Width = 25, Radius = 110, RunOut = 150;
		readonly List<double> xs = new List<double>(), ys = new List<double>(), ss = new List<double>(), ks = new List<double>();

		public double Length { get { return ss[ss.Count - 1]; } }

		public Track(double distance)
		{
			double home = Math.Min(400, 0.4 * distance);
			double bend = Math.Min(Math.PI * Radius, 0.35 * distance);
			double x = 0, y = 0, h = 0;
			xs.Add(0); ys.Add(0); ss.Add(0);
			Walk(ref x, ref y, ref h, distance - home - bend, 0);
			Walk(ref x, ref y, ref h, bend, 1 / Radius);
			Walk(ref x, ref y, ref h, home + RunOut, 0);
		}

		void Walk(ref double x, ref double y, ref double h, double length, double k)
		{
			int n = Math.Max(1, (int)Math.Ceiling(length / 2));
			double step = length / n;
			for (int i = 0; i < n; i++)
			{
				double h2 = h + step * k;
				double nx = k == 0 ? x + step * Math.Cos(h) : x + (Math.Sin(h2) - Math.Sin(h)) / k;
				double ny = k == 0 ? y + step * Math.Sin(h) : y + (Math.Cos(h) - Math.Cos(h2)) / k;
				ss.Add(ss[ss.Count - 1] + Math.Sqrt((nx - x) * (nx - x) + (ny - y) * (ny - y)));
				ks.Add(k);
				xs.Add(nx); ys.Add(ny);
				x = nx; y = ny; h = h2;
			}
		}

		// Point at s metres along the rail, off metres out from it (to the right of the running
		// direction), with the heading in radians and the curvature there.
		public void At(double s, double off, out double x, out double y, out double heading, out double k)
		{
			s = Math.Max(0, s);
			int i = ss.BinarySearch(s);
			if (i < 0) i = ~i - 1;
			i = Math.Min(i, ss.Count - 2);
			double t = (s - ss[i]) / (ss[i + 1] - ss[i]);
			heading = Math.Atan2(ys[i + 1] - ys[i], xs[i + 1] - xs[i]);
			k = ks[i];
			x = xs[i] + t * (xs[i + 1] - xs[i]) + off * Math.Sin(heading);
			y = ys[i] + t * (ys[i + 1] - ys[i]) - off * Math.Cos(heading);
		}
	}

	class Race
	{
		public const double Dt = 0.02;
		public Options O;
		public string Venue, Name, EventId, EventName, Weather, Condition, Rail;
		public int VenueId;
		public uint Id;
		public DateTime Scheduled;
		public Track Track;
		public List<Gate> Gates = new List<Gate>();
		public List<Runner> Runners = new List<Runner>();
		public List<Item> Items = new List<Item>();
		public List<Runner> Order = new List<Runner>();
		public double End;

		static readonly string[] Adjectives = "Silver Golden Midnight Royal Wild Lucky Brave Swift Scarlet Noble Hidden Bold Northern Happy Iron Secret".Split(' ');
		static readonly string[] Nouns = "Comet Harbour Storm Legend Thunder Dancer Echo Arrow River Spirit Falcon Empire Rocket Meadow Reef Crown".Split(' ');
		static readonly string[] First = "James Kerrin Rachel Tommy Jason Hugh Nash Sam Jamie Chris Kathy Glen Corey Blake Regan Zac".Split(' ');
		static readonly string[] Last = "Clark Berry Kennedy Collett Bowman Shinn Thompson Parr Waller Brown Reed Bayliss Lloyd Adkins Morgan Nolen".Split(' ');
		static readonly string[] Classes = { "Maiden Plate", "Class 1 Handicap", "Benchmark 64 Handicap", "Benchmark 78 Handicap", "Listed Stakes", "Group 3 Stakes" };
		static readonly string[] Weathers = { "Fine", "Sunny", "Overcast", "Showers" }, Conditions = { "Good 3", "Good 4", "Soft 5", "Soft 6", "Heavy 8" };
		static readonly int[][] Coats = { new[] { 120, 70, 40 }, new[] { 150, 80, 40 }, new[] { 80, 50, 30 }, new[] { 170, 170, 170 }, new[] { 45, 40, 40 } };

		public Race(Options o)
		{
			O = o;
			if (o.Runners < 1 || o.Runners > 24) throw new ArgumentException("--runners must be 1 to 24");
			if (o.Distance < 800 || o.Distance > 3200) throw new ArgumentException("--distance must be 800 to 3200");
			if (o.Number < 1 || o.Number > 99) throw new ArgumentException("--race must be 1 to 99");
			var rng = new Random(o.Seed * 1000 + o.Number);
			Venue = o.Venue.Replace('|', '/').Trim();
			VenueId = 100 + Venue.Aggregate(7, (h, c) => (h * 31 + c) % 900);
			Scheduled = o.Date.Date + (o.Time ?? new TimeSpan(12, 0, 0) + TimeSpan.FromMinutes(35 * (o.Number - 1)));
			EventId = VenueId + o.Date.ToString("yyyyMMdd");
			EventName = Venue + " " + o.Date.ToString("d MMMM yyyy", System.Globalization.CultureInfo.InvariantCulture);
			Id = (uint)(VenueId * 100000 + o.Date.DayOfYear * 100 + o.Number);
			Name = o.Name != null ? o.Name.Replace('|', '/').Trim() : Classes[rng.Next(Classes.Length)];
			Weather = Weathers[rng.Next(Weathers.Length)];
			Condition = Conditions[rng.Next(Weather == "Showers" ? 2 : 0, Weather == "Showers" ? 5 : 3)];
			Rail = rng.Next(3) == 0 ? "True" : "Out " + rng.Next(1, 6) + "m";
			Track = new Track(o.Distance);
			MakeGates();
			MakeRunners(rng);
			Simulate();
			// The parser keeps only the clock of a stamp, so a race must not cross midnight.
			if (Scheduled.AddSeconds(-16).Date != Scheduled.AddSeconds(End + 3).Date)
				throw new ArgumentException("the race would cross midnight: choose an earlier --time");
		}

		static double U(Random rng, double min, double span) { return min + rng.NextDouble() * span; }
		static int[] Rgb(Random rng, int min) { return new[] { rng.Next(min, 256), rng.Next(min, 256), rng.Next(min, 256) }; }

		void MakeGates()
		{
			double prev = 0;
			for (int toRun = (O.Distance - 1) / 200 * 200; toRun >= 0; toRun -= 200)
			{
				var g = new Gate { Index = Gates.Count, Name = toRun == 0 ? "Finish" : toRun + "m", At = O.Distance - toRun, Length = O.Distance - toRun - prev };
				prev = g.At;
				double h, k;
				Track.At(g.At, 0, out g.X0, out g.Y0, out h, out k);
				Track.At(g.At, Track.Width, out g.X1, out g.Y1, out h, out k);
				Gates.Add(g);
			}
		}

		void MakeRunners(Random rng)
		{
			var lanes = Enumerable.Range(1, O.Runners).OrderBy(i => rng.Next()).ToList();
			var names = new HashSet<string>();
			var trainers = new List<string>();
			double going = Condition.StartsWith("Heavy") ? 0.8 : Condition.StartsWith("Soft") ? 0.35 : 0;
			for (int i = 0; i < O.Runners; i++)
			{
				var r = new Runner { Draw = i + 1, Lane = lanes[i] };
				do r.Name = Adjectives[rng.Next(Adjectives.Length)] + " " + Nouns[rng.Next(Nouns.Length)]; while (!names.Add(r.Name));
				do r.Id = (uint)rng.Next(100000, 1000000); while (Runners.Any(x => x.Id == r.Id));
				r.JockeyId = (4000 + i * 37 + rng.Next(30)).ToString();
				do r.Jockey = First[rng.Next(First.Length)] + " " + Last[rng.Next(Last.Length)]; while (!names.Add(r.Jockey));
				string trainer = First[rng.Next(First.Length)].Substring(0, 1) + ". " + Last[rng.Next(Last.Length)];
				if ((trainers.Count == 0 || rng.Next(4) != 0) && !trainers.Contains(trainer)) trainers.Add(trainer);
				int ti = rng.Next(trainers.Count);
				r.Trainer = trainers[ti]; r.TrainerId = (7000 + ti * 13).ToString();
				r.Colour = Rgb(rng, 20); r.Sleeves = Rgb(rng, 0); r.Cap = Rgb(rng, 0);
				r.Text = 0.299 * r.Colour[0] + 0.587 * r.Colour[1] + 0.114 * r.Colour[2] > 140 ? new[] { 0, 0, 0 } : new[] { 255, 255, 255 };
				r.Coat = Coats[rng.Next(Coats.Length)];
				r.Age = rng.Next(3, 8); r.Nation = rng.Next(5) == 0 ? "NZ" : "AUS"; r.Weight = 54 + rng.Next(14) * 0.5;
				// Cruising speed (m/s) slowed by the going, the distance and the weight; then the
				// start, the finishing kick and how much the runner fades in the last 200 m.
				r.Cruise = U(rng, 16.9, 0.8) - going - (O.Distance - 1200) / 1000.0 * 0.5 - (r.Weight - 57) * 0.04;
				r.Accel = U(rng, 4, 1.5); r.React = U(rng, 0.05, 0.3);
				r.Kick = U(rng, 0.4, 1.2); r.KickAt = U(rng, 300, 250); r.Fade = U(rng, 0.3, 1.8);
				r.Wave = U(rng, 80, 80); r.Phase = U(rng, 0, 6.28); r.Pref = U(rng, 1, 4);
				r.Off = 1 + (r.Lane - 1) * 1.2;
				Runners.Add(r);
			}
		}

		// The timeline: S once a second from -15 s, A once a second from -10 s with the runners
		// standing at the start, R once a second from the start with the running time, frames
		// every 0.2 s (offset by 0.1 s, so none shares a stamp with a state), a split as each
		// runner crosses a segment line, F when the last runner is home, results a second later.
		// Frames go on for 2 s after F.
		void Simulate()
		{
			for (int t = -15; t < 0; t++)
				Items.Add(new Item { T = t, Kind = 'S', State = t < -10 ? 'S' : 'A' });
			for (int j = 0; j < 50; j++)
				foreach (var r in Runners) Items.Add(new Item { T = -9.9 + 0.2 * j, Kind = 'L', F = Snap(r, false) });
			Items.Add(new Item { T = 0, Kind = 'S', State = 'R' });
			var splits = new List<Split>();
			double last = -1;
			for (int step = 1; last < 0 || step * Dt <= last + 2 + 1e-9; step++)
			{
				double t = step * Dt;
				foreach (var r in Runners) Advance(r, t, splits);
				if (last < 0 && Runners.All(r => r.Finish >= 0))
				{
					last = Runners.Max(r => r.Finish);
					Items.Add(new Item { T = last, Kind = 'S', State = 'F', Run = last });
					Items.Add(new Item { T = last + 1, Kind = 'E' });
				}
				if (step % 50 == 0 && last < 0)
					Items.Add(new Item { T = t, Kind = 'S', State = 'R', Run = t });
				if (step % 10 == 5)
				{
					var byRank = Runners.OrderBy(r => r.Finish < 0 ? 1 : 0).ThenBy(r => r.Finish < 0 ? -r.S : r.Finish).ToList();
					foreach (var r in Runners)
					{
						var f = Snap(r, true);
						f.Rank = byRank.IndexOf(r) + 1;
						Items.Add(new Item { T = t, Kind = 'L', F = f });
					}
				}
			}
			End = last;
			foreach (var s in splits)
			{
				s.Rank = 1 + splits.Count(x => x.G == s.G && x.Inter < s.Inter);
				Items.Add(new Item { T = s.Inter, Kind = 'I', Sp = s });
			}
			Order = Runners.OrderBy(r => r.Finish).ToList();
			for (int i = 0; i < Order.Count; i++) Order[i].Place = i + 1;
			Items = Items.OrderBy(i => i.T).ToList();
		}

		void Advance(Runner r, double t, List<Split> splits)
		{
			if (t < r.React) return;
			double target;
			if (r.Finish >= 0) target = 8;
			else
			{
				double togo = O.Distance - r.S;
				target = r.Cruise * (1 + 0.012 * Math.Sin(r.S / r.Wave + r.Phase));
				if (togo < r.KickAt) target += r.Kick;
				if (togo < 200) target -= r.Fade * (200 - togo) / 200;
			}
			double a = Math.Max(-1.5, Math.Min(r.Accel, (target - r.V) * 1.2));
			r.V = Math.Max(0, r.V + a * Dt);
			if (t > 3) r.Off += Math.Max(-0.3 * Dt, Math.Min(0.3 * Dt, r.Pref - r.Off));
			double x, y, h, k;
			Track.At(r.S, r.Off, out x, out y, out h, out k);
			double prev = r.S;
			r.S += r.V * Dt / (1 + r.Off * k);
			r.Top = Math.Max(r.Top, r.V);
			if (r.Finish < 0) r.Travel += r.V * Dt;
			while (r.Passed < Gates.Count && r.S >= Gates[r.Passed].At)
			{
				var g = Gates[r.Passed];
				double at = t - Dt + Dt * (g.At - prev) / (r.S - prev);
				double before = r.Passed == 0 ? 0 : splits.Last(s => s.R == r).Inter;
				splits.Add(new Split { R = r, G = g, Inter = at, Section = at - before, Avg = g.Length / (at - before), Top = r.Top });
				r.Top = r.V;
				r.Passed++;
				if (g.Index == Gates.Count - 1)
				{
					r.Finish = at;
					r.Travel -= (r.S - g.At) * (1 + r.Off * k);
				}
			}
		}

		Frame Snap(Runner r, bool running)
		{
			double x, y, h, k;
			Track.At(r.S, r.Off, out x, out y, out h, out k);
			double cog = h * 180 / Math.PI;
			if (cog < 0) cog += 360;
			return new Frame
			{
				R = r, X = x, Y = y, Sog = r.V, Cog = cog, Dtf = O.Distance - r.S, Fin = r.Finish >= 0,
				Rank = running ? 0 : r.Draw, Seg = Math.Min(r.Passed, Gates.Count - 1)
			};
		}
	}
}
