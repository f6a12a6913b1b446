/*
 * Runs the gated reverb processing block: it owns seven parameter functions and turns each GUI
 * value into the form the processor takes. It holds a processor from the AddCommand.ReverbsGated
 * pool between UncheckXmlFile and ChangeConnection. Every update method and both pool calls lock
 * previousSession, and the update methods skip the write while no processor is held. The block
 * reports two inputs and two outputs. A sample-rate change recomputes the three rate-dependent
 * settings: the verb colour low-pass coefficient, the gate release factor and the gate filter
 * taps.
 */
using System;
using System.Diagnostics;

using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib.FunctionViewer;

using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.AudioUtilsLib;

using PRIRORA.DisplayUtils;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    /// <summary>
    /// A Generic Processing Block which implements a Reverb Gate
    /// </summary>
    internal class NodeFactory : ControlInfo
    {
        /// <summary>
        /// Static trace source shared by every NodeFactory and by its function classes.
        /// </summary>
        public static readonly SeverityTraceSource rootFont = new SeverityTraceSource("ReverbGatedBlock");

        private readonly Solution mixFunction;
        private readonly DialogOptions verbSizeFunction;
        private readonly ReverbGatedVerbDiffusionFunction verbDiffusionFunction;
        private readonly ProjectSettings verbColourFunction;
        private readonly TemplateSerializer gateTimeFunction;
        private readonly ReverbGatedGateReleaseTimeFunction gateReleaseTimeFunction;
        private readonly GroupLoader gateThresholdFunction;

        public NodeFactory(AssignerRegularity name, int blockNum, AutoSection autoSection, LedColourType ledColour = LedColourType.Default)
            : base(name, blockNum, autoSection, ledColour, false, false)
        {
            // All seven functions use function number 0, the block's category and this block as
            // their owner.
            StoreFunction(mixFunction = new Solution("ReverbGatedMix", blockNum, name, 0, this));
            StoreFunction(verbSizeFunction = new DialogOptions("ReverbGatedVerbSize", blockNum, name, 0, this));
            StoreFunction(verbDiffusionFunction = new ReverbGatedVerbDiffusionFunction("ReverbGatedVerbDiffusion", blockNum, name, 0, this));
            StoreFunction(verbColourFunction = new ProjectSettings("ReverbGatedVerbColour", blockNum, name, 0, this));
            StoreFunction(gateTimeFunction = new TemplateSerializer("ReverbGatedGateTime", blockNum, name, 0, this));
            StoreFunction(gateReleaseTimeFunction = new ReverbGatedGateReleaseTimeFunction("ReverbGatedGateReleaseTime", blockNum, name, 0, this));
            StoreFunction(gateThresholdFunction = new GroupLoader("ReverbGatedGateThreshold", blockNum, name, 0, this));

            OrderDialog("ReverbGatedIn", true, DiskEventArgs.FunctionAttribute.currentKeywords, StandardLegends.FxInLegends);
            AddResetFunction("ReverbGatedReset");

            // Rate-dependent values must be recomputed when the session rate changes; see
            // OnSessionSampleRateChanged.
            PRIRORA.RalneRen.Platform.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.ValueChanged += OnSessionSampleRateChanged;
        }

        private ReverbGatedProcess Processor
        {
            get
            {
                // Yields null when wrapperEnabled is null or is not a ReverbGatedProcess, and
                // every update method checks for that.
                return wrapperEnabled as ReverbGatedProcess;
            }
            set
            {
                wrapperEnabled = value;
            }
        }

        /// <summary>
        /// Should be extended to include any other initialisation 'get' for the process.
        /// </summary>
        protected override void UncheckXmlFile()
        {
            // Same lock as the update methods, so allocation cannot interleave with a parameter
            // write.
            lock (previousSession)
            {
                Processor = AddCommand.ReverbsGated.Allocate();
            }
        }

        /// <summary>
        /// Should be extended to include any other de-initialisation 'frees' for the process.
        /// </summary>
        protected override void ChangeConnection()
        {
            lock (previousSession)
            {
                // Frees only a held processor, then clears it, so later calls neither free it
                // twice nor write to it.
                if (Processor != null)
                {
                    AddCommand.ReverbsGated.Free(Processor);
                }
                Processor = null;
            }
        }

        // We always connect to the corresponding L/R input 0/1 and route it to both L/R outputs
        public override int NumOutputs
        {
            get { return 2; }
        }
        public override int NumInputs
        {
            get { return 2; }
        }

        private void OnSessionSampleRateChanged(Object sender, EventArgs args)
        {
            // Colour, release, then threshold: each reads the sample rate itself and writes
            // different properties, so the order does not change the results.
            ListToolbar();
            RegisterMethod();
            FreeDrive();
        }

        /// <summary>
        /// returns the current session sample rate
        /// </summary>
        /// <returns>the session sample rate</returns>
        protected double GetSessionSampleRate()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Update mix
        /// </summary>
        public void ExitStub()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = mixFunction.CurrentRealValue.RealValue;
                    // Percent to fraction, kept in double without a float cast: 30 becomes 0.3.
                    double val2 = val / 100.0;
                    Processor.Mix = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}",
                                                        Regularity, Regular,
                                                        val,
                                                        val2);
                }
            }
        }

        /// <summary>
        /// Update Verb Size
        /// </summary>
        public void RebuildQueue()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = verbSizeFunction.CurrentRealValue.RealValue;
                    // Size is a percent-to-fraction conversion: 60 becomes 0.6.
                    float val2 = (float)(val / 100.0);
                    Processor.SizeMul = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateVerbSize() called for \"{0} {1}\". GUI value {2}, written DSP value sizeMul={3}",
                                                        Regularity, Regular,
                                                        val,
                                                        val2);
                }
            }
        }

        /// <summary>
        /// Update Verb Diffusion
        /// </summary>
        public void ToggleView()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = verbDiffusionFunction.CurrentRealValue.RealValue;
                    float val2 = (float)(val / 100.0);
                    Processor.DiffMul = val2;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateVerbDiffusion() called for \"{0} {1}\". GUI value {2}, written DSP value diffMul={3}",
                                                        Regularity, Regular,
                                                        val,
                                                        val2);
                }
            }
        }

        /// <summary>
        /// Update Verb Colour
        /// </summary>
        public void ListToolbar()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    // Read first because the coefficient depends on fc/fs, so the same colour
                    // gives a different coefficient at each rate.
                    double val = GetSessionSampleRate();
                    double val2 = verbColourFunction.CurrentRealValue.RealValue;
                    // The percent picks a cutoff from 500 Hz at 0 to 12000 Hz at 100, and 1 -
                    // exp(-2πfc/fs) turns it into a one-pole low-pass coefficient. For example, 50
                    // gives 6250 Hz, which at 48000 Hz yields about 0.559.
                    float val3 = (float)(1.0 - Math.Exp(-2.0 * Math.PI * ((val2 * 0.01 * 11500 + 500) / val)));
                    Processor.CoeffLP = val3;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateVerbColour() called for \"{0} {1}\". GUI value {2}, written DSP value coeffLP={3}",
                                                        Regularity, Regular,
                                                        val2,
                                                        val3);
                }
            }
        }

        /// <summary>
        /// Update Gate Time
        /// </summary>
        public void EditMemory()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = gateTimeFunction.CurrentRealValue.RealValue;
                    // Gate time is passed through unchanged, only narrowed to float, so the trace
                    // logs the same number twice.
                    Processor.GateTime = (float)val;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateGateTime() called for \"{0} {1}\". GUI value {2}, written DSP value gateTime={3}",
                                                        Regularity, Regular,
                                                        val,
                                                        val);
                }
            }
        }

        /// <summary>
        /// Update Gate Release Time
        /// </summary>
        public void RegisterMethod()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = GetSessionSampleRate();
                    double val2 = gateReleaseTimeFunction.CurrentRealValue.RealValue;
                    // Per-sample decay factor K, chosen so that K^N = 0.01 after N = fs * ms /
                    // 1000 samples, a 40 dB fall over the release time. For example, 120 ms at
                    // 48000 Hz gives N = 5760 and K ≈ 0.99920.
                    float val3 = (float)Math.Pow(10.0, -2.0 / (val * val2 * 0.001));
                    Processor.DischargeK = val3;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateGateReleaseTime() called for \"{0} {1}\". GUI value {2}, written DSP value dischargeK={3}",
                                                        Regularity, Regular,
                                                        val2,
                                                        val3);
                }
            }
        }

        /// <summary>
        /// Update Gate Threshold
        /// </summary>
        public void FreeDrive()
        {
            lock (previousSession)
            {
                if (Processor != null)
                {
                    double val = GetSessionSampleRate();
                    double val2 = gateThresholdFunction.CurrentRealValue.RealValue;
                    // Exact double comparison: only a rate of exactly 96000 Hz uses the 2.1 Hz
                    // corner, and every other rate, including 88200 and 192000, uses 1.5 Hz.
                    double val4 = val.Equals(96000) ? 2.1 : 1.5;

                    // Corner in radians per sample: 1.5 Hz at 48000 Hz gives about 0.000196.
                    double wc = 2 * Math.PI * val4 / val;
                    double sinWc = Math.Sin(wc);
                    double cosWc = Math.Cos(wc);

                    double Q = 1.24;
                    // alpha feeds both the normalising a0 and the last tap, so changing Q shifts
                    // every tap.
                    double alpha = sinWc / Q;

                    double a0 = 1.0 + alpha; //a[0] of the denominator

                    // Second-order low-pass taps divided by a0, so the leading denominator term is
                    // 1. They come in the order b0, b1, b2, a1, a2; b0 and b2 are equal and b1 is
                    // twice b0.
                    float[] tapsGate = new float[5] { (float)((1 - cosWc) / 2.0 / a0), (float)((1 - cosWc) / a0), (float)((1 - cosWc) / 2.0 / a0),
                                    (float)(-2.0 * cosWc / a0), (float)((1 - alpha) / a0) };

                    // Threshold in dB to linear amplitude: -20 dB gives 0.1 and -6 dB about 0.501.
                    float threshold = (float)Math.Pow(10, val2 / 20.0);

                    // Both writes sit under the same lock, so another update from this block
                    // cannot land between them.
                    Processor.SetTapsGate(tapsGate);
                    Processor.Threshold = threshold;
                    rootFont.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateGateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP values tapsGate=[{3},{4},{5},{6},{7}], threshold={8}",
                                                        Regularity, Regular,
                                                        val2,
                                                        tapsGate[0], tapsGate[1], tapsGate[2], tapsGate[3], tapsGate[4],
                                                        threshold);
                }
            }
        }
    }
}
