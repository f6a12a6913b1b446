/*
 * Keeps one DSP connection up on a background thread. The loop repeatedly reads this rank's
 * addresses from the owning GroupToken, opens the connection and handshakes to learn the software
 * version, hardware variant and sound-card details. It then checks the variant against the current
 * console model. An accepted DSP either gets a software download followed by a reconnect, or the
 * owner's full settings followed by monitoring. While connected, the loop rechecks model
 * compatibility about once a second and sends a keep-alive; when the link drops, it clears
 * per-connection state and tells the owner through OnDspDisconnected.
 */
namespace AudioEngine
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkTypes.Redundancy;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.ConsoleHardwareConfiguration;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.UtilsLib;

    public partial class GroupToken
    {
        #region Class-DspManagement
        public class MenuItemDesigner
        {
            #region fields
            /// <summary>
            /// The two reply IDs that Handshake accepts. The two replies lay out their fields
            /// differently, so the ID selects the parse order.
            /// </summary>
            private const int HandshakeReplyId = 11223344;
            private const int HandshakeReplyV2Id = 11223345;
            /// <summary>
            /// Unlike the shared GroupToken.TraceSource, this source is per manager; its name
            /// carries the redundancy rank, so main and backup log separately.
            /// </summary>
            public readonly SeverityTraceSource TraceSource;
            private readonly GroupToken _redundantDspSource;
            private readonly EditorConverter _connection;
            /// <summary>
            /// to prevent spamming of connection attempts
            /// </summary>
            private int _dspConnectionAttemptsSoFar;
            /// <summary>
            /// Set by OnSoftwareUpdateResult however the update ends, and waited on by
            /// ConnectionLoop after it starts a download. Being auto-reset, each wait consumes one
            /// signal; a signal set while no one waits stays set and releases the next wait at
            /// once.
            /// </summary>
            private readonly System.Threading.AutoResetEvent updateResult = new System.Threading.AutoResetEvent(false);
            #endregion

            #region initialisation
            /// <summary>
            /// Wires the connection's ExitIcon to this manager's trace source, passes 24 and
            /// OnSoftwareUpdateResult to ExtractQueue, and builds the updater and redundancy
            /// helpers. No thread is started here, so StartConnectionThread must be called
            /// afterwards for the connection to come up.
            /// </summary>
            public MenuItemDesigner(GroupToken redundantDspSource, EditorConverter redundantRemoteProcedure, string dspSoftwareLocation, Dictionary<DspHardwareVariant, string> dspSoftwareFiles)
            {
                this._redundantDspSource = redundantDspSource;
                this._connection = redundantRemoteProcedure;
                this.TraceSource = new SeverityTraceSource("AudioEngineConnectionManager" + redundantRemoteProcedure.DspRedundancyRank, SourceLevels.Information, true, false);
                this._connection.ExitIcon = this.TraceSource;

                // Stays Unknown until a handshake is accepted, and returns to Unknown in
                // OnDisconnected, so it only ever holds Unknown or a variant that passed the model
                // check.
                this.ConnectedDspHardwareVariant = DspHardwareVariant.Unknown;

                this.DspSoftwareUpdater = new ToolboxTable(this._connection, dspSoftwareLocation, dspSoftwareFiles);
                this._connection.ExtractQueue(24, this.OnSoftwareUpdateResult);

                if (Options.Options.Has020SoundCard)
                {
                    // Only one sound card type is set up; with neither option the updater stays
                    // null, and the connection loop and OnDisconnected skip it.
                    this.DspSoundCardFirmwareUpdater = new MemoryEventArgs(this._connection.DspRedundancyRank.ToString(), this._connection.DisplayName);
                }
                else if (Options.Options.Has120SoundCard)
                {
                    this.DspSoundCardFirmwareUpdater = new ConnectionSerializer(this._connection.DspRedundancyRank.ToString(), this._connection.DisplayName);
                }

                // Kept in a property because StartMonitoring and GroupToken.EnableSends both act
                // on it.
                this.DspRedundancyControl = new ImageEventArgs(this._connection);
                new NetworkType(this._connection);
            }
            #endregion

            #region Properties
            internal ToolboxTable DspSoftwareUpdater { get; private set; }
            internal ContextService DspSoundCardFirmwareUpdater { get; private set; }
            internal ImageEventArgs DspRedundancyControl { get; private set; }
            internal DspHardwareVariant ConnectedDspHardwareVariant { get; private set; }
            internal String DspSoftwareBuildDate { get; private set; }
            #endregion

            #region external events
            public event EventHandler StatusChanged;
            private void OnStatusChanged()
            {
                // The delegate is copied before the null test, so a handler removed on another
                // thread between the test and the call cannot lead to a call through null. The
                // event is raised on the connection thread.
                var handler = this.StatusChanged;
                if (handler != null)
                {
                    handler(this, EventArgs.Empty);
                }
            }
            #endregion
            public string DspSoftwareVersion
            {
                // Taken from DspSoftwareUpdater, which ConnectionLoop gives the handshake's
                // version string through SortForm after each accepted handshake.
                get { return this.DspSoftwareUpdater.DisconnectDialog(); }
            }
            public bool IsConnected
            {
                get
                {
                    // Reads the connection's RegisterSymbol flag directly, so the result is the
                    // connection's state at the moment of the call, which can differ from the
                    // state ConnectionLoop last acted on.
                    return this._connection.RegisterSymbol;
                }
            }

            public EditorConverter Connection
            {
                get
                {
                    return this._connection;
                }
            }

            /// <summary>
            /// Starts the background thread that keeps this DSP connected.
            /// </summary>
            public void StartConnectionThread()
            {
                // A background thread does not keep the process alive at exit. The loop ends when
                // ApplicationIsShuttingDown becomes true, or when an exception is rethrown.
                var realDspConnectionThread = new Thread(this.ConnectionLoop);
                realDspConnectionThread.IsBackground = true;
                realDspConnectionThread.Name = this._connection.DisplayName + "DSP Driver Reconnection Thread";
                Utils.StoreEventArgsStubLoader.QuoteOptions(realDspConnectionThread);
                realDspConnectionThread.Start();
            }
            private void ConnectionLoop()
            {
                Utils.StoreEventArgsStubLoader.QuoteOptions();

                // isFirstMessage records that the first successful open of the current run has
                // already been handled, so the first outcome of a run is always logged and later
                // ones only when QuoteOptions allows. idling is true from a completed setup until
                // the first pass that finds the link down, which then calls OnDisconnected once.
                bool isFirstMessage = false;
                bool idling = false; // connected and ready to go.
                string logPrefix = this._connection.DisplayName;
                var redundancyRank = this._connection.DspRedundancyRank;

                // Each pass either watches a live link or makes one connect attempt. Sleeps of 1,
                // 5 or 6 seconds pace the passes, and a keep-alive closes any pass that ends with
                // the link up.
                while (!Utils.NodeDictionaryStubLoader.ApplicationIsShuttingDown)
                {
                    try
                    {
                        if (this._connection.RegisterSymbol)
                        {
                            Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                            // The console model can change while a DSP is connected. An
                            // incompatible variant forces a disconnect, so a later pass goes
                            // through the full reconnect and handshake path again.
                            if (!ConsoleDspContracts.ModelIsCompatibleWithDsp(currentModel, this.ConnectedDspHardwareVariant))
                            {
                                this.TraceSource.TraceEvent(TraceEventType.Critical, 0, "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from {2} DSP.", currentModel, Utils.PackageSiteStubLoader.ConnectWindow(this.ConnectedDspHardwareVariant), logPrefix);
                                this._connection.CopyNetwork(); // We've already failed... don't bother waiting for a timeout
                            }

                            Thread.Sleep(1000);
                        }
                        else
                        {
                            // OnDisconnected runs once per drop, because idling is cleared here
                            // and set again only after a full setup completes.
                            if (idling)
                            {
                                this.OnDisconnected();
                                idling = false;
                            }

                            // Counts attempts since the last success. The count is passed to
                            // OpenActivator and to the QuoteOptions logging gate, and it goes back
                            // to 0 after a completed setup, after ResetConnection, or when no
                            // address is configured.
                            this._dspConnectionAttemptsSoFar++;
                            string primaryAddress;
                            string secondaryAddress;
                            this._redundantDspSource.GetIpAddresses(redundancyRank, out primaryAddress, out secondaryAddress);

                            // With both addresses empty, nothing is opened and the counter stays
                            // at 0, so the pass falls through to the 5 second sleep and logs
                            // nothing until an address is set.
                            if ((string.IsNullOrEmpty(primaryAddress)) && (string.IsNullOrEmpty(secondaryAddress)))
                            {
                                this._dspConnectionAttemptsSoFar = 0;
                            }
                            else
                            {
                                // The attempt line is written only when QuoteOptions returns false
                                // for the current count.
                                if (!Utils.OptionsTypeStubLoader.QuoteOptions(this._dspConnectionAttemptsSoFar))
                                {
                                    this.TraceSource.TraceEvent(TraceEventType.Information, 0, "Attempt {0} to connect to {1} dsp engine {2}, {3}", this._dspConnectionAttemptsSoFar, logPrefix, primaryAddress, secondaryAddress);
                                }

                                // Both network ranks are passed every time, and either one can be
                                // an empty string.
                                this._connection.OpenActivator(new Dictionary<NetworkRank, string> { { NetworkRank.Primary, primaryAddress }, { NetworkRank.Secondary, secondaryAddress } }, this._dspConnectionAttemptsSoFar);
                            }

                            // The flag is read again because OpenActivator may have completed the
                            // connection during this pass.
                            if (!this._connection.RegisterSymbol)
                            {
                                // Clearing isFirstMessage here arms unconditional logging for the
                                // next successful open.
                                isFirstMessage = false;
                                Thread.Sleep(5000);
                            }
                            else
                            {
                                // firstConnectionAckMessage is true only for the first successful
                                // open since the last failed open or the last completed setup.
                                // After a failed handshake the link is dropped but isFirstMessage
                                // stays true, so the retry's messages again depend on
                                // QuoteOptions.
                                bool firstConnectionAckMessage = false;
                                if (!isFirstMessage)
                                {
                                    firstConnectionAckMessage = true;
                                    isFirstMessage = true;
                                }

                                if (firstConnectionAckMessage || !Utils.OptionsTypeStubLoader.QuoteOptions(this._dspConnectionAttemptsSoFar))
                                {
                                    this.TraceSource.TraceEvent(TraceEventType.Information, 0, "Connect to {0} dsp engine ok (on attempt {1}).", logPrefix, this._dspConnectionAttemptsSoFar);
                                }

                                string dspSoftwareVersionString = "";
                                string dspSoftwareBuildDate = "";
                                uint soundCardFirmwareVersion = 0, soundCardHardwareRevision = 0;
                                int dspHardwareVariantAsInt = 0;
                                int protocol = 0;

                                // Cleared to 0 before the handshake, so the request goes out with
                                // 0 whatever an earlier connection had set. It is raised only once
                                // a reply is accepted.
                                this._connection.ProtocolVersionToSend = 0;
                                bool? handshakeCompleted = this.Handshake(ref dspSoftwareVersionString, ref dspSoftwareBuildDate, ref soundCardFirmwareVersion, ref soundCardHardwareRevision, ref dspHardwareVariantAsInt, ref protocol);

                                // A null result (no reply) retries after 1 second and a false
                                // result (reply not understood) after 5 seconds; both disconnect
                                // first.
                                if (!handshakeCompleted.HasValue)
                                {
                                    if (firstConnectionAckMessage || !Utils.OptionsTypeStubLoader.QuoteOptions(this._dspConnectionAttemptsSoFar))
                                    {
                                        this.TraceSource.TraceEvent(TraceEventType.Critical, 0, "Handshaking failed with no response. Disconnecting from {0} DSP.", logPrefix);
                                    }

                                    this._connection.CopyNetwork();
                                    Thread.Sleep(1000); // we might just be trying to connect too soon after a DSP reboot; give it another chance
                                    continue;
                                }
                                else if (!handshakeCompleted.Value)
                                {
                                    if (firstConnectionAckMessage || !Utils.OptionsTypeStubLoader.QuoteOptions(this._dspConnectionAttemptsSoFar))
                                    {
                                        this.TraceSource.TraceEvent(TraceEventType.Critical, 0, "Handshaking failed. Disconnecting from {0} DSP.", logPrefix);
                                    }

                                    this._connection.CopyNetwork();
                                    Thread.Sleep(5000);
                                    continue;
                                }

                                // Math.Max limits negative values to -1. For example, a reply
                                // protocol of 3 is kept, -7 becomes -1, and a reply without the
                                // optional field leaves 0.
                                this._connection.ProtocolVersionToSend = Math.Max(protocol, -1);

                                bool connectionToConsoleFailed = false;

                                // The raw integer is tested with Enum.IsDefined before any cast,
                                // because casting to the enum would accept any integer.
                                if (!Enum.IsDefined(typeof(DspHardwareVariant), dspHardwareVariantAsInt))
                                {
                                    if (firstConnectionAckMessage || !Utils.OptionsTypeStubLoader.QuoteOptions(this._dspConnectionAttemptsSoFar))
                                    {
                                        this.TraceSource.TraceEvent(TraceEventType.Critical, 0, "Unknown DSP hardware variant number '{0}'. Disconnecting from DSP.", dspHardwareVariantAsInt);
                                    }

                                    connectionToConsoleFailed = true;
                                }
                                else
                                {
                                    Model currentModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
                                    if (!ConsoleDspContracts.ModelIsCompatibleWithDsp(currentModel, (DspHardwareVariant)dspHardwareVariantAsInt))
                                    {
                                        if (firstConnectionAckMessage || !Utils.OptionsTypeStubLoader.QuoteOptions(this._dspConnectionAttemptsSoFar))
                                        {
                                            this.TraceSource.TraceEvent(TraceEventType.Critical, 0, "Current model '{0}' incompatible with DSP hardware variant '{1}'. Disconnecting from {2} DSP.", currentModel, Utils.PackageSiteStubLoader.ConnectWindow((DspHardwareVariant)dspHardwareVariantAsInt), logPrefix);
                                        }

                                        connectionToConsoleFailed = true;
                                    }
                                }

                                if (connectionToConsoleFailed)
                                {
                                    this._connection.CopyNetwork(); // We've already failed... don't bother waiting for a timeout
                                    Thread.Sleep(5000);
                                    continue;
                                }

                                // The variant is stored only after both checks pass, so a rejected
                                // variant never reaches the updaters or the periodic model check.
                                this.ConnectedDspHardwareVariant = (DspHardwareVariant)dspHardwareVariantAsInt;
                                this.DspSoftwareUpdater.SortForm(dspSoftwareVersionString, this.ConnectedDspHardwareVariant);
                                this.DspSoftwareBuildDate = dspSoftwareBuildDate;
                                // Skipped when no sound card updater was created.
                                if (this.DspSoundCardFirmwareUpdater != null)
                                {
                                    this.DspSoundCardFirmwareUpdater.ResolveDockingPane(soundCardFirmwareVersion, soundCardHardwareRevision);
                                }

                                // Logged unconditionally, once per completed handshake.
                                this.TraceSource.TraceEvent(
                                    TraceEventType.Information,
                                    0,
                                    "{0} Handshaking completed with dspSwVer '{1}', dspHwVariant '{2}', soundCardFwVer '{3}', soundCardHwRev '{4}', sending protocol '{5}'",
                                    logPrefix,
                                    dspSoftwareVersionString,
                                    Utils.PackageSiteStubLoader.ConnectWindow(this.ConnectedDspHardwareVariant),
                                    soundCardHardwareRevision,
                                    soundCardFirmwareVersion,
                                    this._connection.ProtocolVersionToSend);

                                // Resetting here starts a fresh run for the next drop: the attempt
                                // counter is 0, first-message logging is armed, and idling is true
                                // so the drop triggers OnDisconnected.
                                this._dspConnectionAttemptsSoFar = 0;
                                isFirstMessage = false;
                                idling = true;

                                // When QuoteSymbol returns false for this variant and
                                // ProcessUtil.DownloadDspCode is set, a download starts instead of
                                // the settings send. The loop waits on updateResult, reboots if
                                // the wait times out, pauses, then disconnects so that the new
                                // software is handshaken afresh. Because idling is already true,
                                // the next pass still calls OnDisconnected.
                                if (!this.DspSoftwareUpdater.QuoteSymbol(this.ConnectedDspHardwareVariant) && ProcessUtil.DownloadDspCode)
                                {
                                    this.DspSoftwareUpdater.DisposeDirectory(this.ConnectedDspHardwareVariant);
                                    if (!this.updateResult.WaitOne(new TimeSpan(0, 1, 30)))    // Wait for up to 90s for the software to update
                                    {
                                        GroupToken.TraceSource.TraceEvent(TraceEventType.Warning, 0, "Timed out waiting for dsp software update result; could be older code that does not report back?");
                                        GroupToken.RebootDsp(this._connection);
                                    }

                                    // Give plenty of time to boot up
                                    Thread.Sleep(6000);

                                    this._connection.CopyNetwork(); // Disconnect and start again
                                    continue;
                                }

                                // Setup order: StatusChanged, DetachAction, the time message, the
                                // MenuLayout call, all settings, monitoring start, and finally the
                                // completion message, which is sent after every setting.
                                this.OnStatusChanged();
                                this._connection.DetachAction();

                                GroupToken.SetDspTime(this._connection);

                                MenuLayout.JoinAspect(logPrefix, MenuLayout.DetachBookmark(this._connection));
                                GroupToken.TraceSource.TraceEvent(TraceEventType.Information, 0, "Sending coeffs to dsp engine...");
                                Stopwatch timer = new Stopwatch();
                                timer.Start();

                                // SendAllSettings runs on this thread, so keep-alives and the
                                // compatibility check wait until it returns. The elapsed time is
                                // logged in seconds, e.g. 2500 ms is logged as 2.5.
                                this._redundantDspSource.SendAllSettings(this._connection);
                                this.StartMonitoring();
                                GroupToken.SendSettingsComplete(this._connection);
                                timer.Stop();
                                GroupToken.TraceSource.TraceEvent(TraceEventType.Information, 0, "Sending coeffs to {0} dsp engine completed in {1} seconds", logPrefix, timer.Elapsed.TotalMilliseconds / 1000.0);
                            }
                        }

                        // This keep-alive goes out at the end of every pass that ends with the
                        // link up, including the pass that has just finished setup.
                        if (this._connection.RegisterSymbol)
                        {
                            this._redundantDspSource.SendKeepAlive(this._connection);
                        }
                    }
                    catch (Exception exc)
                    {
                        GroupToken.TraceSource.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", exc.Message);
                        // When UnhandledExceptionsTerminateProcess is set, the exception leaves
                        // the thread and ends the loop. Otherwise the loop carries on after 5
                        // seconds.
                        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            throw;
                        }

                        Thread.Sleep(5000);
                    }
                } // while
            }

            /// <summary>
            /// Handles the reply registered in the constructor: it reads an int status and then a
            /// message string, in that order. A nonzero status is logged as a failure and zero
            /// reboots the DSP. Either way updateResult is set so that ConnectionLoop stops
            /// waiting.
            /// </summary>
            private void OnSoftwareUpdateResult(OptionsCollection response)
            {
                int cmd = response.RemoveResource();
                string responseMessage = response.CloneDevice();

                if (cmd != 0)
                {
                    GroupToken.TraceSource.TraceEvent(TraceEventType.Error, 0, "{0} DSP Update has failed: {1}", this._connection.DisplayName, responseMessage);
                }
                else
                {
                    GroupToken.RebootDsp(this._connection);
                }

                this.updateResult.Set();
            }
            /// <summary>
            /// Called only from ConnectionLoop when a link that had completed setup is found down.
            /// It calls SplitStore on the updater and CheckMenuItem on the sound card updater when
            /// there is one, then resets the variant and raises StatusChanged. Last, it hands over
            /// to the owner, which checks whether any DSP is still connected.
            /// </summary>
            private void OnDisconnected()
            {
                this.DspSoftwareUpdater.SplitStore();

                if (this.DspSoundCardFirmwareUpdater != null)
                {
                    this.DspSoundCardFirmwareUpdater.CheckMenuItem();
                }

                this.ConnectedDspHardwareVariant = DspHardwareVariant.Unknown; // so that no codes are sent to the DSP!
                this.OnStatusChanged();
                this._redundantDspSource.OnDspDisconnected(this);
            }

            /// <summary>
            /// Sends the handshake request to the DSP and reads its reply.
            /// </summary>
            /// <returns>null if there was no reply, otherwise whether the reply was understood</returns>
            internal bool? Handshake(ref string dspSoftwareVersionString, ref string dspSoftwareBuildDate, ref uint soundCardFirmwareVersion, ref uint soundCardHardwareRevision, ref int dspHardwareVariant, ref int protocolVersion)
            {
                // The request is made with ConfigQueue.UnregisterEditor(10, 128). It carries the
                // updater's LoadWindow result for the Live or Broadcast variant, or for Unknown
                // when neither option is set, followed by the ints 1 and -1.
                bool bHandshakeCompleted = false;

                ConfigQueue wazabiSend = ConfigQueue.UnregisterEditor(10, 128);
                wazabiSend.DisposeDirectory(this.DspSoftwareUpdater.LoadWindow(Options.Options.UsesLiveDsp ? DspHardwareVariant.Live : Options.Options.UsesBroadcastDsp ? DspHardwareVariant.Broadcast : DspHardwareVariant.Unknown));
                wazabiSend.DisconnectDialog(1);
                wazabiSend.DisconnectDialog(-1);

                OptionsCollection wazabiResponse = null;

                try
                {
                    // A null reply returns null at once; the finally block then has nothing to
                    // free.
                    wazabiResponse = this._connection.SelectAction(wazabiSend, true);
                    if (wazabiResponse == null)
                    {
                        // no response
                        return null;
                    }

                    int cmd = wazabiResponse.RemoveResource();
                    GroupToken.TraceSource.TraceEvent(TraceEventType.Information, 0, "Got handshake message with ID {0}", cmd);

                    // Reply layout with HandshakeReplyId: version string, one string that is read
                    // and discarded, build date, hardware revision, variant, and a firmware
                    // version only when PublishDockingPane is positive, else 0. Reply layout with
                    // HandshakeReplyV2Id: the same fields without the discarded string, and the
                    // firmware version is always read. The read order must match the reply
                    // exactly.
                    if (cmd == HandshakeReplyId)
                    {
                        dspSoftwareVersionString = wazabiResponse.CloneDevice();
                        wazabiResponse.CloneDevice();
                        dspSoftwareBuildDate = wazabiResponse.CloneDevice();
                        soundCardHardwareRevision = wazabiResponse.TestMethod();
                        dspHardwareVariant = wazabiResponse.RemoveResource();
                        soundCardFirmwareVersion = wazabiResponse.PublishDockingPane > 0 ? wazabiResponse.TestMethod() : 0;
                        bHandshakeCompleted = true;
                    }
                    else if (cmd == HandshakeReplyV2Id)
                    {
                        dspSoftwareVersionString = wazabiResponse.CloneDevice();
                        dspSoftwareBuildDate = wazabiResponse.CloneDevice();
                        soundCardHardwareRevision = wazabiResponse.TestMethod();
                        dspHardwareVariant = wazabiResponse.RemoveResource();
                        soundCardFirmwareVersion = wazabiResponse.TestMethod();
                        bHandshakeCompleted = true;
                    }
                    else
                    {
                        GroupToken.TraceSource.TraceEvent(TraceEventType.Error, 0, "Dsp engine version handshake message error: Unsupported Test key {0}", cmd);
                    }

                    // Optional trailing block: a length int, and then the protocol version if that
                    // length is at least 1, so a reply that ends early leaves the protocol at 0.
                    // The block is read even after an unknown ID, but the method then returns
                    // false and ConnectionLoop ignores the value.
                    int messageLength = 0;
                    if (wazabiResponse.PublishDockingPane > 0)
                    {
                        messageLength = wazabiResponse.RemoveResource();
                    }

                    protocolVersion = 0;
                    if (messageLength >= 1)
                    {
                        protocolVersion = wazabiResponse.RemoveResource();
                    }
                }
                finally
                {
                    if (wazabiResponse != null)
                    {
                        // always free the response regardless
                        OptionsCollection.SplitStub(wazabiResponse);
                    }
                }

                if (bHandshakeCompleted)
                {
                    GroupToken.TraceSource.TraceEvent(TraceEventType.Information, 0, "Handshake message params: {0} {1} {2} {3} {4} {5}", dspSoftwareVersionString, dspSoftwareBuildDate, soundCardFirmwareVersion, soundCardHardwareRevision, dspHardwareVariant, protocolVersion);
                }

                return bHandshakeCompleted;
            }
            /// <summary>
            /// Called only from ConnectionLoop, after SendAllSettings and before the completion
            /// message.
            /// </summary>
            private void StartMonitoring()
            {
                this.DspRedundancyControl.InsertPane();
                this._connection.MeterControl.QuoteOptions();
            }
            /// <summary>
            /// Called by GroupToken.SetIpAddress after an address change. Zeroing the counter makes
            /// the next attempt count from 1, and CopyNetwork drops the link, so ConnectionLoop
            /// reconnects using the new addresses.
            /// </summary>
            public void ResetConnection()
            {
                this._dspConnectionAttemptsSoFar = 0;
                this._connection.CopyNetwork();
            }
        }

        #endregion
    }
}
