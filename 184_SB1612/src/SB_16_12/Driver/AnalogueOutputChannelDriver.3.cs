using System;
using System.Linq;

using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// Models an analogue output in the SB_16_12.
    /// </summary>
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Utility method that creates an array of fully initialised <see cref="AnalogueOutputChannelDriver"/> instances.
        /// </summary>
        /// <param name="slot">The slot to which the output channel should belong.</param>
        /// <param name="count">The number of analogue output channels.</param>
        /// <exception cref="Exception">If exceptions thrown by called methods are not handled inside this method.</exception>
        public static AnalogueOutputChannelDriver[] Create(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channels are numbered from 1 to count; a count of 0 produces an empty array.
            AnalogueOutputChannelDriver[] returnValue =
                Enumerable
                .Range(1, count)
                .Select(number => new AnalogueOutputChannelDriver(slot, number))
                .ToArray();

            // Each number yields exactly one channel, so the length must equal count.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");

            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, outputChannel => outputChannel != null), "returnValue.All(!null)");

            return returnValue;
        }

        /// <summary>
        /// Output channels use IoStyle.Secondary, unlike the inputs, which are built with
        /// IoStyle.Primary.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot slot, int number) : base(
            new AudioChannelDomainsBuilder(slot, number, 1, IoStyle.Output))
        {
        }

        /// <inheritdoc />
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(AnalogueOutputParameterId.Name);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <inheritdoc />
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter returnValue = GetDeviceParameter
                <StringDeviceParameter>(AnalogueOutputParameterId.Label);

                PriroraAssert.Assert(returnValue != null);

                return returnValue;
            }
        }

        /// <inheritdoc />
        public override SeverityTraceSource Trace => TraceSource;

        protected override string ParameterNamePrefix => "SB_16_12.AnalogueOutput.";
    }
}
