/*
 * Real-valued sensitivity calibration gain of a QueueScope owner, starting at 0.0 with -120.0 and
 * 120.0 as its next base arguments, shown on a knob as positive decibels, saved in the owner's
 * snapshot section and group-linked; each hardware update traces the value and calls the owner's
 * ChangeFile.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DockingPaneStream : RealGenericFunction
    {
        private readonly QueueScope owner;
        private static readonly string[] legends = { "SCG", "SnsCalGn", "Sens Cal Gn", "Sens Calib Gain" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0.0);

        public DockingPaneStream(string name, int regular, AssignerRegularity regularity, int index, QueueScope owner)
            : base(defaultValue, -120.0, 120.0, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.PositiveDecibels, legends, this, false, ScaleType.Linear,
                    double.NaN, double.NaN, 1, DisplayUnits.Decibels, KnobGenericAssignerFunction.LinkBehaviour.Group),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            QueueScope.rootFont.TraceEvent(TraceEventType.Verbose, 0, "FenledexMeterSensitivityCalibrationGainFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            // Unlike the mic sensitivity setting, which calls OpenDeployment, this value reaches
            // the owner through ChangeFile.
            owner.ChangeFile();
        }
    }
}
