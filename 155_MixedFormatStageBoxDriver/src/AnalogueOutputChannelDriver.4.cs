/*
 * Builds the analogue output channels of a slot as Dante audio outputs and exposes their name and
 * label parameters. Register is the only way to create them, since the constructor is private; it
 * makes one driver per output, numbered from 1, and each gets its routing domains from an
 * AudioChannelDomainsBuilder set to outputs. Unlike the input drivers in this document, these
 * channels set up no ownership enforcement. The Name and Label lookups assert that the parameter
 * exists.
 */
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.MixedFormatStageBox;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.MixedFormatStageBox.Driver
{
    internal sealed class AnalogueOutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Private, so instances come only from Register; the base class receives the domains for
        /// this single numbered output.
        /// </summary>
        private AnalogueOutputChannelDriver(Slot slot, int number): 
            base(new AudioChannelDomainsBuilder(slot, number, 1, RoutingAssignerArgs.IoStyle.Outputs))
        {
        }

        /// <summary>
        /// One trace source shared by all instances and returned by Trace.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("MixedFormatStageBox.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Registers the analogue audio outputs with the specified slot.
        /// </summary>
        /// <param name="slot">The Dante slot.</param>
        /// <param name="count">The count of the registered outputs.</param>
        /// <returns>An array of registered Dante audio outputs.</returns>
        public static AnalogueOutputChannelDriver[] Register(Slot slot, ushort count)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            // Range(1, count) numbers the outputs 1 to count, so count 4 gives outputs 1, 2, 3 and
            // 4; count 0 gives an empty array, which still passes the checks below.
            AnalogueOutputChannelDriver[] returnValue = Enumerable.Range(1, count).Select(number => new AnalogueOutputChannelDriver(slot, number)).ToArray();
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");
            return returnValue;
        }

        public override StringDeviceParameter NameParameter
        {
            get 
            { 
                // GetDeviceParameter looks the parameter up by this channel's id enum, and the
                // assertion flags a channel whose Name parameter was not found.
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

        #region SeverityTracingBase method

        /// <summary>
        /// Gets the trace source for use when logging severity events.
        /// </summary>
        public override SeverityTraceSource Trace
        {
            get { return traceSource; }
        }

        #endregion
    }
}
