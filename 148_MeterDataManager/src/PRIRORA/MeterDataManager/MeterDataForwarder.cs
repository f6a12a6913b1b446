/*
 * Receives meter data packets from several sources and sends each accepted packet over UDP to a
 * changing set of endpoints. The constructor creates one listener per configured source and
 * subscribes to the endpoint services manager: endpoint-set events reconcile the forwarders, and
 * service-state events switch which listeners are enabled. ProcessIncomingMeterData picks one of
 * the two DSP sources and lets the other take over after 200 ms of silence; all other sources
 * always pass. Forwarders are kept in a dictionary keyed by endpoint string, plus a list snapshot
 * rebuilt on each change, both guarded by forwardersLock. Terminal commands edit the endpoints,
 * show state and start threads that send generated packets.
 */
#region Using Directives

using MeterDataManager;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Net;
using System.Threading;

#endregion

namespace PRIRORA.MeterDataManager {
	public class MeterDataForwarder {
        #region Construction

        /// <summary>
        /// The order matters: the listeners must exist before UpdateListenersEnabled runs, because
        /// it only touches entries already in the dictionary. DspSecondary and DawControl are added
        /// only when their options are on, so address updates for those sources otherwise fail the
        /// lookup and are logged as errors.
        /// </summary>
        public MeterDataForwarder() {
            this.endpointServicesManager = Singleton<MeterDataEndpointServicesManager>.Instance;
            // The endpoints-changed event passes the new endpoint set to
            // SetNewForwardEndPointList, while the services-state event re-runs
            // UpdateListenersEnabled; the handler names do not match these roles.
            this.endpointServicesManager.MeterDataEndpointsChanged += new EventHandler<MeterDataEndpointsChangedEventArgs>(this.OnListenerChanged);
            this.endpointServicesManager.ServicesStateChanged += new EventHandler(this.OnEndpointListChanged);

            this.AddMeterSource(ForwardedMeterSource.MeterDataManager);
            this.AddMeterSource(ForwardedMeterSource.DspPrimary);
            if (Options.Options.SupportsRedundantNetworksForDsp) {
                this.AddMeterSource(ForwardedMeterSource.DspSecondary);
            }
            if (Options.Options.HasDawControl) {
                this.AddMeterSource(ForwardedMeterSource.DawControl);
            }
            this.UpdateListenersEnabled();
            this.RegisterCommands();
        }

        #endregion

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataForwarder", SourceLevels.Information);

        /// <summary>
        /// The endpoint set from the event may be null; SetNewForwardEndPointList treats null as
        /// empty and closes every forwarder.
        /// </summary>
        private void OnListenerChanged(object sender, MeterDataEndpointsChangedEventArgs e) {
            this.SetNewForwardEndPointList(e.MeterDataEndpoints);
        }

        private void OnEndpointListChanged(object sender, EventArgs e) {
            this.UpdateListenersEnabled();
        }

        /// <summary>
        /// Enable either the DSP/DAW meter sources or the meter data manager source, as configured.
        /// </summary>
        private void UpdateListenersEnabled() {
            // One group is enabled at a time: with the raw meter data service open, the DSP and
            // DAW listeners are on and the meter data manager listener is off, and the reverse
            // when it is closed. Sources that were never added are skipped by TryGetValue.
            bool useDirectSources = Singleton<MeterDataEndpointServicesManager>.Instance.IsRawMeterDataServiceOpen;

            MeterSourceListener dawListener;
            if (this.listeners.TryGetValue(ForwardedMeterSource.DawControl, out dawListener)) {
                dawListener.Enabled =
                    useDirectSources;
            }
            MeterSourceListener dspPrimaryListener;
            if (this.listeners.TryGetValue(ForwardedMeterSource.DspPrimary, out dspPrimaryListener)) {
                dspPrimaryListener.Enabled =
                    useDirectSources;
            }
            MeterSourceListener dspSecondaryListener;
            if (this.listeners.TryGetValue(ForwardedMeterSource.DspSecondary, out dspSecondaryListener)) {
                dspSecondaryListener.Enabled =
                    useDirectSources;
            }
            MeterSourceListener meterDataManagerListener;
            if (this.listeners.TryGetValue(ForwardedMeterSource.MeterDataManager, out meterDataManagerListener)) {
                meterDataManagerListener.Enabled =
                     !useDirectSources;
            }
        }

        /// <summary>
        /// Assigning through the indexer overwrites any listener already stored for the same source
        /// instead of throwing.
        /// </summary>
        internal void AddMeterSource(ForwardedMeterSource source) {
            lock (this.listeners) {
                this.listeners[source] = new MeterSourceListener(source, this);
            }
        }
        /// <summary>
        /// Text that doesn't parse, including null or an empty string, becomes IPAddress.None, so
        /// the listener is still updated. An unknown source is logged and ignored.
        /// </summary>
        public void SetNewMeterSourceIpAddress(ForwardedMeterSource forwardedMeterSource, string remoteSenderIpAddress) {
            MeterDataForwarder.
                trace.TraceEvent(TraceEventType.Information, 0, $"Attempting to set IP address of meter source {forwardedMeterSource} to {remoteSenderIpAddress}");

            MeterSourceListener metersrcFwdEntry;
            if (!this.listeners.TryGetValue(forwardedMeterSource, out metersrcFwdEntry)) {
                MeterDataForwarder.
                    trace.TraceEvent(TraceEventType.Error, 0, "SetNewMeterSourceIpAddress given unsupported meter source {0}.", forwardedMeterSource);
                return;
            }
            IPAddress ipAddress;
            if (!IPAddress.TryParse(remoteSenderIpAddress, out ipAddress)) {
                ipAddress = IPAddress.None;
            }
            metersrcFwdEntry.SetSenderIpAddress(ipAddress);
        }
        /// <summary>
        /// The log message calls ToString before the lookup, so a null address throws here instead
        /// of reaching the listener.
        /// </summary>
        public void SetNewMeterSourceIpAddress(ForwardedMeterSource forwardedMeterSource, IPAddress remoteSenderIpAddress) {
            MeterDataForwarder.
                trace.TraceEvent(TraceEventType.Information, 0, $"Attempting to set IP address of meter source {forwardedMeterSource} to {remoteSenderIpAddress.ToString()}");

            MeterSourceListener listener;
            if (!this.listeners.TryGetValue(forwardedMeterSource, out listener)) {
                MeterDataForwarder.
                    trace.TraceEvent(TraceEventType.Error, 0, "SetNewMeterSourceIpAddress given unsupported meter source {0}.", forwardedMeterSource);
                return;
            }
            listener.SetSenderIpAddress(remoteSenderIpAddress);
        }
        /// <summary>
        /// Reconciles the current forwarders against the new set. Example: current {a:1, b:2} and
        /// new {b:2, c:3} adds c:3, closes and removes a:1, and keeps the existing b:2 forwarder.
        /// Keys are compared as exact strings, so "h:1" and "h:01" are different endpoints. The
        /// nested locks in Add/RemoveForwardEndpoint re-enter the same monitor, so they don't
        /// block.
        /// </summary>
        public void SetNewForwardEndPointList(HashSet<string> newEndPoints) {
            MeterDataForwarder.
                trace.TraceEvent(TraceEventType.Information, 0, "MeterDataForwarder.SetNewForwardEndpointList called with EndPoint(s): {0}.", newEndPoints != null ? newEndPoints.AsString() : "null");

            HashSet<string> endPoints = newEndPoints ?? new HashSet<string>();
            lock (this.forwardersLock) {
                try {
                    // The keys are copied before any change, so removing entries later doesn't
                    // alter a collection that is being enumerated.
                    HashSet<string> removedEndPoints = this.forwarders.Keys.ToHashSet();
                    foreach (string endpoint in endPoints) {
                        this.AddForwardEndpoint(endpoint);
                    }
                    foreach (string endpoint in removedEndPoints) {
                        if (!endPoints.Contains(endpoint)) {
                            this.RemoveForwardEndpoint(endpoint);
                        }
                    }

                } catch (Exception exception) {
                    MeterDataForwarder.
                        trace.TraceEvent(TraceEventType.Error, 0, "Exception when adding new endpoint list: {0}", exception);
                }
            }
        }
        /// <summary>
        /// Splits at the last colon, so the address part may itself contain colons: "fe80::1:5000"
        /// gives "fe80::1" and 5000. A missing colon, an empty or non-numeric port, or a port
        /// beyond Int32 returns false with port -1. Any value that fits in Int32 counts as valid,
        /// including negatives. The endpoint must not be null.
        /// </summary>
        private bool TryParseEndpoint(string endpoint, out string address, out int port) {
            bool invalid = false;
            int colonIndex = endpoint.LastIndexOf(':');
            if (colonIndex == -1) {
                address = string.Empty;
                port = -1;
                invalid = true;
            }
            else {
                address = endpoint.Substring(0, colonIndex);
                try {
                    port = Convert.ToInt32(endpoint.Substring(colonIndex + 1));
                }
                catch (Exception) {
                    port = -1;
                    invalid = true;
                }
            }
            return !invalid;
        }

        /// <summary>
        /// Allow a new destination.
        /// </summary>
        private void AddForwardEndpoint(string endpoint) {
            string address;
            int port;
            // Parsing happens before the lock, so a malformed string is rejected without touching
            // the forwarders.
            if (!this.TryParseEndpoint(endpoint, out address, out port)) {
                MeterDataForwarder.
                    trace.TraceEvent(TraceEventType.Error, 0, "Cannot add endpoint \"{0}\" as it's not a valid endpoint string.", endpoint);
                return;
            }
            lock (this.forwardersLock) {
                try {
                    // An endpoint already present is left as it is, which is what lets
                    // SetNewForwardEndPointList keep surviving forwarders.
                    if (!this.forwarders.ContainsKey(endpoint)) {
                        this.forwarders.Add(endpoint, new UdpForwarder(address, port));
                        // A new list is built rather than editing the old one, so the list always
                        // matches the dictionary's values after each change.
                        this.forwarderList = this.forwarders.Values.ToList();
                    }
                }
                catch (Exception exception) {
                    MeterDataForwarder.
                        trace.TraceEvent(TraceEventType.Error, 0, "Cannot add endpoint \"{0}\" (address \"{1}\", port {2}), exception '{3}'", endpoint, address, port, exception);
                }
            }
        }

        /// <summary>
        /// Remove an existing destination.
        /// </summary>
        private void RemoveForwardEndpoint(string endpoint) {
            lock (this.forwardersLock) {
                try {
                    if (this.forwarders.ContainsKey(endpoint)) {
                        // Dispose of existing forwarder as no longer wanted
                        this.forwarders[endpoint].Close();
                        this.forwarders.Remove(endpoint);
                        this.forwarderList = this.forwarders.Values.ToList();
                    }
                }
                catch (Exception exception) {
                    MeterDataForwarder.
                        trace.TraceEvent(TraceEventType.Error, 0, "Cannot remove EndPoint \"{0}\", exception '{1}'", endpoint, exception);
                }
            }
        }
        /// <summary>
        /// Clear all destinations.
        /// </summary>
        private void ClearAllForwardAddresses() {
            MeterDataForwarder.
                trace.TraceEvent(TraceEventType.Verbose, 0, "ClearAllForwardAddresses called");

            lock (this.forwardersLock) {
                try {
                    // If one Close throws, the loop stops and the dictionary isn't cleared, so the
                    // remaining forwarders stay registered.
                    foreach (KeyValuePair<string, UdpForwarder> kvp in this.forwarders) {
                        kvp.Value.Close();
                    }
                    this.forwarders.Clear();
                    this.forwarderList = this.forwarders.Values.ToList();
                }
                catch (Exception exception) {
                    MeterDataForwarder.
                        trace.TraceEvent(TraceEventType.Error, 0, "Exception when clearing forwarders: {0}", exception);
                }
            }
        }
        /// <summary>
        /// Used when forwarding meter data that is received by the meter data distributor.
        /// </summary>
        /// <param name="recData">Meter data.</param>
        public void ProcessIncomingMeterData(ForwardedMeterSource forwardedMeterSource, byte[] recData) {
            // Worked case: DspPrimary is active and last forwarded at tick 1000. A DspSecondary
            // packet at 1150 gives elapsed 150 and is dropped. One at 1250 gives 250, more than
            // 200, so DspSecondary becomes active and is forwarded. Primary packets are then
            // dropped until Secondary is silent for 200 ms. Non-DSP sources always pass.
            int tickCount = Environment.TickCount;
            bool forward = false;
            bool isDspSource = forwardedMeterSource == ForwardedMeterSource.DspPrimary || forwardedMeterSource == ForwardedMeterSource.DspSecondary;
            if (isDspSource) {
                if (forwardedMeterSource == this.activeDspMeterSource) {
                    // Selected meter source sent a meter data message
                    forward = true;
                }
                else {
                    // Non-selected meter source sent a meter data message
                    int elapsed = tickCount - this.lastDspMeterDataTickCount;
                    // A negative difference, for example after Environment.TickCount wraps to
                    // negative values, also forces the switch.
                    if (elapsed > DspMeterSourceTimeoutMs || elapsed < 0) {
                        // Selected meter source hasn't sent us any data for 200ms
                        forward = true;
                        this.activeDspMeterSource = forwardedMeterSource;
                    }
                }
            }
            else {
                forward = true;
            }

            if (forward) {
                lock (this.forwardersLock) {
                    // The counter counts forwarded packets only, not dropped DSP packets.
                    this.receivePacketIndex++;
                    // The same byte array goes to every forwarder in the current snapshot.
                    this.forwarderList.ForEach(forwarder => forwarder.Send(recData));
                }
                if (isDspSource) {
                    this.lastDspMeterDataTickCount = tickCount; // Only count refresh of timer if DSP meter source (so won't be emulating refresh)
                }
            }
        }

        /// <summary>
        /// Builds one command level whose entries call the private handlers below and adds it to
        /// the shared Interp. ADD and REM take one mandatory Endpoint argument in the host:port
        /// form that TryParseEndpoint accepts.
        /// </summary>
        private void RegisterCommands() {
            CmdLevel cmdLevel = new CmdLevel("FORWarder", "Data forwarder diagnostics");

            cmdLevel.AddCmd(new Cmd("ADD", "Add UDP endpoint to send list", this.AddEndpointCmd,
                new MandatoryArgument("Endpoint", "UDP EndPoint")));
            cmdLevel.AddCmd(new Cmd("REM", "Remove UDP endpoint from send list", this.RemoveEndpointCmd,
                new MandatoryArgument("Endpoint", "UDP EndPoint")));
            cmdLevel.AddCmd(new Cmd("CLR", "Clear all UDP endpoints from list", this.ClearEndpointsCmd));
            cmdLevel.AddCmd(new Cmd("FOrwarders", "Show UDP forwarders", this.ShowForwardersCmd));
            cmdLevel.AddCmd(new Cmd("SOCK", "Show UDP forwarders' socket states", this.ShowSocketStatesCmd));
            cmdLevel.AddCmd(new Cmd("SENDER", "Show IP Address(es) of sender whose meter data is being forwarded", this.ShowSendersCmd));
            cmdLevel.AddCmd(new Cmd("TEST", "Send some test packets", this.SendTestPacketsCmd));
            cmdLevel.AddCmd(new Cmd("RECIDX", "Show the current receive packet index", this.ShowReceivePacketIndexCmd));

            cmdLevel.AddCmd(new Cmd("FAKEDSP", "Generate fake DSP meter values (toggle)", this.ToggleFakeDspCmd));
            cmdLevel.AddCmd(new Cmd("FAKEDSPOVerLoad", "Overload the generated fake DSP meter values (toggle)", this.ToggleFakeDspOverloadCmd));
            cmdLevel.AddCmd(new Cmd("FAKEDAW", "Generate fake Daw meter values (toggle)", this.ToggleFakeDawCmd));
            cmdLevel.AddCmd(new Cmd("FAKEDAWOVerLoad", "Overload the generated fake Daw meter values (toggle)", this.ToggleFakeDawOverloadCmd));
            cmdLevel.AddCmd(new Cmd("Show", "Show all information about the MeterDataForwarder on the terminal.", this.ShowAllCmd));
            Singleton<Interp>.Instance.AddCmd(cmdLevel);
        }

        private void ShowAllCmd() {
            Console.WriteLine("Meter data forwarder:");
            this.Show("  ");
        }

        /// <summary>
        /// ADD goes straight to AddForwardEndpoint, outside the set supplied by the endpoint
        /// services manager. The next SetNewForwardEndPointList call removes it if the new set
        /// doesn't list it.
        /// </summary>
        private void AddEndpointCmd(UserArgumentValues args) {
            if (args.GetValueForArgument("Endpoint", out string address)) {
                this.AddForwardEndpoint(address);
            }
        }

        private void RemoveEndpointCmd(UserArgumentValues args) {
            if (args.GetValueForArgument("Endpoint", out string text)) {
                this.RemoveForwardEndpoint(text);
            }
        }

        private void ClearEndpointsCmd() {
            // Endpoints cleared here are re-added by the next endpoint-set event that lists them.
            this.ClearAllForwardAddresses();
        }

        private void ShowForwardersCmd() {
            lock (this.forwardersLock) {
                Console.WriteLine("EndPoints={0}",
                    this.forwarders.Count);
                foreach (string key in this.forwarders.Keys) {
                    Console.WriteLine("Forwarder: \"{0}\"",
                        key);
                }
            }
        }

        private void ShowSocketStatesCmd() {
            lock (this.forwardersLock) {
                foreach (var kvp in this.forwarders) {
                    Console.WriteLine($"Forwarder: \"{kvp.Key}\": ");
                    kvp.Value.ShowSocketState();
                }
            }
        }

        private void ShowSendersCmd() {
            Console.WriteLine("Configured to listen to incoming meter data from:");
            foreach (KeyValuePair<ForwardedMeterSource, MeterSourceListener> metersrcFwdEntry in this.listeners) {
                // Each DSP source is labelled "in use" or "fallback" according to
                // activeDspMeterSource; every other source is the "only source".
                Console.WriteLine("  {0}: \"{1}\" ({2})", metersrcFwdEntry.Key, metersrcFwdEntry.Value.SenderIpAddress == null ? "NULL!" : metersrcFwdEntry.Value.SenderIpAddress.ToString(), metersrcFwdEntry.Key == ForwardedMeterSource.DspPrimary || metersrcFwdEntry.Key == ForwardedMeterSource.DspSecondary ? (metersrcFwdEntry.Key == this.activeDspMeterSource ? "in use" : "fallback") : "only source");
            }
        }

        private void SendTestPacketsCmd() {
            Console.WriteLine("Sending a 4 byte packet of zeros...");
            // BitConverter.GetBytes(0) yields four zero bytes. The packet skips
            // ProcessIncomingMeterData, so receivePacketIndex doesn't change.
            byte[] packet = BitConverter.GetBytes(0);
            lock (this.forwardersLock) {
                this.forwarderList.ForEach(forwarder => forwarder.Send(packet));
            }
        }

        private void ToggleFakeDspCmd() {
            // The running flag is set before the generator thread starts, so a second toggle
            // stops that thread rather than starting another.
            if (!this.fakeDspRunning) {
                Thread thread = new Thread(this.GenerateFakeDspMeterValues) { Name = "Fake DSP Meter Values", IsBackground = true };
                ThreadManager.Add(thread);
                this.fakeDspRunning = true;
                thread.Start();
                return;
            }
            // The generator thread checks the flag once per loop, so it stops after its current
            // packet or sleep.
            this.fakeDspRunning = false;
        }

        private void ToggleFakeDspOverloadCmd() {
            this.fakeDspOverload = !this.fakeDspOverload;
        }

        private void ToggleFakeDawCmd() {
            // Same start/stop toggle as the fake DSP command, using the DAW flag and thread.
            if (!this.fakeDawRunning) {
                Thread thread = new Thread(this.GenerateFakeDawMeterValues) { Name = "Fake DAW Meter Values", IsBackground = true };
                ThreadManager.Add(thread);
                this.fakeDawRunning = true;
                thread.Start();
                return;
            }
            this.fakeDawRunning = false;
        }

        private void ToggleFakeDawOverloadCmd() {
            this.fakeDawOverload = !this.fakeDawOverload;
        }

        /// <summary>
        /// Builds 1300-byte packets: a 20-byte header of five Int32 values (type 2, index, 0, 0,
        /// 319), then 320 triples from offset 20 to 979 holding x and y in 0..11 (the upper bound
        /// of Next is exclusive) and an overload byte. The remaining bytes stay zero. 319 is the
        /// triple count minus one.
        /// </summary>
        private void GenerateFakeDawMeterValues() {
            ThreadManager.Add((string)null);
            Random random = new Random();
            int packetType = 2;
            int packetIndex = 0;
            while (this.fakeDawRunning) {
                byte[] packet = new byte[1300];
                Buffer.BlockCopy(BitConverter.GetBytes(packetType), 0, packet, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(packetIndex), 0, packet, 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, packet, 8, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, packet, 12, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(319), 0, packet, 16, 4);
                for (int i = 0; i < 320; i++) {
                    byte x = (byte)random.Next(0, 12);
                    byte y = (byte)random.Next(0, 12);
                    byte b = 0;
                    if (this.fakeDawOverload) {
                        b = 1;
                    }
                    Buffer.BlockCopy(new byte[] { x, y, b }, 0, packet, i * 3 + 20, 3);
                }
                lock (this.forwardersLock) {
                    this.forwarderList.ForEach(forwarder => forwarder.Send(packet));
                }
                packetIndex++;
                // The limit of 1 resets the index after every packet, so each packet carries index
                // 0 and is followed by a 40 ms sleep, about 25 packets per second.
                if (packetIndex >= 1) {
                    packetIndex = 0;
                    Thread.Sleep(40);
                }
            }
        }

        /// <summary>
        /// Builds 2020-byte packets: a 20-byte header (type 0, index, 0, 0, 499) and then 500
        /// floats of 4 bytes, 2000 bytes, which fill the buffer exactly. Values lie in [0, 1), or
        /// in [0.25, 1.25) while overload is on. 499 is the value count minus one.
        /// </summary>
        private void GenerateFakeDspMeterValues() {
            ThreadManager.Add((string)null);
            Random random = new Random();
            int packetType = 0;
            int packetIndex = 0;
            while (this.fakeDspRunning) {
                byte[] packet = new byte[2020];
                Buffer.BlockCopy(BitConverter.GetBytes(packetType), 0, packet, 0, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(packetIndex), 0, packet, 4, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, packet, 8, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(0), 0, packet, 12, 4);
                Buffer.BlockCopy(BitConverter.GetBytes(5 * 100 - 1), 0, packet, 16, 4);
                for (int i = 0; i < 5 * 100; i++) {
                    float value = (float)random.NextDouble();
                    if (this.fakeDspOverload) {
                        value += 0.25f;
                    }
                    Buffer.BlockCopy(BitConverter.GetBytes(value), 0, packet, i * 4 + 20, 4);
                }
                lock (this.forwardersLock) {
                    this.forwarderList.ForEach(forwarder => forwarder.Send(packet));
                }
                packetIndex++;
                // Indexes 0 to 23 are sent back to back, then the thread sleeps 40 ms, giving
                // bursts of 24 packets.
                if (packetIndex >= 24) {
                    packetIndex = 0;
                    Thread.Sleep(40);
                }
            }
        }

        private void ShowReceivePacketIndexCmd() {
            Console.WriteLine("Receive packet index: {0}",
                this.receivePacketIndex);
        }

        private void Show(string indent) {
            Console.WriteLine($"{indent}Received packet index (increments with each packet received): {this.receivePacketIndex}");

            Console.WriteLine(indent + "Forwarders:");
            // The forwarders dictionary is read here under forwardersLock.
            lock (this.forwardersLock) {
                foreach (KeyValuePair<string, UdpForwarder> keyValuePair in this.forwarders) {
                    Console.WriteLine(indent + "  Forwarder for " + keyValuePair.Key);
                    keyValuePair.Value.Show(indent + "    ");
                }
            }
            Console.WriteLine(indent + "Listeners:");
            foreach (KeyValuePair<ForwardedMeterSource, MeterSourceListener> keyValuePair2 in this.listeners) {
                Console.WriteLine($"{indent}  Listener for {keyValuePair2.Key}");
                keyValuePair2.Value.Show(indent + "    ");
            }
            Console.WriteLine($"{indent}Active DSP meter source: {this.activeDspMeterSource}");
            // A tick count of 0 is shown as "Never", because it is the field's value before any
            // DSP packet is forwarded.
            Console.WriteLine(indent + "Last DSP meter data processed: " + ((this.lastDspMeterDataTickCount == 0) ? "Never" : $"{(Environment.TickCount - this.lastDspMeterDataTickCount)}ms ago"));
        }

        #region Private Fields

        /// <summary>
        /// The time a non-active DSP source must wait, measured from the last forwarded DSP packet,
        /// before it takes over.
        /// </summary>
        private const int DspMeterSourceTimeoutMs = 200;

        uint receivePacketIndex;
        readonly object forwardersLock = new object();
        /// <summary>
        /// Keyed by the exact endpoint string. forwarderList holds the same forwarders as a list,
        /// rebuilt after each change and used for sending. Both are accessed under forwardersLock.
        /// </summary>
        readonly Dictionary<string, UdpForwarder> forwarders =
            new Dictionary<string, UdpForwarder>();

        private List<UdpForwarder> forwarderList =
            new List<UdpForwarder>();

        private readonly Dictionary<ForwardedMeterSource, MeterSourceListener> listeners =
            new Dictionary<ForwardedMeterSource, MeterSourceListener>();
        readonly MeterDataEndpointServicesManager endpointServicesManager;

        /// <summary>
        /// Set only when a DSP packet is forwarded; it stays 0 until the first one.
        /// </summary>
        private int lastDspMeterDataTickCount;
        // Keep track of what DSP meter source is sending data
        ForwardedMeterSource activeDspMeterSource;

        #endregion

        /// <summary>
        /// Polled by the generator threads and toggled by the FAKE commands. The overload flags are
        /// read for each value generated.
        /// </summary>
        private bool fakeDspRunning;
        private bool fakeDspOverload;
        private bool fakeDawRunning;
        private bool fakeDawOverload;
    }
}
