/*
 * Builds the digital input channels of a slot and exposes, for each one, its channel number, its
 * name and label parameters, a trace source and ownership data. Create walks pair numbers from 1
 * to count/2 and builds one domains provider per pair. It then makes a driver for each number in
 * RensaviaAudioHelpers.NumbersInPair. Each driver fixes its channel number once in the constructor
 * and answers ownership queries through a local ownership enforcer built at the same time.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Domains;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.SB_16_12;
using PRIRORA.SB_16_12.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Control.Flags;


namespace SB_16_12.Driver
{
    internal sealed class DigitalInputChannelDriver : AudioInputChannel<DigitalInputParameterId>, ITransmittedChannel, IOwnable
    {
        private readonly ushort channelId;
        private readonly LocalOwnershipEnforcer<DigitalInputParameterId> ownershipEnforcer;

        /// <summary>
        /// Private, so drivers come only from Create. The channel number is derived once from
        /// NetIO.Index and the index of the first net component, and First throws if the channel
        /// has none.
        /// </summary>
        private DigitalInputChannelDriver(IProvidesChannelDomains domainProvider)
            : base(domainProvider)
        {
            channelId = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);

            ownershipEnforcer = this.BuildLocalOwnershipEnforcer();

            // Runs last, after the channel number and the ownership enforcer are in place.
            RefreshName();
        }

        #region implement IOwnable
        /// <summary>
        /// Explicit interface member that reads the context from the enforcer, so it is reachable
        /// only through an IOwnable reference.
        /// </summary>
        IOwnershipContext IOwnable.OwnershipContext
        {
            get { return ownershipEnforcer.OwnershipContext; }
        }
        #endregion

        [NotNull]
        [ContractAnnotation(">notnull =>canbenull")]        //If slot != null then return != null
        [ContractAnnotation("=>canbenull")]
        public static DigitalInputChannelDriver[] Create([NotNull]Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Integer division drops an odd remainder: count 8 gives pair numbers 1 to 4, and
            // count 7 gives 1 to 3. Count 0 gives an empty array, which passes both assertions.
            DigitalInputChannelDriver[] returnValue = Enumerable.Range(1, count / 2)
                                                                .SelectMany(CreatePair)
                                                                .ToArray();

            // Holds only when the pairs together yield exactly count drivers.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, d => d != null), "returnValue.All(!null)");
                
            return returnValue;

            IEnumerable<DigitalInputChannelDriver> CreatePair(int pairNumber)
            {
                // One input-style domains provider per pair; each driver of the pair takes its own
                // domains from it by its number.
                var pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, RoutingAssignerArgs.IoStyle.Input, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new DigitalInputChannelDriver(pairProvider.GetDomainsProvider(number)));
            }
        }

        public override ushort Number
        {
            get { return this.channelId; }
        }


        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Looked up by id on every read rather than cached; the assertion expects the
                // channel to carry this parameter.
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.ChannelName);
                PriroraAssert.Assert(returnValue != null);
                
                return returnValue;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalInputParameterId.ChannelLabel);
                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        /// Static, so all digital input drivers share one trace source.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_16_12.Driver.DigitalInputChannelDriver");
        public override SeverityTraceSource Trace    
        {
            get { return traceSource; }
        }

        /// <summary>
        /// Sealed and fixed: every digital input channel reports the digital channels domain.
        /// </summary>
        public sealed override DomainId? OwnershipDomainId
        {
            get { return DomainId.ChannelsDigital; }
        }
    }
}
