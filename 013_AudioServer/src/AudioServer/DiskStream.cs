/*
 * Holds the DSP settings block for a band-split flanger. Four child functions (mix, modulation
 * rate, modulation depth and feedback) are stored on the block. Each one calls back into an Update
 * method here, which converts its value into DSP units and writes it to the process. The process
 * handle lives in the inherited messageList field and is allocated and freed by two overrides.
 * Every read or write of the process takes a lock on cancelList and does nothing while the process
 * is null. A change of sample rate re-runs the two updates whose results depend on that rate.
 */
#region Using directives

using System;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

#endregion

namespace AudioServer
{
    internal class DiskStream : BitmapSettings
    {
        private readonly FlangerBandsplitMixFunction mixFunction;

        private readonly AssemblyEventArgs modRateFunction;

        private readonly FlangerBandsplitModDepthFunction modDepthFunction;

        private readonly OutlineTree feedbackFunction;

        public DiskStream(AssignerRegularity regularity, int regular, AutoSection autoSection,
            LedColourType ledColour = LedColourType.White)
            : base(regularity, regular, autoSection, ledColour, false, false)
        {
            // Each function gets subIndex 0 and this block as owner. The function's UpdateHardware
            // later calls back into the matching Update method.
            StoreFunction(mixFunction = new FlangerBandsplitMixFunction("FlangerBandsplitMix", regular, regularity, 0, this));
            StoreFunction(modRateFunction = new AssemblyEventArgs("FlangerBandsplitModRate", regular, regularity,
                0, this));
            StoreFunction(modDepthFunction = new FlangerBandsplitModDepthFunction("FlangerBandsplitModDepth", regular, regularity, 0, this));
            StoreFunction(feedbackFunction = new OutlineTree("FlangerBandsplitFeedback", regular, regularity, 0, this));

            // inputs
            SelectDrive("FlangerBandsplitIn", true, PathLoader.OptionsHelper.reasonCount,
                StandardLegends.FxInLegends);

            AddResetFunction("FlangerBandsplitReset");

            // When the system sample rate changes we need to reload the 'fixed' coefficients for the
            // new sample rate and give them to the DSP kernel.
            SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSampleRateChanged;
        }

        public static readonly SeverityTraceSource TraceLog = new SeverityTraceSource("FlangerBandsplitBlock");

        /// <summary>
        /// Stores the process in the inherited messageList field. The getter uses `as`, so if the
        /// field holds any other type, it reads as null and the Update methods skip the write.
        /// </summary>
        private FlangerBandsplitProcess DspProcess
        {
            get => messageList as FlangerBandsplitProcess;
            set => messageList = value;
        }

        private void Configure()
        {
            // No configuration needed
        }

        /// <summary>
        /// The crossover coefficients and the LFO step are both divided by the sample rate, so both
        /// must be recomputed. Depth and feedback do not depend on the rate.
        /// </summary>
        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            UpdateMix();
            UpdateModRate();
        }

        /// <summary>
        /// Allocates a fresh band-split flanger process under the same lock the Update methods use,
        /// so they never see a half-set handle.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                DspProcess = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.FlangersBandsplit.Allocate();
            }
        }

        /// <summary>
        /// Returns the process to the DSP engine if there is one, then clears the handle. Later
        /// Update calls then find null and write nothing.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (DspProcess != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.FlangersBandsplit.Free(DspProcess);
                }

                DspProcess = null;
            }
        }

        protected double GetSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void UpdateMix()
        {
            // Reading the function value and writing the process both happen inside the lock, so
            // the handle cannot be freed in the middle of an update.
            lock (cancelList)
            {
                if (DspProcess != null)
                {
                    double mixPcnt = mixFunction.CurrentRealValue.RealValue;
                    // The knob runs from 0 to 100 percent, so 100 becomes a mix of 1.0 and 50
                    // becomes 0.5.
                    double mix = mixPcnt / 100.0;

                    double sampleRate = GetSampleRate();
                    // Each entry is 1 − exp(−2π·f/fs), the coefficient of a one-pole filter with
                    // cutoff f. The cutoffs are 50 through 3200 Hz, doubling at each step. For
                    // example, at fs = 48000 the 50 Hz entry is 1 − exp(−0.006545) ≈ 0.00652.
                    double[] crossoverCoeff =
                    {
                        1.0 - Math.Exp(-2.0 * Math.PI * (50.0 / sampleRate)),
                        1.0 - Math.Exp(-2.0 * Math.PI * (100.0 / sampleRate)),
                        1.0 - Math.Exp(-2.0 * Math.PI * (200.0 / sampleRate)),
                        1.0 - Math.Exp(-2.0 * Math.PI * (400.0 / sampleRate)),
                        1.0 - Math.Exp(-2.0 * Math.PI * (800.0 / sampleRate)),
                        1.0 - Math.Exp(-2.0 * Math.PI * (1600.0 / sampleRate)),
                        1.0 - Math.Exp(-2.0 * Math.PI * (3200.0 / sampleRate))
                    };

                    DspProcess.Mix = mix;
                    DspProcess.SetCrossoverCoeff(crossoverCoeff);

                    TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerBandsplitProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}, CrossoverCoeffs=[{4},{5},{6},{7},{8},{9},{10}]",
                        Regularity, Regular,
                        mixPcnt, mix, crossoverCoeff[0], crossoverCoeff[1], crossoverCoeff[2], crossoverCoeff[3],
                        crossoverCoeff[4], crossoverCoeff[5], crossoverCoeff[6]);
                }
            }
        }

        public void UpdateModRate()
        {
            lock (cancelList)
            {
                if (DspProcess != null)
                {
                    // The rate knob value is divided by the sample rate to give a per-sample phase
                    // step. For example, the default 0.08 at 48000 Hz gives about 1.67e-6. The
                    // result is narrowed to float before it is stored.
                    double val = modRateFunction.CurrentRealValue.RealValue;

                    // normalise the GUI value to the sample rate and find the resulting value.
                    var newVal = (float) (val / GetSampleRate());

                    DspProcess.LfoDelta = newVal;

                    TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerBandsplitProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta={3}",
                        Regularity, Regular, val, newVal);
                }
            }
        }

        public void UpdateModDepth()
        {
            lock (cancelList)
            {
                if (DspProcess != null)
                {
                    double val = modDepthFunction.CurrentRealValue.RealValue;
                    // A percentage from 0 to 100 maps onto a depth from 0 to 0.5. For example, the
                    // default 50 gives 0.25.
                    double newVal = val / 100.0 * 0.5;

                    DspProcess.LfoDepth = newVal;

                    TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerBandsplitProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}",
                        Regularity, Regular, val, newVal);
                }
            }
        }

        public void UpdateFeedback()
        {
            lock (cancelList)
            {
                if (DspProcess != null)
                {
                    double val = feedbackFunction.CurrentRealValue.RealValue;
                    // The knob runs from −90 to 90, so the default −70.8 becomes a feedback of
                    // −0.708.
                    double newVal = val / 100.0;

                    DspProcess.Feedback = newVal;

                    TraceLog.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerBandsplitProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}",
                        Regularity, Regular, val, newVal);
                }
            }
        }
    }
}
