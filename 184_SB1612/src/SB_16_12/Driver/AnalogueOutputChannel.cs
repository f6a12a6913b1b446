using System;
using System.Linq;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SB_16_12;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace SB_16_12.Driver
{
    /// <summary>
    /// An analogue output channel of one slot, sent to the network. It exposes only a name and a
    /// label parameter.
    /// </summary>
    internal sealed class AnalogueOutputChannel : AudioOutputChannel<AnalogueOutputParameterId>
    {
        /// <summary>
        /// Private constructor, created only by <see cref="Create(Slot, UInt16)"/>
        /// </summary>
        private AnalogueOutputChannel(Slot slot, Int32 channelNumber)
            : base(new AudioChannelDomainsBuilder(slot, channelNumber, 1, PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Tx))
        {
        }

        /// <summary>
        /// The trace source in use by this class
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("SB_16_12.Driver.AnalogueOutputChannelDriver");

        /// <summary>
        /// Create 'count' number of objects of this type
        /// </summary>
        /// <param name="slot">the configuration slot used by these objects</param>
        /// <param name="count">number of objects to create</param>
        /// <returns>an array of 'count' created objects</returns>
        public static AnalogueOutputChannel[] Create(Slot slot, UInt16 count)
        {
            // The slot is shared by every channel created in one call.
            PriroraAssert.Assert(slot != null, "slot != null");

            // Channel numbers start at 1, so a count of 12 gives channels 1 to 12, and a count of
            // zero gives an empty array.
            AnalogueOutputChannel[] returnValue = Enumerable.Range(1, count)
                .Select(channelNumber => new AnalogueOutputChannel(slot, channelNumber))
                .ToArray();

            // These checks hold for any count, because Range yields exactly count numbers and each
            // one maps to a new channel.
            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert
                (PriroraAssert.ForAll(returnValue, x => x != null),
                 "returnValue.All(!null)");

            return returnValue;
        }

        /// <summary>
        /// The parameter must exist for this channel; a missing one fails the assertion before null
        /// is returned.
        /// </summary>
        public override StringDeviceParameter NameParameter
        {
            get
            {
                var indexData = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(indexData != null);
                return indexData;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var parseError = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(parseError != null);
                return parseError;
            }
        }

        /// <summary>
        /// The actual trace source used by the driver.
        /// </summary>
        public override SeverityTraceSource Trace => traceSource;
    }
}
