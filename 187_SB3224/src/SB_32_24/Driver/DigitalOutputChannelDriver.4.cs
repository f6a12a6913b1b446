/*
 * Models the digital output channels of a slot as mono audio output channels. Build creates the
 * channels pair by pair from per-pair domains providers in output style. The private constructor
 * derives each channel's number, and name and label are read from the channel's device parameters.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_32_24;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.IO;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_32_24.Driver
{
    internal sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        private DigitalOutputChannelDriver(IProvidesChannelDomains parentUri) : base(parentUri)
        {
            // The number comes from the NetIO index and the index of the first net component, both
            // set up by the base constructor; First throws if there are no components.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        /// <summary>
        /// Pair indices run from 1 to count / 2 with integer division. For count 8 that gives pairs
        /// 1 to 4, each yielding one channel per entry of NumbersInPair, and the length check then
        /// needs eight channels. A count of 0 gives an empty array.
        /// </summary>
        public static DigitalOutputChannelDriver[] Build(Slot parentUri, ushort count)
        {
            var slot = parentUri;
            PriroraAssert.Assert(slot != null, "slot != null");

            var returnValue = Enumerable.Range(1, count / 2).SelectMany(index =>
            {
                var provider = new RensaviaAudioChannelDomainsProvider(slot, (uint)index, IoStyle.Output, 1u);
                return RensaviaAudioHelpers.NumbersInPair.Select(c => new DigitalOutputChannelDriver(provider.GetDomainsProvider(c)));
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
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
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
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Label);
                PriroraAssert.Assert(returnValue != null);
                return returnValue;
            }
        }

        /// <summary>
        /// A single static trace source is shared by all instances of this class.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("SB_32_24.Driver.DigitalOutputChannelDriver");
        public override SeverityTraceSource Trace => traceSource;
        readonly ushort number;

    }
}
