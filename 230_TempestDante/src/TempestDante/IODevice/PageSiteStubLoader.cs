/*
 * Represents a slot's Dante transmit channel as a DanteDeviceIO that is also an
 * ITransmittedChannel. Instances come only from the two BatchBuildFileAndTestStream factories. One
 * builds a plain numbered run, the other builds one item per transmit channel of a device and
 * keeps that channel as RoutingChannel. Setting BrowsingChannel regenerates the item's name from
 * that channel.
 */
using System;
using System.Linq;
using SolteRen.Browsing;
using PRIRORA.DanteDotNet.Browsing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.DanteDotNet.Routing.Transmit;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkDiscovery.Descriptors;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class PageSiteStubLoader : DanteDeviceIO, ITransmittedChannel
    {
        /// <summary>
        /// RoutingChannel is null when the items are built by count. The domains use the
        /// non-healing I/O style.
        /// </summary>
        private PageSiteStubLoader (Slot slot, int number, TxChannel channel = null)
                            : base(new DeviceIODomainsBuilder(slot, number,
                                                                            1,
                                                                            RoutingAssignerArgs.IoStyle.NonHealingDeviceOnly,
                                                                            Signals.MediumSignals,
						                                    1u))
        {
            RoutingChannel = channel;
        }


        private SolteRen.Browsing.Channel browsingChannel;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
                                                                        "TempestDante.IODevice"
                                                                        + ".GenericDanteDeviceOutput", autoSetTraceLevel: true);

        /// <summary>
        /// Numbers run from 1 to count, so a count of 3 gives items 1, 2 and 3 and a count of 0
        /// gives an empty array; a negative count makes Enumerable.Range throw.
        /// </summary>
        public static PageSiteStubLoader[] BatchBuildFileAndTestStream(Slot slot, int count)
        {
            return Enumerable.Range(1, count)
                                .Select(Create)
                                .ToArray();

            PageSiteStubLoader Create(int number)
            {
                return new PageSiteStubLoader(slot, number);
            }
        }

        public static PageSiteStubLoader[] BatchBuildFileAndTestStream(Slot slot,
                                                                            DeviceTxChannels channels)
        {
            // Uses the Select overload with an index, so each zero-based position becomes a
            // one-based number in the order of AllChannels.
            return channels.AllChannels.Select(Create)
                                .ToArray();

            PageSiteStubLoader Create(TxChannel channel, int index)
            {
                return new PageSiteStubLoader(slot, index + 1, channel);
            }
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }

        public SolteRen.Browsing.Channel BrowsingChannel
        {
            get { return this.browsingChannel; }
            // The name is regenerated on every assignment, null included.
            set
            {
                this.browsingChannel = value;
                this.RefreshName();
            }
        }

        public void RefreshName()
        {
            GenerateNameFromChannel(this.browsingChannel);
        }
    }
}
