/*
 * Models the digital input channels of a slot as mono audio input channels that can be transmitted
 * and owned. Build creates the channels pair by pair, handing each channel a domains provider
 * taken from a per-pair provider. The private constructor derives the channel number and sets up a
 * local ownership enforcer before refreshing the name. Name and label come from the channel's
 * device parameters, and ownership is exposed through the enforcer's context under the audio
 * routing domain.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private DigitalInputChannelDriver(IProvidesChannelDomains parentUri) : base(parentUri)
        {
            // NetIO and NetComponents are read only after the base constructor has run on
            // parentUri; First throws if NetComponents is empty.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);

            versionCollection = this.BuildLocalOwnershipEnforcer();

            RefreshName();
        }

        /// <summary>
        /// Pair indices run from 1 to count / 2 with integer division. For count 4 that gives pairs
        /// 1 and 2, each yielding one channel per entry of NumbersInPair, so the length check needs
        /// four channels in all. A count of 0 returns an empty array.
        /// </summary>
        public static DigitalInputChannelDriver[] Build(Slot parentUri, ushort count)
        {
            var slot = parentUri;
            PriroraAssert.Assert(slot != null, "slot != null");

            var returnValue = Enumerable.Range(1, count / 2).SelectMany(index =>
            {
                var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)index, IoStyle.Input, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(c => new DigitalInputChannelDriver(provider.GetDomainsProvider(c)));
            }).ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");
            return returnValue;
        }

        public override ushort Number => number;
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Name);
                // Every channel is expected to carry a Name parameter; the assertion flags a null
                // lookup.
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        #region Ownership

        /// <summary>
        /// Explicit interface member that forwards to the context of the enforcer built in the
        /// constructor.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext => versionCollection.OwnershipContext;
        /// <summary>
        /// A single static trace source is shared by all instances of this class.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalInputChannelDriver");
        public override SeverityTraceSource Trace => traceSource;

        public override DomainId? OwnershipDomainId => DomainId.AudioRouting;
        #endregion
        readonly ushort number;
        readonly LocalOwnershipEnforcer<DigitalInputParameterId> versionCollection;

    }
}
