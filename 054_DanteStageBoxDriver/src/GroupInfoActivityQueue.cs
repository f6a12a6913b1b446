/*
 * Models compensated analogue input channels, which are created in batches by the static factory
 * and stamped with the transmit channels' starting offset. As a mic-gain owner, each channel
 * exposes its gain parameter and a single gain handler to the gain-conditioning push. It also
 * supplies a signal-overload flag and a latching flag, which VectorTokenActivityQueue gathers from
 * all inputs into its logical-OR parameter.
 */
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Parameter;
using PRIRORA.SolraLor.Domains;
using PRIRORA.Severity;
using PRIRORA.TempestDante;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.UtilsLib;

namespace PRIRORA.DanteStageBox.Driver
{
    internal sealed class GroupInfoActivityQueue : 
        ActionTreeActivityQueue, CommandConverterActivityQueue {
        private IBuildsRenraTroDeviceParameters conMonParametersBuilder;
        protected override string ParameterNamePrefix => "DanteStageBox.CompensatedAnalogueInput.";

        /// <summary>
        /// Private, so OpenQueueAndFindStore is the only way to create instances, and each one
        /// passes true as the third base argument.
        /// </summary>
        private GroupInfoActivityQueue(Slot slot, int index) : base(slot, index, true) { }

        private static readonly SeverityTraceSource trace = new SeverityTraceSource(
            "DanteStageBox.Driver.CompensatedInputChannelDriver");


        /// <summary>
        /// Indices run from startIndex to startIndex + count - 1; for example, startIndex 3 and
        /// count 4 give channels 3, 4, 5 and 6, all with the same offset. A count of 0 yields an
        /// empty array.
        /// </summary>
        public static GroupInfoActivityQueue[] OpenQueueAndFindStore(Slot slot,
            ushort startIndex, ushort count, DanteChannelRanges danteChannelRange)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(danteChannelRange != null, "danteChannelRange != null");
            // Read once before building, so every channel gets the same value; later changes to
            // the ranges do not reach channels that already exist.
            uint channelsOffset = danteChannelRange.TxChannels.StartingOffset;

            var result = Enumerable.Range(startIndex, count)
                .Select(index => new GroupInfoActivityQueue(slot, index) { CompensatedChannelsOffset = channelsOffset })
                .ToArray();

            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, input => input != null),
                "One or more result entries are null.");

            return result;
        }
        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return conMonParametersBuilder;
        }
        private SwitchDeviceParameter switchParameter;
        private SignalOverloadFlagDeviceParameter signalOverload;
        private LatchingFlagDeviceParameter latchingFlag;
        private GainAdjustmentHandler micGain;
        private GainAdjustmentHandler secondGain;
        /// <summary>
        /// The iterator reads micGain each time it is enumerated and yields only that handler, so
        /// PublishDeployment configures exactly one handler per compensated input.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> CommandConverterActivityQueue.ExtractDeploymentAndFindStore
        {
            get
            {
                yield return micGain;
            }
        }


        /// <summary>
        /// The auto-pad switch reaches this channel only through its gain handler, which
        /// PublishDeployment configures right after this call.
        /// </summary>
        void CommandConverterActivityQueue.TestTextFileAndFindStore(SwitchDeviceParameter autoPadEnable)
        {
        }

        private GainDeviceParameter gainParameter;
        private StringDeviceParameter defaultNameParameter;
        private StringDeviceParameter nameParameter;
        GainDeviceParameter CommandConverterActivityQueue.AddEditorAndFindStore => gainParameter;
        /// <summary>
        /// Set by the factory from the transmit channel ranges' starting offset.
        /// </summary>
        public uint CompensatedChannelsOffset { get; set; }

        public override StringDeviceParameter DefaultNameParameter => defaultNameParameter;
        public override StringDeviceParameter NameParameter => nameParameter;
        /// <summary>
        /// Builds a new two-element array on every read; RemovePageAndFindStore flattens these
        /// across all compensated inputs into one array for the logical-OR parameter.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> FreeDirectoryAndFindStore =>
            new BoolDeviceParameter<bool>[] { signalOverload, latchingFlag };

        public override SeverityTraceSource Trace => trace;
    }
}
