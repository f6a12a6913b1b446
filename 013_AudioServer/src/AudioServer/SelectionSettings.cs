/*
 * Processing block for a gated reverb. It owns seven real-valued controls and turns their GUI
 * values into parameters of a ReverbGatedProcess kept in a base-class field. HideBookmark
 * allocates that process from the DSP engine and SelectPath frees it, both under
 * lastCaptionAndparentLock. Every update method takes the same lock and does nothing while no
 * process is held. A control such as DeviceSerializer calls the matching update method from its
 * hardware hook, and a sample-rate change re-runs the three updates that depend on the rate.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.GenericFunctionLib.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.AudioEngineLib;

namespace AudioServer
{
    internal class SelectionSettings : XmlFileEventArgs
    {
        private readonly ToolboxEditor outputLengthAndparentLock;
        private readonly SolutionCollection managerListAndparentLock;
        private readonly DeviceSerializer childNameAndparentLock;
        private readonly TreeNodeResolver lockIDAndparentLock;
        private readonly DomainSet windowCollectionAndparentLock;
        private readonly DirectoryQueue firstOutputAndparentLock;
        private readonly ControlType parentVariableAndparentLock;

        /// <summary>
		/// TraceSource for logging methods, warnings and errors in this class.
		/// </summary>
		public static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("ReverbGatedBlock");

        /// <summary>
        /// Each control is kept in a field that its update method reads and is also passed to
        /// StoreFunction. The constructor subscribes to sample-rate changes as well.
        /// </summary>
        public SelectionSettings(AssignerRegularity activeSession, int parentLock, AutoSection optionsCache, LedColourType managerCollection = LedColourType.ReverbGated)
            : base(activeSession, parentLock, optionsCache, managerCollection)
        {
            StoreFunction(outputLengthAndparentLock = new ToolboxEditor("ReverbGatedMix", parentLock, activeSession, 0, this));
            StoreFunction(managerListAndparentLock = new SolutionCollection("ReverbGatedVerbSize", parentLock, activeSession, 0, this));
            StoreFunction(childNameAndparentLock = new DeviceSerializer("ReverbGatedVerbDiffusion", parentLock, activeSession, 0, this));
            StoreFunction(lockIDAndparentLock = new TreeNodeResolver("ReverbGatedVerbColour", parentLock, activeSession, 0, this));
            StoreFunction(windowCollectionAndparentLock = new DomainSet("ReverbGatedGateTime", parentLock, activeSession, 0, this));
            StoreFunction(firstOutputAndparentLock = new DirectoryQueue("ReverbGatedGateReleaseTime", parentLock, activeSession, 0, this));
            StoreFunction(parentVariableAndparentLock = new ControlType("ReverbGatedGateThreshold", parentLock, activeSession, 0, this));

            ReduceToolbar("ReverbGatedIn", true, PaneStream.XmlFileInvoker.parentLock, StandardLegends.FxInLegends);
            AddResetFunction("ReverbGatedReset");

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += IncreaseConnection;
        }

        /// <summary>
        /// Casts the shared base field with as, so it reads null if the field holds no process or
        /// holds another type.
        /// </summary>
        private ReverbGatedProcess UnregisterContext
        {
            get { return keywordsInitializedAndparentLock as ReverbGatedProcess; }
            set { keywordsInitializedAndparentLock = value; }
        }

        private void PrintPath()
        {

        }

        protected override void HideBookmark()
        {
            lock (lastCaptionAndparentLock)
            {
                // Allocation and release share lastCaptionAndparentLock with every update method,
                // so no update in this class writes to a process while it is being swapped.
                UnregisterContext = PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ReverbsGated.Allocate();
            }
        }

        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    PRIRORA.AudioServer.AudioUtilsLib.DspEngine.AddCommand.ReverbsGated.Free(UnregisterContext);
                }

                // Cleared even when it was already null, so later updates find no process and
                // skip.
                UnregisterContext = null;
            }
        }

        public override int NumOutputs
        {
            get { return 2; }
        }

        public override int NumInputs
        {
            get { return 2; }
        }

        /// <summary>
        /// Only the colour, release and threshold values use the sample rate, so only those three
        /// are recomputed. Mix, size, diffusion and gate time are left as they are.
        /// </summary>
        private void IncreaseConnection(object activeSession, EventArgs parentLock)
        {
            SelectStore();   // SampleRate is also used for VerbColour
            DisableEmulator();
            SaveServer();
        }

        /// <summary>
        /// Reads the same sample-rate setting whose change event triggers IncreaseConnection.
        /// </summary>
        protected double JoinSolution()
        {
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        /// <summary>
        /// Calculates the wet/dry mix ratio from the 0-100% control value.
        /// </summary>
        public void AttachDirectory()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double guiValue = outputLengthAndparentLock.CurrentRealValue.RealValue;
                    // For example, a GUI value of 25 gives a mix of 0.25.
                    double mix = guiValue / 100.0; // 0-1
                    UnregisterContext.Mix = mix;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values mix={3}", 
                        Regularity, Regular, guiValue, mix);
                }
            }
        }

        public void InsertOptions()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double guiValue = managerListAndparentLock.CurrentRealValue.RealValue;
                    // Scaled the same way as the mix but narrowed to float, so 50 gives a sizeMul
                    // of 0.5f.
                    float sizeMul = (float)(guiValue / 100.0);
                    UnregisterContext.SizeMul = sizeMul;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateVerbSize() called for \"{0} {1}\". GUI value {2}, written DSP value sizeMul={3}",
                        Regularity, Regular, guiValue, sizeMul);
                }
            }
        }

        public void RebuildResource()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double guiValue = childNameAndparentLock.CurrentRealValue.RealValue;
                    // The diffusion control's default of 80 gives a DiffMul of 0.8f.
                    float diffMul = (float)(guiValue / 100.0);
                    UnregisterContext.DiffMul = diffMul;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateVerbDiffusion() called for \"{0} {1}\". GUI value {2}, written DSP value diffMul={3}",
                        Regularity, Regular, guiValue, diffMul);
                }
            }
        }

        public void SelectStore()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double sampleRate = JoinSolution();
                    double guiValue = lockIDAndparentLock.CurrentRealValue.RealValue;
                    // A control value of 0 maps to a corner of 500 and 100 maps to 12000, which is
                    // turned into a one-pole low-pass coefficient 1 - exp(-2*pi*fc/fs). For
                    // example, 50 gives fc = 50*0.01*11500 + 500 = 6250; at 48000 the exponent is
                    // about -0.818 and coeffLP is about 0.559. A higher sample rate lowers the
                    // coefficient for the same setting, which is why a rate change re-runs this.
                    float coeffLP = (float)(1.0 - Math.Exp(-2 * Math.PI * ((guiValue * 0.01 * 11500.0 + 500) / sampleRate)));
                    UnregisterContext.CoeffLP = coeffLP;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateVerbColour() called for \"{0} {1}\". GUI value {2}, written DSP value coeffLP={3}",
                        Regularity, Regular, guiValue, coeffLP);
                }
            }
        }

        public void RebuildBuilder()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double guiValue = windowCollectionAndparentLock.CurrentRealValue.RealValue;
                    // Written unscaled, which is why the trace logs the GUI value twice.
                    UnregisterContext.GateTime = (float)guiValue;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateGateTime() called for \"{0} {1}\". GUI value {2}, written DSP value gateTime={3}",
                        Regularity, Regular, guiValue, guiValue);
                }
            }
        }

        public void DisableEmulator()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double sampleRate = JoinSolution();
                    double guiValue = firstOutputAndparentLock.CurrentRealValue.RealValue;
                    // Per-sample decay factor that, applied sampleRate*guiValue*0.001 times,
                    // multiplies by 10^-2, so the value counts thousandths of a second to fall to
                    // one hundredth. For example, 100 at 48000 spans 4800 samples and gives a
                    // factor of about 0.99904. A value of 0 makes the exponent negative infinity
                    // and the factor 0.
                    float dischargeK = (float)Math.Pow(10.0, -2.0 / (sampleRate * guiValue * 0.001));
                    UnregisterContext.DischargeK = dischargeK;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateGateReleaseTime() called for \"{0} {1}\". GUI value {2}, written DSP value dischargeK={3}",
                        Regularity, Regular, guiValue, dischargeK);
                }
            }
        }

        public void SaveServer()
        {
            lock (lastCaptionAndparentLock)
            {
                if (UnregisterContext != null)
                {
                    double sampleRate = JoinSolution();
                    double guiValue = parentVariableAndparentLock.CurrentRealValue.RealValue;
                    // Equals needs an exact match to 96000; every other rate uses 1.5.
                    double gateFc = (sampleRate.Equals(96000.0)) ? 2.1 : 1.5;
                    double Wc = 2.0 * Math.PI * gateFc / sampleRate;
                    double sn = Math.Sin(Wc);
                    double cs = Math.Cos(Wc);
                    double Aldiv2 = sn / 1.24;
                    double denom = 1.0 + Aldiv2;
                    // Normalized second-order low-pass taps in the order b0, b1, b2, a1, a2, each
                    // divided by a0 = 1 + alpha, where alpha = sin(Wc)/1.24. They depend only on
                    // the sample rate, not on the control, but they are rewritten together with
                    // the threshold.
                    float[] tapsGate =
                    {
                        (float)((1.0 - cs) / 2.0 / denom),
                        (float)((1.0 - cs) / denom),
                        (float)((1.0 - cs) / 2.0 / denom),
                        (float)(-2.0 * cs / denom),
                        (float)((1.0 - Aldiv2) / denom)
                    };
                    // Converts decibels to a linear level: -20 gives 0.1 and 0 gives 1.
                    float threshold = (float)Math.Pow(10.0, guiValue / 20.0);
                    UnregisterContext.SetTapsGate(tapsGate);
                    UnregisterContext.Threshold = threshold;

                    sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateGateThreshold() called for \"{0} {1}\". GUI value {2}, written DSP values tapsGate=[{3},{4},{5},{6},{7}], threshold={8}",
                        Regularity, Regular, guiValue, tapsGate[0], tapsGate[1], tapsGate[2], tapsGate[3], tapsGate[4], threshold);
                }
            }
        }
    }
}
