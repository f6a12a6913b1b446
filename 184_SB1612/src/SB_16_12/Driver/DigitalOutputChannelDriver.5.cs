/*
 * Builds the digital output channels of a slot and exposes, for each one, its channel number, its
 * name and label parameters and a shared trace source. Create walks pair numbers from 1 to count/2
 * and creates one output-style domains provider per pair. It then makes a driver for each number
 * in RensaviaAudioHelpers.NumbersInPair, and each driver fixes its channel number once in its
 * constructor.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.TempestDante.IODevice;
using System.ComponentModel.Composition;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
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
using PRIRORA.TempestDante.IODevice.Control.Flags;

namespace SB_16_12.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        private readonly ushort channelId;

        /// <summary>
        /// Private, so instances come only from Create. The number is derived once from NetIO.Index
        /// and the first net component's index, and First throws if the channel has none.
        /// </summary>
        private DigitalOutputChannelDriver(IProvidesChannelDomains domainProvider)
            : base(domainProvider)
        {
            channelId = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        [NotNull]
        [ContractAnnotation(">notnull =>canbenull")]        //If slot != null then return != null
        [ContractAnnotation("=>canbenull")]
        public static DigitalOutputChannelDriver[] Create([NotNull]Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Integer division drops an odd remainder, so count 6 gives pairs 1 to 3. Count 0
            // yields an empty array.
            DigitalOutputChannelDriver[] returnValue = Enumerable.Range(1, count / 2)
                                                                 .SelectMany(CreatePair)
                                                                 .ToArray();

            // Requires the pairs together to produce exactly count drivers.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, d => d != null), "returnValue.All(!null)");
                
            return returnValue;

            IEnumerable<DigitalOutputChannelDriver> CreatePair(int pairNumber)
            {
                // Same pair layout as the input channels, but built with IoStyle.Output.
                var pairProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)pairNumber, RoutingAssignerArgs.IoStyle.Output, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(number => new DigitalOutputChannelDriver(pairProvider.GetDomainsProvider(number)));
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
                // Fetched by id on every read; the assertion expects the parameter to exist.
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.ChannelName);
                PriroraAssert.Assert(returnValue != null);
                
                return returnValue;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.ChannelLabel);
                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <summary>
        /// One static trace source shared by all output drivers.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_16_12.Driver.DigitalOutputChannelDriver");
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
    }
}
