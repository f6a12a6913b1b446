/*
 * Runs one DSP connection's life cycle. The constructor wires the updaters and registers
 * activators for software-update completion and remote disconnect notices, and
 * StartReconnectionThread launches DriveConnecting, which loops until shutdown. While
 * disconnected, the loop connects to the rank's stored addresses, runs Handshake, checks the
 * reported variants against the current model, and then either downloads new DSP software and
 * reconnects, or publishes the connection, sets the DSP time and resends all state. While
 * connected, it disconnects if permission is withdrawn or the model stops matching.
 */
using System;
using AudioEngine;
using System.Collections.Generic;
using System.ComponentModel;
using System.Diagnostics;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioEngineLib
{
    public partial class AudioEngine
    {
        /// <summary>
        /// One instance per DSP rank that has a connection, owned by AudioEngine; it calls back
        /// into the engine for addresses, the full resend, reboots and disconnect handling.
        /// </summary>
        public class AudioEngineConnectionManager
        {
            /// <summary>
            /// Named after the rank, for example "AudioEngineConnectionManagerMain", and handed to
            /// the connection so the connection's own management traces go to the same source.
            /// </summary>
            public readonly SeverityTraceSource m_managementTrace;
            private readonly AudioEngine m_owner;

            private readonly DspSoftwareUpdater m_softwareUpdater;
            private readonly DspSoundCardFirmwareUpdater m_soundCardFirmwareUpdater;
            private readonly DspSoundCardSoftwareExporter m_brooklynSoftwareExporter;
            private readonly D124CardFirmwareUpdater m_D124CardFirmwareUpdater;
            private readonly DspRedundancyControl m_dspRedundancyControl;
            private readonly DspHardwareVariantFunction m_dspHardwareVariantFunction;

            /// <summary>
            /// Set by OnSendSoftwareBlockComplete and waited on by DriveConnecting after UpdateApp;
            /// as an AutoResetEvent, each Set releases a single wait.
            /// </summary>
            private readonly AutoResetEvent m_dspUpdatedEvent = new AutoResetEvent(false);
            /// <summary>
            /// Written by SetConnectionPermitted on the caller's thread and read by the
            /// reconnection thread on each pass.
            /// </summary>
            private bool m_connectionPermitted = true;

            private readonly Connection m_connection;

            /// <summary>
            /// Counts attempts since the last success and feeds ExpBackoffThrottler.ShouldThrottle.
            /// It is reset to 0 on a successful handshake, on an address change, when permission is
            /// withdrawn, and on passes where no attempt can be made.
            /// </summary>
            private int m_reconnectAttempts;

            /// <summary>
            /// The activators are registered here, before any thread can connect, so completion and
            /// disconnect notices are handled from the first connection on.
            /// </summary>
            public AudioEngineConnectionManager(AudioEngine audioEngine, Connection connection, string monitorFile,
                Dictionary<DspHardwareVariant, string> hwVarToAppFile)
            {
                m_owner = audioEngine;
                m_connection = connection;
                m_managementTrace = new SeverityTraceSource("AudioEngineConnectionManager" + connection.DspRedundancyRank,
                    SourceLevels.Information);
                m_connection.ManagementTrace = m_managementTrace;
                m_softwareUpdater = new DspSoftwareUpdater(m_connection, monitorFile, hwVarToAppFile);
                m_connection.AddActivator(SoftwareBlockCompleteMessageId,
                    new Connection.ActivatorManager(OnSendSoftwareBlockComplete));
                m_connection.AddActivator(DisconnectingForNewConnectionMessageId,
                    new Connection.ActivatorManager(DisonnectingForNewConnectionMessageHandler));

                string rankName = m_connection.DspRedundancyRank.ToString();
                // Only the 020 sound card has a software exporter. When neither sound card flag is
                // set, m_soundCardFirmwareUpdater stays null, and the post-handshake code and
                // FlagAsDisconnected skip it.
                if (Options.Options.Has020SoundCard)
                {
                    // Only the 020 branch creates the software exporter; a 120 sound card gets
                    // only a firmware updater.
                    m_soundCardFirmwareUpdater = new Dsp020SoundCardFirmwareUpdater(rankName, m_connection.DisplayName);
                    m_brooklynSoftwareExporter = new DspSoundCardSoftwareExporter(rankName, m_connection.DisplayName);
                }
                else if (Options.Options.Has120SoundCard)
                {
                    m_soundCardFirmwareUpdater = new Dsp120SoundCardFirmwareUpdater(rankName, m_connection.DisplayName);
                }

                m_dspHardwareVariantFunction = new DspHardwareVariantFunction(rankName);
                // Unknown until a handshake succeeds. FlagAsDisconnected sets it back to
                // Unknown.
                DspHardwareVariant = NetworkTypes.DspHardwareVariant.Unknown;

                if (Options.Options.HasD124Cards)
                {
                    m_D124CardFirmwareUpdater = new D124CardFirmwareUpdater(m_connection);
                }
                m_dspRedundancyControl = new DspRedundancyControl(m_connection);
                // No reference to the monitor is kept in this class; only its construction with
                // the connection happens here.
                new DspHardwareMonitor(m_connection);
            }

            internal DspSoftwareUpdater DspSoftwareUpdater => m_softwareUpdater;

            internal DspSoundCardFirmwareUpdater DspSoundCardFirmwareUpdater => m_soundCardFirmwareUpdater;

            private DspSoundCardSoftwareExporter BrooklynSoftwareExporter => m_brooklynSoftwareExporter;

            private D124CardFirmwareUpdater D124CardFirmwareUpdater => m_D124CardFirmwareUpdater;

            internal DspRedundancyControl DspRedundancyControl => m_dspRedundancyControl;

            private DspHardwareVariantFunction DspHardwareVariantFunction => m_dspHardwareVariantFunction;

            /// <summary>
            /// The variant is kept only as the last value shown on the displays. Anything that is
            /// not an enum event reads back as Unknown.
            /// </summary>
            internal PRIRORA.NetworkTypes.DspHardwareVariant DspHardwareVariant
            {
                get
                {
                    var currentValueEventArgs = m_dspHardwareVariantFunction.LastDisplayedValue as
                        EnumValueEventArgs<PRIRORA.NetworkTypes.DspHardwareVariant>;
                    if (currentValueEventArgs != null)
                        return currentValueEventArgs.EnumValue;
                    return NetworkTypes.DspHardwareVariant.Unknown;
                }

                private set
                {
                    m_dspHardwareVariantFunction.SendToDisplays(
                        PRIRORA.NetworkTypes.EnumValueEventArgs<PRIRORA.NetworkTypes.DspHardwareVariant>.GetEnumValueEventArgs(value));
                }
            }

            /// <summary>
            /// Set from each successful handshake and not cleared by FlagAsDisconnected.
            /// </summary>
            internal string DspSoftwareBuildDate { get; private set; }

            /// <summary>
            /// Comes from the software updater, which is given the handshake's reported version
            /// after each successful handshake.
            /// </summary>
            public string DspSoftwareVersion
            {
                get { return m_softwareUpdater.GetCurrentVersion(); }
            }

            public bool Connected => m_connection.Connected;

            public bool GetConnectionPermitted()
            {
                return m_connectionPermitted;
            }

            public Connection Connection => m_connection;

            public event EventHandler ConnectedStateChanged;

            private void OnConnectedStateChanged()
            {
                ConnectedStateChanged?.Invoke(this, EventArgs.Empty);
            }

            /// <summary>
            /// Notifies if the Connection is marked for disconnect due to Session ID / remote instance restart mismatch.
            /// </summary>
            public event EventHandler<DisconnectingForNewConnectionEventArgs> DisconnectingForNewConnection;

            private void OnDisconnectingForNewConnection(DisconnectingForNewConnectionEventArgs args)
            {
                DisconnectingForNewConnection?.Invoke(this, args);
            }

            /// <summary>
            /// Each call starts a new background thread named after the connection, registered with
            /// ThreadManager before it starts.
            /// </summary>
            public void StartReconnectionThread()
            {
                Thread reconnectionThread = new Thread(DriveConnecting)
                {
                    IsBackground = true,
                    Name = m_connection.DisplayName +
                           "DSP Driver Reconnection Thread"
                };
                ThreadManager.Add(reconnectionThread);
                reconnectionThread.Start();
            }

            /// <summary>
            /// needConfiguring and hasHadConnection exist only on this thread. hasHadConnection
            /// makes FlagAsDisconnected run once for each lost connection, and needConfiguring
            /// marks whether a connect follows a failure, which forces the next traces through even
            /// when the throttle would hide them.
            /// </summary>
            private void DriveConnecting()
            {
                ThreadManager.Add((string)null);

                var needConfiguring = false;
                var hasHadConnection = false;
                string displayName = m_connection.DisplayName;
                RedundancyRank rank = m_connection.DspRedundancyRank;

                // thread exits when application shuts down
                while (!LifetimeManagement.ApplicationIsShuttingDown)
                {
                    try
                    {
                        // While connected, each pass about one second apart checks permission
                        // first and then compatibility between the model and the variant from the
                        // last handshake.
                        if (m_connection.Connected)
                        {
                            if (!m_connectionPermitted)
                            {
                                m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                                    "Connection no longer permitted for {0} so disconnecting", displayName);

                                m_connection.Disconnect();
                            }
                            else
                            {
                                // The model is read fresh on every pass, so a model change while
                                // connected is caught within about one second.
                                var modelForInitType = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                                if (!ConsoleDspContracts.ModelIsCompatibleWithDsp(modelForInitType, DspHardwareVariant))
                                {
                                    m_managementTrace.TraceEvent(TraceEventType.Critical, 0,
                                        "Current model '{0}' incompatible with DSP hardware variant '{1}' on established connection. {2} {3} DSP.",
                                        modelForInitType, DspHardwareVariant.ToDescription(),
                                        m_connection.Published ? "Rebooting" : "Disconnecting from", displayName);
                                    // A published connection is sent a reboot and given one second
                                    // before the link is dropped; an unpublished one is only
                                    // disconnected.
                                    if (m_connection.Published)
                                    {
                                        RebootADsp(m_connection);
                                        Thread.Sleep(1000);
                                    }

                                    m_connection.Disconnect();
                                }
                            }

                            Thread.Sleep(1000);
                        }
                        else
                        {
                            // Runs the disconnect bookkeeping once, on the first pass after a
                            // working connection is lost.
                            if (hasHadConnection)
                            {
                                FlagAsDisconnected();
                                hasHadConnection = false;
                            }

                            m_reconnectAttempts++;

                            string primaryIpAddrString, secondaryIpAddrString;
                            m_owner.GetIpAddrStrings(rank, out primaryIpAddrString, out secondaryIpAddrString);

                            // No attempt is made, and the count goes back to 0, when connecting is
                            // not permitted or both addresses are empty; the loop then waits 5
                            // seconds because Connected is still false.
                            if (!m_connectionPermitted || (string.IsNullOrEmpty(primaryIpAddrString) && string.IsNullOrEmpty(secondaryIpAddrString)))
                            {
                                m_reconnectAttempts = 0;
                            }
                            else
                            {
                                // ShouldThrottle only decides whether the attempt is traced;
                                // Connect is called on every attempt whatever it returns.
                                if (!ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                {
                                    m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                                        "Attempt {0} to connect to {1} dsp engine {2}, {3}",
                                        m_reconnectAttempts, displayName, primaryIpAddrString,
                                        secondaryIpAddrString);
                                }

                                // A new dictionary is built for each attempt from the addresses
                                // read just above, and the attempt count is passed with it.
                                m_connection.Connect(
                                    new Dictionary<NetworkRank, string>()
                                    {
                                        { NetworkRank.Primary, primaryIpAddrString },
                                        { NetworkRank.Secondary, secondaryIpAddrString }
                                    }, m_reconnectAttempts);
                            }

                            // A failed connect clears needConfiguring and waits 5 seconds before
                            // the next attempt.
                            if (!m_connection.Connected)
                            {
                                needConfiguring = false;
                                Thread.Sleep(5000);
                            }
                            else
                            {
                                // On the first successful connect after a failure,
                                // firstConnSinceHsFail is true, so every trace in this branch is
                                // written at least once even when the attempt count would throttle
                                // it.
                                var firstConnSinceHsFail = false;
                                if (!needConfiguring)
                                {
                                    firstConnSinceHsFail = true;
                                    needConfiguring = true;
                                }

                                if (firstConnSinceHsFail || !ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                {
                                    m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                                        "Connect to {0} dsp engine ok (on attempt {1}).", displayName,
                                        m_reconnectAttempts);
                                }

                                // These defaults stay when Handshake does not assign a value; they
                                // are used only after Handshake returns true.
                                string dspEngineVersion = "";
                                string dspEngineBuildDate = "";
                                uint soundCardHardwareVariant = 0;
                                uint soundCardFirmwareVersion = 0;
                                int dspHardwareVariantNum = 0;
                                int agreedProtocolVersion = 0;

                                // Reset to 0 before the request goes out; the agreed version is
                                // applied only after a successful handshake.
                                m_connection.ProtocolVersionToSend = 0;
                                var handshakeCompleted =
                                    Handshake(ref dspEngineVersion, ref dspEngineBuildDate, ref soundCardHardwareVariant,
                                        ref soundCardFirmwareVersion, ref dspHardwareVariantNum, ref agreedProtocolVersion);

                                // A null result means no reply at all and retries after 1 second;
                                // false means an unusable reply and retries after 5 seconds. Both
                                // disconnect first and use continue, so the load check at the end
                                // of the pass is skipped.
                                if (handshakeCompleted == null)
                                {
                                    if (firstConnSinceHsFail || !ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                    {
                                        m_managementTrace.TraceEvent(TraceEventType.Critical, 0,
                                            "Handshaking failed with no response. Disconnecting from {0} DSP.", displayName);
                                    }

                                    m_connection.Disconnect();
                                    Thread.Sleep(1000);
                                    continue; // try again
                                }
                                if (handshakeCompleted == false)
                                {
                                    if (firstConnSinceHsFail || !ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                    {
                                        m_managementTrace.TraceEvent(TraceEventType.Critical, 0,
                                            "Handshaking failed. Disconnecting from {0} DSP.", displayName);
                                    }

                                    m_connection.Disconnect();
                                    Thread.Sleep(5000);
                                    continue; // try again
                                }

                                // Math.Max keeps the value at -1 or above: an agreed -3 gives -1,
                                // while 0 and 4 stay as they are.
                                m_connection.ProtocolVersionToSend = Math.Max(agreedProtocolVersion, -1);

                                var errorOnHandshake = false;

                                // The reported DSP variant must be a defined DspHardwareVariant
                                // that the current model accepts, and the sound card number must
                                // be a defined DspSoundCardHardwareVariant. Both checks run before
                                // the decision, so each problem is traced, and any failure
                                // disconnects and retries after 5 seconds.
                                if (!Enum.IsDefined(typeof(DspHardwareVariant),
                                            dspHardwareVariantNum))
                                {
                                    if (firstConnSinceHsFail || !ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                    {
                                        m_managementTrace.TraceEvent(TraceEventType.Critical, 0,
                                            "Unknown DSP hardware variant number '{0}'. Disconnecting from DSP.", dspHardwareVariantNum);
                                    }
                                    errorOnHandshake = true;
                                }
                                else
                                {
                                    Model model = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                                    if (!ConsoleDspContracts.ModelIsCompatibleWithDsp(model, (DspHardwareVariant)dspHardwareVariantNum))
                                    {
                                        if (firstConnSinceHsFail || !ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                        {
                                            m_managementTrace.TraceEvent(TraceEventType.Critical, 0,
                                                "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from {2} DSP.",
                                                model, ((DspHardwareVariant)dspHardwareVariantNum).ToDescription(), displayName);
                                        }

                                        errorOnHandshake = true;
                                    }
                                }

                                if (!Enum.IsDefined(typeof (DspSoundCardHardwareVariant), (int) soundCardHardwareVariant))
                                {
                                    if (firstConnSinceHsFail || !ExpBackoffThrottler.ShouldThrottle(m_reconnectAttempts))
                                    {
                                        m_managementTrace.TraceEvent(TraceEventType.Critical, 0,
                                            "Unknown DSP sound card hardware variant number '{0}'. Disconnecting from DSP.", soundCardHardwareVariant);
                                    }
                                    errorOnHandshake = true;
                                }

                                if (errorOnHandshake)
                                {
                                    m_connection.Disconnect();
                                    Thread.Sleep(5000);
                                    continue; // try again
                                }

                                // The variant is stored only after validation; the connected-state
                                // checks and later handshake requests use this stored value.
                                DspHardwareVariant = (PRIRORA.NetworkTypes.DspHardwareVariant) dspHardwareVariantNum;

                                m_softwareUpdater.SetCurrentVersion(dspEngineVersion, DspHardwareVariant);
                                DspSoftwareBuildDate = dspEngineBuildDate;
                                var soundCardHwVariant = (DspSoundCardHardwareVariant) (int) soundCardHardwareVariant;
                                // Each call is skipped when the matching updater or exporter was
                                // not created for this system.
                                m_soundCardFirmwareUpdater?.IncreaseProject(soundCardHwVariant, soundCardFirmwareVersion);
                                m_brooklynSoftwareExporter?.SetCurrentVersionCached(soundCardHwVariant);

                                m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                                    "{0} Handshaking completed with dspSwVer '{1}', dspHwVariant '{2}', soundCardFwVer '{3}', soundCardHwVariant '{4}', sending protocol '{5}'",
                                    displayName,
                                    dspEngineVersion, DspHardwareVariant.ToDescription(),
                                    soundCardFirmwareVersion, soundCardHwVariant.ToDescription(), m_connection.ProtocolVersionToSend);

                                // Success
                                m_reconnectAttempts = 0;
                                needConfiguring = false;
                                hasHadConnection = true;

                                // When the DSP software is out of date and
                                // ProcessUtil.DownloadDspCode allows it, the app is sent and the
                                // loop waits up to 90 seconds for the completion activator,
                                // rebooting on timeout, then waits 6 seconds and disconnects. The
                                // next pass reconnects and handshakes again, so no state is resent
                                // before the update.
                                if (!m_softwareUpdater.IsUpToDate(DspHardwareVariant)
                                    && PRIRORA.UtilsLib.ProcessUtil.DownloadDspCode)
                                {
                                    m_softwareUpdater.UpdateApp(DspHardwareVariant);

                                    // To complete the DSP Engine download we wait for the ACK from the DSP prompted by the loading of the
                                    // file, then disconnect so that the new version is picked up on reconnection.
                                    if (!m_dspUpdatedEvent.WaitOne(new TimeSpan(0, 1, 30)))
                                    {
                                        s_trace.TraceEvent(TraceEventType.Warning, 0,
                                            "Timed out waiting for dsp software update result; could be older code that does not report back?");
                                        RebootADsp(m_connection);  // in this case to get it to restart.
                                    }

                                    Thread.Sleep(6000); // let the DSP properly reboot
                                    m_connection.Disconnect(); // so it will retry our new version
                                    continue;
                                }

                                // Listeners hear of the connection before it is published and
                                // before any state is resent to it.
                                OnConnectedStateChanged();

                                // Once shutdown has begun the connection is left unpublished, but
                                // the time and all state are still sent below.
                                if (!LifetimeManagement.ApplicationHasBegunShuttingDown)
                                {
                                    m_connection.Publish();
                                }
                                else
                                {
                                    s_trace.TraceEvent(TraceEventType.Information, 0,
                                        "System has begun shutdown so not enabling send on new {0} DSP connection.", displayName);
                                }

                                SetDspTime(m_connection);

                                DspConnectionRecorder.Record(displayName, DspConnectionRecorder.GetConnectionInfo(m_connection));

                                s_trace.TraceEvent(TraceEventType.Information, 0,
                                    "Sending coeffs to dsp engine...");

                                Stopwatch sw = new Stopwatch();
                                sw.Start();

                                // Order: engine-wide state and every store first, then this
                                // connection's redundancy and meter messages, then the coeffs-sent
                                // message; sw times all three together.
                                m_owner.ResendAllMessages(m_connection);

                                DoInitialization();

                                SendCoeffsSentMessage(m_connection);

                                sw.Stop();
                                s_trace.TraceEvent(TraceEventType.Information, 0,
                                    "Sending coeffs to {0} dsp engine completed in {1} seconds",
                                    displayName, sw.Elapsed.TotalMilliseconds / 1000.0);
                            }
                        }

                        // Runs at the end of every pass that finishes connected, including the
                        // pass that has just configured the DSP.
                        if (m_connection.Connected)
                            m_owner.CheckLoad(m_connection);
                    }
                    catch (Exception e)
                    {
                        // An exception ends only the current pass unless
                        // ProcessUtil.UnhandledExceptionsTerminateProcess is set; then it is
                        // rethrown and ends the thread. Only e.Message is traced.
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e.Message);
                        if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                            throw;

                        Thread.Sleep(5000); // wait before trying to reconnect so we don't flood the system
                    }
                }
            }

            /// <summary>
            /// A non-zero result from BatchBuildGroup traces the LoadTextFile text as a failed
            /// update, and zero reboots the DSP. Either way, the wait in DriveConnecting is
            /// released.
            /// </summary>
            void OnSendSoftwareBlockComplete(ConnectionConverter msg)
            {
                var error = msg.BatchBuildGroup();
                var info = msg.LoadTextFile();
                if (error != 0)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0,
                        "{0} DSP Update has failed: {1}", m_connection.DisplayName, info);
                }
                else
                {
                    RebootADsp(m_connection);
                }

                m_dspUpdatedEvent.Set();
            }

            /// <summary>
            /// Reason numbers outside the enum are traced and mapped to Unknown, and empty address
            /// strings become null in the event args. The handler only raises
            /// DisconnectingForNewConnection and does not disconnect by itself.
            /// </summary>
            private void DisonnectingForNewConnectionMessageHandler(ConnectionConverter msg)
            {
                var reasonEnum =
                    (DisconnectingForNewConnectionReason) msg.BatchBuildGroup();
                var triggerDspIpAddr = msg.LoadTextFile();
                var new_AS_IpAddr = msg.LoadTextFile();

                if (!Enum.IsDefined(typeof(DisconnectingForNewConnectionReason), reasonEnum))
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "DisconnectingForNewConnectionMessageHandler received unsupported reason {0}", reasonEnum);
                    reasonEnum = DisconnectingForNewConnectionReason.Unknown;
                }

                if (triggerDspIpAddr.Length == 0)
                {
                    triggerDspIpAddr = null;
                }

                if (new_AS_IpAddr.Length == 0)
                {
                    new_AS_IpAddr = null;
                }

                m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                    "Notified that Connection to {0} being closed remotely due to {1}. DSP IP addr \"{2}\", new Connection AudioServer \"{3}\".",
                    m_connection.DisplayName, reasonEnum.ToDescription(), triggerDspIpAddr, new_AS_IpAddr);

                OnDisconnectingForNewConnection(new DisconnectingForNewConnectionEventArgs
                {
                    DisconnectReason = reasonEnum,
                    DisconnectTriggerDspIpAddress = triggerDspIpAddr,
                    NewConnectionAudioServerIpAddress = new_AS_IpAddr
                });
            }

            /// <summary>
            /// Resets the variant to Unknown and clears the cached versions, raises
            /// ConnectedStateChanged, and then lets the engine notify its monitors if no DSP is
            /// connected any more.
            /// </summary>
            private void FlagAsDisconnected()
            {
                m_softwareUpdater.OnConnectionLost();
                m_soundCardFirmwareUpdater?.ListMemory();
                m_brooklynSoftwareExporter?.ClearCurrentVersionCached();
                DspHardwareVariant = NetworkTypes.DspHardwareVariant.Unknown;
                OnConnectedStateChanged();
                m_owner.OnDspDisconnected();
            }

            /// <summary>
            /// Returns null when no reply arrives, true for a V1 or V2 reply and false for any
            /// other test key. V1 calls LoadTextFile three times and discards the second result,
            /// and gets a sound card variant only when RemoveResource is positive, 0 otherwise. For
            /// every key, an extra-field count is then taken when RemoveResource is positive, and
            /// the protocol version only when that count is at least 1, so protocolVersion is 0
            /// when absent.
            /// </summary>
            internal bool? Handshake(ref string dspEngineVersion, ref string dspEngineBuildDate,
                ref uint soundCardHardwareVariant, ref uint soundCardFirmwareVersion,
                ref int dspHardwareVariantNum, ref int protocolVersion)
            {
                var success = false;
                TxMessage request = TxMessage.Allocate(HandshakeMessageId, 128);
                // The expected version sent is the one of the app file for the DSP's hardware
                // variant (the processor kind the app files are keyed by): empty while the variant
                // is Unknown, before the first handshake.
                request.AddString(m_softwareUpdater.GetRequiredVersion(DspHardwareVariant));
                request.AddInt(1);
                request.AddInt(-1);

                ConnectionConverter reply = null;
                try
                {
                    reply = m_connection.SendMessageWaitReply(request, true);
                    if (reply == null)
                    {
                        return null;
                    }

                    int testKey = reply.BatchBuildGroup();
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Got handshake message with ID {0}", testKey);
                    if (testKey == HandshakeTestKeyV1)
                    {
                        dspEngineVersion = reply.LoadTextFile();
                        reply.LoadTextFile();
                        dspEngineBuildDate = reply.LoadTextFile();
                        soundCardFirmwareVersion = reply.SaveStub();
                        dspHardwareVariantNum = reply.BatchBuildGroup();
                        soundCardHardwareVariant = reply.RemoveResource > 0 ? reply.SaveStub() : 0u;
                        success = true;
                    }
                    else if (testKey == HandshakeTestKeyV2)
                    {
                        dspEngineVersion = reply.LoadTextFile();
                        dspEngineBuildDate = reply.LoadTextFile();
                        soundCardFirmwareVersion = reply.SaveStub();
                        dspHardwareVariantNum = reply.BatchBuildGroup();
                        soundCardHardwareVariant = reply.SaveStub();
                        success = true;
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0,
                            "Dsp engine version handshake message error: Unsupported Test key {0}", testKey);
                    }

                    var numExtraFields = 0;
                    if (reply.RemoveResource > 0)
                    {
                        numExtraFields = reply.BatchBuildGroup();
                    }
                    protocolVersion = 0;
                    if (numExtraFields >= 1)
                    {
                        protocolVersion = reply.BatchBuildGroup();
                    }
                }
                finally
                {
                    // The reply is passed to HideTreeNode on every path once it is non-null,
                    // including when taking a field throws.
                    if (reply != null)
                    {
                        ConnectionConverter.HideTreeNode(reply);
                    }
                }

                if (success)
                {
                    s_trace.TraceEvent(TraceEventType.Information, 0, "Handshake message params: {0} {1} {2} {3} {4} {5}",
                        dspEngineVersion, dspEngineBuildDate, soundCardHardwareVariant, soundCardFirmwareVersion,
                        dspHardwareVariantNum, protocolVersion);
                }
                return success;
            }

            /// <summary>
            /// Sends this connection's own redundancy and meter state again, after the engine-wide
            /// resend has run.
            /// </summary>
            private void DoInitialization()
            {
                m_dspRedundancyControl.ResendMessages();
                m_connection.MeterControl.ResendMessages();
            }

            /// <summary>
            /// Resets the attempt count so the next connect trace is not throttled, then
            /// disconnects; the thread reconnects with the new addresses on its next pass.
            /// </summary>
            public void HandleDspIpAddressChange()
            {
                m_reconnectAttempts = 0;
                m_connection.Disconnect();
            }

            /// <summary>
            /// Only withdrawal acts at once, by disconnecting a live connection; granting again
            /// just lets the thread's next pass try to connect.
            /// </summary>
            public void SetConnectionPermitted(bool connectionPermitted)
            {
                m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                   "ConnectionPermitted set to {0} for {1}", connectionPermitted, m_connection.DisplayName);

                m_connectionPermitted = connectionPermitted;

                if (Connected && !m_connectionPermitted)
                {
                    m_managementTrace.TraceEvent(TraceEventType.Information, 0,
                        "Connection set to not permitted so disconnecting from {0}", m_connection.DisplayName);
                    m_reconnectAttempts = 0;
                    m_connection.Disconnect();
                }
            }

            /// <summary>
            /// Both address properties are null when the DSP sent an empty string.
            /// </summary>
            public class DisconnectingForNewConnectionEventArgs : EventArgs
            {
                public DisconnectingForNewConnectionReason DisconnectReason { get; internal set; }
                public string DisconnectTriggerDspIpAddress { get; internal set; }
                public string NewConnectionAudioServerIpAddress { get; internal set; }
            }

            /// <summary>
            /// The message handler maps any number outside these three values to Unknown, and each
            /// Description attribute supplies the trace text returned by ToDescription.
            /// </summary>
            public enum DisconnectingForNewConnectionReason
            {
                [Description("Unknown")]
                Unknown = 0,
                [Description("Mismatched Session ID")]
                MismatchedSessionId = 1,
                [Description("Replaced Connection")]
                ReplacedConnection = 2,
            }
        }
    }
}
