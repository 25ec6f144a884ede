// Stands in for the race data provider, which this machine lacks: its recorder (replay files and
// their .m metadata), its replay archive server (HTTP) and its live feed (UDP, TCP, backchannel).
// Every value comes from the race simulated in Race.cs.
using System;
using System.Collections.Generic;
using System.Globalization;
using System.IO;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Threading;

namespace RaceData
{
	static class Program
	{
		const string Usage =
			"usage: RaceData record DIR [race options]\n" +
			"       RaceData archive DIR [--url http://127.0.0.1:8181/]\n" +
			"       RaceData live [race options] [--speed FACTOR] [--wait SECONDS] [--port N]\n" +
			"race options: --venue NAME (Randwick) --race N (1) --name TEXT --runners N (8)\n" +
			"              --distance METRES (1200) --seed N (1) --date yyyy-MM-dd --time HH:mm";

		static int Main(string[] args)
		{
			try
			{
				if (args.Length == 0) throw new ArgumentException("no command");
				string cmd = args[0];
				string dir = null;
				int i = 1;
				if (cmd == "record" || cmd == "archive")
				{
					if (args.Length < 2 || args[1].StartsWith("--")) throw new ArgumentException(cmd + " needs DIR");
					dir = args[1];
					i = 2;
				}
				var o = Parse(args, i, cmd);
				switch (cmd)
				{
					case "record": return Record(dir, o);
					case "archive": return Archive(dir, o.Url);
					case "live": return new Live(o).Run();
					default: throw new ArgumentException("unknown command " + cmd);
				}
			}
			catch (ArgumentException e)
			{
				Console.Error.WriteLine(e.Message);
				Console.Error.WriteLine(Usage);
				return 2;
			}
			catch (Exception e) when (e is SocketException || e is HttpListenerException)
			{
				Console.Error.WriteLine(e.Message);
				return 1;
			}
		}

		static Options Parse(string[] args, int i, string cmd)
		{
			var o = new Options();
			string race = "--venue --race --name --runners --distance --seed --date --time";
			string allowed = cmd == "archive" ? "--url" : cmd == "live" ? race + " --speed --wait --port" : race;
			for (; i < args.Length; i += 2)
			{
				string k = args[i];
				if (!allowed.Split(' ').Contains(k)) throw new ArgumentException("unknown option " + k);
				if (i + 1 >= args.Length) throw new ArgumentException(k + " needs a value");
				string v = args[i + 1];
				var inv = CultureInfo.InvariantCulture;
				try
				{
					switch (k)
					{
						case "--url": o.Url = v.TrimEnd('/') + "/"; break;
						case "--venue": o.Venue = v; break;
						case "--name": o.Name = v; break;
						case "--race": o.Number = int.Parse(v, inv); break;
						case "--runners": o.Runners = int.Parse(v, inv); break;
						case "--distance": o.Distance = int.Parse(v, inv); break;
						case "--seed": o.Seed = int.Parse(v, inv); break;
						case "--date": o.Date = DateTime.ParseExact(v, "yyyy-MM-dd", inv); break;
						case "--time": o.Time = DateTime.ParseExact(v, "HH:mm", inv).TimeOfDay; break;
						case "--speed": o.Speed = double.Parse(v, inv); break;
						case "--wait": o.Wait = int.Parse(v, inv); break;
						case "--port": o.Port = int.Parse(v, inv); break;
					}
				}
				catch (FormatException) { throw new ArgumentException("bad value for " + k + ": " + v); }
			}
			if (o.Speed <= 0) throw new ArgumentException("--speed must be above 0");
			return o;
		}

		// The replay file: the master lines 16 s before the start, then every item at its time.
		// Beside it the .m holds the lines ReplayFile.LoadMetaData reads: horses, jockeys,
		// trainers, intermediate times and the results, in the same order.
		static int Record(string dir, Options o)
		{
			var r = new Race(o);
			Func<double, DateTime> clock = t => r.Scheduled.AddMilliseconds(Math.Round(t * 1000));
			var lines = Lines.Master(r, clock(-16));
			foreach (var it in r.Items) lines.AddRange(Lines.Text(r, it, clock(it.T)));
			var meta = lines.Where(l =>
			{
				string[] f = l.Split('|');
				return f[1] == "T" || (f[1] == "M" && (f[3] == "H" || f[3] == "J" || f[3] == "T"));
			});
			string venue = r.Venue.Replace(' ', '-').Replace('_', '-');
			string name = venue + "_R" + o.Number + "_on_" + r.Scheduled.ToString("yyyy-MM-dd'_'HHmm", CultureInfo.InvariantCulture) + ".txt";
			Directory.CreateDirectory(dir);
			string path = Path.Combine(dir, name);
			File.WriteAllLines(path, lines);
			File.WriteAllLines(path + ".m", meta);
			Console.WriteLine(path);
			return 0;
		}

		static int Archive(string dir, string url)
		{
			var listener = new HttpListener();
			listener.Prefixes.Add(url);
			listener.Start();
			string root = new Uri(url).AbsolutePath;
			Console.WriteLine("listening " + url);
			// Serves until the process is stopped (Ctrl-C).
			while (true)
			{
				HttpListenerContext ctx = listener.GetContext();
				ThreadPool.QueueUserWorkItem(_ => Serve(ctx, dir, root));
			}
		}

		// index.json, a file of DIR, or 404.
		static void Serve(HttpListenerContext ctx, string dir, string root)
		{
			try
			{
				string path = ctx.Request.Url.AbsolutePath;
				string name = path.StartsWith(root) ? Uri.UnescapeDataString(path.Substring(root.Length)) : "";
				string file = Path.Combine(dir, name);
				bool index = name == "index.json", found = name.Length > 0 && name.IndexOfAny(new[] { '/', '\\' }) < 0 && name != ".." && File.Exists(file);
				byte[] body = index ? Encoding.UTF8.GetBytes(Index(dir)) : found ? File.ReadAllBytes(file) : Encoding.UTF8.GetBytes("not found");
				ctx.Response.StatusCode = index || found ? 200 : 404;
				ctx.Response.ContentType = index ? "application/json" : "text/plain";
				ctx.Response.ContentLength64 = body.Length;
				ctx.Response.OutputStream.Write(body, 0, body.Length);
				ctx.Response.Close();
			}
			catch (Exception e) { Console.Error.WriteLine(e.Message); }
		}

		// One object per replay file in DIR, from the file's own EventInfo, VenueInfo and RaceInfo
		// lines; files without them are left out.
		static string Index(string dir)
		{
			var items = new List<string>();
			foreach (string file in Directory.GetFiles(dir, "*.txt").OrderBy(f => f, StringComparer.Ordinal))
			{
				string ev = null, venue = null, raceName = null, number = null, length = null;
				foreach (string line in File.ReadLines(file).Take(20))
				{
					string[] f = line.Split('|');
					if (f.Length < 6 || f[0] != "HR" || f[1] != "M") continue;
					if (f[3] == "E") ev = f[5];
					else if (f[3] == "V") venue = f[5];
					else if (f[3] == "R" && f.Length > 8) { number = f[5]; raceName = f[6]; length = f[8]; }
				}
				int n;
				double len;
				if (ev == null || venue == null || raceName == null || !int.TryParse(number, NumberStyles.Integer, CultureInfo.InvariantCulture, out n)
					|| !double.TryParse(length, NumberStyles.Float, CultureInfo.InvariantCulture, out len)) continue;
				items.Add("{\"FileName\":" + Json(Path.GetFileName(file)) + ",\"Venue\":" + Json(venue) + ",\"Event\":" + Json(ev)
					+ ",\"RaceName\":" + Json(raceName) + ",\"RaceNumber\":" + n + ",\"Length\":" + len.ToString(CultureInfo.InvariantCulture) + "}");
			}
			return "[" + string.Join(",", items) + "]";
		}

		static string Json(string s)
		{
			var sb = new StringBuilder("\"");
			foreach (char c in s)
			{
				if (c == '"' || c == '\\') sb.Append('\\').Append(c);
				else if (c < ' ') sb.Append("\\u").Append(((int)c).ToString("x4"));
				else sb.Append(c);
			}
			return sb.Append('"').ToString();
		}
	}
}
