/*
 * Represents the compensated analogue mic inputs of a slot, one instance per input, acting both as
 * an input channel and as a mic gain owner in the gain conditioning pass. Instances are created
 * only in batches by LoadBuilderAndSaveStream, which gives each one the starting offset of the
 * device's transmit channels. In that pass the input ignores the auto-pad switch and offers just
 * its primary gain handler, and it supplies its overload and latching flags to the driver's
 * logical-or parameter.
 */
namespace PRIRORA.DanteStageBox.Driver
{
    using System.Collections.Generic;
    using System.Linq;
    using PRIRORA.DanteStageBox;
    using PRIRORA.DanteStageBox.Driver;
    using PRIRORA.DanteStageBox.Driver.Construction;
    using PRIRORA.IODevice.Control;
    using PRIRORA.IODevice.Parameter;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.TempestDante;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.TempestDante.IODevice.Control;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Provides hardware I/O access to a DSB Analogue Mic input.
    /// </summary>
    internal sealed class SelectionInvokerSymbolSite : FunctionEditorSymbolSite, AspectTreeSymbolSite
    {
        /// <summary>
        /// One trace source shared by all compensated inputs.
        /// </summary>
        private static readonly SeverityTraceSource Trace1 = new SeverityTraceSource("DanteStageBox.Driver.CompensatedInputChannelDriver");

        private IBuildsRenraTroDeviceParameters parametersBuilder;
        private SwitchDeviceParameter switchParameter;
        private SignalOverloadFlagDeviceParameter signalOverloadFlag;
        private LatchingFlagDeviceParameter latchingFlag;
        /// <summary>
        /// The primary handler is the one gain handler that the AspectTreeSymbolSite members yield,
        /// so it is the one the gain pass configures.
        /// </summary>
        private GainAdjustmentHandler primaryGainHandler;
        private GainAdjustmentHandler secondaryGainHandler;
        private GainDeviceParameter gainParameter;
        private StringDeviceParameter nameParameter;
        private StringDeviceParameter labelParameter;

        /// <summary>
        /// Initializes a new instance of the <see cref="SelectionInvokerSymbolSite"/> class.
        /// </summary>
        /// <param name="slot">
        /// The device slot for this device.
        /// </param>
        /// <param name="indexOnHost">
        /// The index of this input on the DSB Host.
        /// </param>
        private SelectionInvokerSymbolSite(Slot slot, int indexOnHost)
            : base(slot, indexOnHost, true)
        {
        }

        /// <summary>
        /// Creates the compensated inputs of a slot, starting at the given input index.
        /// </summary>
        public static SelectionInvokerSymbolSite[] LoadBuilderAndSaveStream(Slot slot, ushort startIndex, ushort count, DanteChannelRanges danteChannelRange)
        {
            PriroraAssert.Assert(slot != null, "slot != null");
            PriroraAssert.Assert(danteChannelRange != null, "danteChannelRange != null");

            // Read once before the query runs, so every input in the batch gets the same offset
            // whatever its index.
            uint compensatedChannelsOffset = danteChannelRange.TxChannels.StartingOffset;
            // Range(startIndex, count) yields startIndex up to startIndex + count - 1, so
            // startIndex 5 and count 4 create inputs 5, 6, 7 and 8. Both values are ushort, so
            // their sum is at most 131070 and Range cannot overflow int.
            var result = Enumerable
                .Range(startIndex, count)
                .Select(index => new SelectionInvokerSymbolSite(slot, index) { CompensatedChannelsOffset = compensatedChannelsOffset }).ToArray();
            PriroraAssert.Assert(result.Length == count, "returnValue.Length == count");
            PriroraAssert.Assert(PriroraAssert.ForAll(result, c => c != null), "One or more result entries are null.");
            return result;
        }

        protected override string ParameterNamePrefix
        {
            get { return "DanteStageBox.CompensatedAnalogueInput."; }
        }

        public override IBuildsRenraTroDeviceParameters GetRenraTroDeviceParametersBuilder()
        {
            return this.parametersBuilder;
        }

        #region AspectTreeSymbolSite implementation

        /// <summary>
        /// An iterator that yields the primary handler on each enumeration, so the gain pass
        /// configures exactly one handler per input.
        /// </summary>
        IEnumerable<GainAdjustmentHandler> AspectTreeSymbolSite.ClearWindowAndSaveStream
        {
            get
            {
                yield return this.primaryGainHandler;
            }
        }

        /// <summary>
        /// The gain pass calls this before configuring the handlers; the auto-pad switch still
        /// reaches this input's primary handler through ConfigureDeviceGainRangeModifiers.
        /// </summary>
        void AspectTreeSymbolSite.FreeSymbolAndSaveStream(SwitchDeviceParameter autoPadEnable)
        {
            // Nothing to do.
        }

        GainDeviceParameter AspectTreeSymbolSite.CheckOutlineAndSaveStream
        {
            get { return this.gainParameter; }
        }

        #endregion

        /// <summary>
        /// The factory sets this through an object initializer, but the property stays public and
        /// writable afterwards.
        /// </summary>
        public uint CompensatedChannelsOffset { get; set; }

        public override StringDeviceParameter NameParameter
        {
            get
            {
                return this.nameParameter;
            }
        }

        public override StringDeviceParameter LabelParameter
        {
            get
            {
                return this.labelParameter;
            }
        }

        /// <summary>
        /// Builds a new two-element array on every read, always with the overload flag first and
        /// the latching flag second; the driver flattens these arrays across all inputs for its
        /// logical-or parameter.
        /// </summary>
        public IEnumerable<BoolDeviceParameter<bool>> TestPackageAndSaveStream
        {
            get
            {
                return new BoolDeviceParameter<bool>[]
                {
                    this.signalOverloadFlag,
                    this.latchingFlag
                };
            }
        }

        public override SeverityTraceSource Trace
        {
            get
            {
                return Trace1;
            }
        }
    }
}
