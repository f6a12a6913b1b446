using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// The loudness meter's global control switch ("LoudnessMeterGlobalControl"): off at first, stored in
    /// snapshots of its block's auto section and linked from master to slave. It drives no hardware: the
    /// meter block reads it when a global start, stop or reset comes in.
    /// </summary>
    internal class BitmapLayout : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private static readonly string[] legends = { "Glb", "Global" };

        public BitmapLayout(string name, AssignerRegularity regularity, int index, int subIndex, AutoSection autoSection)
            : base(defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction(name, regularity, index, subIndex, legends, this),
                new SnapshotStorageGenericStorage(this, autoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
        }
    }
}
