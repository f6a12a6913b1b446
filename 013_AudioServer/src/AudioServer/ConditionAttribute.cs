/*
 * Runs a stereo plate reverb: it owns eight parameter functions, a pooled ReverbPlateProcess, and
 * one update method per parameter that copies the function's value into the process. The
 * constructor registers every function with this block as its owner, so each function's
 * UpdateHardware calls back into exactly one update method here. DisposeMenu takes a process from
 * AddCommand.ReverbsPlate and SaveFunction returns it. Every update runs under the cancelList lock
 * and skips its write while no process is held. A sample-rate change re-runs UncheckDialog, the
 * only update whose result depends on the rate.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    internal class ConditionAttribute : BitmapSettings
    {
        /// <summary>
        /// One field per function. Each update method reads CurrentRealValue from exactly one of
        /// these fields.
        /// </summary>
        private readonly SolutionProvider mixFunction;
        private readonly SolutionSet erVerbMixFunction;
        private readonly MenuToken verbSizeFunction;
        private readonly TextFileDesigner verbDecayFunction;
        private readonly BitmapHelper verbDiffusionFunction;
        private readonly ServerResolver verbDampingLowFunction;
        private readonly DriveTree verbDampingHighFunction;
        private readonly VectorSettings verbColourFunction;

        public ConditionAttribute(AssignerRegularity regularity, int channel, AutoSection autoSection, LedColourType ledColour = LedColourType.Purple)
            : base(regularity, channel, autoSection, ledColour, false, false)
        {
            // Every function gets position 0, the block's channel and regularity, and this
            // instance. That is what lets its UpdateHardware reach the matching method below.
            StoreFunction(mixFunction = new SolutionProvider("ReverbPlateMix", channel, regularity, 0, this));
            StoreFunction(erVerbMixFunction = new SolutionSet("ReverbPlateERVerbMix", channel, regularity, 0, this));
            StoreFunction(verbSizeFunction = new MenuToken("ReverbPlateVerbSize", channel, regularity, 0, this));
            StoreFunction(verbDecayFunction = new TextFileDesigner("ReverbPlateVerbDecay", channel, regularity, 0, this));
            StoreFunction(verbDiffusionFunction = new BitmapHelper("ReverbPlateVerbDiffusion", channel, regularity, 0, this));
            StoreFunction(verbDampingLowFunction = new ServerResolver("ReverbPlateVerbDampingLow", channel, regularity, 0, this));
            StoreFunction(verbDampingHighFunction = new DriveTree("ReverbPlateVerbDampingHigh", channel, regularity, 0, this));
            StoreFunction(verbColourFunction = new VectorSettings("ReverbPlateVerbColour", channel, regularity, 0, this));
            SelectDrive("ReverbPlateIn", true, PathLoader.OptionsHelper.reasonCount, StandardLegends.FxInLegends);
            AddResetFunction("ReverbPlateReset");
            // The colour coefficient depends on the sample rate, so the block recomputes it
            // whenever the rate changes.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }

        /// <summary>
        /// This trace source is static and shared by every instance, and the parameter classes
        /// trace through it too.
        /// </summary>
        public static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ReverbPlateBlock");

        private ReverbPlateProcess PlateProcess
        {
            // The `as` cast yields null when messageList holds any other type, and the update
            // methods treat that the same as having no process.
            get { return messageList as ReverbPlateProcess; }
            set { messageList = value; }
        }

        protected override void DisposeMenu()
        {
            // DisposeMenu takes the same lock as the updates and SaveFunction, so a parameter
            // write never runs while the process is being replaced.
            lock (cancelList)
            {
                PlateProcess = AddCommand.ReverbsPlate.Allocate();
            }
        }

        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                // The process is only freed if one is held. Nulling it afterwards keeps later
                // updates off the returned process, and a repeated call frees nothing.
                if (PlateProcess != null)
                {
                    AddCommand.ReverbsPlate.Free(PlateProcess);
                }
                PlateProcess = null;
            }
        }

        /// <summary>
        /// Number of output channels in this DSP block
        /// </summary>
        public override int NumOutputs
        {
            // The block has two outputs and, below, two inputs, which makes it a stereo block.
            get { return 2; }
        }

        /// <summary>
        /// Number of input channels in this DSP block
        /// </summary>
        public override int NumInputs
        {
            get { return 2; }
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // This recomputes CoeffLP for the new rate using the stored colour value.
            UncheckDialog();
        }

        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = mixFunction.CurrentRealValue.RealValue;
                    // Maps 0..100 to 0..1; for example, 100 becomes 1.0 and 50 becomes 0.5. Adding
                    // 0 leaves the value unchanged.
                    float floatValue = (float)((rawValue + 0) / (100));
                    PlateProcess.Mix = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP value mix={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }

        public void InsertAssistant()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = erVerbMixFunction.CurrentRealValue.RealValue;
                    // Uses the same divide-by-100 mapping, so the default of 50 is written as 0.5.
                    float floatValue = (float)((rawValue + 0) / (100));
                    PlateProcess.ErVerbMix = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateERVerbMix() called for \"{0} {1}\". GUI value {2}, written DSP values erMix={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }

        public void ResolveDatabase()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = verbSizeFunction.CurrentRealValue.RealValue;
                    // Scales a 0..100 input to the range 0.2..1.0. An input of 0 gives 0.2, 50
                    // gives 0.5 × 0.8 + 0.2 = 0.6, and 100 gives 1.0, so sizeMul never drops below
                    // 0.2 for a non-negative input.
                    float floatValue = (float)((rawValue + 0) / (100) * (0.8) + (0.2));
                    PlateProcess.SizeMul = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateVerbSize() called for \"{0} {1}\". GUI value {2}, written DSP values sizeMul={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }

        public void HideDevice()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = verbDecayFunction.CurrentRealValue.RealValue;
                    // Decay is written without scaling, so the 100..30000 value goes through as it
                    // is. The trace therefore prints the same number as both the GUI value and the
                    // DSP value.
                    PlateProcess.Decay = (float)rawValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateVerbDecay() called for \"{0} {1}\". GUI value {2}, written DSP value decay={3}", Regularity, Regular, rawValue, rawValue);
                }
            }
        }

        public void SplitQueue()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = verbDiffusionFunction.CurrentRealValue.RealValue;
                    float floatValue = (float)((rawValue + 0) / (100));
                    // Diffusion uses the same divide-by-100 mapping, so the default of 80 is
                    // written as 0.8.
                    PlateProcess.Diffusion = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateVerbDiffusion() called for \"{0} {1}\". GUI value {2}, written DSP value diffusion={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }

        public void ToggleReference()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = verbDampingLowFunction.CurrentRealValue.RealValue;
                    float floatValue = (float)((rawValue + 0) / (100));
                    // The default of 30 gives a LowDamp of 0.3.
                    PlateProcess.LowDamp = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateVerbDampingLow() called for \"{0} {1}\". GUI value {2}, written DSP value lowDamp={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }

        public void SplitGroup()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    double rawValue = verbDampingHighFunction.CurrentRealValue.RealValue;
                    float floatValue = (float)((rawValue + 0) / (100));
                    // The default of 65 gives a HighDamp of 0.65.
                    PlateProcess.HighDamp = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateVerbDampingHigh() called for \"{0} {1}\". GUI value {2}, written DSP value highDamp={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }

        public void UncheckDialog()
        {
            lock (cancelList)
            {
                if (PlateProcess != null)
                {
                    // The rate is read on every call, so the coefficient always matches the rate
                    // in force when it is written.
                    double audioRate = GetSampleRate();
                    double rawValue = verbColourFunction.CurrentRealValue.RealValue;
                    // The raw value picks a cutoff of raw × 115 + 500, giving 500..12000, and the
                    // coefficient is 1 − exp(−2π·cutoff/rate). At 48000 Hz, a raw value of 80
                    // gives a cutoff of 9700, an exponent of about −1.27 and a coefficient of
                    // about 0.72. A higher cutoff or a lower rate pushes the coefficient toward 1.
                    float floatValue = (float)(1 - Math.Exp(-2 * Math.PI * ((rawValue * 0.01 * 11500 + 500) / audioRate)));
                    PlateProcess.CoeffLP = floatValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbPlateProcessingBlock.UpdateVerbColour() called for \"{0} {1}\". GUI value {2}, written DSP value coeffLP={3}", Regularity, Regular, rawValue, floatValue);
                }
            }
        }
    }

}
