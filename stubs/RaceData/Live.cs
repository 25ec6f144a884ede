// Stands in for the race data provider's live feed, sending from and listening on 127.0.0.2
// (the app ignores UDP from 127.0.0.1): binary race state, live data and intermediate packets
// by UDP to the app's port (60317, --port); a TCP server on the next port that answers the app's requests and
// streams text lines (a heartbeat each second, the results after the finish), STX/ETX framed;
// the backchannel listener on 39998.
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace RaceData
{
	class Live
	{
		static readonly IPAddress Here = IPAddress.Parse("127.0.0.2");
		readonly Options o;
		readonly Race race;
		readonly List<TcpClient> clients = new List<TcpClient>(), backs = new List<TcpClient>();
		UdpClient udp;
		DateTime horsesAsked = DateTime.MaxValue.AddDays(-1), lastBeat = DateTime.MinValue;
		volatile bool stop;

		public Live(Options o)
		{
			this.o = o;
			if (o.Time == null) o.Time = new TimeSpan(DateTime.Now.TimeOfDay.Hours, DateTime.Now.TimeOfDay.Minutes, 0);
			race = new Race(o);
		}

		public int Run()
		{
			udp = new UdpClient(new IPEndPoint(Here, 0));
			var feed = new TcpListener(Here, o.Port + 1);
			var back = new TcpListener(Here, 39998);
			feed.Start();
			back.Start();
			Action<PosixSignalContext> halt = c => { c.Cancel = true; stop = true; };
			using var sigint = PosixSignalRegistration.Create(PosixSignal.SIGINT, halt);
			using var sigterm = PosixSignalRegistration.Create(PosixSignal.SIGTERM, halt);
			Start(() => Accept(feed, clients, Serve));
			Start(() => Accept(back, backs, Drain));
			Console.WriteLine("listening tcp://127.0.0.2:" + (o.Port + 1));
			Console.WriteLine("listening tcp://127.0.0.2:39998");
			Console.WriteLine("sending udp 127.0.0.2 -> 127.0.0.1:" + o.Port);

			// State S once a second, stamped now, until the app has asked for the race's horses
			// (and a second more for its other requests) or --wait seconds have passed.
			var waited = Stopwatch.StartNew();
			while (!stop && waited.Elapsed.TotalSeconds < o.Wait && DateTime.Now < horsesAsked.AddSeconds(1))
			{
				Send(new Item { Kind = 'S', State = 'S' }, DateTime.Now);
				Beat();
				Thread.Sleep(1000);
			}

			// The rest of the timeline from A on, paced by --speed; stamps keep race time.
			DateTime anchor = DateTime.Now;
			var clock = Stopwatch.StartNew();
			foreach (var it in race.Items.Where(i => i.T >= -10))
			{
				double due = (it.T + 10) / o.Speed * 1000;
				while (!stop && clock.Elapsed.TotalMilliseconds < due)
				{
					Beat();
					Thread.Sleep((int)Math.Min(100, Math.Max(1, due - clock.Elapsed.TotalMilliseconds)));
				}
				if (stop) break;
				Send(it, anchor.AddMilliseconds(Math.Round((it.T + 10) * 1000)));
			}
			if (!stop) Thread.Sleep(1000);

			// Close the backchannel as the provider does (STX NAK ETX), then everything else.
			lock (backs) foreach (var c in backs) Try(() => c.GetStream().Write(new byte[] { 0x02, 0x15, 0x03 }, 0, 3));
			Thread.Sleep(200);
			feed.Stop();
			back.Stop();
			lock (clients) foreach (var c in clients) c.Close();
			lock (backs) foreach (var c in backs) c.Close();
			udp.Close();
			Console.WriteLine(stop ? "stopped" : "race over");
			return 0;
		}

		void Send(Item it, DateTime stamp)
		{
			byte[] bin = Lines.Binary(race, it, stamp);
			if (bin != null)
			{
				byte[] d = Lines.Frame(bin);
				Try(() => udp.Send(d, d.Length, new IPEndPoint(IPAddress.Loopback, o.Port)));
			}
			else foreach (string l in Lines.Text(race, it, stamp)) Broadcast(l);
		}

		void Beat()
		{
			if ((DateTime.Now - lastBeat).TotalSeconds < 1) return;
			lastBeat = DateTime.Now;
			Broadcast(Lines.HeartBeat(lastBeat));
		}

		static void Start(ThreadStart f) { new Thread(f) { IsBackground = true }.Start(); }

		static void Try(Action a) { try { a(); } catch (Exception) { } }

		void Accept(TcpListener l, List<TcpClient> list, Action<TcpClient> serve)
		{
			while (!stop)
			{
				TcpClient c;
				try { c = l.AcceptTcpClient(); }
				catch (Exception) { return; }
				lock (list) list.Add(c);
				Start(() => serve(c));
			}
		}

		// The backchannel's keep-alive bytes (0xFF) are read and dropped.
		void Drain(TcpClient c)
		{
			var buf = new byte[256];
			Try(() => { while (c.GetStream().Read(buf, 0, buf.Length) > 0) { } });
			lock (backs) backs.Remove(c);
		}

		void Serve(TcpClient c)
		{
			var buf = new byte[4096];
			var msg = new List<byte>();
			bool inMsg = false;
			try
			{
				int n;
				while ((n = c.GetStream().Read(buf, 0, buf.Length)) > 0)
					for (int i = 0; i < n; i++)
					{
						if (buf[i] == 0x02) { inMsg = true; msg.Clear(); }
						else if (buf[i] == 0x03 && inMsg)
						{
							inMsg = false;
							foreach (string l in Answer(Encoding.UTF8.GetString(msg.ToArray()))) Write(c, l);
						}
						else if (inMsg) msg.Add(buf[i]);
					}
			}
			catch (Exception) { }
			lock (clients) clients.Remove(c);
		}

		void Broadcast(string line)
		{
			TcpClient[] all;
			lock (clients) all = clients.ToArray();
			foreach (var c in all) Write(c, line);
		}

		static void Write(TcpClient c, string line)
		{
			byte[] b = Encoding.UTF8.GetBytes("\x02" + line + "\x03");
			lock (c) Try(() => c.GetStream().Write(b, 0, b.Length));
		}

		// Requests as HRParser.Request* builds them: "HR|M|<letter>?" with an optional "|<id>"
		// answered with the master lines of that letter (and id); "HR|M|<letter>R?|<race id>"
		// with all of them for the race, then the acknowledgement the parser turns into a
		// heartbeat, "<letter>R1" or "<letter>R0" when there is nothing (none after segments:
		// the parser would read it as a segment). "HR|S|V?" gets the version.
		List<string> Answer(string request)
		{
			var a = new List<string>();
			string[] f = request.Split('|');
			DateTime t = DateTime.Now;
			if (f.Length < 3 || f[0] != "HR" || !f[2].EndsWith("?")) return a;
			if (f[1] == "S" && f[2] == "V?") a.Add("HR|S|" + Lines.Stamp(t) + "|V|RaceData 1.0");
			if (f[1] != "M") return a;
			string type = f[2].TrimEnd('?'), id = f.Length > 3 ? f[3] : null;
			var lines = Lines.Master(race, t).Where(l => l.Split('|')[3] == type.Substring(0, 1)).ToList();
			if (type.Length == 2 && type[1] == 'R')
			{
				bool ours = type == "RR" || id == race.Id.ToString();
				if (ours) a.AddRange(lines);
				if (ours && type == "HR") horsesAsked = t;
				if (type != "SR") a.Add("HR|M|" + Lines.Stamp(t) + "|" + type + (ours && lines.Count > 0 ? "1" : "0"));
			}
			else if (type.Length == 1) a.AddRange(lines.Where(l => id == null || l.Split('|')[4] == id));
			return a;
		}
	}
}
