/*
 * Binds a linear knob with ModDepth legends to a ControlStack. The constructor registers
 * offset-based snapshot storage keyed by the ControlStack's AutoSection, and offset-based
 * grouping. UpdateHardware logs the current value and calls SplitDrive on the ControlStack.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using System.Diagnostics;

namespace AudioServer
{
    internal class ProjectEditor : RealGenericFunction
    {
        /// <summary>
        /// Every instance shares this 8, which lies between the 0 and 100 handed to the base.
        /// </summary>
        private static readonly RealValueEventArgs currentCancel = new RealValueEventArgs(8);

        private readonly ControlStack fontPosition;


        public ProjectEditor(string queryHeader, int currentKeywords, AssignerRegularity firstUserData, int timerMap, ControlStack nodeLength)
            : base(currentCancel, 0, 100, double.NaN, double.NaN)
        {
            fontPosition = nodeLength;
            SetFunctions(new KnobGenericAssignerFunction(queryHeader, firstUserData, currentKeywords, timerMap, DisplayAs.Normal, PRIRORA.DisplayUtils.StandardLegends.ModDepthLegends,
                        this),
                        new OffsetRealSnapshotStorageGenericStorage(this, nodeLength.AutoSection),
                        new OffsetRelativeMasterSlaveGenericGrouping(this));
        }

        private void QuoteStream()
        {
        }

        protected override void UpdateHardware()
        {
            // Logs through the static trace source on ControlStack, not through one owned by this
            // class.
            ControlStack.rootFont.TraceEvent(TraceEventType.Verbose, 0, "ChorusStereoModDepthFunction: Update Hardware called with value {0}",
                                CurrentRealValue);

            fontPosition.SplitDrive();
        }
    }
}
