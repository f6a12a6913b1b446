/*
 * Drives analogue output channels. Each driver's domains come from an audio domain builder given
 * the slot, the channel index, the value 1 and the output style. Drivers are created only through
 * CreateChannels, which passes channel indices 1 to count through a small factory holding the
 * slot. The name and label parameters are looked up by id on each access and asserted present, and
 * all drivers share one static trace source.
 */
using System.Linq;
using DanteStageBox.Driver;
using JetBrains.Annotations;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class OutputChannelDriver : AudioOutputChannel<AnalogueOutputParameterId>
    {
        #region Construction and destruction

        /// <summary>
        /// Private, so instances come only from CreateChannels and its factory.
        /// </summary>
        private OutputChannelDriver([NotNull] Slot slot, int channelIndex)
            : base(new AudioChannelDomainsBuilder(slot, channelIndex, 1, IoStyle.Output))
        {
        }

        #endregion

        #region Public abstract properties

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("DanteStageBox.Driver.OutputChannelDriver");

        public override StringDeviceParameter NameParameter
        {
            get
            {
                var parameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Name);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                var parameter = GetDeviceParameter<StringDeviceParameter>(AnalogueOutputParameterId.Label);
                PriroraAssert.Assert(parameter != null);
                return parameter;
            }
        }

        public override SeverityTraceSource Trace => trace;

        #endregion

        #region Public static methods

        /// <summary>
        /// A count of 0 returns an empty array; a count of 2 returns drivers for channel indices 1
        /// and 2 on the same slot.
        /// </summary>
        [NotNull]
        [ItemNotNull]
        public static OutputChannelDriver[] CreateChannels([NotNull] Slot slot, ushort count)
        {
            var factory = new ChannelFactory
            {
                slot = slot
            };

            PriroraAssert.Assert(factory.slot != null, "slot != null");

            // ToArray forces every driver to be created before the length and non-null asserts
            // run.
            var returnValue = Enumerable
                .Range(1, count)
                .Select(factory.Create)
                .ToArray();

            PriroraAssert.Assert(returnValue.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(returnValue, c => c != null), "PriroraAssert.ForAll(returnValue, c => c != null)");

            return returnValue;
        }

        #endregion

        /// <summary>
        /// Holds the slot, so that Create can be passed to Select as a method group.
        /// </summary>
        private sealed class ChannelFactory
        {
            public Slot slot;

            [NotNull]
            public OutputChannelDriver Create(int channelIndex)
            {
                return new OutputChannelDriver(slot, channelIndex);
            }
        }
    }
}
