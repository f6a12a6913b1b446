namespace AudioServer
{
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.AudioEngineLib;
    using PRIRORA.AudioServer.Common.AudioUtils;
    using PRIRORA.AudioServer.Common.ProcessingBlockLib;
    using PRIRORA.DisplayUtils;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using DspEngine = PRIRORA.AudioServer.AudioUtilsLib.DspEngine;

    /// <summary>
    /// The main container object for Matrix objects
    /// </summary>
    internal class MatrixMixerSettings : ControlInfo
    {
        /// <summary>
        /// Legends shown on the mute function of an output leg that is not in use.
        /// </summary>
        public static readonly string[] EmptyLegends = { string.Empty };

        private static readonly SeverityTraceSource Severity = new SeverityTraceSource("MatrixMixerBlock");

        /// <summary>
        /// The matrix mixer processing block object
        /// </summary>
        private MatrixMixerProcess matrixMixerProcess
        {
            get { return ProcessingBlock as MatrixMixerProcess; }
            set { ProcessingBlock = value; }
        }

        /// <summary>
        /// Stores the number of input legs.
        /// </summary>
        private readonly int numInputs;

        /// <summary>
        /// Stores the number of output legs.
        /// </summary>
        private readonly int numOutputs;

        /// <summary>
        /// The size the matrix mixer DSP block is set to.
        /// </summary>
        private readonly MatrixMixerSize matrixSize;

        /// <summary>
        /// The function used to report the currently used size of the matrix mixer block.
        /// This is a read-only function.
        /// </summary>
        private readonly ReadonlyIntAssignerFunction matrixMixerUsedSizeAssignerFunction;

        /// <summary>
        /// All the crosspoint functions in the matrix mixer block.
        /// </summary>
        private readonly MatrixCrosspointInAndGainFunctionContainer[,] matrixCrosspointSettings;

        /// <summary>
        /// All the matrix mixer output leg name functions.
        /// </summary>
        private readonly MatrixLegNameFunction[] matrixOutInfos;

        /// <summary>
        /// All the matrix mixer input leg name functions.
        /// </summary>
        private readonly MatrixLegNameFunction[] matrixSourceInfos;

        /// <summary>
        /// The mute functions for the outputs.
        /// </summary>
        private readonly MatrixOutputMuteFunction[] outputMuteFunctions;

        /// <summary>
        /// Initializes a new instance of the Matrix Mixer ControlInfo class
        /// associated with the specified factoryRegularity and factoryCurrent.
        /// </summary>
        /// <param name ="factoryRegularity">The regularity of the ControlInfo object.</param>
        /// <param name ="factoryCurrent">The current of the ControlInfo object.</param>
        /// <param name ="preferedLayout">The layout section on which the ControlInfo object resides.</param>
        /// <param name ="initSettings">The type of matrix mixer to be initialized.</param>
        public MatrixMixerSettings(AssignerRegularity factoryRegularity, int factoryCurrent, AutoSection preferedLayout, EffectsRackType initSettings)
            : base(factoryRegularity, factoryCurrent, preferedLayout, LedColourType.White)
        {
            // Only the eight-by-eight and sixteen-by-sixteen rack types are handled; any other
            // value that passes the assert falls into the sixteen-by-sixteen branch below.
            PriroraAssert.Assert(
                initSettings == EffectsRackType.EightByEightFlexableMatrixMixer
                || initSettings == EffectsRackType.SixteenBySixteenFlexableMatrixMixer,
                "Not a Matrix Mixer type!");

            // The matrix is always square, so the input and output counts are set from the same
            // rack type and stay equal for the life of the object.
            if (initSettings == EffectsRackType.EightByEightFlexableMatrixMixer)
            {
                matrixSize = MatrixMixerSize.EightByEight;
                numInputs = numOutputs = 8;
            }
            else
            {
                matrixSize = MatrixMixerSize.SixteenBySixteen;
                numInputs = numOutputs = 16;
            }

            // The rack type name prefixes every function name registered below, so the two matrix
            // sizes get distinct function names.
            string str = initSettings.ToString();

            // Register function to report the number of legs being used.
            this.StoreAssignerFunction(
                matrixMixerUsedSizeAssignerFunction = new ReadonlyIntAssignerFunction(str + ".UsedSize",
                    factoryRegularity,
                    factoryCurrent,
                    0,
                    NumInputs));

            // Crosspoints are indexed [input, output]; every lookup must keep that order or it
            // reads the wrong crosspoint.
            this.matrixCrosspointSettings = new MatrixCrosspointInAndGainFunctionContainer[this.NumInputs, this.NumOutputs];
            this.outputMuteFunctions = new MatrixOutputMuteFunction[this.NumOutputs];

            this.matrixSourceInfos = new MatrixLegNameFunction[NumInputs];
            this.matrixOutInfos = new MatrixLegNameFunction[NumOutputs];

            // Initialize each input leg function
            for (int i = 0; i < this.NumInputs; ++i)
            {
                // Each input name function is registered before that input's row of crosspoint
                // containers is built, so name and crosspoints share the same leg index.
                this.StoreFunction(this.matrixSourceInfos[i] = new MatrixLegNameFunction(str + ".InputName", factoryRegularity, factoryCurrent, i, preferedLayout, true));
                for (int j = 0; j < this.NumOutputs; ++j)
                {
                    this.matrixCrosspointSettings[i, j] = new MatrixCrosspointInAndGainFunctionContainer(str, factoryRegularity, factoryCurrent, i, j, this);
                }
            }

            // Initialize each output leg functions
            for (int j = 0; j < this.NumOutputs; ++j)
            {
                this.StoreFunction(this.matrixOutInfos[j] = new MatrixLegNameFunction(str + ".OutputName", factoryRegularity, factoryCurrent, j, preferedLayout, false));
                // Mute functions are stored with a red LED, unlike the white LED the block itself
                // is given.
                this.StoreFunction(this.outputMuteFunctions[j] = new MatrixOutputMuteFunction(str + ".Mute", factoryRegularity, factoryCurrent, j, this), LedColourType.Red);
            }

            // Register function to lock/unlock the whole mixing panel
            this.StoreFunction(new MatrixLockFunction(str + ".Lock", factoryRegularity, factoryCurrent, 0));

            //####################################
            // Buttons and Pots on the Mixing Pane
            //####################################
            this.WirePanel(str + "In", true, InFunctionOptions.InFunctionMode.Standard, StandardLegends.FxInLegends);

            // Register reset function
            this.AddResetFunction(str + "Reset");

            // Register the group-aware function
            this.AddGroupAwareFunction();

            // Only the master block subscribes to format changes; slaves are updated from the
            // master through SlaveMatrixMixers in SetOptions.
            if (AssignerRegularityHelper.IsMasterRegularity(this.Regularity))
            {
                // Initialize is deferred until format information exists, because SetOptions needs
                // the leg count and format labels.
                this.CallWhenFormatInfoReady(this.Initialize);
            }
        }

        /// <summary>
        /// Gets the number of input legs.
        /// </summary>
        public sealed override int NumInputs => this.numInputs;

        /// <summary>
        /// Gets the number of output legs.
        /// </summary>
        public sealed override int NumOutputs => this.numOutputs;

        /// <summary>
        /// Gets the matrix mixers slaved to this one through grouping.
        /// </summary>
        private IEnumerable<MatrixMixerSettings> SlaveMatrixMixers => this.GroupingAwareFunction.GetSlaveBlocks().OfType<MatrixMixerSettings>();

        /// <summary>
        /// Subscribes to format changes and applies the current format once
        /// format information is ready.
        /// </summary>
        private void Initialize()
        {
            // With no format info there is nothing to subscribe to, but SetOptions still runs and
            // then does nothing.
            if (this.FormatInfo != null)
            {
                this.FormatInfo.FormatChangedEvent += this.OnFormatChanged;
            }

            this.SetOptions();
        }

        /// <summary>
        /// Receives if there is a change in the format of the surface the
        /// block resides on.
        /// </summary>
        /// <param name="changeType">type of change we are notified off.</param>
        private void OnFormatChanged(FormatChangeType changeType)
        {
            this.SetOptions();
        }

        /// <summary>
        /// Sets the used size of the matrix mixer depending on the format. Also
        /// notifies all the output and input leg functions if the format
        /// changes.
        /// </summary>
        private void SetOptions()
        {
            // FormatInfo is read once into a local so the null check and every later use see the
            // same object.
            IFormatAware formatInfo = this.FormatInfo;
            if (formatInfo != null)
            {
                Format format = formatInfo.GetFormat();

                // Size is set before labels so the validity flags are current when the menus are
                // relabelled.
                SetMatrixMixerSize(formatInfo.NumLegs);
                this.UpdateLegMenus(format);

                // Grouped slaves get the master's leg count and format, so a slave's used size
                // always follows the master's format.
                foreach (MatrixMixerSettings matrixMixerSettings in this.SlaveMatrixMixers)
                { 
                    matrixMixerSettings.SetMatrixMixerSize(formatInfo.NumLegs);
                    matrixMixerSettings.UpdateLegMenus(format);
                }
            }
        }

        /// <summary>
        /// Sets the used size of the matrix mixer block.
        /// </summary>
        /// <param name="legs">New used matrix mixer size.</param>
        private void SetMatrixMixerSize(int legs)
        {
            // Set used size of the matrix mixer block using the new number of legs
            this.matrixMixerUsedSizeAssignerFunction.SendValue(legs);

            // Set visibility of input functions.
            for (int i = 0; i < this.NumInputs; ++i)
            {
                ((DisableableAssignerFunction)this.matrixSourceInfos[i].GenericAssignerFunction).SetValidity((i < legs));
            }

            // Set visibility of output functions.
            for (int j = 0; j < this.NumOutputs; ++j)
            {
                // Legs at or past the used size are marked invalid; for example a 16x16 block on a
                // 6-leg format keeps legs 0 to 5 valid and disables 6 to 15.
                bool outputValidity = j < legs;
                ((DisableableAssignerFunction)this.matrixOutInfos[j].GenericAssignerFunction).SetValidity(outputValidity);
                ((DisableableAssignerFunction)this.outputMuteFunctions[j].GenericAssignerFunction).SetValidity(outputValidity);
                ((AssignerFunction)this.outputMuteFunctions[j].GenericAssignerFunction).ReplaceLegends(outputValidity ? MatrixOutputMuteFunction.MuteLegends : EmptyLegends, true);

                for (int i = 0; i < this.NumInputs; ++i)
                {
                    // A crosspoint is routable only when both its input and output legs are within
                    // the used size.
                    bool inputValidity = i < legs;
                    this.matrixCrosspointSettings[i, j].ValidityForXLEDRouting = inputValidity && outputValidity;
                    // Each crosspoint gain is re-sent so that crosspoints made invalid are driven
                    // to zero gain in the DSP straight away.
                    this.UpdateCrosspointGain(i, j);
                }
            }
        }

        /// <summary>
        /// Update all the leg menus based on the given format.
        /// </summary>
        /// <param name="format">The format to base the leg menus on.</param>
        private void UpdateLegMenus(Format format)
        {
            // A null format or null component list both clear every label rather than keeping
            // stale ones.
            IReadOnlyList<FormatComponent> formatComponents = format?.FormatComponents;
            if (formatComponents == null)
            {
                //Set the menus back to default
                foreach (MatrixLegNameFunction function in this.matrixSourceInfos.Concat(this.matrixOutInfos))
                {
                    function.SetFormatLabel(string.Empty);
                }

                return;
            }

            // Set each input's format label
            for (int i = 0; i < this.NumInputs; ++i)
            {
                // Legs beyond the number of format components get an empty label; for example 6
                // components on an 8x8 block leave inputs 6 and 7 blank.
                this.matrixSourceInfos[i].SetFormatLabel(i < formatComponents.Count ? formatComponents[i].Label : string.Empty);
            }

            // Set each outputs's format label
            for (int j = 0; j < this.NumOutputs; ++j)
            {
                this.matrixOutInfos[j].SetFormatLabel(j < formatComponents.Count ? formatComponents[j].Label : string.Empty);
            }
        }

        /// <summary>
        /// Allocates the matrix mixer DSP block once layout information is available.
        /// </summary>
        protected override void HandleLayoutInfo()
        {
            // Allocation happens under the DspStore lock, the same lock the gain updates take, so
            // no update can see a half-set block.
            lock (this.DspStore)
            {
                // Allocate can return null when no matrix mixer block is free; every DSP write
                // checks for null.
                this.matrixMixerProcess = DspEngine.AddCommand.MatrixMixers.Allocate();
                if (this.matrixMixerProcess != null)
                {
                    // The block is sized to the full matrix type; the smaller used size is
                    // reported separately through the UsedSize function.
                    this.matrixMixerProcess.Size = this.matrixSize;
                }
            }
        }

        /// <summary>
        /// Called once layout information is lost.
        /// </summary>
        protected override void FreeLayoutInfo()
        {
            lock (this.DspStore)
            {
                if (this.matrixMixerProcess != null)
                {
                    DspEngine.AddCommand.MatrixMixers.Free(this.matrixMixerProcess);
                    // Clearing the reference makes later crosspoint updates skip the DSP until a
                    // new block is allocated.
                    this.matrixMixerProcess = null;
                }
            }
        }

        /// <summary>
        /// Updates the crosspoint gains of all inputs feeding an output
        /// </summary>
        /// <param name="outputIndex">The output leg.</param>
        public void UpdateOutputCrosspointGains(int outputIndex)
        {
            for (int i = 0; i < this.NumInputs; i++)
            {
                this.UpdateCrosspointGain(i, outputIndex);
            }
        }

        /// <summary>
        /// Updates the gain of a crosspoint in the DSP
        /// </summary>
        /// <param name="sourceIndex">The input leg.</param>
        /// <param name="destinationIndex">The output leg.</param>
        public void UpdateCrosspointGain(int sourceIndex, int destinationIndex)
        {
            // The lock keeps the DSP block from being freed or replaced while this gain is
            // written.
            lock (this.DspStore)
            {
                if (this.matrixMixerProcess != null)
                {
                    MatrixCrosspointInAndGainFunctionContainer crosspointSettings = this.matrixCrosspointSettings[sourceIndex, destinationIndex];
                    // Gain is zero when the output is muted, the crosspoint is outside the used
                    // size, or its in switch is off; otherwise the stored dB gain is converted to
                    // a linear factor.
                    float newValue =
                        this.outputMuteFunctions[destinationIndex].CurrentBoolValue.BoolValue || !crosspointSettings.ValidityForXLEDRouting || !crosspointSettings.MatrixCrosspointInFunctionState
                            ? 0
                            : (float)ProcessingBlockUtils.DBToGain(crosspointSettings.GainState);

                    this.matrixMixerProcess.SetCrosspointGain(sourceIndex, destinationIndex, newValue);
                    Severity.TraceEvent(TraceEventType.Verbose, 0, "{0} called for \"{1} {2}\". Set DSP value gain={3} for input={4}, output={5}",
                        nameof(UpdateCrosspointGain),
                        this.Regularity,
                        this.Regular,
                        newValue,
                        sourceIndex,
                        destinationIndex);
                }
            }
        }
    }
}
