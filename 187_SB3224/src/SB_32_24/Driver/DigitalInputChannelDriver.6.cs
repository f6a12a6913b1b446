/*
 * Drives the digital input channels of a slot, which are built in pairs. CreateChannels makes one
 * pair domains provider per pair number, then one driver from it for each entry of NumbersInPair.
 * Each driver caches a mono channel number derived from its network IO index and the index of its
 * first network component. It then builds a local ownership enforcer and refreshes its name.
 */
using System;
using System.Linq;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Nodes;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.UtilsLib;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace SB_32_24.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly ushort number;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;

        private DigitalInputChannelDriver(IProvidesChannelDomains domainsProvider) : base(domainsProvider)
        {
            // First() throws if NetComponents is empty, so at least one component must exist by
            // the time this runs.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();
            RefreshName();
        }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");

        IOwnershipContext IOwnable.OwnershipContext { get { return ownershipEnforcer.OwnershipContext; } }

        public static DigitalInputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // count / 2 uses integer division, so count 8 gives pairs 1 to 4. The length assertion
            // then holds only if those pairs together yield exactly count channels. ToArray forces
            // the lazy selection, so every driver is constructed here.
            DigitalInputChannelDriver[] returnValue = Enumerable.Range(1, count / 2).SelectMany(pairNumber =>
            {
                var pairDomainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint) pairNumber, IoStyle.Micbank, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(numberInPair => new DigitalInputChannelDriver(pairDomainsProvider.GetDomainsProvider(numberInPair)));
            }).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }

        /// <summary>
        /// Returns the number cached in the constructor instead of the base value.
        /// </summary>
        public override ushort Number { get { return number; } }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var nameParameter = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                PriroraAssert.Assert(nameParameter != null);
                return nameParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var labelParameter = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
                PriroraAssert.Assert(labelParameter != null);
                return labelParameter;
            }
        }

        public override SeverityTraceSource Trace { get { return trace; } }

        /// <summary>
        /// Digital inputs use the Transmitters domain, unlike the analogue inputs.
        /// </summary>
        public override DomainId? OwnershipDomainId { get { return DomainId.Transmitters; } }
    }
}
