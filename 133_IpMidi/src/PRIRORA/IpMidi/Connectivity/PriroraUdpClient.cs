using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Net;
using System.Net.Sockets;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.NetworkUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.IpMidi.Connectivity;

public class PriroraUdpClient
{
    private static readonly SeverityTraceSource _trace = new ("PriroraUdpClient", SourceLevels.Information);

    /// <summary>
    /// Called on the receive thread with each datagram's bytes while receiving is enabled.
    /// </summary>
    public delegate void PacketReceivedHandlerDelegate (byte[] receivedBytes);


    #region Private Types

    /// <summary>
    /// One queued outgoing packet, plus the pause the send thread takes after sending it.
    /// </summary>
    private class TxDataAndDelay
    {
        private static readonly byte[] _emptyByteArray = new byte[0];

        private readonly byte[] _data;
        private readonly int _delayAfterSend;

        public TxDataAndDelay (byte[]? data, int delayAfterSend = 0)
        {
            // Null data becomes an empty array; the send thread does not send it but still takes
            // its delay.
            _data = data ?? _emptyByteArray;
            const int delayAfterSendMax = 1000;
            // Delays above 1000 ms trigger an assert and are cut to 1000, so 2500 becomes 1000.
            // Zero or negative values make the send thread skip its pause.
            if (delayAfterSend > delayAfterSendMax)
            {
                PriroraAssert.Assert (false, $"PriroraUdpClient requested to delay for too long: {delayAfterSend}");
                delayAfterSend = delayAfterSendMax;
            }
            _delayAfterSend = delayAfterSend;
        }

        #region Public Accessors

        public byte[] Data => _data;
        public int DelayAfterSend => _delayAfterSend;

        #endregion // Accessors
    }

    #endregion // Private Types

    #region Construction, Destruction, and Init

    /// <summary>
    /// With no adapter id, or an id that NetworkAdapters cannot resolve, the client joins on
    /// IPAddress.Any and never reacts to address changes. A resolved adapter supplies the local
    /// address and re-runs InitializeIpAddress whenever that address changes.
    /// </summary>
    public PriroraUdpClient (int port, NetAdapterId? netAdapterId)
    {
        _ipMidiPort = port;
        _tag = $"IpMidi UDP Client (IpMidi port {_ipMidiPort})";
        // The send destination is the multicast group at the same port the client binds to for
        // receiving.
        _txEndpoint = new IPEndPoint (_remoteIpAddress, _ipMidiPort);
        if (netAdapterId is not null)
        {
            _netAdapterConfig = Singleton<NetworkAdapters>.Instance.GetAdapterConfig (netAdapterId.Value);
            if (_netAdapterConfig is not null)
            {
                _netAdapterConfig.IpAddressChanged += NetAdapterConfig_IpAddressChanged;
                InitializeIpAddress ();
            }
            else
            {
                _trace.TraceEvent (ProcessUtil.IsOnAConsole ? TraceEventType.Error : TraceEventType.Verbose,
                                   0, "Failed to find requested network adapter {0} for {1}; using any adapter.",
                                   netAdapterId, _tag);
                _localIpAddress = IPAddress.Any;
            }
        }
        else
        {
            _localIpAddress = IPAddress.Any;
        }
    }

    #endregion // Construction, Destruction, and Init

    #region Fields

    private readonly string _tag;
    private readonly int _ipMidiPort;
    /// <summary>
    /// Guards _udpClient, which the receive thread sets and clears, and which InitializeIpAddress
    /// takes and closes.
    /// </summary>
    private readonly object _receivedPacketLockObject = new ();
    private PacketReceivedHandlerDelegate? _receivedPacketHandler;
    private UdpClient? _udpClient;
    private readonly IPAddress _remoteIpAddress = IPAddress.Parse ("225.0.0.37");
    private readonly IPEndPoint _txEndpoint;
    private readonly AdapterConfig? _netAdapterConfig;
    /// <summary>
    /// Guards _localIpAddress and _receivedLocalIpAddress, so the receive thread reads the address
    /// and clears the flag as one step.
    /// </summary>
    private readonly object _localIpAddressLockObject = new ();
    private IPAddress? _localIpAddress;
    /// <summary>
    /// Set when InitializeIpAddress stores a new address; the receive loop checks it between
    /// packets to know it must rejoin.
    /// </summary>
    private bool _receivedLocalIpAddress;
    private readonly Queue<TxDataAndDelay> _txPacketQueue = new ();
    private readonly object _txQueueLockObject = new ();
    /// <summary>
    /// Wakes the receive thread when either enable flag is set; as an auto-reset event, one Set
    /// releases one wait.
    /// </summary>
    private readonly AutoResetEvent _sendOrReceiveEnabledEvent = new (false);
    /// <summary>
    /// Signalled by SendData so the send thread drains the queue. A Set that arrives during
    /// draining leaves the event signalled and causes another pass over the queue.
    /// </summary>
    private readonly AutoResetEvent _txQueuedEvent = new (false);
    private bool _receiveEnabled;
    private bool _sendEnabled;
    /// <summary>
    /// Counter for StartBgThreadsIfNotStarted; only the caller that raises it to 1 starts the
    /// threads.
    /// </summary>
    private int _bgThreadsStarted;
    /// <summary>
    /// Limits repeated socket-error traces from the receive loop; it is reset after each successful
    /// group join.
    /// </summary>
    private readonly MaxCountThrottler _extremelySlowNoticeThrottler = new (1);

    #endregion // Fields

    #region Public Methods

    /// <summary>
    /// Both expectations (a single call, and a non-null handler) are checked only by assertion; the
    /// handler is stored regardless.
    /// </summary>
    public void SetReceivedPacketHandler (PacketReceivedHandlerDelegate packetReceivedHandler)
    {
        PriroraAssert.Assert (_receivedPacketHandler is null);
        PriroraAssert.Assert (packetReceivedHandler is not null);

        _receivedPacketHandler = packetReceivedHandler;
    }

    public bool ReceiveEnabled
    {
        set
        {
            _receiveEnabled = value;
            if (_receiveEnabled)
            {
                StartBgThreadsIfNotStarted ();
            }
            // Signalled on every change, including disabling; the receive thread re-checks both
            // flags the next time it waits or loops.
            _sendOrReceiveEnabledEvent.Set ();
        }
        get => _receiveEnabled;
    }

    public bool SendEnabled
    {
        set
        {
            _sendEnabled = value;
            if (_sendEnabled)
            {
                StartBgThreadsIfNotStarted ();
            }
            _sendOrReceiveEnabledEvent.Set ();
        }
        get => _sendEnabled;
    }

    #endregion // Public Methods

    #region Private Methods

    private void StartBgThreadsIfNotStarted ()
    {
        // Once started we never stop background threads unless IpMidi is shutting down.
        if (_bgThreadsStarted == 0)
        {
            // The plain read skips the interlocked call once the threads have started. Among
            // callers racing past that read, only the one whose Increment returns 1 starts the
            // threads.
            if (Interlocked.Increment (ref _bgThreadsStarted) == 1)
            {
                StartSetupAndReceiveThreadIfNotStarted ();
            }
        }
    }

    /// <summary>
    /// Packets are queued only while SendEnabled is true at call time; otherwise the data is
    /// dropped without notice. The actual send happens later on the send thread, in call order.
    /// </summary>
    public void SendData (byte[] data, int delayAfterSend = 0)
    {
        if (SendEnabled)
        {
            lock (_txQueueLockObject)
            {
                _txPacketQueue.Enqueue (new TxDataAndDelay (data, delayAfterSend));
            }
            _txQueuedEvent.Set ();
        }
    }

    /// <summary>
    /// Starts both the receive and the send thread; both are background threads, so neither keeps
    /// the process alive.
    /// </summary>
    private void StartSetupAndReceiveThreadIfNotStarted ()
    {
        var setupAndReceiveThread = new Thread (ClientSetupAndReceiveThread) { IsBackground = true, Name = _tag + " Rx" };
        ThreadManager.Add (setupAndReceiveThread);
        setupAndReceiveThread.Start ();

        var sendThread = new Thread (ClientSendThread) { IsBackground = true, Name = _tag + " Tx" };
        ThreadManager.Add (sendThread);
        sendThread.Start ();
    }

    private void NetAdapterConfig_IpAddressChanged (object? sender, IpAddressChangeEventArgs e)
    {
        InitializeIpAddress ();
    }

    private void InitializeIpAddress ()
    {
        PriroraAssert.Assert (_netAdapterConfig is not null);

        _localIpAddress = null;
        try
        {
            UdpClient? udpClient;
            // The client is taken out under the lock and closed outside it. Closing it ends a
            // Receive blocked on the receive thread with an exception, which that thread's outer
            // handler traces before pausing one second.
            lock (_receivedPacketLockObject)
            {
                udpClient = _udpClient;
                _udpClient = null;
            }
            udpClient?.Close ();
        }
        catch (SocketException socketException)
        {
            _trace.TraceEvent (TraceEventType.Error, 0, _tag +
                               " SetLocalIpAddress: SocketException {0}: {1}", socketException.ErrorCode, socketException.Message);
        }

        string newLocalIpAddress = string.Empty;
        try
        {
            newLocalIpAddress = _netAdapterConfig.IpAddress;
            IPAddress? newLocalIpAddress2;
            if (string.IsNullOrEmpty (newLocalIpAddress) || newLocalIpAddress == "0.0.0.0" || newLocalIpAddress == "127.0.0.1")
            {
                newLocalIpAddress2 = null;
            }
            else
            {
                // IpAddress.Parse() can fail if e.g. the network cable is disconnected.
                newLocalIpAddress2 = IPAddress.Parse (newLocalIpAddress);
            }

            _trace.TraceEvent (TraceEventType.Information, 0, "{0} setting client local IP address to {1}", _tag, newLocalIpAddress2 is not null ? newLocalIpAddress : $"null (\"{newLocalIpAddress}\")");

            lock (_localIpAddressLockObject)
            {
                _localIpAddress = newLocalIpAddress2;
                _receivedLocalIpAddress = true;
            }
        }
        catch (FormatException)
        {
            _trace.TraceEvent (TraceEventType.Error, 0, "{0} given invalid IP address {1}", _tag, newLocalIpAddress);
        }
    }

    /// <summary>
    /// Each pass of the middle loop builds one socket for the current local address and keeps it
    /// until the address changes or both flags are off. Failures are traced and retried after one
    /// second; a null address is retried after two.
    /// </summary>
    private void ClientSetupAndReceiveThread ()
    {
        ThreadManager.Add ();

        while (! LifetimeManagement.ApplicationHasBegunShuttingDown)
        {
            _sendOrReceiveEnabledEvent.WaitOne ();
            while ((ReceiveEnabled || SendEnabled) && ! LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    IPAddress? localIpAddress;
                    lock (_localIpAddressLockObject)
                    {
                        // Because the flag is cleared while the address is read under one lock,
                        // any change stored after this point is seen by the receive loop below.
                        _receivedLocalIpAddress = false;
                        localIpAddress = _localIpAddress;
                    }
                    if (localIpAddress is not null)
                    {
                        UdpClient? udpMulticastClient = null;
                        try
                        {
                            // The client binds to the port on all local addresses, while the join
                            // uses the chosen adapter address. With loopback off, this host's own
                            // multicast sends are not delivered back to it.
                            udpMulticastClient = new UdpClient (_ipMidiPort);
                            udpMulticastClient.MulticastLoopback = false;
                            udpMulticastClient.JoinMulticastGroup (_remoteIpAddress, localIpAddress);
                            _extremelySlowNoticeThrottler.ResetState ();
                            lock (_receivedPacketLockObject)
                            {
                                // Publishing the client here is what lets the send thread
                                // transmit; until then its sends are skipped.
                                _udpClient = udpMulticastClient;
                            }

                            // The flags are checked only after Receive returns, so a change takes
                            // effect on the next received datagram or when the socket is closed.
                            while (! _receivedLocalIpAddress && (ReceiveEnabled || SendEnabled))
                            {
                                IPEndPoint? receivedFromIpEndPoint = null;
                                byte[] receivedBytes = udpMulticastClient.Receive (ref receivedFromIpEndPoint);

                                // Example: port 21928 gives output index 1 and port 21929 gives 2;
                                // bytes are recorded only when that index passes
                                // AssignerRegularityHelper.IsRegularValid.
                                int outputIndex = _ipMidiPort + 1 - 21928;
                                if (AssignerRegularityHelper.IsRegularValid (AssignerRegularity.PerIpMidiPort, outputIndex))
                                {
                                    global::IpMidi.ByteRecorderCmd.RecordBytes (outputIndex, receivedBytes);
                                }

                                try
                                {
                                    // With only sending enabled, the socket still reads packets;
                                    // they are recorded but not passed on. Handler errors are
                                    // caught here, so one bad packet does not end the socket's
                                    // loop.
                                    if (ReceiveEnabled)
                                    {
                                        OnUdpPacketReceived (receivedBytes);
                                    }
                                }
                                catch (Exception ex)
                                {
                                    _trace.TraceEvent (TraceEventType.Error, 0, _tag + " ClientSetupAndReceiveThread: Exception processing message: {0}", ex);
                                }
                            }
                        }
                        finally
                        {
                            // _udpClient is cleared before the close, so later reads by the send
                            // thread find null rather than this client.
                            lock (_receivedPacketLockObject)
                            {
                                _udpClient = null;
                            }
                            if (udpMulticastClient is not null)
                            {
                                udpMulticastClient.Close ();
                            }
                        }
                    }
                    else
                    {
                        // Having the right local IP address is important so search for it at
                        // a slower rate.
                        Thread.Sleep (2000);
                    }
                }
                catch (Exception ex)
                {
                    // Socket errors are throttled, while any other exception is always traced with
                    // its full details.
                    if (ex is SocketException socketException)
                    {
                        if (!_extremelySlowNoticeThrottler.ShouldThrottle())
                        {
                            _trace.TraceEvent (TraceEventType.Error, 0, _tag + " ClientSetupAndReceiveThread: SocketException {0}: {1}", socketException.ErrorCode, ex.Message);
                        }
                    }
                    else
                    {
                        _trace.TraceEvent (TraceEventType.Error, 0, _tag + " ClientSetupAndReceiveThread: Exception: {0}", ex);
                    }
                    Thread.Sleep (1000);
                }
            }
        }
    }

    /// <summary>
    /// Drains the whole queue on each wake. Items dequeued while SendEnabled is false are
    /// discarded, and items sent while no client is published are lost because of the
    /// null-conditional Send.
    /// </summary>
    private void ClientSendThread ()
    {
        ThreadManager.Add ();

        while (! LifetimeManagement.ApplicationHasBegunShuttingDown)
        {
            _txQueuedEvent.WaitOne ();
            
            bool emptySendQueue = false;
            while (! emptySendQueue)
            {
                TxDataAndDelay? toSend = null;
                lock (_txQueueLockObject)
                {
                    if (_txPacketQueue.Count > 0)
                    {
                        toSend = _txPacketQueue.Dequeue ();
                    }
                    else
                    {
                        emptySendQueue = true;
                    }
                }

                if (SendEnabled && toSend is not null)
                {
                    byte[] txData = toSend.Data;
                    int txBytes = txData.Length;
                    if (txBytes > 0)
                    {
                        try
                        {
                            // Reads _udpClient without the lock; null means no socket has joined
                            // the group yet.
                            _udpClient?.Send (txData, txBytes, _txEndpoint);
                        }
                        catch (Exception ex)
                        {
                            if (ex is SocketException socketException)
                            {
                                _trace.TraceEvent (TraceEventType.Error, 0, _tag + " SendData: SocketException {0}: {1}", socketException.ErrorCode, ex.Message);
                            }
                            else
                            {
                                _trace.TraceEvent (TraceEventType.Error, 0, _tag + " SendData: Exception: {0}", ex);
                            }
                        }
                    }
                    // The pause follows the send and holds back later queued packets; it applies
                    // even when the data was empty.
                    if (toSend.DelayAfterSend > 0)
                    {
                        Thread.Sleep (toSend.DelayAfterSend);
                    }
                }
            }
        }
    }

    #endregion // Private Methods

    #region Event Dispatch

    /// <summary>
    /// Runs on the receive thread; until SetReceivedPacketHandler is called, packets are dropped
    /// here.
    /// </summary>
    protected void OnUdpPacketReceived (byte[] msg)
    {
        _receivedPacketHandler?.Invoke (msg);
    }

    #endregion // Event Dispatch
}
