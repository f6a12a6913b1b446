/*
 * Drives the analogue output channels of a stage box. A static factory builds one driver per index
 * from 1 to count, each from audio channel domains in the output style, and asserts the array's
 * length and that no entry is null. The name and label accessors fetch device parameters by output
 * parameter id and assert that each was found.
 */
using System.Linq;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class OutputChannelDriver : PRIRORA.TempestDante.IODevice.AudioOutputChannel<PRIRORA.DanteStageBox.AnalogueOutputParameterId>
    {
        static readonly SeverityTraceSource traceSource = new("DanteStageBox.Driver.OutputChannelDriver");

        /// <summary>
        /// The constructor is private, so drivers come only from the factory.
        /// </summary>
        OutputChannelDriver(Slot slot, int channelIndex)
            : base(
                new AudioChannelDomainsBuilder(
                    slot,
                    channelIndex,
                    1,
                    IoStyle.Output))
        {
        }

        public static OutputChannelDriver[] SortToolboxAndReplaceDomain(Slot slot, ushort count)
        {
            PriroraAssert.Assert((slot != null), "slot != null");
            // Count 8 yields channels 1 to 8, and count 0 yields an empty array; unlike the input
            // factory, no channel offset is applied here.
            OutputChannelDriver[] returnValue = Enumerable.Range(1, count)
                    .Select(channelIndex => new OutputChannelDriver(slot, channelIndex))
                    .ToArray();
            PriroraAssert.Assert((returnValue.Length == count), "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, (OutputChannelDriver channel) => channel != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return returnValue;
        }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                // Looked up on each read rather than cached.
                PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter parameter = GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                                                       AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter parameter = GetDeviceParameter<PRIRORA.TempestDante.IODevice.Control.StringDeviceParameter>(
                                                       AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        /// <summary>
        /// Kept distinct from the input and GPIO prefixes in this driver.
        /// </summary>
        protected override string ParameterNamePrefix => "DanteStageBox.AnalogueOutput.";

        public override SeverityTraceSource Trace => traceSource;
    }
}
