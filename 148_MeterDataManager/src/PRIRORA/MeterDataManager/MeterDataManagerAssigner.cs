/*
 * Connects as an assigner client to the audio server and feeds meter source addresses to a
 * MeterDataForwarder. DisplayChanged on per-console controls delivers the DSP address list, plus
 * the DAW address when DAW control is enabled; the handlers check the value and pass it on. When
 * the audio server connection comes up, the controls are assigned to audio server functions. Host
 * changes from the meter data service clients manager set the meter data manager source, falling
 * back to IPAddress.None when neither service is connected.
 */
#region Using Directives

using PRIRORA.AssignerClientLib;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerNetworked;
using PRIRORA.MeterDataServices;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.TalbeVik;
using PRIRORA.UtilsLib;
using System.Diagnostics;
using System.Net;

#endregion
namespace PRIRORA.MeterDataManager {
	public class MeterDataManagerAssigner : ConnectedAssigner, IReportsAssignerDictionarySizes {
        readonly AssignerDictionarySizeManager dictionarySizeManager;


        #region Private Constants

        /// <summary>
        /// These ids name the local controls in the constructor and again when assigning them. The
        /// DAW id also serves as the audio server function id.
        /// </summary>
        private const string DspMeterSourceIpAddressesControlId = "DspMeterSourceIpAddresses";
        private const string DawMeterSourceIpAddressControlId = "DawMeterSourceIpAddress"; 

        #endregion

        #region Construction

        /// <summary>
        /// A client of the audio server's assigner, whose functions give the DSP and DAW meter
        /// source addresses; the host of the meter data service this machine is connected to gives
        /// the meter data manager source's address.
        /// </summary>
        public MeterDataManagerAssigner(MeterDataForwarder forwarder)
            : base(ServerLocation.MeterDataManager, ComponentType.MeterDataManager, Singleton<HostNetworkInfo>.Instance,
                AssignerDictionarySizeManager.FetchControlDictionarySizeFromIniFile(),
                AssignerDictionarySizeManager.FetchFunctionDictionarySizeFromIniFile(),
                clientInfo: new[] { new ClientCreationInfo { ServerLocation = ServerLocation.AudioServer, ServerNetworkComponentType = ConnectionUtilities.MyAudioServerType() } }) {
            // Stored before any subscription, because every address handler uses it.
            this.forwarder = forwarder;
            this.dictionarySizeManager = new AssignerDictionarySizeManager(this);

            // The controls aren't kept in fields; only their DisplayChanged subscriptions
            // reference the handlers here.
            new AutoEventAssignerControl(DspMeterSourceIpAddressesControlId, AssignerRegularity.PerConsole).DisplayChanged += this.OnDspMeterSourceIpAddressesChanged;
            if (Options.Options.HasDawControl) {
                new AutoEventAssignerControl(DawMeterSourceIpAddressControlId, AssignerRegularity.PerConsole).DisplayChanged += this.OnDawMeterSourceIpAddressChanged;
            }
            Singleton<MeterDataServiceClientsManager>.Instance.RawMeterServiceHostIpChanged += this.OnRawMeterDataServiceHostChanged;
            Singleton<MeterDataServiceClientsManager>.Instance.MeterDataForwarderServiceHostIpChanged += this.OnMeterDataForwarderServiceHostChanged;
            // Fires on connect and on disconnect; only a connect triggers assignment.
            this.ClientForServerLocation(ServerLocation.AudioServer).ConnectionChanged += OnAssignerConnectionChanged;
        }

        #endregion

        #region Event Handling

        /// <summary>
        /// Connected to the raw service: its host becomes the source. Connected to neither service:
        /// the source is cleared to IPAddress.None. Connected only to the forwarder service: the
        /// address is left alone, since OnMeterDataForwarderServiceHostChanged sets it.
        /// </summary>
        private void OnRawMeterDataServiceHostChanged(object sender, MeterDataServiceEndpointHostEventArgs e) {
            if (Singleton<MeterDataServiceClientsManager>.Instance.IsConnectedToRawMeterDataService) {
                this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.MeterDataManager, e.MeterDataServiceHostIpAddress);
                return;
            }
            if (!Singleton<MeterDataServiceClientsManager>.Instance.IsConnectedToMeterDataForwarderService) {
                this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.MeterDataManager, IPAddress.None);
            }
        }

        /// <summary>
        /// Mirror of the raw service handler with the two services swapped, so whichever connected
        /// service reports a host change sets the address.
        /// </summary>
        private void OnMeterDataForwarderServiceHostChanged(object sender, MeterDataServiceEndpointHostEventArgs e) {
            if (Singleton<MeterDataServiceClientsManager>.Instance.IsConnectedToMeterDataForwarderService) {
                this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.MeterDataManager, e.MeterDataServiceHostIpAddress);
                return;
            }
            if (!Singleton<MeterDataServiceClientsManager>.Instance.IsConnectedToRawMeterDataService) {
                this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.MeterDataManager, IPAddress.None);
            }
        }

        void OnDspMeterSourceIpAddressesChanged(object sender, ValueEventArgs e) {
            StringListValueEventArgs stringListArgs = e as StringListValueEventArgs;
            if (stringListArgs == null) {
                MeterDataManagerAssigner.
                    trace.TraceEvent(TraceEventType.Error, 0, "Received invalid value for DSP meter source IP addresses. {0}.", e);
                return;
            }
            var addresses = stringListArgs.StringListValue;
            if (addresses == null) {
                MeterDataManagerAssigner.
                    trace.TraceEvent(TraceEventType.Error, 0, "Received null list of meter source IP addresses.");
                return;
            }
            // With redundant DSP networks the list must hold exactly two addresses, otherwise
            // exactly one. For example, a one-entry list with redundancy on is logged and dropped,
            // leaving both DSP addresses unchanged.
            if (addresses.Count != (Options.Options.SupportsRedundantNetworksForDsp ? 2 : 1)) {
                MeterDataManagerAssigner.
                    trace.TraceEvent(TraceEventType.Error, 0, "DspMeterSourceIpAddrCtrlOnDisplayChanged given invalid number of addresses ({0}).", addresses.Count);
                return;
            }
            
            // Entries go to the string overload, so an entry that doesn't parse becomes
            // IPAddress.None for that source.
            this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.DspPrimary, addresses[0]);
            // The count check above means a second address arrives only when redundant networks
            // are supported.
            if (addresses.Count > 1) {
                this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.DspSecondary, addresses[1]);
            }
        }

        void OnDawMeterSourceIpAddressChanged(object sender, ValueEventArgs e) {
            TextValueEventArgs textArgs = e as TextValueEventArgs;
            if (textArgs == null) {
                MeterDataManagerAssigner.
                    trace.TraceEvent(TraceEventType.Error, 0, "Received invalid value for DAW meter source IP addresses. {0}.", e);
                return;
            }
            // Any text is accepted here; the forwarder turns text that doesn't parse into
            // IPAddress.None.
            this.forwarder.SetNewMeterSourceIpAddress(ForwardedMeterSource.DawControl, textArgs.TxtValue);
        }

        /// <summary>
        /// Static, because assignment goes through the shared Assigner.TheAssigner rather than this
        /// instance.
        /// </summary>
        static void OnAssignerConnectionChanged(object sender, AssignerClient.ConnectionChangedEventArgs e) {
            if (e.Connected) {
                AssignMeterSourceIpAddressControls();
            }
        }

        /// <summary>
        /// Pretend the DAW/DSP IP address controls are on the Dev board by assigning them locally
        /// to the directly connected device.
        /// </summary>
        static void AssignMeterSourceIpAddressControls() {
            // DSP
            AssignerLib.Assigner.TheAssigner.AssignById(new ControlId(DspMeterSourceIpAddressesControlId, AssignerRegularity.PerConsole, 0, 0), new NetworkFunctionId("ActiveDspIpAddresses",
              AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            // The DSP control is bound to the "ActiveDspIpAddresses" function. The DAW binding is
            // made only under the same option that creates the DAW control in the constructor.
            if (Options.Options.HasDawControl) {
                AssignerLib.Assigner.TheAssigner.AssignById(new ControlId(DawMeterSourceIpAddressControlId, AssignerRegularity.PerConsole, 0, 0),
                    new NetworkFunctionId(DawMeterSourceIpAddressControlId, AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer));
            }
        }

        #endregion
        public int GetControlDictionarySize() {
            // Both size getters forward through an explicit cast to IAssignerInternals, where the
            // counts are implemented.
            return ((IAssignerInternals)this).GetControlDictionarySize();
        }
        public int GetFunctionDictionarySize() {
            return ((IAssignerInternals)this).GetFunctionDictionarySize();
        }

        static readonly SeverityTraceSource trace =
            new SeverityTraceSource("MeterDataManagerAssigner");
        readonly MeterDataForwarder forwarder;
    }
}
