/*
 * Defines a real-valued function on the range -90 to 90 with a default of -70, shown as a panner
 * on a linear knob with feedback legends. Snapshot storage in the token's AutoSection and grouping
 * both use offset-based classes. Each hardware update logs the current value and then calls
 * DetachCommand on the token.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Net;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Enums;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace AudioServer
{
    internal class ComponentLayout : RealGenericFunction
    {
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(-70.0);

        /// <summary>
        /// Token that supplies the AutoSection for snapshot storage and receives DetachCommand from
        /// UpdateHardware.
        /// </summary>
        private ActionToken fontAndcurrentKeywords;

        public ComponentLayout(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, ActionToken nodeLength)
            : base(currentCancel, -90.0, 90.0)
        {
            fontAndcurrentKeywords = nodeLength;
            this.SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Panner, StandardLegends.FeedbackLegends, this, assignFunctionConfigurableColour: false, ScaleType.Linear), new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            ActionToken.rootFont.TraceEvent(TraceEventType.Verbose, 0, "PhaserClassicFeedbackFunction: Update Hardware called with value {0}", base.CurrentRealValue);
            fontAndcurrentKeywords.DetachCommand();
        }
    }
}
