/*
 * Creates and describes the digital output channels of a device slot. CreateChannels turns a
 * channel count into slot numbers, builds one domains provider per slot number, and from it builds
 * one channel per entry in RensaviaAudioHelpers.NumbersInPair. Each channel's constructor then
 * derives its mono channel number from the network IO index and the first component index that the
 * base class exposes. Name and label parameters are looked up by parameter id on each access.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.SB_16_12;
using PRIRORA.TalbeVik.IO;
using RensaviaAudioHelpers = PRIRORA.TalbeVik.IO.RensaviaAudioHelpers;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    sealed class DigitalOutputChannelDriver : AudioOutputChannel<DigitalOutputParameterId>
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("SB_16_12.Driver.DigitalOutputChannelDriver");

        /// <summary>
        /// Computed once in the constructor and returned by Number; it is never reassigned
        /// afterwards.
        /// </summary>
        readonly ushort number;

        public static DigitalOutputChannelDriver[] CreateChannels(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Integer division: a count of 16 gives slot numbers 1 to 8, and an odd count drops
            // its remainder. ToArray runs the lazy query here, so every channel exists before the
            // asserts below.
            var returnValue = Enumerable.Range(1, count / 2)
                .SelectMany((slotNumber) => CreatePair(slotNumber))
                .ToArray();

            // Holds only if the pairs together yield exactly count channels; for example, 8 pairs
            // of two give 16.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, channel => channel != null), "returnValue.All(!null)");

            return returnValue;

            IEnumerable<DigitalOutputChannelDriver> CreatePair(int slotNumber)
            {
                // Both channels of a pair share this provider and differ only by the channel
                // number passed to GetDomainsProvider.
                var domainsProvider = new RensaviaAudioChannelDomainsProvider(slot, (uint)slotNumber, IoStyle.Output, 1);
                return RensaviaAudioHelpers.NumbersInPair.Select((channelNumber) => new DigitalOutputChannelDriver(
                        domainsProvider.GetDomainsProvider((int)channelNumber)));
            }
        }

        DigitalOutputChannelDriver(IProvidesChannelDomains domainsProvider)
            : base(domainsProvider)
        {
            // Runs after the base constructor, which is what makes NetIO and NetComponents
            // readable here; First throws if NetComponents is empty.
            number = RensaviaAudioHelpers.GetMonoChannelNumber(NetIO.Index, NetComponents.First().Index);
        }

        public override ushort Number => number;

        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Fetched anew on each get rather than cached; the assert flags a channel whose
                // parameters have no Name entry of this type.
                var returnValue = GetDeviceParameter<StringDeviceParameter>(DigitalOutputParameterId.Name);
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

        public override SeverityTraceSource Trace => trace;

        protected override string ParameterNamePrefix => "SB_16_12.DigitalOutput.";
    }
}
