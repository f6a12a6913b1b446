/*
 * An integer-valued generic function whose default and initial value sit one below the first
 * per-controlled-DAW number, shown as "Mstr" or "Master DAW". The constructor registers three
 * parts with the base: a linear knob assigner bound to the given function id, showfile storage
 * filed as a DAW control item, and no grouping. Its hardware update is empty, so this class itself
 * sends nothing out when the value changes.
 */
namespace AudioServer
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    class LineSerializer : IntRealGenericFunction
    {
        static readonly int firstDaw = AssignerRegularityHelper.Min(AssignerRegularity.PerControlledDaw);
        /// <summary>
        /// One below the lowest DAW number, so it matches no DAW; for example, if Min returns 1
        /// this is 0.
        /// </summary>
        public static readonly int childNames = firstDaw - 1;
        static readonly int lastDaw = AssignerRegularityHelper.Max(AssignerRegularity.PerControlledDaw);
        static readonly int defaultValue = childNames;
        static readonly RealValueEventArgs initialValue = new RealValueEventArgs(childNames);
        static readonly string[] displayNames = {"Mstr", "Master DAW"};
        
        public LineSerializer(FunctionId functionId) : base(initialValue, defaultValue, lastDaw, firstDaw)
        {
            this.SetFunctions(
            new KnobGenericAssignerFunction(
            functionId,
            DisplayAs.DisplayAsIntReal,
            displayNames,
            this,
            false,

            ScaleType.Linear,
            double.NaN,
            double.NaN,
            1,
            DisplayUnits.DisplayUnitsUnknown),
            
            new ShowfileStorageGenericStorage(
            this,
            GenericStorageProjectItemType.DawControl),
            
            new NoGenericGrouping(this));
        }
        
        /// <summary>
        /// Intentionally empty: the value is only stored and displayed here, never forwarded.
        /// </summary>
        protected override void UpdateHardware()
        {
        }
    }
}
