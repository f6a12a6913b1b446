using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace AudioServer
{
    // This class handles the Cues scroll encoder mode.
    // Holding the scroll encoder will repeatedly scroll through the list of Cues.
    class AssemblyLayout : DisableableAssignerFunction
    {
        /// <summary>
        /// Cue manager that each scroll step drives; supplied by the constructor and never
        /// replaced.
        /// </summary>
        private readonly PRIRORA.AudioServer.CueAutomation.CueManager logCache;
        private readonly DeltaValueDecoder rootSyncObject;
        protected static readonly SeverityTraceSource managerList = new SeverityTraceSource("CueNavigatorScrollAssignerFunction");

        public AssemblyLayout(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, PRIRORA.AudioServer.CueAutomation.CueManager activeNames)
            : base(nameToken, reasonCount, syncObjectLength, activeKeywords, DisplayAs.DisplayAsScrollDelta, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            logCache = activeNames;
            // Decoder that turns raw encoder deltas into whole scroll steps; its result can be
            // zero, positive or negative.
            rootSyncObject = new DeltaValueDecoder(20, 1);
        }

        /// <summary>
        /// Function-specific handler that processes an input value and makes a matching output value.
        /// </summary>
        /// <param name="e">Input object which will contain an input value from the controller.</param>
        protected override void Input(ValueEventArgs e)
        {
            // Only delta input moves through cues; any other input type falls through to the check
            // below.
            DeltaValueEventArgs deltaValue = e as DeltaValueEventArgs;
            if (deltaValue != null)
            {
                managerList.TraceEvent(TraceEventType.Information, 0, String.Format("Raw input value {0}", deltaValue.DeltaValue));

                // Get the scaled value
                var scaledValue = rootSyncObject.ProcessDeltaValue(deltaValue);

                managerList.TraceEvent(TraceEventType.Information, 0, String.Format("Scaled Value {0}", scaledValue));

                // No scaled data to set
                if (scaledValue == 0)
                {
                    return;
                }

                // A positive step count calls CloneImage once per step, so a value of 3 makes
                // three calls.
                if (scaledValue > 0)
                {
                    for (var i = 0; i < scaledValue; ++i)
                    {
                        logCache.CloneImage(false, true);
                    }
                    return;
                }

                // Counting up from a negative value runs once per step, so -2 makes two DeployMenu
                // calls.
                for (var i = scaledValue; i < 0; ++i)
                {
                    logCache.DeployMenu(false, true);
                }

                return;
            }

            // Allow this to fail as the behaviour of this function by default does not respond to REALs, however some controllers still send REALs.
            var realValue = e as RealValueEventArgs;
            if (realValue != null)
            {
                // Real values are logged and otherwise ignored, so the function stays in its
                // current state.
                managerList.TraceEvent(TraceEventType.Error, 0, "CueNavigatorScrollAssignerFunction.Input received {0} but needs DeltaValueEventArgs", realValue.GetType());
            }
        }

        /// <summary>
        /// Function-specific handler to set the value of this function.
        /// Bring the function out of Unlearn.
        /// </summary>
        protected override void CollatePrepareData()
        {
            var prepareData = PrepareData as DeltaPrepareEventArgs;

            // Replace missing or wrongly typed prepare data with a fresh delta instance before the
            // base class uses it.
            if (prepareData == null)
            {
                prepareData = new DeltaPrepareEventArgs();
                PrepareData = prepareData;
            }

            base.CollatePrepareData();
        }

        /// <summary>
        /// Override to statically letting any displays know what Cue we are on.
        /// </summary>
        /// <param name="e">UNUSED</param>
        public override void SendToDisplays(ValueEventArgs e)
        {
        }
    }
}
