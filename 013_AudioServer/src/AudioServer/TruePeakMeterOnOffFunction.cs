using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The true peak meter's release switch (written from TruePeakMeter's call, which no file held).
    /// Like its target knob it is stored, linked and displayed; nothing is sent to hardware from here.
    /// </summary>
    internal class TruePeakMeterOnOffFunction : BoolGenericFunction
    {
        static readonly string[] legends = { "Rel", "Release" };
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;

        public TruePeakMeterOnOffFunction(string name, AssignerRegularity regularity, int number, int index, AutoSection autoSection)
            : base(defaultValue, false)
        {
            SetFunctions(
                new SwitchGenericAssignerFunction(name, regularity, number, index, legends, this),
                new SnapshotStorageGenericStorage(this, autoSection),
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware() { }
    }
}
