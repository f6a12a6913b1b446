/*
 * Real-valued mic sensitivity setting of a QueueScope owner, starting at 2.45 with 0.001 and
 * double.MaxValue as its next base arguments, shown on a knob in decibel units, saved in the
 * owner's snapshot section and group-linked; each hardware update traces the value and calls the
 * owner's OpenDeployment.
 */
using System.Diagnostics;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    internal class DirectoryHelper : RealGenericFunction
    {
        private readonly QueueScope owner;
        private static readonly string[] legends = { "MicS", "Mic Sens", "Mic Sensitivity" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(2.45);

        public DirectoryHelper(string name, int regular, AssignerRegularity regularity, int index, QueueScope owner)
            : base(defaultValue, 0.001, double.MaxValue, double.NaN, double.NaN, false)
        {
            this.owner = owner;
            SetFunctions(
                new KnobGenericAssignerFunction(name, regularity, regular, index, DisplayAs.Real, legends, this, false, ScaleType.Linear, double.NaN,
                    double.NaN, 1, DisplayUnits.Decibels, KnobGenericAssignerFunction.LinkBehaviour.Group),
                new SnapshotStorageGenericStorage(this, owner.AutoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            QueueScope.rootFont.TraceEvent(TraceEventType.Verbose, 0, "FenledexMeterMicSensitivityFunction: Update Hardware called with value {0}", CurrentRealValue.RealValue);
            // The owner reads the new value itself; nothing is passed in the call.
            owner.OpenDeployment();
        }
    }
}
