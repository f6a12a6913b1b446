/*
 * Builds a processing block with five controls for mix, modulation rate, depth, feedback and
 * curve, plus curve switches, an in switch and a reset. It turns each control's value into a
 * parameter of a pooled FlangerClassicProcess. HideBookmark takes a process from
 * AddCommand.FlangersClassic, and SelectPath returns it and clears the reference. Both of these
 * and every parameter write run under lastCaptionAndparentLock, so a write never overlaps that
 * swap. Each writer does nothing while no process is held, and a sample-rate change rewrites the
 * rate parameter, the only one here that depends on the rate.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioEngineLib;
using static PRIRORA.AudioServer.AudioUtilsLib.DspEngine;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.PathLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;

namespace AudioServer
{
    // ReSharper disable once InconsistentNaming
    internal class PackageLayout : XmlFileEventArgs
    {
        private readonly StreamType mixFunction;
        private readonly NetworkLayout modRateFunction;
        private readonly PartitionAttribute modDepthFunction;
        private readonly FileContext feedbackFunction;
        private readonly SelectionOptions curveFunction;
        public static readonly SeverityTraceSource sessionHandle = new SeverityTraceSource("FlangerClassicBlock");

        /// <summary>
        /// The LED colour defaults to Cyan unless the caller supplies another.
        /// </summary>
        public PackageLayout(AssignerRegularity regularity, int regular, AutoSection autoSection,
            LedColourType defaultColour = LedColourType.Cyan)
            : base(regularity, regular, autoSection, defaultColour, false, false)
        {
            // Each StoreFunction registers a control with this block, while the field keeps a
            // direct reference for the parameter writers below.
            StoreFunction(mixFunction = new StreamType("FlangerClassicMix", regular, regularity, 0,
                this));
            StoreFunction(
                modRateFunction = new NetworkLayout("FlangerClassicModRate", regular, regularity, 0,
                    this));
            StoreFunction(modDepthFunction = new PartitionAttribute("FlangerClassicModDepth", regular,
                regularity, 0, this));
            StoreFunction(feedbackFunction =
                new FileContext("FlangerClassicFeedback", regular, regularity, 0, this));
            StoreFunction(curveFunction =
                new SelectionOptions("FlangerClassicCurve", regular, regularity, 0, this));

            // Three switches are created against the curve function name, each with its own switch
            // name and legends.
            CreateCurveSwitches(regularity, regular);
            ReduceToolbar("FlangerClassicIn", true, PaneStream.XmlFileInvoker.parentLock, StandardLegends.FxInLegends);
            AddResetFunction("FlangerClassicReset");

            ((FunctionViewerControl)SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate).ValueChanged += OnSampleRateChanged;
        }

        /// <summary>
        /// Kept in the base field keywordsInitializedAndparentLock; the `as` cast gives null when
        /// that field is empty or holds another type, which every writer treats as no process.
        /// </summary>
        private FlangerClassicProcess FlangerProcess
        {
            get => keywordsInitializedAndparentLock as FlangerClassicProcess;
            set => keywordsInitializedAndparentLock = value;
        }

        private void CreateCurveSwitches(AssignerRegularity regularity, int regular)
        {
            new EnumToSwitch<FlangerClassicCurve>(
                "FlangerClassicCurve", regularity, regular, 0,
                "FlangerClassicCurveTriangle", new[] { "Tri", "Triangle" },
                FlangerClassicCurve.Triangle);

            new EnumToSwitch<FlangerClassicCurve>(
                "FlangerClassicCurve", regularity, regular, 0,
                "FlangerClassicCurveSine", new[] { "Sine" },
                FlangerClassicCurve.Sine);

            new EnumToSwitch<FlangerClassicCurve>(
                "FlangerClassicCurve", regularity, regular, 0,
                "FlangerClassicCurveCycle", new[] { "Curv", "Curve" });
        }

        protected override void HideBookmark()
        {
            lock (lastCaptionAndparentLock)
            {
                // The process is allocated under the same lock the writers take, so a write sees
                // either no process or the new one.
                FlangerProcess = AddCommand.FlangersClassic.Allocate();
            }
        }

        protected override void SelectPath()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FlangerProcess != null)
                {
                    // Only a held process is returned to the pool; the field is then cleared, so
                    // later writes do nothing until the next allocation.
                    AddCommand.FlangersClassic.Free(FlangerProcess);
                }

                FlangerProcess = null;
            }
        }

        private void OnSampleRateChanged(object sender, EventArgs e)
        {
            // The rate parameter is divided by the sample rate, so it has to be recomputed
            // whenever that rate changes.
            InsertRegistry();
        }

        protected double JoinSolution()
        {
            // Reads the current sample rate from system settings; it is used as the divisor for
            // the LFO step.
            return SystemSettingsViewer.TheSettingsViewer.CurrentSampleRate.GetRate();
        }

        public void AttachDirectory()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FlangerProcess != null)
                {
                    var value_percent = mixFunction.CurrentRealValue.RealValue;
                    // Converts percent to a fraction, so 50 gives 0.5.
                    var mix = value_percent / 100;
                    FlangerProcess.Mix = mix;
                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerClassicProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI value {2}, written DSP values Mix={3}",
                        Regularity, Regular, value_percent, mix);
                }
            }
        }

        public void InsertRegistry()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FlangerProcess != null)
                {
                    var value_hz = modRateFunction.CurrentRealValue.RealValue;
                    // Dividing the rate by the sample rate gives the LFO step per sample; for
                    // example, 2 Hz at 48000 gives about 0.0000417, which is stored as a float.
                    var delta = (float)(value_hz / JoinSolution());
                    FlangerProcess.LfoDelta = delta;
                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerClassicProcessingBlock.UpdateModRate() called for \"{0} {1}\". GUI value {2}, written DSP values LFODelta={3}",
                        Regularity, Regular, value_hz, delta);
                }
            }
        }

        public void DeployServer()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FlangerProcess != null)
                {
                    var value_percent = modDepthFunction.CurrentRealValue.RealValue;
                    // After scaling, the percent is halved, so full depth is 0.5: 100 gives 0.5
                    // and 40 gives 0.2.
                    var depth = value_percent / 100 * 0.5;
                    FlangerProcess.LfoDepth = depth;
                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerClassicProcessingBlock.UpdateModDepth() called for \"{0} {1}\". GUI value {2}, written DSP values LFODepth={3}",
                        Regularity, Regular, value_percent, depth);
                }
            }
        }

        public void DeleteBitmap()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FlangerProcess != null)
                {
                    var value_percent = feedbackFunction.CurrentRealValue.RealValue;
                    // Converts percent to a fraction, so 75 gives 0.75.
                    var fb = value_percent / 100;
                    FlangerProcess.Feedback = fb;
                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerClassicProcessingBlock.UpdateFeedback() called for \"{0} {1}\". GUI value {2}, written DSP values Feedback={3}",
                        Regularity, Regular, value_percent, fb);
                }
            }
        }

        public void UncheckProcess()
        {
            lock (lastCaptionAndparentLock)
            {
                if (FlangerProcess != null)
                {
                    var value_enum = curveFunction.CurrentEnumValue.EnumValue;
                    var curve = 0;
                    // Sine maps to 1; Triangle and any other value keep 0.
                    if (value_enum == FlangerClassicCurve.Sine)
                    {
                        curve = 1;
                    }

                    FlangerProcess.Curve = curve;
                    sessionHandle.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0,
                        "FlangerClassicProcessingBlock.UpdateCurve() called for \"{0} {1}\". Written DSP values Curve={2}",
                        Regularity, Regular, curve);
                }
            }
        }
    }
}
