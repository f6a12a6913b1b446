/*
 * Exposes a high-frequency balance for a MenuItemContext owner as a real value from -3.0 to 3.0,
 * with a default of 0. The constructor registers a linear knob assigner displayed as a plain real,
 * an offset snapshot storage on the owner's AutoSection, and a master/slave link. UpdateHardware
 * calls the owner's SelectReference.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    class FileLoader : RealGenericFunction
    {
        private static readonly string[] names = { "HF", "HF Bal", "High Freq Balance" };

        private readonly MenuItemContext parent;
        /// <summary>
        /// The default of 0 sits at the midpoint of the -3.0 to 3.0 range given to the base.
        /// </summary>
        private static readonly RealValueEventArgs defaultValue = new RealValueEventArgs(0);

        public FileLoader(string nameToken, AssignerRegularity reasonCount,
            int syncObjectLength, int activeKeywords, MenuItemContext activeNames)
            : base(defaultValue, -3.0, 3.0, double.NaN, double.NaN, false)
        {
            parent = activeNames;

            SetFunctions(new KnobGenericAssignerFunction(nameToken, reasonCount,
                syncObjectLength, activeKeywords, DisplayAs.DisplayAsReal, names,
                this, false, ScaleType.Linear, double.NaN, double.NaN, 1.0, DisplayUnits.DisplayUnitsUnknown,
                KnobGenericAssignerFunction.LinkBehaviour.Independent, false, false, 1.0),
                new OffsetRealSnapshotStorageGenericStorage(this, parent.AutoSection), new LinkToMasterSlaveGenericGrouping(this));
        }

        protected override void UpdateHardware()
        {
            parent.SelectReference();
        }
    }
}
