/*
 * Drives a gated reverb processing block in the DSP engine from four controls: gate threshold,
 * release time, gate time and mix. Each control's hardware update calls one updater here. That
 * updater converts the real value and writes it to the ReverbGatedProcess held in the inherited
 * messageList. DisposeMenu takes that process from the engine's gated-reverb pool, and
 * SaveFunction frees it. The updaters share the cancelList lock with both methods and write
 * nothing while no process is held. Unlike ContextInvoker, no conversion here reads the sample
 * rate.
 */
using System;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.DisplayUtils;
using PRIRORA.Severity;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.AudioUtilsLib;

namespace AudioServer
{
    partial class OutlineEditor : OptionsDesigner
    {
        #region Fields

        // The trace source and the four controls that the constructor stores and the updaters read
        // (no other part of this partial class holds them).
        internal static readonly SeverityTraceSource sessionPosition = new SeverityTraceSource("ReverbGatedProcessingBlock");
        private readonly TeltanexSet conditionAvailable;
        private readonly TeltanexToken hideContext;
        private readonly BuilderInfo conditionAndreasonCount;
        private readonly WindowSerializer requestContext;

        #endregion

        #region Constructors

        /// <summary>
        /// Creates the four controls with index 0 and this block as owner, then registers the reset
        /// function; StoreFunction hands each control to the base.
        /// </summary>
        public OutlineEditor(AssignerRegularity regularity, int number, AutoSection autoSection, LedColourType ledColour = LedColourType.NotSet) : base(regularity, number, autoSection, ledColour)
        {
            StoreFunction(conditionAvailable = new TeltanexSet("ReverbGatedGateThresholdFunction", number, regularity, 0, this));
            StoreFunction(hideContext = new TeltanexToken("ReverbGatedGateReleaseTimeFunction", number, regularity, 0, this));
            StoreFunction(conditionAndreasonCount = new BuilderInfo("ReverbGatedGateTimeFunction", number, regularity, 0, this));

            StoreFunction(requestContext = new WindowSerializer("ReverbGatedMixFunction", number, regularity, 0, this));

            AddResetFunction("ReverbGatedReset");
        }

        #endregion

        #region Properties

        /// <summary>
        /// Null whenever messageList is empty or holds something other than a ReverbGatedProcess;
        /// every updater checks this before writing.
        /// </summary>
        private ReverbGatedProcess BuildPage
        {
            get => messageList as ReverbGatedProcess;

            set => messageList = value;
        }

        #endregion

        #region Command Processing

        /// <summary>
        /// Allocates under cancelList so that no updater can read BuildPage while it is being
        /// replaced.
        /// </summary>
        protected override void DisposeMenu()
        {
            lock (cancelList)
            {
                BuildPage = DspEngine.AddCommand.ReverbsGated.Allocate();
            }
        }

        /// <summary>
        /// Frees the process and clears the reference within one lock, so an updater cannot write
        /// to a freed process; a second call finds null and skips Free.
        /// </summary>
        protected override void SaveFunction()
        {
            lock (cancelList)
            {
                if (BuildPage != null)
                {
                    DspEngine.AddCommand.ReverbsGated.Free(BuildPage);
                }
                BuildPage = null;
            }
        }

        #endregion

        #region Command Updater Functions

        /// <summary>
        /// Maps the threshold knob (-60 to 0) as 10^((v − 60) / 60). The default -30 gives 10^-1.5
        /// ≈ 0.0316, and 0 gives 0.1. The exact minimum -60 writes 0 instead of the formula's 0.01;
        /// this is an exact double comparison, so only that value takes the zero branch.
        /// </summary>
        public void DisableNode()
        {
            lock (cancelList)
            {
                if (BuildPage != null)
                {
                    double valueOf = conditionAvailable.CurrentRealValue.RealValue;
                    double addValue = valueOf == -60.0 ? 0 : Math.Pow(10.0, (valueOf - 60) / 60.0);
                    BuildPage.Threshold = (float)addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateThreshold() called for \"{0} {1}\". GUI val {2}, written DSP value Threshold={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Maps release exponentially as 10^(v / 100). The default 120 gives about 15.85, and the
        /// range ends 50 and 500 give about 3.16 and 100000.
        /// </summary>
        public void ChangeCondition()
        {
            lock (cancelList)
            {
                if (BuildPage != null)
                {
                    double valueOf = hideContext.CurrentRealValue.RealValue;
                    double addValue = Math.Pow(10.0, valueOf / 100.0);
                    BuildPage.ReleaseTime = (float)addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateReleaseTime() called for \"{0} {1}\". GUI value {2}, written DSP value ReleaseTime={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// Gate time uses the same curve as release, over 10 to 2000. The default 120 gives about
        /// 15.85, 10 gives about 1.26, and 2000 gives 10^20. The result goes to GateTime.
        /// </summary>
        public void HideContext()
        {
            lock (cancelList)
            {
                if (BuildPage != null)
                {
                    double valueOf = conditionAndreasonCount.CurrentRealValue.RealValue;
                    double addValue = Math.Pow(10.0, valueOf / 100.0);
                    BuildPage.GateTime = (float)addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateHoldTime() called for \"{0} {1}\". GUI value {2}, written DSP value HoldTime={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        /// <summary>
        /// The mix knob's 0 to 100 becomes a 0 to 1 fraction; the default 100 writes 1.0.
        /// </summary>
        public void RebuildPartition()
        {
            lock (cancelList)
            {
                if (BuildPage != null)
                {
                    double valueOf = requestContext.CurrentRealValue.RealValue;

                    float addValue = (float)((valueOf) / 100.0);
                    BuildPage.Mix = addValue;
                    sessionPosition.TraceEvent(TraceEventType.Verbose, 0, "ReverbGatedProcessingBlock.UpdateMix() called for \"{0} {1}\". GUI val {2}, written DSP value Mix={3}", Regularity, Regular, valueOf, addValue);
                }
            }
        }

        #endregion
    }
}
