/*
 * Exposes a distance setting for a MenuItemContext owner as a real value from 0.5 to 3.0, with a
 * default of 2. The constructor registers a linear knob assigner shown as a distance, an offset
 * snapshot storage on the owner's AutoSection, and a master/slave link. UpdateHardware calls the
 * owner's SavePath.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class TextFileStack : RealGenericFunction
    {
        private static readonly string[] names = { "Dist", "Distance" };
        /// <summary>
        /// Unlike the zero-default siblings, this default is off-centre: the midpoint of 0.5 to 3.0
        /// is 1.75, so 2 lies nearer the upper bound.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(2);

        private readonly MenuItemContext parent;

        public TextFileStack(string nameToken, AssignerRegularity reasonCount, int syncObjectLength,
            int activeKeywords, MenuItemContext activeNames) 
            : base(defaultValue, 0.5, 3.0, double.NaN, double.NaN, false)
        {
            parent = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount,
                syncObjectLength, activeKeywords, DisplayAs.DisplayAsDistance, names, this, false,
                ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown,
                KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection), 
                new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.SavePath();
        }
    }
}
