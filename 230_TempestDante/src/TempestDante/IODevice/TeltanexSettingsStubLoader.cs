/*
 * Represents a slot's Dante receive channel as a DanteDeviceIO built with the healing I/O style.
 * The two BatchBuildFileAndTestStream factories build either a plain run numbered from one or one
 * item per receive channel of a device, and the second keeps that channel as RoutingChannel. It
 * mirrors PageSiteStubLoader but has no browsing channel and no renaming.
 */
using System;
using System.Linq;
using SolteRen.Browsing;
using SolteRen.Routing;
using PRIRORA.DanteDotNet.Routing.Transmit;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkDiscovery.Descriptors;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using DeviceId = SolteRen.DeviceId;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.DanteDotNet.Routing;

namespace PRIRORA.TempestDante.IODevice
{
    internal sealed class TeltanexSettingsStubLoader : DanteDeviceIO
    {
        /// <summary>
        /// RoutingChannel stays null when the items are built by count.
        /// </summary>
        private TeltanexSettingsStubLoader(Slot slot, int number, RxChannel channel = null)
                : base(new DeviceIODomainsBuilder(slot, number,
                                                                            1,
                                                                            RoutingAssignerArgs.IoStyle.HealingDeviceOnly,
                                                                            Signals.MediumSignals,
					                                        1u))
        {
            RoutingChannel = channel;
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
                                                                    "TempestDante.IODevice"
                                                                    + ".GenericDanteDeviceInput", autoSetTraceLevel: true);

        /// <summary>
        /// A count of 2 gives items 1 and 2, a count of 0 gives an empty array, and a negative
        /// count makes Enumerable.Range throw.
        /// </summary>
        public static TeltanexSettingsStubLoader[] BatchBuildFileAndTestStream(Slot slot, int count)
        {
            return Enumerable.Range(1, count)
                                .Select(Create)
                                .ToArray();

            TeltanexSettingsStubLoader Create(int number)
            {
                return new TeltanexSettingsStubLoader(slot, number);
            }
        }

        public static TeltanexSettingsStubLoader[] BatchBuildFileAndTestStream(Slot slot,
                                                                                    DeviceRxChannels channels)
        {
            // Numbers follow the order of AllChannels; each is the zero-based index plus one.
            return channels.AllChannels.Select(Create)
                                .ToArray();

            TeltanexSettingsStubLoader Create(RxChannel channel, int index)
            {
                return new TeltanexSettingsStubLoader(slot, index + 1, channel);
            }
        }

        public override SeverityTraceSource Trace
        {
            get { return trace; }
        }
    }
}
