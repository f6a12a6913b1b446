/*
 * Builds analogue output channels, one per number from 1 to the requested count, and exposes their
 * name and label parameters. NavigateFunctionAndExtractControl drives the nested ChannelFactory
 * over the range. It asserts that the slot is set, that the array has the requested length and
 * that no entry is null. Unlike the input channels, it builds no ownership enforcer and overrides
 * neither Dispose nor the ownership domain.
 */
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class MethodServiceDatabaseEditor : AudioOutputChannel<AnalogueOutputParameterId>
    {
        private MethodServiceDatabaseEditor(Slot slot, int channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, IoStyle.Output))
        {
        }
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");
        public static MethodServiceDatabaseEditor[] NavigateFunctionAndExtractControl(Slot outputID, ushort firstLog)
        {
            ChannelFactory factory = new ChannelFactory();
            factory.slot = outputID;
            PriroraAssert.Assert(factory.slot != null, "slot != null");
            // Numbering here always starts at 1, so a count of 4 gives channels 1 to 4. A count of
            // 0 gives an empty array, which still passes both assertions.
            var channels = Enumerable.Range(1, firstLog).Select(factory.Create).ToArray();
            PriroraAssert.Assert(channels.Length == firstLog, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(channels, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return channels;
        }
        public override StringDeviceParameter NameParameter
        {
            get
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }
        public override StringDeviceParameter LabelParameter
        {
            get
            {
                StringDeviceParameter parameter = this.GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }
        private sealed class ChannelFactory
        {
            public Slot slot;
            /// <summary>
            /// Called once per number by Select; each channel gets a single-channel
            /// AudioChannelDomainsBuilder on the shared slot.
            /// </summary>
            internal MethodServiceDatabaseEditor Create(int channelNumber)
            {
                return new MethodServiceDatabaseEditor(this.slot, channelNumber);
            }
        }
    }
}
