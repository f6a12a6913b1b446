/*
 * Groups small device-IO helpers. An assigner turns a keyed set of SDP devices into display
 * entries, adding live session details for each device whose descriptor can still be found. Two
 * abstract bases implement channel and IO interfaces explicitly with members that throw. A
 * metering client hands slot numbers from its slot range to the metered components' slot
 * parameters, reapplying them when either side changes. Two extension methods convert between
 * NodeNetworkStatus and NetworkStatus.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using SolteRen;
using SolteRen.Browsing;
using PRIRORA.AssignerLib;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.Metering;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// An assigner that only produces output: it ignores input and sends device lists to displays
    /// when BatchBuildLine is called.
    /// </summary>
    class DirectoryListSymbolSite : AssignerFunction
    {
        #region Constructors

        /// <summary>
        /// Constructor for the Assigner.
        /// </summary>
        public DirectoryListSymbolSite() :
            base("SdpDeviceList",
            AssignerRegularity.Medium,
            AssignerRegularityHelper.Min(AssignerRegularity.Medium),
            0,
            DisplayAs.SdpDeviceList,
            SdpDeviceListValueEventArgs.Empty,
            InputValidity.None,
            OutputValidity.AdvisoryAll,
            DisplayUnits.None,
            default(LedColourType),
            true)
        {
        }
        #endregion

        #region Public Members

        /// <summary>
        /// Builds the Assigner from the list of input channels.
        /// </summary>
        /// <param name="filteredInputChannelList">The list of input channels this Assigner should be built from.</param>
        public void BatchBuildLine(Dictionary<int, SdpDevice> filteredInputChannelList)
        {
            // Each dictionary entry becomes a tuple keyed by its original key. ToList runs every
            // descriptor lookup now, when the list is sent, rather than whenever a display later
            // enumerates it.
            SendToDisplays(new SdpDeviceListValueEventArgs(
                filteredInputChannelList.Select(entry =>
                {
                    // The full set of valid descriptors is fetched and scanned once per entry, so
                    // the cost grows with entries times descriptors. FirstOrDefault yields null
                    // when no descriptor has a matching Guid.
                    var desc = Sdp.GetAllValidSdpDescriptors().FirstOrDefault(dev => dev.Guid == entry.Value.Guid);
                    // There's no guarantee that the desc exists anymore, because it might have disappeared from the
                    // network since it was last browsed.
                    if (desc?.Session != null)
                    {
                        var information = desc.Session.Information;
                        var originatorAddress = desc.Session.OriginatorIpAddress.ToString();
                        var sessionId = desc.Session.Id.ToString();
                        var channelCount = desc.Session.StreamNumChannels;
                        var sampleRate = desc.Session.StreamSampleRate;
                        var clockSubdomain = desc.Session.NetworkClockSubdomain;
                        // The secondary address stays empty unless the descriptor has at least two
                        // media entries.
                        var primaryAddress = String.Empty;
                        var secondaryAddress = String.Empty;
                        // The addresses depend on the media count. With no media, the
                        // session-level connection address and stream port form the primary. With
                        // one media, that media gives the primary. With two or more, the first two
                        // give primary and secondary and any others are ignored. Each address has
                        // the form "<address> : <port>".
                        if (desc.Medias.Count == 0)
                        {
                            primaryAddress = desc.Session.ConnectionAddress.ToString() + " : " +
                                                 desc.Session.StreamPort.ToString();
                        }
                        else if (desc.Medias.Count == 1)
                        {
                            primaryAddress = desc.Medias[0].ConnectionAddress.ToString() + " : " +
                                                 desc.Medias[0].Port.ToString();
                        }
                        else
                        {
                            primaryAddress = desc.Medias[0].ConnectionAddress.ToString() + " : " +
                                                 desc.Medias[0].Port.ToString();
                            secondaryAddress = desc.Medias[1].ConnectionAddress.ToString() + " : " +
                                                 desc.Medias[1].Port.ToString();
                        }

                        // A resolved device carries its stored name together with the session
                        // details read above.
                        return new Tuple<int, SdpDeviceInformation>( 
                            entry.Key,
                            new SdpDeviceInformation(
                                entry.Value.Name,
                                information,
                                originatorAddress,
                                sessionId,
                                channelCount,
                                sampleRate,
                                clockSubdomain,
                                primaryAddress,
                                secondaryAddress));
                    }

                    // When the descriptor is gone or has no session, the entry keeps only its
                    // stored name, so the device still appears in the list.
                    return new Tuple<int, SdpDeviceInformation>(
                        entry.Key,
                        new SdpDeviceInformation(
                            entry.Value.Name));
                }).ToList()));
        }
        #endregion

        /// <summary>
        /// Input values are discarded, because this assigner has nothing to act on.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }
    }

    /// <summary>
    /// Base whose interface members are implemented explicitly and throw NotSupportedException. A
    /// caller that uses the interface to ask for either channel list gets an exception. Derived
    /// classes only have to supply Dispose.
    /// </summary>
    abstract class AssistantTypeSymbolSite : IProvidesAudioChannelDrivers
    {
        #region Public Properties

        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.AllChannels { get { throw new NotSupportedException(); } }
        IEnumerable<DanteDeviceIO> IProvidesAudioChannelDrivers.RoutingMappedChannels { get { throw new NotSupportedException(); } }
        #endregion

        #region IDisposable Implementation
        public abstract void Dispose();
        #endregion
    }

    /// <summary>
    /// Like the base above, the interface's DanteDeviceIO member throws NotSupportedException for
    /// any caller that reaches it through the interface.
    /// </summary>
    abstract class ToolbarEditorSymbolSite : IHostsDanteDeviceIO
    {
        #region Public Properties
        IEnumerable<DanteDeviceIO> IHostsDanteDeviceIO.DanteDeviceIO { get { throw new NotSupportedException(); } }
        #endregion
    }

    /// <summary>
    /// Metering client that pushes each number from its slot range, in order, into a metered
    /// component's slot parameter.
    /// </summary>
    class FormDictionarySymbolSite : MeteringClient
    {
        #region Private Members
        
        private readonly IProvidesMeteredComponents meteredComponentProvider;
        private readonly SlotRange sslrange;

        #endregion
       
        #region Constructors

        /// <summary>
        /// Initializes a new instance of the FormDictionarySymbolSite class.
        /// </summary>
        /// <param name="component">Component providing the meterable resources.</param>
        /// <param name="priroraDevId">DeviceId of the device owning this metering client.</param>
        /// <param name="channelRanges">Channel information for the device providing meterable resources.</param>
        public FormDictionarySymbolSite(IProvidesMeteredComponents component, DeviceId priroraDevId, DanteChannelRanges channelRanges)
            : base(priroraDevId, channelRanges)
        {
            meteredComponentProvider = component;

            // This subscription and the NumbersChanged one below are both removed in
            // HandleDroppedFromServer. Adding another handler here means removing it there as
            // well.
            meteredComponentProvider.MeteredComponentsUpdated += HandleMeteredComponentsUpdated;

            // The range is sized from the component count at construction, and components whose
            // slot parameter is null are counted too. This class never resizes the range when the
            // components change later.
            var size = (uint)meteredComponentProvider.MeteredComponents.Count();
            sslrange = new SlotRange(size);

            sslrange.NumbersChanged += HandleNumbersChanged;
        }

        #endregion

        #region Public Methods

        /// <summary>
        /// Gets the slot range used by this metering client.
        /// </summary>
        public override SlotRange SlotRange { get { return sslrange; } }
        #endregion

        #region Private Methods
        /// <summary>
        /// Gets called when the client is removed from the service.
        /// </summary>
        protected override void HandleDroppedFromServer()
        {
            base.HandleDroppedFromServer();

            // Unhooking both handlers stops the provider and the range from calling into this
            // client after it has been dropped.
            sslrange.NumbersChanged -= HandleNumbersChanged;
            meteredComponentProvider.MeteredComponentsUpdated -= HandleMeteredComponentsUpdated;
        }

        private void UpdateSlotParameters(IEnumerable<int> numbers)
        {
            // Null slot parameters are skipped before pairing, so later parameters move up in the
            // number order. Zip stops at the shorter sequence. Example: with three components
            // where the second has no parameter and numbers 4, 5, 6, the first gets 4, the third
            // gets 5, and 6 goes unused.
            var slotParameters = meteredComponentProvider.MeteredComponents
                .Select(component => component.MeterSlotParameter)
                .WhereNotNull()
                .Zip(numbers, (signalLevelParameter, slotNumber) => new { signalLevelParameter, slotNumber });

            foreach (var each in slotParameters)
            {
                // Each pairing sends its own set request. Nothing here checks whether that number
                // was already set.
                each.signalLevelParameter.RequestSet(each.slotNumber);
            }
        }

        private void HandleNumbersChanged(object context, EventArgs e)
        {
            UpdateSlotParameters(sslrange.Numbers);
        }

        /// <summary>
        /// The mapping is recomputed because the set or order of non-null slot parameters may
        /// differ after an update.
        /// </summary>
        private void HandleMeteredComponentsUpdated(object sender, EventArgs e)
        {
            UpdateSlotParameters(sslrange.Numbers);
        }

        #endregion
    }

    static class DeploymentScopeSymbolSite
    {
        /// <summary>
        /// Converts a source NodeNetworkStatus value to a NetworkStatus value.
        /// </summary>
        /// <returns>The NetworkStatus value</returns>
        public static NetworkStatus TogglePlugin(this NodeNetworkStatus subject)
        {
            // Maps the three named values one to one. Any other value triggers the assertion.
            switch (subject)
            {
                case NodeNetworkStatus.Redundant:
                    return NetworkStatus.Redundant;
                case NodeNetworkStatus.Daisy:
                    return NetworkStatus.Daisy;
                case NodeNetworkStatus.Extern:
                    return NetworkStatus.Extern;
                default:
                    // If execution continues past the assertion, Redundant is returned as the
                    // fallback.
                    PriroraAssert.Fail("Unhandled NodeNetworkStatus value.");
                    return NetworkStatus.Redundant;
            }
        }
    }

    static class MenuAttributeSymbolSite
    {
        #region Public Methods

        /// <summary>
        /// Converts a source NetworkStatus value to a NodeNetworkStatus value.
        /// </summary>
        /// <returns>The NodeNetworkStatus value</returns>
        public static NodeNetworkStatus TogglePlugin(this NetworkStatus subject)
        {
            // Inverse of the conversion above, with the same three values and the same Redundant
            // fallback after the assertion.
            switch (subject)
            {
                case NetworkStatus.Redundant:
                    return NodeNetworkStatus.Redundant;
                case NetworkStatus.Daisy:
                    return NodeNetworkStatus.Daisy;
                case NetworkStatus.Extern:
                    return NodeNetworkStatus.Extern;
                default:
                    PriroraAssert.Fail("Unhandled NetworkStatus value.");
                    return NodeNetworkStatus.Redundant;
            }
        }
        #endregion
    }
}
