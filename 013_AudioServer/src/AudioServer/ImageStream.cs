/*
 * Defines a percentage knob using the feedback legends for an Addin. It has offset snapshot
 * storage in the Addin's AutoSection and relative grouping. Each hardware update traces the value
 * through Addin's trace source and calls DeleteBitmap on the Addin.
 */
using System;
using System.Diagnostics;
using PRIRORA.AudioServer.CmdIds;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.TempestLib.Devices;
using static PRIRORA.GenericFunctionLib.KnobGenericAssignerFunction;

namespace AudioServer
{
    internal class ImageStream : RealGenericFunction
    {
        static readonly RealValueEventArgs firstCancel = new RealValueEventArgs(0);

        private readonly Addin addin;

        public ImageStream(string baseName, int commandID, AssignerRegularity assignerRegularity, int storageEnum,
            Addin feedback) : base(firstCancel, -99.9, 99.9, Double.NaN, Double.NaN, false)
		{
			addin = feedback;

            // Unlike the other knobs, this assigner gets extra arguments: false, the default
            // ScaleType, and the numbers -25 and 25, which differ from the -99.9 and 99.9 given to
            // the base.
            SetFunctions(new KnobGenericAssignerFunction(baseName, assignerRegularity, commandID, storageEnum, DisplayAs.Percentage, PRIRORA.DisplayUtils.StandardLegends.FeedbackLegends, this, false, default(ScaleType), -25, 25),
                new OffsetRealSnapshotStorageGenericStorage(this, feedback.AutoSection), new OffsetRelativeMasterSlaveGenericGrouping(this));
		}

        void DeleteAspect()
        {
        }

        protected override void UpdateHardware()
        {
            Addin.sessionHandle.TraceEvent(TraceEventType.Verbose, 0, "SimpleDelayFeedbackFunction: Update Hardware called with value {0}", CurrentRealValue);
            addin.DeleteBitmap();
        }
    }
}
