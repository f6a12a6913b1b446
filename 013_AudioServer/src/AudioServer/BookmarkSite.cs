/*
 * Exposes a real-valued pitch setting for a NetworkTable owner, bounded from -180.0 to 180.0 with
 * a default of 0 and shown as an angle. The constructor wires a linear knob assigner, an offset
 * snapshot storage on the owner's AutoSection, and an offset-relative grouping. UpdateHardware
 * calls the owner's UpdatePitch.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class BookmarkSite : RealGenericFunction
    {
        private static readonly string[] names = { "Ptch", "Pitch" };
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        private readonly NetworkTable parent;

        public BookmarkSite(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, NetworkTable activeNames)
            : base(defaultValue, -180.0, 180.0, double.NaN, double.NaN, false)
        {
            parent = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount, syncObjectLength, activeKeywords,
                DisplayAs.DisplayAsAngle, names, this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0,
                DisplayUnits.DisplayUnitsUnknown, KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection), new
                OffsetRelativeMasterSlaveGenericGrouping(this, null));
        }

        protected override void UpdateHardware()
        {
            parent.UpdatePitch();
        }
    }
}
