/*
 * Tests the feed connection against real loopback sockets. NetMsgClient must frame, split and
 * close its UDP and TCP traffic. HorseRaceConnection must reconnect its backchannel, end its
 * threads when destroyed and keep the first feed when a second data manager appears. Waits are
 * bounded by socket timeouts, polls and step counts.
 */
using System;
using System.Linq;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Text;
using System.Threading;
using TALVAVEX.Connection;
using TALVAVEX.Default;
using UnityEngine;
using Xunit;

/// <summary>
/// The feed connection: NetMsgClient's UDP and TCP clients, and HorseRaceConnection with its
/// backchannel to the provider (TCP 39998 on FEED_PROVIDER).
/// </summary>
public class ConnectionTests
{
    // A provider address of the tests' own: hosts and the live stand-in on this machine use 127.0.0.2.
    const string Provider = "127.0.0.4";

    public ConnectionTests()
    {
        // xUnit builds a new instance for each test, so every test starts from a reset Player with
        // FEED_PROVIDER pointing at the tests' address.
        Player.Reset();
        Environment.SetEnvironmentVariable("FEED_PROVIDER", Provider);
    }

    static int FreeUdpPort()
    {
        // Port 0 lets the system pick a free port; the probe is disposed on return, so the number
        // is only known to be free at that moment.
        using var probe = new UdpClient(0);
        return ((IPEndPoint)probe.Client.LocalEndPoint).Port;
    }

    /// <summary>A connected TCP client and the server's end of it.</summary>
    static NetMsgClient Tcp(out TcpClient server)
    {
        var listener = new TcpListener(IPAddress.Loopback, 0);
        listener.Start();
        var tcp = new NetMsgClient();
        tcp.ConnectTCPClient("127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
        server = listener.AcceptTcpClient();
        // Stopping the listener closes only the listening socket; the accepted connection stays
        // open.
        listener.Stop();
        ReplayTests.StepUntil(tcp.IsConnected, 10);
        return tcp;
    }

    /// <summary>A feed on an object of its own (with a data manager and connector when asked), started.</summary>
    static HorseRaceConnection Feed(bool manager = false)
    {
        var go = new GameObject("DataManager");
        if (manager)
        {
            go.AddComponent<DataManager>();
            go.AddComponent<ConnectionManager>();
        }
        var feed = go.AddComponent<HorseRaceConnection>();
        Player.Step(0.02f);
        return feed;
    }

    [Fact]
    public void DisconnectReleasesTheUdpPortAndClosesTheTcpConnection()
    {
        int port = FreeUdpPort();
        var udp = new NetMsgClient();
        udp.ConnectUDPClient(port, true, "", 0);
        ReplayTests.StepUntil(udp.IsConnected, 10);
        udp.Disconnect();
        // Binding the same port again throws if Disconnect left the UDP socket bound, which fails
        // the test.
        new UdpClient(port).Dispose();

        var tcp = Tcp(out var server);
        using (server)
        {
            tcp.Disconnect();
            // Read returns 0 at the end of the stream, once the client has closed; the timeout
            // makes a missing close fail after 5 seconds instead of blocking.
            server.Client.ReceiveTimeout = 5000;
            Assert.Equal(0, server.GetStream().Read(new byte[16], 0, 16));
        }
    }

    [Fact]
    public void UdpClientSendsItsMessages()
    {
        using var target = new UdpClient(new IPEndPoint(IPAddress.Loopback, 0));
        target.Client.ReceiveTimeout = 5000;
        var udp = new NetMsgClient();
        udp.ConnectUDPClient(FreeUdpPort(), false, "127.0.0.1", ((IPEndPoint)target.Client.LocalEndPoint).Port);
        ReplayTests.StepUntil(udp.IsConnected, 10);
        try
        {
            Assert.True(udp.SetMessage("HR|S|V?"));
            var from = new IPEndPoint(IPAddress.Any, 0);
            Assert.Equal("\u0002HR|S|V?\u0003", Encoding.UTF8.GetString(target.Receive(ref from)));
        }
        finally
        {
            udp.Disconnect();
        }
    }

    [Fact]
    public void TcpTextMessageIsTakenAsBytesAndLaterOnesStillArrive()
    {
        var tcp = Tcp(out var server);
        using (server)
        {
            // Both framed messages go out in one write, so the client must split them at their
            // delimiters.
            byte[] lines = Encoding.UTF8.GetBytes("\u0002HR|H|1\u0003\u0002HR|H|2\u0003");
            server.GetStream().Write(lines, 0, lines.Length);
            byte[] first = null;
            string second = null;
            ReplayTests.StepUntil(() => tcp.GetMessageBinary(out first), 10);
            ReplayTests.StepUntil(() => tcp.GetMessage(out second), 10);
            tcp.Disconnect();
            Assert.Equal("HR|H|1", Encoding.UTF8.GetString(first));
            Assert.Equal("HR|H|2", second);
        }
    }

    [Fact]
    public void BackchannelConnectsAgainAfterTheProviderDropsIt()
    {
        var back = new TcpListener(IPAddress.Parse(Provider), 39998);
        back.Start();
        try
        {
            Feed();
            // Poll takes microseconds: the feed has 10 seconds to open the backchannel, which
            // shows as a pending connection.
            Assert.True(back.Server.Poll(10_000_000, SelectMode.SelectRead));
            var dropped = back.AcceptSocket();
            // A zero linger makes Close reset the connection at once, as an abrupt drop by the
            // provider.
            dropped.LingerState = new LingerOption(true, 0);
            dropped.Close();
            // A second pending connection within 20 seconds shows that the feed connected again.
            Assert.True(back.Server.Poll(20_000_000, SelectMode.SelectRead));
        }
        finally
        {
            back.Stop();
        }
    }

    [Fact]
    public void FeedThreadsEndWhenTheComponentIsDestroyed()
    {
        var feed = Feed();
        var threads = new[] { "thread", "ackThread" }
            .Select(n => (Thread)typeof(HorseRaceConnection).GetField(n, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(feed)).ToArray();
        UnityEngine.Object.Destroy(feed.gameObject);
        Player.Step(0.02f);
        Assert.All(threads, t => Assert.True(t.Join(TimeSpan.FromSeconds(10))));
    }

    [Fact]
    public void ASecondDataManagerLeavesTheFirstFeedInUse()
    {
        var first = Feed(true);
        Feed(true);
        ConnectionManager.ResetConnection(new[] { "127.0.0.3" });
        // The list given to ResetConnection must reach the first feed, showing the second manager
        // did not take its place.
        Assert.Equal(new[] { "127.0.0.3" }, first.tabletProviderList);
    }
}
