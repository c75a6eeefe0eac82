/*
 * Acts as a TCP client that exchanges framed XML messages with one remote address and port.
 * Connect opens the socket and starts a chain of asynchronous reads. Their callback, OnTcpReceive,
 * queues each received chunk in m_lrmMessages and wakes the worker thread. Server_DoWork, started
 * by Start, drains that queue, reassembles frames with UnpackMessage, parses them and dispatches
 * them through ProcessXml and ProcessReceivedMsg; it also sends periodic heartbeats. Login sends a
 * logon request and waits on a semaphore that the worker releases when the reply arrives, so both
 * Start and Connect must have succeeded first.
 */
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Text;
using System.Xml;

namespace ValdeLor.Pegasus;

internal class Server : IDisposable
{
    /// <summary>
    /// Only stores the settings and creates a TcpClient. No connection or thread exists until
    /// Connect and Start are called.
    /// </summary>
    public Server(string sServerAddress, int nServerPort = 5014)
    {
        m_sServerAddress = sServerAddress;
        m_nServerPort = nServerPort;

        try
        {
            m_tcpServer = new();
        }
        catch (Exception) { }
    }

    /// <summary>
    /// Dispose(false) only marks the object disposed; the wait handles and client are released only
    /// through Dispose().
    /// </summary>
    ~Server()
    {
        try
        {
            Stop();
            Dispose(false);
        }
        catch (Exception) { }
    }

    internal string ServerAddress
    {
        get => m_sServerAddress;
        set => m_sServerAddress = value;
    }

    internal int ServerPort
    {
        get => m_nServerPort;
        set => m_nServerPort = value;
    }

    /// <summary>
    /// Stop runs before the wait handles are disposed because Stop signals m_areServerProcess and
    /// waits on m_mreServerFinished. m_bDisposed makes repeated calls do nothing.
    /// </summary>
    protected virtual void Dispose(bool disposing)
    {
        if (!m_bDisposed)
        {
            if (disposing)
            {
                Stop();
                m_areServerProcess.Dispose();
                m_mreServerFinished.Dispose();
                m_tcpServer?.Close();
                m_tcpServer?.Dispose();
                m_tcpServer = null;
            }

            m_bDisposed = true;
        }
    }

    public void Dispose()
    {
        Dispose(disposing: true);
        GC.SuppressFinalize(this);
    }

    /// <summary>
    /// Calls Stop first so only one worker thread exists; if Stop fails, nothing starts and false
    /// is returned. Server_DoWork never connects, so the optional wait, which polls every 10 ms for
    /// up to nWaitConnectDelay ms, ends early only if Connect succeeds meanwhile. The result does
    /// not depend on being connected.
    /// </summary>
    public bool Start(int nWaitConnectDelay = 0)
    {
        bool bRes = Stop();

        try
        {
            if (bRes)
            {
                m_bErrorConnecting = false;

                // IsBackground lets the process exit without waiting for this loop to end.
                m_thServer = new(Server_DoWork) { IsBackground = true };
                m_thServer.Start();

                if (nWaitConnectDelay > 0)
                {
                    Stopwatch swNextConnect = Stopwatch.StartNew();
                    while (!Connected && (swNextConnect.ElapsedMilliseconds < nWaitConnectDelay))
                    {
                        Thread.Sleep(10);
                    }
                }
            }
        }
        catch (Exception)
        {
            bRes = false;
        }

        return bRes;
    }

    /// <summary>
    /// Does nothing and returns true when no worker is alive. Otherwise it sets the cancel flag and
    /// wakes the worker so it sees the flag at once rather than after its 10 ms wait. It then waits
    /// up to 1 s for m_mreServerFinished and up to another 1 s for the thread to end, and
    /// disconnects. It returns true even if the thread outlives both waits.
    /// </summary>
    public bool Stop()
    {
        bool bRes = true;

        try
        {
            if ((m_thServer != null) && (m_thServer.IsAlive == true))
            {
                Stopwatch swTimer = new();
                swTimer.Start();
                m_bServerCancel = true;
                m_areServerProcess?.Set();
                m_mreServerFinished.WaitOne(1000);
                swTimer.Stop();
                long lnTimeServer = swTimer.ElapsedMilliseconds;

                swTimer.Restart();
                while ((m_thServer.IsAlive == true) && (swTimer.ElapsedMilliseconds < 1000))
                {
                    Thread.Sleep(2);
                }
                swTimer.Stop();
                long lnTimeAlive = swTimer.ElapsedMilliseconds;

                Disconnect();
            }
        }
        catch (Exception)
        {
            bRes = false;
        }

        return bRes;
    }

    /// <summary>
    /// Also requires the address to be unchanged since Connect. After connecting to "a", setting
    /// ServerAddress to "b" makes this false, so the next Connect opens a connection to "b".
    /// </summary>
    public bool Connected => (m_tcpServer != null) && m_tcpServer.Connected && (m_sServerAddress == m_sConnectedServerAddress);

    /// <summary>
    /// An existing connection is dropped first, so each call makes a fresh attempt. Returns
    /// Connected, which is false after any failure.
    /// </summary>
    public async Task<bool> Connect()
    {
        bool bRes;

        try
        {
            if (Connected)
            {
                Disconnect();
            }

            bRes = Connected;
            if (!bRes)
            {
                try
                {
                    // Stream objects left over from a dropped connection are released before a new
                    // TcpClient replaces the old one.
                    m_nsTcpStream?.Dispose();
                    m_nsTcpStream = null;

                    m_brTcpReader?.Dispose();
                    m_brTcpReader = null;

                    m_bwTcpWriter?.Dispose();
                    m_bwTcpWriter = null;

                    m_tcpServer?.Close();
                    m_tcpServer = new();

                    m_sConnectedServerAddress = m_sServerAddress;

                    // Restarting the idle clock here keeps the poll-dwell check in Server_DoWork
                    // from disconnecting a brand-new connection.
                    m_dtLastMessage = DateTime.UtcNow;

                    if (m_tcpServer != null)
                    { 
                        await m_tcpServer.ConnectAsync(m_sServerAddress, m_nServerPort);

                        m_nsTcpStream = m_tcpServer.GetStream();
                        m_brTcpReader = new(m_nsTcpStream);
                        m_bwTcpWriter = new(m_nsTcpStream);

                    } 

                    // Starts the read chain; each OnTcpReceive call arms the next read into the
                    // same m_baTcpData buffer.
                    m_nsTcpStream?.BeginRead(m_baTcpData, 0, m_baTcpData.Length, OnTcpReceive, this);
                }
                catch (Exception)
                {
                    // On failure everything is released and m_sConnectedServerAddress is cleared,
                    // so Connected reports false.
                    m_nsTcpStream?.Dispose();
                    m_nsTcpStream = null;

                    m_brTcpReader?.Dispose();
                    m_brTcpReader = null;

                    m_bwTcpWriter?.Dispose();
                    m_bwTcpWriter = null;

                    m_tcpServer?.Close();
                    m_tcpServer = null;
                    m_sConnectedServerAddress = null;
                }

                bRes = Connected;
            }
        }
        catch (Exception)
        {
            bRes = false;
        }

        return bRes;
    }

    /// <summary>
    /// Clearing m_sConnectedServerAddress is enough by itself to make Connected false, whatever
    /// state the client is in.
    /// </summary>
    internal bool Disconnect()
    {
        try
        {
            m_nsTcpStream?.Dispose();
            m_nsTcpStream = null;

            m_brTcpReader?.Dispose();
            m_brTcpReader = null;

            m_bwTcpWriter?.Dispose();
            m_bwTcpWriter = null;
            
            m_tcpServer?.Close();
            m_tcpServer = null;

            m_sConnectedServerAddress = null;

            return true;
        }
        catch (Exception)
        {
            return false;
        }
    }

    /// <summary>
    /// Runs on an I/O callback thread, concurrently with the worker thread.
    /// </summary>
    void OnTcpReceive(IAsyncResult ar)//Network server
    {
        bool bGoodRead = true;

        try
        {
            if (m_nsTcpStream == null)
            {
                bGoodRead = false;
            }
            else
            {
                int nBytes = m_nsTcpStream.EndRead(ar);
                // A read of 0 bytes means the remote side closed the connection, so reading stops
                // and the connection is torn down below.
                if (nBytes <= 0)
                {
                    bGoodRead = false;// Connection closed by the server
                }
                else
                {
                    // The bytes are copied out because the next BeginRead reuses m_baTcpData. Only
                    // Message and Sender are filled, so Client stays null.
                    RawMessage rmMessage = new()
                    {
                        Message = new byte[nBytes],
                        Sender = m_tcpServer?.Client.RemoteEndPoint
                    };

                    // Save the message.
                    Array.Copy(m_baTcpData, 0, rmMessage.Message, 0, nBytes);
                    // This lock pairs with the one in Server_DoWork, which removes entries from
                    // the same list.
                    lock (m_lrmMessages)
                    {
                        m_lrmMessages.Add(rmMessage);
                    }
                    m_areServerProcess.Set();//Signal the server thread to read the message(s)
                }
            }
        }
        catch (Exception exception)
        {
            // Only the two listed HResult values end reading. Any other exception is logged, and
            // the read is re-armed anyway.
            switch (exception.HResult)
            {
                case -2146232800:
                case -2146232798:
                    bGoodRead = false;// Dead Socket
                    break;
                default:
                    Debug.WriteLine(exception.ToString());
                    break;
            }
        }

        try
        {
            // A good read re-arms the chain. A bad one closes the stream, reader, writer and
            // client, which makes Connected false.
            if (bGoodRead)
            {
                m_nsTcpStream?.BeginRead(m_baTcpData, 0, m_baTcpData.Length, OnTcpReceive, this);
            }
            else
            {
                m_nsTcpStream?.Dispose();
                m_nsTcpStream = null;

                m_brTcpReader?.Dispose();
                m_brTcpReader = null;

                m_bwTcpWriter?.Dispose();
                m_bwTcpWriter = null;

                m_tcpServer?.Close();
                m_tcpServer = null;
            }
        }
        catch (StackOverflowException stackoverflowException)
        {
            Debug.WriteLine(stackoverflowException.ToString());
        }
        catch (Exception exception)
        {
            Debug.WriteLine(exception.ToString());
        }
    }

    /// <summary>
    /// Pairs two sockets with a fixed 1024-byte buffer; RawMessage can carry one.
    /// </summary>
    public class SocketState
    {
        public const int BufferSize = 1024;
        public byte[] Buffer;
        public Socket Socket;
        public Socket Sender;

        public SocketState(Socket sockSocket, Socket sockSender)
        {
            Socket = sockSocket;
            Sender = sockSender;
            Buffer = new byte[BufferSize];
        }
    }

    /// <summary>
    /// One received chunk and its metadata, queued by OnTcpReceive for the worker. TimeReceived is
    /// stamped in UTC when the object is constructed.
    /// </summary>
    public class RawMessage
    {
        public byte[]? Message;
        public EndPoint? Sender;
        public TcpClient? Client;
        public Stream? Stream;
        public bool Encrypted = false;
        public string? Name;
        public string? SatelliteDeviceID;
        public string? SASMobileNo;
        public SocketState? SocketState;
        public DateTime TimeReceived = DateTime.UtcNow;
    }

    /// <summary>
    /// Extracts at most one frame from the front of the accumulation buffer and removes the bytes
    /// it consumes. As read here, a frame is a 4-byte marker, a 4-byte size, size bytes of UTF-8
    /// payload and a 4-byte CRC, with integers big-endian. Returns the payload if the CRC matches,
    /// and an empty string if it does not; the frame is dropped either way. Returns null when no
    /// complete frame is present yet, so the caller waits for more bytes.
    /// </summary>
    string UnpackMessage(List<byte> lbPartialMessage)
    {
        String? sRes = null;

        try
        {
            // Remove any items from the front of the stream until we get to the first start of marker byte
            while ((lbPartialMessage.Count >= 12) && (IPAddress.NetworkToHostOrder(BitConverter.ToInt32(lbPartialMessage.ToArray(), 0)) != Data.XmlStartMarker))
            {
                lbPartialMessage.RemoveAt(0);
            }

            // Example: three stray bytes followed by a frame whose size field is 20. The scan
            // removes the three bytes, and the frame then needs 32 bytes. The CRC is computed over
            // the first 28 bytes and compared with bytes 28 to 31.
            if ((lbPartialMessage.Count >= 12) && (IPAddress.NetworkToHostOrder(BitConverter.ToInt32(lbPartialMessage.ToArray(), 0)) == Data.XmlStartMarker))
            {// Start marker observed
                byte[] baCheck = lbPartialMessage.ToArray();
                Int32 nMessageSize = IPAddress.NetworkToHostOrder(BitConverter.ToInt32(baCheck, 4));
                // With fewer bytes than the full frame, nothing is removed and null is returned.
                if (lbPartialMessage.Count >= (nMessageSize + 12))
                {// Message size observed
                    uint uSumCheck = m_crc32.Get(Utils.SubArray<byte>(baCheck, 0, 8 + nMessageSize));
                    uint uCheck = (uint)IPAddress.NetworkToHostOrder(BitConverter.ToInt32(baCheck, 8 + nMessageSize));

                    if (uSumCheck == uCheck)
                    {
                        sRes = Encoding.UTF8.GetString(baCheck, 8, nMessageSize);
                    }
                    else
                    {
                        sRes = string.Empty;
                    }

                    lbPartialMessage.RemoveRange(0, nMessageSize + 12);
                }
            }
        }
        catch (Exception)
        {
        }

        return sRes;
    }

    /// <summary>
    /// The worker loop. It shares m_lrmMessages with OnTcpReceive, the cancel flag and both events
    /// with Stop, and the heartbeat counters with ProcessReceivedMsg.
    /// </summary>
    void Server_DoWork(object? obj)
    {
        try
        {
            m_bServerCancel = false;
            // Resetting here and setting the event at the end tell Stop when this loop has
            // actually finished.
            m_mreServerFinished.Reset();

            m_swLastHeartbeat.Start();
            // Zero makes the first pass send a heartbeat immediately.
            m_nNextHeartbeat = 0;

            // Persists across chunks, so a frame split over several reads is reassembled before it
            // is decoded.
            List<byte> lbMessage = [];

            while (!m_bServerCancel)
            {
                // Idle disconnect: applies after m_nPollDwellTime seconds with no message sent or
                // received, unless m_bKeepConnected is set.
                if (m_nPollDwellTime > 0)
                {
                    if (Connected && !m_bKeepConnected)
                    {
                        TimeSpan tsElapsed = DateTime.UtcNow - m_dtLastMessage;
                        // Disconnect if no traffic since the Poll Dwell time.

                        if (tsElapsed.TotalSeconds >= m_nPollDwellTime)
                        {
                            Disconnect();
                        }
                    }
                }

                // A scheduled heartbeat goes out every m_nHeartbeatTime seconds and refills three
                // retries.
                if (m_bHeartbeatNow || (m_swLastHeartbeat.Elapsed.TotalSeconds >= m_nNextHeartbeat))
                {
                    m_nHeartbeatRetry = 3;
                    m_bHeartbeatNow = false;
                    m_nNextHeartbeat = m_nHeartbeatTime;
                    m_swLastHeartbeat.Restart();
                    SendHeartbeat();
                }

                // Resends while no reply has arrived. m_nHeartbeatTimeout is in milliseconds, and
                // each retry restarts the same stopwatch, which also pushes the next scheduled
                // heartbeat back. With no reply, the heartbeat goes at 0 s, retries at 5, 10 and
                // 15 s, and the next scheduled heartbeat at 45 s. A heartbeat reply sets the
                // timeout and retries to 0, which turns this branch off.
                if ((m_nHeartbeatTimeout > 0) && (m_swLastHeartbeat.ElapsedMilliseconds >= m_nHeartbeatTimeout))
                {
                    if (m_nHeartbeatRetry > 0)
                    {
                        m_nHeartbeatRetry--;

                        m_swLastHeartbeat.Restart();
                        SendHeartbeat();
                    }
                }

                // Count is read outside the lock, but only this thread removes entries, so a
                // nonzero count means an entry is still there once the lock is taken.
                while (m_lrmMessages.Count > 0)
                {
                    RawMessage? rmMessage = null;
                    lock (m_lrmMessages)
                    {
                        rmMessage = m_lrmMessages[0];
                        m_lrmMessages.RemoveAt(0);
                    }
                    if ((rmMessage != null) && (rmMessage.Message != null))
                    {
                        lbMessage.AddRange(rmMessage.Message);

                        string? sMessage = null;
                        // Repeats until UnpackMessage reports an incomplete frame (null) or the
                        // buffer is empty, so one chunk holding several frames yields all of them.
                        // An empty string from a CRC mismatch fails LoadXml and is skipped.
                        do
                        {
                            sMessage = UnpackMessage(lbMessage);

                            XmlDocument xd = new();
                            bool bGoodSMessage = false;
                            try
                            {
                                if (sMessage != null)
                                {
                                    xd.LoadXml(sMessage);
                                    bGoodSMessage = true;
                                }
                            }
                            catch { }

                            if (bGoodSMessage)
                            {
                                XmlNode? xnSPClient = xd.SelectSingleNode("SPClient");
                                if (xnSPClient != null)
                                {
                                    // Each decoded frame is attributed to the chunk that completed
                                    // it.
                                    ProcessXml(xd, xnSPClient, rmMessage);
                                }
                            }
                        } while ((sMessage != null) && (lbMessage.Count > 0));
                    }
                }//while

                // Sleeps up to 10 ms, or less when OnTcpReceive or Stop sets the event. This wait
                // sets the timing resolution of the heartbeat and idle checks.
                m_areServerProcess.WaitOne(10);
            }//while

            try
            {
                // On exit the connection is closed if the client is still connected or already
                // null.
                if ((m_tcpServer == null) || m_tcpServer.Connected)
                {
                    m_nsTcpStream?.Dispose();
                    m_nsTcpStream = null;

                    m_brTcpReader?.Dispose();
                    m_brTcpReader = null;

                    m_bwTcpWriter?.Dispose();
                    m_bwTcpWriter = null;

                    m_tcpServer?.Close();
                    m_tcpServer = null;
                    m_sConnectedServerAddress = null;
                }
            }
            catch { }
        }
        catch (Exception)
        {
        }

        // Kept outside the try so Stop's wait is released even if the loop threw.
        m_mreServerFinished.Set();
    }

    void ProcessXml(XmlDocument xdMessage, XmlNode xnSPClient, RawMessage rmMessage)
    {
        try
        {
            if ((xnSPClient != null) && (xnSPClient.Name == "SPClient") && (xnSPClient.HasChildNodes))
            {
                Stopwatch swProcess = new();
                swProcess.Start();

                string? sToSend = null;

                // Data.LoadData chooses the message type from the SPClient children; only messages
                // with DataGood set are passed on.
                Data? dMessage = Data.LoadData(xnSPClient, rmMessage.Client, (IPEndPoint)rmMessage.Sender);
                if ((dMessage != null) && (dMessage.DataGood))
                {
                    ProcessReceivedMsg(dMessage, rmMessage, swProcess);
                }

                // Send a message? ACK or otherwise
                if (!String.IsNullOrWhiteSpace(sToSend) && (rmMessage.Client != null))
                {
                    try
                    {
                        byte[] baToSend = Utils.ToByteArray(sToSend);
                        rmMessage.Client.GetStream().Write(baToSend, 0, baToSend.Length);
                    }
                    catch (Exception) { }
                }

                swProcess.Stop();
            }
        }
        catch (Exception) { }

    }

    void ProcessReceivedMsg(Data dMessage, RawMessage rmMessage, Stopwatch swProcess)
    {
        try
        {
            if ((dMessage != null) && (dMessage.DataGood))
            {
                // Any good received message counts as traffic for the idle check.
                m_dtLastMessage = DateTime.UtcNow;

                if (dMessage is DataHeartbeat dh)
                {
                    // A heartbeat reply switches off the retry branch in Server_DoWork.
                    m_nHeartbeatTimeout = 0;
                    m_nHeartbeatRetry = 0;
                }
                else if (dMessage is DataLogon dl)
                {
                    // m_dLogon is set before Release, so Login sees the reply once its wait ends.
                    m_dLogon = dl;
                    m_ssLogonReceived.Release();
                }
            }
        }
        catch (Exception)
        {
        }
    }

    void SendHeartbeat()
    {
        try
        {
            // Runs on the worker thread and writes synchronously. Failures are swallowed and leave
            // the connection as it is.
            if (Connected)
            {
                byte[]? baMessage = DataHeartbeat.BuildMessage();
                if (baMessage != null)
                {
                    // Outgoing traffic also counts for the idle check.
                    m_dtLastMessage = DateTime.UtcNow;
                    m_nsTcpStream?.Write(baMessage, 0, baMessage.Length);
                }
            }
        }
        catch (Exception)
        {
        }
    }

    internal async Task<bool> Login(string sUserName, string sPassword, string sKnown, bool bTest)
    {
        bool bRes = false;
        m_sConnectError = null;

        try
        {
            if (Connected)
            {
                m_dLogon = null;
                // Each call creates a fresh semaphore with count 0, so a release left over from an
                // earlier reply cannot satisfy this wait.
                m_ssLogonReceived = new(0, 1);

                SendLogin(new DataLogon()
                {
                    UserName = sUserName,
                    Password = sPassword,
                    Known = sKnown,
                    Test = bTest
                });

                // Waits up to 4 s for ProcessReceivedMsg to release the semaphore.
                if (await m_ssLogonReceived.WaitAsync(4000))
                {
                    // Only ResponseCode 0 counts as success. The server's Message text becomes
                    // ConnectError when present. Otherwise code 10 gives "Incorrect login
                    // information" and any other nonzero code gives "Response Code: n". For
                    // example, code 10 with an empty Message returns false with "Incorrect login
                    // information", while code 0 with Message "OK" returns true with ConnectError
                    // "OK".
                    bRes = (m_dLogon != null) && (m_dLogon.ResponseCode == 0);
                    m_sConnectError = m_dLogon == null ? "No logon response received" : (m_dLogon.Message ?? string.Empty);
                    if (string.IsNullOrWhiteSpace(m_sConnectError) && (m_dLogon != null) && (m_dLogon.ResponseCode != 0))
                    {
                        if (m_dLogon.ResponseCode == 10)
                        {
                            m_sConnectError = "Incorrect login information";
                        }
                        else
                        {
                            m_sConnectError = $"Response Code: {m_dLogon.ResponseCode}";
                        }
                    }
                }
                else
                {
                    m_sConnectError = "No response from server";
                }
            }
            else
            {
                m_sConnectError = "Not connected to server";
            }
        }
        catch (Exception)
        {
        }

        return bRes;
    }

    internal string? ConnectError
    {
        get => m_sConnectError;
    }

    /// <summary>
    /// Returns true only when a frame was built and written without an exception. Nothing here
    /// waits for a reply.
    /// </summary>
    internal bool SendLogin(DataLogon dataLogin)
    {
        bool bRes = false;

        try
        {
            if (Connected)
            {
                byte[]? baMessage = dataLogin.BuildMessage();
                if (baMessage != null)
                {
                    m_dtLastMessage = DateTime.UtcNow;
                    m_nsTcpStream?.Write(baMessage, 0, baMessage.Length);
                    bRes = true;
                }
            }
        }
        catch (Exception)
        {
        }

        return bRes;
    }

    public delegate void LogonReceivedHandler(DataLogon dLogon);

    public event LogonReceivedHandler? OnLogonReceived = null;

    string m_sServerAddress = "localhost";

    int m_nServerPort = 5014;

    /// <summary>
    /// Reused by every BeginRead. Only one read is armed at a time, since each callback copies the
    /// data out before arming the next.
    /// </summary>
    readonly byte[] m_baTcpData = new byte[8192];

    TcpClient? m_tcpServer;

    NetworkStream? m_nsTcpStream;
    BinaryReader? m_brTcpReader;
    BinaryWriter? m_bwTcpWriter;

    /// <summary>
    /// UTC time of the last message sent or received, compared against m_nPollDwellTime seconds.
    /// </summary>
    DateTime m_dtLastMessage = DateTime.MaxValue;

    /// <summary>
    /// Guarded by locking the list itself, because the I/O callback and the worker both touch it.
    /// </summary>
    readonly List<RawMessage> m_lrmMessages = [];

    /// <summary>
    /// Auto-reset, so each Set wakes the worker's WaitOne once.
    /// </summary>
    readonly AutoResetEvent m_areServerProcess = new(false);

    /// <summary>
    /// Starts signaled; the worker resets it on entry and sets it on exit.
    /// </summary>
    readonly ManualResetEvent m_mreServerFinished = new(true);
    bool m_bDisposed;

    string? m_sConnectedServerAddress;

    bool m_bErrorConnecting;

    Thread? m_thServer;
    bool m_bServerCancel = false;

    readonly Stopwatch m_swLastHeartbeat = new();
    /// <summary>
    /// m_nNextHeartbeat and m_nHeartbeatTime are in seconds, while m_nHeartbeatTimeout is in
    /// milliseconds.
    /// </summary>
    int m_nNextHeartbeat = 0;
    int m_nHeartbeatRetry = 3;
    readonly int m_nHeartbeatTime = 30;
    int m_nHeartbeatTimeout = 5000;
    /// <summary>
    /// Seconds of idleness before a disconnect; 0 disables the check.
    /// </summary>
    readonly int m_nPollDwellTime;

    readonly bool m_bKeepConnected = true;
    bool m_bHeartbeatNow;

    readonly Crc32 m_crc32 = new();

    DataLogon? m_dLogon;
    /// <summary>
    /// Each Login call replaces this with a count-0 instance before it waits.
    /// </summary>
    SemaphoreSlim m_ssLogonReceived = new(1, 1);

    string? m_sConnectError = null;
}
