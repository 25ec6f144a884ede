/*
 * Wraps one TCP or UDP socket with a background worker thread that splits incoming bytes into
 * messages and sends queued text, so callers only poll queues. ConnectTCPClient and
 * ConnectUDPClient set the mode to CONNECTING and start a thread that opens the socket, then
 * starts the worker and sets the final mode; if the socket cannot be opened, the mode goes back to
 * NO_CONNECTION. Received frames go into m_sMessageList and outgoing text into m_sSendList; both
 * lists are guarded by m_hMutex and are used through GetMessage, GetMessageBinary and SetMessage.
 * Disconnect raises m_bStopThread and waits for the worker to clear m_bThreadRunning before it
 * closes the socket.
 */
using UnityEngine;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using System.Collections.Generic;
using System;
using System.Text;
using TALVAVEX.Connection;
using Cymevik.Utility;
public class NetMsgClient
{
    #region enums
    /// <summary>
    /// CONNECTING covers the time the connect thread is still opening the socket; IsConnected
    /// treats it like NO_CONNECTION.
    /// </summary>
    public enum ConnectionType
    {
        NO_CONNECTION = 0,
        CONNECTING = 1,
        UDP = 2,
        TCP_CLIENT = 3,
        TCP_SERVER = 4
    }
    #endregion

    #region internal Class for receive Messages
    /// <summary>
    /// A received or queued frame. The three times are stopwatch milliseconds from the receiving
    /// thread: frame start, frame end, and frame start minus the previous frame's end.
    /// </summary>
    private class Message
    {
        public string m_sText;
        public double m_dStartRCV;
        public double m_dEndRCV;
        public double m_dGapRCV;

        public Message(string text)
        {
            m_sText = text;
            m_dStartRCV = 0;
            m_dEndRCV = 0;
            m_dGapRCV = 0;
        }
        public Message(string text, double startRCV, double endRCV, double gapRCV)
        {
            m_sText = text;
            m_dStartRCV = startRCV;
            m_dEndRCV = endRCV;
            m_dGapRCV = gapRCV;
        }
    }

    /// <summary>
    /// Binary frame from the UDP worker. m_sText stays empty, and readers check the type to use
    /// m_sBytes instead.
    /// </summary>
    private class Message_0x : Message
    {
        public byte[] m_sBytes;
        public Message_0x(byte[] data)
            : base(string.Empty)
        {
            m_sBytes = data;
            m_dStartRCV = 0;
            m_dEndRCV = 0;
            m_dGapRCV = 0;
        }
        public Message_0x(byte[] data, double startRCV, double endRCV, double gapRCV)
            : base(string.Empty)
        {
            m_sBytes = data;
            m_sText = string.Empty;
            m_dStartRCV = startRCV;
            m_dEndRCV = endRCV;
            m_dGapRCV = gapRCV;
        }
    }
    #endregion

    #region Members
    /// <summary>
    /// UDP destination, built in ConnectUdpThread from m_sTargetIP and m_iTargetPort.
    /// </summary>
    private IPEndPoint m_UDPTargetAdress;
    System.String m_sTargetIP = "127.0.0.1";
    int m_iTargetPort = 63002;
    int m_iLocalPort = 63001;
    bool m_bEnableBroadcast = true;
    ConnectionType m_eConnectionMode;
    /// <summary>
    /// Set true by the running worker and false when it exits; Disconnect spins on it.
    /// </summary>
    bool m_bThreadRunning = false;
    bool m_bStopThread = false;
    TcpClient m_ClientTCP = new TcpClient();
    UdpClient m_ClientUDP = new UdpClient();
    String m_sLastError = System.String.Empty; 
    /// <summary>
    /// Received frames, oldest first, capped at m_iMessageBufferSize by dropping the oldest entry.
    /// </summary>
    List<Message> m_sMessageList = new List<Message>();
    /// <summary>
    /// Guards both message lists. Every wait uses a 10 or 20 ms timeout, so a busy lock makes the
    /// caller skip that step instead of blocking.
    /// </summary>
    Mutex m_hMutex = new Mutex(false);
    int m_iMessageBufferSize = 512;
    List<Message> m_sSendList = new List<Message>();
    /// <summary>
    /// Source addresses of UDP datagrams, each stored once; guarded by lock rather than by the
    /// mutex.
    /// </summary>
    List<IPAddress> m_ipUDPSenderList = new List<IPAddress>();
    /// <summary>
    /// Framing bytes for TCP reads, text-UDP reads and all sends; the binary UDP receiver uses its
    /// own control bytes.
    /// </summary>
    byte m_cMsgStart = 0x02;
    byte m_cMsgEnd = 0x03;
    /// <summary>
    /// Binary frame under construction. It is kept as a field so that a frame may span several
    /// datagrams.
    /// </summary>
    public List<byte> m_buffer = new List<byte>();
    #endregion

    #region Constructors
    public NetMsgClient() {}

    /// <summary>
    /// Finalizer stops the worker and closes the socket through Disconnect.
    /// </summary>
    ~NetMsgClient()
    {
        Disconnect();
    }
    #endregion

    #region Methods
    /// <summary>
    /// Changes the framing bytes used by every later read and send in the TCP and text-UDP paths.
    /// </summary>
    void SetMessageParsers(byte StartOfMessage, byte EndOfMessage)
    {
        m_cMsgStart = StartOfMessage;
        m_cMsgEnd = EndOfMessage;
    }

    void GetMessageParsers(out byte StartOfMessage, out byte EndOfMessage)
    {
        StartOfMessage = m_cMsgStart;
        EndOfMessage = m_cMsgEnd;
    }

    /// <summary>
    /// Returns false if a connection is open or pending. True only means the connect thread was
    /// started; the outcome shows later in GetConnectionState.
    /// </summary>
    public bool ConnectTCPClient(string IP, int Port)
    {
        LogSystem.Log("Trying to connect TCP: " + IP + ":" + Port);
        if (m_eConnectionMode != ConnectionType.NO_CONNECTION)
            return false;

        m_sTargetIP = IP;
        m_iTargetPort = Port;
        m_eConnectionMode = ConnectionType.CONNECTING;

        // Creates the monitor threat
        Thread t = new Thread(ConnectTcpThread);
        t.Start();

        return true;
    }
    
    private void ConnectTcpThread()
    {
        try
        {
            // Blocks this thread until the connection succeeds or throws. On failure m_ClientTCP
            // keeps the previous unconnected client, so Connected below is false.
            m_ClientTCP = new TcpClient(m_sTargetIP, m_iTargetPort);
        }
        catch (Exception e)
        {
            Debug.Log(e + ": Cannot Connect to " + m_sTargetIP + ":" + m_iTargetPort);
        }
 
        if (m_ClientTCP.Connected)
        {
            LogSystem.Log("TCP Connected: " + m_ClientTCP.Client.RemoteEndPoint);
            // Flags are reset before the worker starts so that a stop request left over from an
            // earlier Disconnect does not end it at once.
            m_bThreadRunning = false;
            m_bStopThread = false;
            Thread t = new Thread(TCPSendRcvThread);
            t.Start();
            m_eConnectionMode = ConnectionType.TCP_CLIENT;
            m_ipUDPSenderList.Clear();
        }
        else
        {
            m_eConnectionMode = ConnectionType.NO_CONNECTION;
        }
    }
    
    /// <summary>
    /// Does not look at the current mode and always returns true. An empty SendToIP leaves the
    /// socket with IPAddress.None as its send target (see ConnectUdpThread).
    /// </summary>
    public bool ConnectUDPClient(int Port, bool RcvBroadcast, string SendToIP, int SendToPort)
    {
        LogSystem.Log("Trying to connect to UDP Port: " + Port);
        m_sTargetIP = SendToIP;
        m_iTargetPort = SendToPort;
        m_iLocalPort = Port;
        m_bEnableBroadcast = RcvBroadcast;
        m_eConnectionMode = ConnectionType.CONNECTING;

        // Creates the monitor threat
        Thread t = new Thread(ConnectUdpThread);
        t.Start();

        return true;
    }

    void ConnectUdpThread()
    {
        bool bConnected = false;
        try
        {
            // Binds the local port; if the port cannot be bound, the exception leaves bConnected
            // false.
            m_ClientUDP = new UdpClient(m_iLocalPort);
            m_ClientUDP.EnableBroadcast = m_bEnableBroadcast;
            bConnected = true;
        }
        catch (Exception e)
        {
            Debug.Log(e + ": Cannot Open Port " + m_iLocalPort);
        }

        try
        {
            m_UDPTargetAdress = new IPEndPoint(IPAddress.None, 0);
            m_UDPTargetAdress.Address = IPAddress.Parse(m_sTargetIP);
            m_UDPTargetAdress.Port = m_iTargetPort;
        }
        catch (Exception e)
        {
            // An unparsable target, for example the empty string, is not fatal: the error is
            // stored for GetLastError and the target becomes IPAddress.None with the given port.
            m_sLastError = e + ": " + m_sTargetIP + " is no valid IP-Adress";
            m_UDPTargetAdress.Address = IPAddress.None;
            m_UDPTargetAdress.Port = m_iTargetPort;
        }
        if (bConnected)
        {
            m_bThreadRunning = false;
            m_bStopThread = false;
            // The binary receiver is the UDP worker; it also sends the queued text.
            Thread t = new Thread(UDPSendRcvThreadBinary);
            t.Start();
            m_eConnectionMode = ConnectionType.UDP;
            m_ipUDPSenderList.Clear();
        }
        else
        {
            m_eConnectionMode = ConnectionType.NO_CONNECTION;
        }
    }
    
    public bool IsConnected()
    {
        // True only once a worker has been started, that is, in mode UDP, TCP_CLIENT or
        // TCP_SERVER.
        return (m_eConnectionMode != ConnectionType.NO_CONNECTION && m_eConnectionMode != ConnectionType.CONNECTING );
    }

    public ConnectionType GetConnectionState()
    {
        return m_eConnectionMode;
    }

    public string GetTargetIP()
    {
        return m_sTargetIP;
    }

    public int GetTargetPort()
    {
        return m_iTargetPort;
    }

    public int GetLocalPort()
    {
        return m_iLocalPort;
    }

    public bool Disconnect()
    {
        // The mode is read before the worker exits, because the worker resets it to NO_CONNECTION
        // when it stops and the switch below needs the old value.
        ConnectionType eMode = m_eConnectionMode;
        m_bStopThread = true;
        // Busy-waits until the worker notices m_bStopThread; returns at once if no worker is
        // running.
        while (m_bThreadRunning)
            Thread.Sleep(1);

        bool bDisconnected = false;
        try
        {
            switch (eMode)
            {
                case ConnectionType.TCP_CLIENT:
                    m_ClientTCP.Close();
                    break;
                case ConnectionType.UDP:
                    {
                        m_ClientUDP.Close();
                        break;
                    }
            }
            m_eConnectionMode = ConnectionType.NO_CONNECTION;
        }
        catch (Exception e)
        {
            Debug.Log(e + ": Disconnection failed");
            // Set only when Close throws, so the method returns false only in that case.
            bDisconnected = true;
        }
        return !bDisconnected;
    }

    // -- for TCP Connection --
    private void TCPSendRcvThread()
    {
        // TCP worker: polls the stream about every millisecond and cuts the received bytes into
        // frames between m_cMsgStart and m_cMsgEnd. After each poll it drains the send queue, and
        // it keeps running until stopped or until the peer disconnects.
        m_bThreadRunning = true;
        NetworkStream netStream = m_ClientTCP.GetStream();

        // Read buffer only. Frame state lives in message and bReadInProgress, so a frame that is
        // split across reads is joined.
        byte[] bytes = new byte[32768];
        bool bReadInProgress = false;
        List<byte> message = new List<byte>();

        System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();
        oStopWatch.Start();

        double dStartRCV = oStopWatch.Elapsed.TotalMilliseconds;
        double dEndRCV = oStopWatch.Elapsed.TotalMilliseconds;
        double dPrevRCV = oStopWatch.Elapsed.TotalMilliseconds;

        if (netStream.CanRead)
        {
            while (!m_bStopThread && m_ClientTCP.Connected)
            {
                int numberOfBytesRead = 0;
                if (netStream.DataAvailable)
                {
                    numberOfBytesRead = netStream.Read(bytes, 0, bytes.Length);

                    for (int i = 0; i < numberOfBytesRead; i++ )
                    {
                        // A start byte always restarts the frame and discards any unfinished one;
                        // bytes outside a frame are ignored.
                        if (bytes[i] == m_cMsgStart)
                        {
                            dStartRCV = oStopWatch.Elapsed.TotalMilliseconds;
                            bReadInProgress = true;
                            message.Clear();
                        }
                        else if (bytes[i] == m_cMsgEnd)
                        {
                            dEndRCV = oStopWatch.Elapsed.TotalMilliseconds;
                            bReadInProgress = false;
                            // Empty frames are skipped. If the mutex is not free within 20 ms, the
                            // frame is not queued, and the next start byte clears it.
                            if (message.Count > 0)
                            {
                                if (m_hMutex.WaitOne(20))
                                {
                                    m_sMessageList.Add(new Message(UTF8Encoding.UTF8.GetString(message.ToArray()), dStartRCV, dEndRCV, dStartRCV-dPrevRCV));
                                    message.Clear();
                                    // Example: with 512 frames stored, adding a 513th removes
                                    // index 0, the oldest.
                                    if (m_sMessageList.Count > m_iMessageBufferSize)
                                        m_sMessageList.RemoveAt(0);
                                    m_hMutex.ReleaseMutex();
                                }
                            }
                            dPrevRCV = dEndRCV;
                        }
                        else if (bReadInProgress)
                        {
                            message.Add(bytes[i]);
                        }
                    }
                }
                else
                {
                    Thread.Sleep(1);
                }
                if (netStream.CanWrite)
                {
                    if (m_hMutex.WaitOne(20))
                    {
                        // The whole queue is sent while the mutex is held. Each message goes out
                        // as start byte, UTF-8 text, end byte; with the default framing, "ok"
                        // becomes 02 6F 6B 03.
                        while (m_sSendList.Count > 0)
                        {
                            byte[] outBytes = UTF8Encoding.UTF8.GetBytes(m_sSendList[0].m_sText);
                            int outNumOfByte = UTF8Encoding.UTF8.GetByteCount(m_sSendList[0].m_sText);
                            byte[] sendBytes = new byte[2];
                            sendBytes[0] = m_cMsgStart;
                            sendBytes[1] = m_cMsgEnd;
                            try
                            {
                                netStream.Write(sendBytes, 0, 1);
                                netStream.Write(outBytes, 0, outNumOfByte);
                                netStream.Write(sendBytes, 1, 1);
                            }
                            catch (Exception e)
                            {
                                Debug.Log(e + ": Sending failed");
                            }
                            // Removed even when the write failed, so a failed message is not
                            // retried.
                            m_sSendList.RemoveAt(0);
                        }
                        m_hMutex.ReleaseMutex();
                    }
                }
            }
        }
        oStopWatch.Stop();
        m_bThreadRunning = false;
        // Reached after Disconnect or when the peer closes; callers see the drop through
        // GetConnectionState.
        m_eConnectionMode = ConnectionType.NO_CONNECTION;
    }
    
    // -- for UDP Connection --
    private void UDPSendRcvThread()
    {
        // Text UDP receiver: same framing as TCP, with frame state kept across datagrams. It does
        // not send.
        m_bThreadRunning = true;

        System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();
        oStopWatch.Start();

        double dStartRCV = oStopWatch.Elapsed.TotalMilliseconds;
        double dEndRCV = oStopWatch.Elapsed.TotalMilliseconds;
        double dPrevRCV = oStopWatch.Elapsed.TotalMilliseconds;

        bool bReadInProgress = false;
        List<byte> message = new List<byte>();

        while (!m_bStopThread)
        {
            int nTempBytesAvailable = 0;
            if (m_ClientUDP.Available > 0)
            {
                IPEndPoint ipTemp = new IPEndPoint(IPAddress.None, 0);
                byte[] iReceiveBuffer = m_ClientUDP.Receive(ref ipTemp);
                nTempBytesAvailable = iReceiveBuffer.Length;
                if (IPAddress.Loopback.Equals(ipTemp.Address))
                    LogSystem.Log("Discarding Loopback @40000");

                // Each sender is recorded once; loopback, IPAddress.None and port 0 are skipped.
                if (ipTemp.Port > 0 && !IPAddress.None.Equals(ipTemp.Address) && !IPAddress.Loopback.Equals(ipTemp.Address))
                {
                    bool bFound = false;
                    foreach (IPAddress ip in m_ipUDPSenderList)
                    {
                        if (ip.Equals(ipTemp.Address))
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        // The lock wraps only the add, matching the copy taken in GetUDPSenders.
                        lock (m_ipUDPSenderList)
                            m_ipUDPSenderList.Add(ipTemp.Address);
                    }
                }

                for (int i = 0; i < nTempBytesAvailable; i++)
                {
                    if (iReceiveBuffer[i] == m_cMsgStart)
                    {
                        dStartRCV = oStopWatch.Elapsed.TotalMilliseconds;
                        bReadInProgress = true;
                        message.Clear();
                    }
                    else if (iReceiveBuffer[i] == m_cMsgEnd)
                    {
                        dEndRCV = oStopWatch.Elapsed.TotalMilliseconds;
                        bReadInProgress = false;

                        if (message.Count > 0)
                        {
                            if (m_hMutex.WaitOne(20))
                            {
                                m_sMessageList.Add(new Message(Encoding.UTF8.GetString(message.ToArray()), dStartRCV, dEndRCV, dStartRCV - dPrevRCV));
                                message.Clear();
                                if (m_sMessageList.Count > m_iMessageBufferSize)
                                    m_sMessageList.RemoveAt(0);
                                m_hMutex.ReleaseMutex();
                            }
                        }
                        dPrevRCV = dEndRCV;
                    }
                    else if (bReadInProgress)
                    {
                        message.Add(iReceiveBuffer[i]);
                    }
                }
            }
            else
            {
                Thread.Sleep(1);
            }
        }
        oStopWatch.Stop();
        m_bThreadRunning = false;
        m_eConnectionMode = ConnectionType.NO_CONNECTION;
    }

    // -- for UDP Connection --
    private void UDPSendRcvThreadBinary()
    {
        // Binary UDP worker. Each datagram is scanned with 0x04 as the frame terminator and 0x1B
        // as an escape that makes the next byte plain data, and finished frames are queued as
        // Message_0x. After each poll it also sends the queued text.
        m_bThreadRunning = true;

        System.Diagnostics.Stopwatch oStopWatch = new System.Diagnostics.Stopwatch();
        oStopWatch.Start();

        double dStartRCV = oStopWatch.Elapsed.TotalMilliseconds;
        double dEndRCV = oStopWatch.Elapsed.TotalMilliseconds;
        double dPrevRCV = oStopWatch.Elapsed.TotalMilliseconds;

        List<byte> message = new List<byte>();

        while (!m_bStopThread)
        {
            int nTempBytesAvailable = 0;
            if (m_ClientUDP.Available > 0)
            {
                IPEndPoint ipTemp = new IPEndPoint(IPAddress.None, 0);
                byte[] iReceiveBuffer = m_ClientUDP.Receive(ref ipTemp);
                nTempBytesAvailable = iReceiveBuffer.Length;
                if (IPAddress.Loopback.Equals(ipTemp.Address))
                    LogSystem.Log("Discarding Loopback @40000");

                if (ipTemp.Port > 0 && !IPAddress.None.Equals(ipTemp.Address) && !IPAddress.Loopback.Equals(ipTemp.Address))
                {
                    bool bFound = false;
                    foreach (IPAddress ip in m_ipUDPSenderList)
                    {
                        if (ip.Equals(ipTemp.Address))
                        {
                            bFound = true;
                        }
                    }
                    if (!bFound)
                    {
                        lock (m_ipUDPSenderList)
                            m_ipUDPSenderList.Add(ipTemp.Address);
                    }
                }

                // Escape and end state restart for every datagram. m_buffer, however, keeps the
                // bytes after the last terminator, so they become the start of the next datagram's
                // first frame.
                bool bSlashed = false;
                bool bReadInProgress = false;

                try
                {
                    for (int i = 0; i < nTempBytesAvailable; i++)
                    {
                        if (!bSlashed)
                        {
                            bool bParser = false;
                            // Example: 41 1B 04 42 04 stores 41, then the escaped 04 as data, then
                            // 42, and the final 04 closes the frame {41 04 42}.
                            if (iReceiveBuffer[i] == 0x1B)
                            {
                                bSlashed = true;
                                bParser = true;
                            }
                            if (iReceiveBuffer[i] == 0x04)
                            {
                                bReadInProgress = true;
                                bParser = true;
                            }
                            if (!bParser)
                            {
                                m_buffer.Add(iReceiveBuffer[i]);
                            }
                        }
                        else
                        {
                            m_buffer.Add(iReceiveBuffer[i]);
                            bSlashed = false;
                        }
                        // Set only by an unescaped 0x04, which is not stored itself.
                        if (bReadInProgress)
                        {
                            dEndRCV = oStopWatch.Elapsed.TotalMilliseconds;
                            if (m_buffer.Count > 0)
                            {
                                if (m_hMutex.WaitOne(20))
                                {
                                    // ToArray copies, so clearing m_buffer below does not touch
                                    // the queued frame.
                                    m_sMessageList.Add(new Message_0x(m_buffer.ToArray(), dStartRCV, dEndRCV, dStartRCV - dPrevRCV));
                                    if (m_sMessageList.Count > m_iMessageBufferSize)
                                        m_sMessageList.RemoveAt(0);
                                    m_hMutex.ReleaseMutex();
                                }
                            }
                            dPrevRCV = dEndRCV;
                            // The next frame's start time is taken as soon as this frame closes.
                            dStartRCV = oStopWatch.Elapsed.TotalMilliseconds;

                            message.Clear();
                            m_buffer.Clear();
                            bReadInProgress = false;
                        }
                    }
                }
                catch (Exception e)
                {
                    // Any error drops the partial frame.
                    m_buffer.Clear();
                    Debug.Log(e);
                }
            }
            else
            {
                Thread.Sleep(1);
            }
            if (m_hMutex.WaitOne(20))
            {
                while (m_sSendList.Count > 0)
                {
                    // Framed as start char, text, end char before UTF-8 encoding. The default
                    // framing values are below 0x80, so each encodes to one byte and the datagram
                    // matches the TCP wire format.
                    byte[] outBytes = UTF8Encoding.UTF8.GetBytes((char)m_cMsgStart + m_sSendList[0].m_sText + (char)m_cMsgEnd);
                    try
                    {
                        // Sent to m_UDPTargetAdress, not to the recorded senders; a failed send is
                        // logged and the message dropped.
                        m_ClientUDP.Send(outBytes, outBytes.Length, m_UDPTargetAdress);
                    }
                    catch (Exception e)
                    {
                        Debug.Log(e + ": Sending failed");
                    }
                    m_sSendList.RemoveAt(0);
                }
                m_hMutex.ReleaseMutex();
            }
        }
        oStopWatch.Stop();
        m_bThreadRunning = false;
        m_eConnectionMode = ConnectionType.NO_CONNECTION;
    }

    // getting messages, returns true if a new message is available
    public bool GetMessage(out string msg)
    {
        // Pops the oldest frame and decodes binary frames as UTF-8. Returns false with an empty
        // string when nothing is queued or the mutex is not free within 10 ms.
        bool bRet = false;
        msg = string.Empty;
        if (m_hMutex.WaitOne(10))
        {
            if (m_sMessageList.Count > 0)
            {
                msg = m_sMessageList[0] is Message_0x ? UTF8Encoding.UTF8.GetString(((Message_0x)m_sMessageList[0]).m_sBytes) : m_sMessageList[0].m_sText;
                m_sMessageList.RemoveAt(0);
                bRet = true;
            }
            m_hMutex.ReleaseMutex();
        }
        return bRet;
    }
    
    public bool GetMessageBinary(out byte[] msg)
    {
        bool bRet = false;
        // On false, msg is an empty array rather than null. Text frames are returned as their
        // UTF-8 bytes.
        msg = new byte[0];
        if (m_hMutex.WaitOne(10))
        {
            if (m_sMessageList.Count > 0)
            {
                msg = m_sMessageList[0] is Message_0x ? ((Message_0x)m_sMessageList[0]).m_sBytes : UTF8Encoding.UTF8.GetBytes(m_sMessageList[0].m_sText);
                m_sMessageList.RemoveAt(0);
                bRet = true;
            }
            m_hMutex.ReleaseMutex();
        }
        return bRet;
    }

	public List<IPAddress> GetUDPSenders( )
	{
		// Returns a copy, so callers can index it while the receiver keeps appending.
		lock (m_ipUDPSenderList)
			return new List<IPAddress>(m_ipUDPSenderList);
	}
	
    // adding message to send buffer, return true if message is added to buffer
    public bool SetMessage(string msg)
    {
        bool bRet = false;
        // Empty strings are rejected. False also means the mutex stayed busy for 10 ms and the
        // message was not queued.
        if (m_hMutex.WaitOne(10))
        {
            if (msg.Length > 0)
            {
                m_sSendList.Add(new Message(msg));
                bRet = true;
            }
            m_hMutex.ReleaseMutex();
        }
        return bRet;
    }

    public string GetLastError()
    {
        // Set only when ConnectUdpThread cannot parse the target address.
        return m_sLastError;
    }
    #endregion
}
