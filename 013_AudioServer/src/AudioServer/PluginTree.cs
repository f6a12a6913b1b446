namespace AudioServer {
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DspIO;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System.Diagnostics;
    using System.Linq;

    /// <summary>
    /// Monitor section external input summing block.
    /// </summary>
    internal class PluginTree : ProcessingBlock {
        /// <summary>
        /// Trace source for sum-limit messages from this block.
        /// </summary>
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("MonitorSectionExtInputSummerBlock");

        /// <summary>
        /// Identifies which sender-to-monitor route this block feeds, and is also used in the
        /// select names.
        /// </summary>
        private readonly int senderToMonitorBlock;

        /// <summary>
        /// The inputs to this summer block.
        /// </summary>
        private readonly OptionsFactory[] blockInputs;

        /// <summary>
        /// The sender block that is connected to the outputs of this summer block.
        /// </summary>
        private readonly BitmapInfo senderBlock;

        /// <summary>
        /// The summer blocks created on the DSP chain.
        /// </summary>
        private readonly BusProcess[] summerDspBlocks = new BusProcess[12];

        /// <summary>
        /// The number inputs a summer block can sum.
        /// </summary>
        private const int SummedInputs = 8;

        /// <summary>
        /// The summing inputs - one for each input to this summer block.
        /// </summary>
        private readonly FunctionStream[] summingSetting =
                new FunctionStream[24];

        public PluginTree(AssignerRegularity assignerType, int index, AutoSection section, NetworkToken network, int senderToMonitorBlock)
                : base(assignerType, index, section, LedColourType.NotSet, true, false) {
            this.senderToMonitorBlock = senderToMonitorBlock;
            // There is one input for each element returned here, and the sum selects are built per
            // input.
            this.blockInputs = network.IncreaseProject(senderToMonitorBlock);
            this.senderBlock = network.ListMemory;

            // Create one sum select for each input to this block,
            // if this input is then selected it will automatically add it to the list of
            // inputs to be summed - subject to a maximum number
            for (int input = 0; input < this.blockInputs.Length; input++) {
                // The array holds 24 entries, so more than 24 inputs would throw here.
                this.StoreFunction(
                    summingSetting[input] = new FunctionStream(string.Format("MonitorSectionExt{0}SumSelect", senderToMonitorBlock), assignerType, index, input, this),
                    null);
            }

            // Ensure summer block is disabled until sender blocks are available
            // to assign to.
            this.SetAssignerFunctionEnableState(FunctionEnableState.Disabled);
        }

        /// <summary>
        /// Counts every selected input, including ones beyond the limit that got no gain.
        /// </summary>
        private int NumberInputsAssigned {
            get { return this.summingSetting.Count(setting => setting != null && setting.CurrentBoolValue.BoolValue); }
        }

        /// <summary>
        /// DestNum counts from 1 while summer inputs count from 0, so DestNum 3 maps to input 2.
        /// </summary>
        private static int GetDestinationIndex(OptionsFactory input) {
            return input.DestNum - 1;
        }

        /// <summary>
        /// Allocates one summer for each of the 12 legs, wires it to the sender, and then enables
        /// the block.
        /// </summary>
        public void SortMenu() {
            for (int leg = 0; leg < 12; leg++) {
                BusProcess dsp = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.Buses.Allocate();
                // A failed allocation is asserted on; a null entry is later skipped by RouteInput
                // and the gain loop.
                PriroraAssert.Assert(dsp != null, string.Format("Failed to allocate DSP for leg {0}", leg));
                if (dsp == null) {
                    continue;
                }

                this.summerDspBlocks[leg] = dsp;
                this.senderBlock.TestDatabase(
                    this.senderToMonitorBlock,
                    leg,
                    dsp.GetOutputSlot(0));
            }

            // Add an input change callback on the inputs we will be summing
            foreach (OptionsFactory input in this.blockInputs) {
                // The callback is hooked before the initial routing, so later slot moves are
                // followed too.
                input.captionHeader += OnInputSlotChanged;

                int destLeg = GetDestinationIndex(input);

                // Connect sender block outputs to their inputs
                for (int leg = 0; leg < 12; leg++) {
                    this.RouteInput(
                        leg,
                        destLeg,
                        input.SaveBookmark(leg));
                }
            }

            // Gains are set only after every summer exists, so each leg receives the same gains.
            this.UpdateInputGains();

            // Re-enable this dsp block
            this.SetAssignerFunctionEnableState(FunctionEnableState.Enabled);
        }

        /// <summary>
        /// Re-routes only the leg that changed; senders that are not inputs are ignored.
        /// </summary>
        private void OnInputSlotChanged(object sender, DspSlotEventArgs e) {
            OptionsFactory input = sender as OptionsFactory;
            if (input != null) {
                this.RouteInput(e.Leg, GetDestinationIndex(input), e.SlotNumber);
            }
        }

        private void RouteInput(int leg, int destination, int slotNumber) {
            // Events that arrive before SortMenu, or on a leg whose allocation failed, are
            // dropped.
            if (this.summerDspBlocks[leg] == null) {
                return;
            }

            this.summerDspBlocks[leg].SetInputRoute(destination, slotNumber);
        }

        private void UpdateInputGains() {
            // First set the gain for each input to this summer block
            int numberAssigned = 0;

            // Fixed at 24 to match summingSetting; slots without a select get zero gain.
            for (int input = 0; input < 24; input++) {
                double gain = 0;

                if (this.summingSetting[input] != null && this.summingSetting[input].CurrentBoolValue.BoolValue) {
                    // Limit the max number of summed inputs to the maximum allowed 
                    if (numberAssigned < SummedInputs) {
                        gain = 1;
                        numberAssigned++;
                    } else {
                        Log.TraceEvent(TraceEventType.Information, 0, string.Format("Unable to add sourceIndex {0} to the sum - max summed sources already activated", input));
                    }
                }

                // Now for each DSP block
                foreach (BusProcess summer in this.summerDspBlocks) {
                    if (summer != null) {
                        summer.SetInputGain(input, gain);
                    }
                }
            }
        }

        /// <summary>
        /// Applies gains, then greys out unselected selects once 8 are chosen, so no more can be
        /// added.
        /// </summary>
        public void FreePartition() {
            this.UpdateInputGains();

            foreach (FunctionStream parameter in this.summingSetting.Where(setting => setting != null)) {
                // Selected inputs stay valid so they can always be turned off again.
                bool enabled = parameter.CurrentBoolValue.BoolValue || (this.NumberInputsAssigned < SummedInputs);
                parameter.GenericAssignerFunction.SetInputValidity(
                    enabled ? InputValidity.InputValid : InputValidity.InputInvalid, true);
            }
        }
    }
}
