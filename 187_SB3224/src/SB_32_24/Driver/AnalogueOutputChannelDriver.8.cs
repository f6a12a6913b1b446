/*
 * Drives one analogue output channel of a slot, exposing only its name and label parameters and a
 * shared trace source. Register builds the channels for a slot, numbered from 1, through
 * AudioChannelDomainsBuilder with IoStyle.Output; the class has no gain handling or ownership
 * enforcement.
 */
namespace SB_32_24.Driver
{
    using System;
    using System.Linq;
    using PRIRORA.TempestDante.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.SB_32_24;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        private AnalogueOutputChannelDriver(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Output))
        { }

        private static readonly SeverityTraceSource SourceTrace =
            new SeverityTraceSource("SB_32_24.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Count 3 gives channels 1, 2 and 3 on the given slot; count 0 gives an empty array.
        /// </summary>
        public static AnalogueOutputChannelDriver[] Register(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // ToArray runs the constructors right away, so every channel exists before the checks
            // below.
            var result = Enumerable.Range(1, count).Select(c => new AnalogueOutputChannelDriver(slot, c)).ToArray();

            // ReSharper disable once HeuristicUnreachableCode
#pragma warning disable 162
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
#pragma warning restore 162

            PriroraAssert.Assert(PriroraAssert.ForAll(result, x => x != null), "returnValue.All(!null)");

            return result;
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Looked up by id on every access; a missing parameter fails the assertion.
                var p = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var p = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(p != null);
                return p;
            }
        }

        /// <summary>
        /// All instances share one trace source.
        /// </summary>
        public override SeverityTraceSource Trace => SourceTrace;
    }
}
