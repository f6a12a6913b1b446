/*
 * Represents one transmitted channel of a Dante device as a DanteDeviceIO, built through a
 * DeviceIODomainsBuilder for a slot and a 1-based channel number in transmitter style. The two
 * static factories create a whole array, either by count with no routing channel or from each
 * TxChannel of a DeviceTxChannels. Setting BrowsingChannel regenerates the channel's name from it.
 */
using System;
using System.Linq;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class DirectoryDesignerActivityService : DanteDeviceIO, ITransmittedChannel
    {
        private static readonly SeverityTraceSource
            trace =
                new SeverityTraceSource("TempestDante.IODevice.GenericDanteDeviceOutput");

        private DirectoryDesignerActivityService(Slot slot,
            int channelNumber,
            TxChannel txChannel = null)
            : base(new DeviceIODomainsBuilder(slot, channelNumber, 1, RoutingAssignerArgs.IoStyle.TRANSMITTER, Signals.A, 1u, null, null))
        {
            this.RoutingChannel = txChannel;
        }

        /// <summary>
        /// Channel numbers run from 1 to channelCount; a count of 3 yields channels 1, 2 and 3, and
        /// zero yields an empty array.
        /// </summary>
        public static DirectoryDesignerActivityService[] UpdateNodeAndClonePane(Slot slot, int channelCount)
        {
            return Enumerable.Range(1, channelCount)
                .Select(channelNumber => new DirectoryDesignerActivityService(slot, channelNumber)).ToArray();
        }

        public static DirectoryDesignerActivityService[] UpdateNodeAndClonePane(Slot slot, DeviceTxChannels txChannels)
        {
            // Channel numbers follow the position in AllChannels plus one, so the first TxChannel
            // becomes channel 1.
            return txChannels.AllChannels
                .Select((txChannel, index) => new DirectoryDesignerActivityService(slot, index + 1, txChannel)).ToArray();
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        private SolteRen.Browsing.Channel browsingChannel;

        public SolteRen.Browsing.Channel BrowsingChannel
        {
            get
            {
                return browsingChannel;
            }

            set
            {
                browsingChannel = value;
                RefreshName();
            }
        }

        public void RefreshName()
        {
            GenerateNameFromChannel(browsingChannel);
        }
    }
}
