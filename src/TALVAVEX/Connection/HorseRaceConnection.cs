/*
 * Unity component that listens on a UDP port and forwards each binary UDP frame to connector. It
 * also opens a TCP NetMsgClient to port+1 on every address that has sent UDP data and forwards
 * those clients' text messages. FixedUpdate drives UDP reconnects and creates the TCP clients,
 * while ReadMessageThread polls all clients every 50 ms. ConnectToProviderThread keeps a separate
 * socket to one entry of tabletProviderList on port 39998, sends 0xFF every 25 s and drops the
 * socket when the provider sends 02 15 03. stopThreads ends both threads.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Collections.Generic;
using System.Threading;
using TALVAVEX.Default;
using Cymevik.Utility;

namespace TALVAVEX.Connection
{
    public class HorseRaceConnection : MonoBehaviour
    {
        #region Memberables
        /// <summary>
        /// Single UDP listener; its sender list decides which TCP clients FixedUpdate creates.
        /// </summary>
        private NetMsgClient udpConnection = new NetMsgClient();
        /// <summary>
        /// One client per UDP sender, in sender order; entries are never removed. It is locked
        /// where clients are added and read.
        /// </summary>
        public List<NetMsgClient> tcpConnections = new List<NetMsgClient>();
        System.Random random;
        public List<string> tabletProviderList;
        private Thread thread;
        private Thread ackThread;
        public int port = 60317;
        /// <summary>
        /// Seconds until the next UDP connect attempt: the first try comes after 2 s, then one
        /// every 10 s while unconnected.
        /// </summary>
        float reconnect = 2;
        public ConnectionManager connector;
        /// <summary>
        /// Backchannel socket. It is replaced with a new Socket after every close, because a closed
        /// Socket cannot connect again.
        /// </summary>
        Socket tcpAckClient;
        bool stopThreads = false;
        #endregion

        #region Properties
        public bool connected
        {
            // True once any TCP client object exists, even one that never connected.
            get { return tcpConnections.Count > 0; }
        }
        #endregion

        #region ConnectionSelection
        public void SetConnectionSet(string[] providers)
        {
            // Replaces the provider list. If the backchannel is connected it is dropped so that
            // the thread reconnects to an entry of the new set; this happens at most once, since
            // the replacement socket is unconnected, and an empty array only clears the list.
            tabletProviderList.Clear();
            foreach (string provider in providers)
            {
                tabletProviderList.Add(provider);
                if (tcpAckClient.Connected)
                {
                    tcpAckClient.Disconnect(false);
                    tcpAckClient.Close();
                    tcpAckClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                }
            }
        }

        /// <summary>
        /// Provider chosen most recently; passed as the entry to avoid on the next backchannel
        /// connect.
        /// </summary>
        public string lastConnection = string.Empty;

        string GetRandomConnection()
        {
            if (tabletProviderList == null)
            {
                LogSystem.Log("List Empty");
                return "127.0.0.1";
            }
            else if (tabletProviderList.Count == 0)
            {
                LogSystem.Log("List Empty 0");
                return "127.0.0.1";
            }
            else
            {
                // Next(n) returns 0..n-1, so the index is in range; RoundToInt leaves the int
                // unchanged.
                int val = Mathf.RoundToInt(random.Next(tabletProviderList.Count));
                lastConnection = tabletProviderList[val];
                return tabletProviderList[val];
            }
        }

        string GetRandomConnection(string ignore)
        {
            if (tabletProviderList == null)
            {
                lastConnection = string.Empty;
                LogSystem.Log("List Empty");
                return "127.0.0.1";
            }
            else if (tabletProviderList.Count <= 1 && ignore != string.Empty)
            {
                lastConnection = string.Empty;
                LogSystem.Log("Only 1 item in list. Ignoring till next try");
                return "127.0.0.1";
            }
            else
            {
                LogSystem.Log("Getting Random Connection");
                int previousIndex = tabletProviderList.IndexOf(ignore);
                if (previousIndex != -1)
                {
                    // Draws until the index lands on an entry different from the previous choice.
                    while (tabletProviderList[previousIndex] == ignore)
                        previousIndex = Mathf.RoundToInt(random.Next(tabletProviderList.Count));
                }
                else
                {
                    previousIndex = Mathf.RoundToInt(random.Next(tabletProviderList.Count));
                }
                LogSystem.Log("Connection f= " + previousIndex + " - " + tabletProviderList[previousIndex]);
                lastConnection = tabletProviderList[previousIndex];
                return tabletProviderList[previousIndex];
            }
        }


        /// <summary>
        /// Alternates between two states. When unconnected, it tries one provider and waits 5 s
        /// whatever the result; when connected, it checks for the close sequence, sends a
        /// keep-alive and waits 25 s.
        /// </summary>
        void ConnectToProviderThread()
        {
            while (!stopThreads)
            {
                if (!tcpAckClient.Connected)
                {
                    try
                    {
                        tcpAckClient.SendTimeout = 1000;
                        tcpAckClient.ReceiveTimeout = 1000;
                        // The timeouts apply to later sends and receives, not to this connect
                        // call.
                        tcpAckClient.Connect(GetRandomConnection(lastConnection), 39998);

                        LogSystem.Log("39998 Connected");
                    }
                    catch
                    {
                        LogSystem.Log("39998 Error");

                    }
                    Thread.Sleep(5000);
                }
                else
                {
                    try
                    {
                        if (tcpAckClient.Available > 0)
                        {
                            // Reads at most 3 bytes; the close check needs exactly 02 15 03 in
                            // that order.
                            byte[] buffer = new byte[3];
                            tcpAckClient.Receive(buffer);
                            string mess = string.Empty;

                            foreach (byte b in buffer)
                            {
                                mess += b.ToString("X2");
                            }

                            if (buffer[0] == 0x02 && buffer[2] == 0x03 && buffer[1] == 0x15)
                            {
                                LogSystem.Log("Closing Backchannel " + mess);
                                tcpAckClient.Disconnect(false);
                                tcpAckClient.Close();
                                tcpAckClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                            }

                        }
                        if (tcpAckClient.Connected)
                        {
                            // A failed send lands in the catch below, which closes and recreates
                            // the socket.
                            tcpAckClient.Send(new byte[] { 0xFF });
                            LogSystem.Log("Subscription Connected!");
                            Thread.Sleep(25000);
                        }
                        else
                        {
                            LogSystem.Log("Subscription Disconnected!");
                        }
                    }
                    catch
                    {
                        LogSystem.Log("Subscription Disconnected!");
                        tcpAckClient.Close();
                        tcpAckClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
                    }
                }
            }
        }
        #endregion

        #region MessageReading
        /// <summary>
        /// Each pass drains every queued UDP frame but takes at most one text message per TCP
        /// client, then sleeps 50 ms.
        /// </summary>
        void ReadMessageThread()
        {
            while (!stopThreads)
            {
                string msg = string.Empty;
                byte[] binaryMessage;
                while (udpConnection.GetMessageBinary(out binaryMessage))
                {
                    connector.SendLiveDataBinary(binaryMessage);
                }
                
                lock (tcpConnections)
                {
                    for (int i = 0; i < tcpConnections.Count; i++)
                    {
                        if (tcpConnections[i].GetMessage(out msg))
                        {
                            connector.SendLiveData(msg);
                        }
                        
                        else if (tcpConnections[i].GetConnectionState() == NetMsgClient.ConnectionType.NO_CONNECTION)
                        {
                            // Logged on every pass for each stopped client, since clients are
                            // never removed.
                            LogSystem.Log("No message on backchannel " + tcpConnections[i].GetTargetIP());   
                        }
                    }
                }
                Thread.Sleep(50);
            }
        }

        #endregion

        #region StartUp
        void Start()
        {
            random = new System.Random();
            tabletProviderList = new List<string>();
            // Seeds the list from FEED_PROVIDER when that variable is set, otherwise from a fixed
            // default.
            tabletProviderList.Add(System.Environment.GetEnvironmentVariable("FEED_PROVIDER") ?? "192.168.173.1");

            // A second instance on a GameObject other than the DataManager's removes itself before
            // any socket or thread is created.
            if (DataManager.manager != null && DataManager.manager != GetComponent<DataManager>())
            {
                Destroy(this);
                return;
            }
            tcpAckClient = new Socket(AddressFamily.InterNetwork, SocketType.Stream, ProtocolType.Tcp);
            DataManager.connection = this;
            ConnectionManager.horseRaceConnection = this;
            // Both threads start only here and run until stopThreads is set or they are aborted.
            thread = new Thread(ReadMessageThread);
            thread.Start();

            ackThread = new Thread(ConnectToProviderThread);
            ackThread.Start();
        }

        /// <summary>
        /// Aborts both threads directly instead of setting stopThreads.
        /// </summary>
        void OnApplicationQuit()
        {
            udpConnection.Disconnect();
            for (int i = 0; i < tcpConnections.Count; i++)
            {
                tcpConnections[i].Disconnect();
            }
            if (thread != null)
            {
                try
                {
                    thread.Abort();
                }
                catch { }
            }
            if (ackThread != null)
            {
                try
                {
                    ackThread.Abort();
                }
                catch { }
            }

            if (tcpAckClient != null && tcpAckClient.Connected)
            {
                tcpAckClient.Close();
            }
        }

        void OnDestroy()
        {
            // Set first so that threads asleep in Thread.Sleep also end: ThreadState reports them
            // as WaitSleepJoin, not Running, so the Abort calls below skip them and they leave
            // their loops when they wake.
            stopThreads = true;
            udpConnection.Disconnect();
            for (int i = 0; i < tcpConnections.Count; i++)
            {
                tcpConnections[i].Disconnect();
            }
            if (thread != null && thread.ThreadState == ThreadState.Running)
            {
                try
                {
                    thread.Abort();
                }
                catch { }
            }

            if (ackThread != null && ackThread.ThreadState == ThreadState.Running)
            {
                try
                {
                    ackThread.Abort();
                }
                catch { }
            }

            if (tcpAckClient != null && tcpAckClient.Connected)
            {
                tcpAckClient.Close();
            }
        }
        #endregion

        #region Requests
        public void SendRequest(string request)
        {
            // Queues the request on every TCP client; each client's worker sends it framed.
            foreach (NetMsgClient tcp in tcpConnections)
            {
                LogSystem.Log("Sending request " + request + " to " + tcp.GetTargetIP() + ":" + tcp.GetTargetPort());
                tcp.SetMessage(request);
            }
        }
        #endregion

        void FixedUpdate()
        {
            #region Connection
            if (!udpConnection.IsConnected())
            {
                // Counts down in physics steps, since FixedUpdate runs once per fixed step.
                reconnect -= Time.fixedDeltaTime;
                if (reconnect < 0)
                {
                    reconnect = 10;
                    // The empty target IP makes ConnectUdpThread store IPAddress.None as the send
                    // target.
                    udpConnection.ConnectUDPClient(port, true, "", 0);
                }
            }
            else
            {
                // connect to all ips that send data
                List<IPAddress> senders = udpConnection.GetUDPSenders();
                // The sender list only grows between UDP connects, so indices from
                // tcpConnections.Count upward are new senders. Example: 3 senders and 1 client
                // create clients for senders[1] and senders[2] on port 60318.
                if (senders.Count > tcpConnections.Count)
                {
                    for (int i = tcpConnections.Count; i < senders.Count; i++)
                    {
                        lock (tcpConnections)
                            tcpConnections.Add(new NetMsgClient());
                        // ConnectTCPClient returns at once and connects on its own thread.
                        tcpConnections[tcpConnections.Count - 1].ConnectTCPClient(senders[i].ToString(), port + 1);
                    }
                }
            }
            #endregion

        }
    }
}
