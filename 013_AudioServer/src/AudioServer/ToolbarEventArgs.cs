namespace AudioServer
{
    using System.Collections.Generic;
    using System.Collections.ObjectModel;
    using System.Linq;
    using PRIRORA.AssignerLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;
    using Constants = PRIRORA.NetworkTypes.Constants;

    /// <summary>
    /// Provides a GenericFunction implementation for dealing with PathDisplayNumMaps.
    /// </summary>
    /// <remarks>
    /// It is expected that this is the GenericFunction for the root SelectionStack.
    /// An interesting use of the GenericFunction, not related to shoefile or button sync.  The value in
    /// the functions is simply stored and represented on the Nums.
    /// </remarks>
    internal class ToolbarEventArgs : GenericFunction
    {
        /// <summary>
        /// The SelectionStack for which this function provides Trim.
        /// </summary>
        private readonly ConditionFactory generatorCollection;

        /// <summary>
        /// Initializes a new instance of the <see cref="ToolbarEventArgs"/> class.
        /// </summary>
        /// <param name="name">The name of the assignerFunction.</param>
        /// <param name="regularity">The regularity of the assignerFunction.</param>
        /// <param name="colour">The colour of the assignerFunction.</param>
        /// <param name="group">The group of the assignerFunction.</param>
        /// <param name="initialMap">The initial display number map.</param>
        /// <param name="selectionStack">The SelectionStack for this DisplayNumMap function.</param>
        /// <param name="mapMode">Control mode.</param>
        public ToolbarEventArgs(
            string name,
            AssignerRegularity regularity,
            int colour,
            int group,
            PathDisplayNumMapValueEventArgs initialMap,
            ConditionFactory selectionStack,
            Constants.PathDisplayNumMapConstants.MapMode mapMode) :
                base(initialMap, excludeFromLinking: false)
        {
            this.generatorCollection = selectionStack;

            bool embeddedIo = mapMode == Constants.PathDisplayNumMapConstants.MapMode.System;
            ContextAttribute rootSelection = new ContextAttribute(
                name, regularity, colour, group, "Num", this);
            // Embedded IO uses no storage, so the map always stays at its default; any other mode
            // stores it in the showfile.
            GenericStorage shofileItem = embeddedIo
                ? (GenericStorage)new NoGenericStorage(this)
                : new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc);
            this.SetFunctions(rootSelection, shofileItem, new NoGenericGrouping(this));

            // NoGenericStorage implementation means map is always default and therefore not writeable.
            // Therefore, for embedded IO we hard code the function to Invalid.
            if (embeddedIo)
            {
                // This is set after SetFunctions, because GenericAssignerFunction is only
                // available once the functions are installed.
                this.GenericAssignerFunction.SetInputValidity(InputValidity.InputInvalid, true);
            }
        }

        /// <summary>
        /// Gets the Map that is stored in the GenericFunction.
        /// </summary>
        public PathDisplayNumMapValueEventArgs SearchResource
        {
            get
            {
                return (PathDisplayNumMapValueEventArgs)this.CurrentValue;
            }
        }

        /// <summary>
        /// Gets the SelectionStack that this function provides Display Numbers for.
        /// </summary>
        public ConditionFactory ListSolution
        {
            get
            {
                return this.generatorCollection;
            }
        }

        /// <summary>
        /// Overload of the required method, but in this case the value is already in
        /// the GenericFunction.  At then end of the assigner action the value is read
        /// back from the GenericFunction.
        /// </summary>
        protected override void UpdateHardware()
        {
            ConditionFactory.Trace.TraceEvent(
                System.Diagnostics.TraceEventType.Verbose,
                0,
                "DisplayNumMapFunction: Update Hardware called with value {0}",
                this.CurrentValue);
            this.generatorCollection.ClearStore();
        }

        /// <summary>
        /// If the requested value is the wrong type for the function, replace it with a
        /// default initialiser.
        /// </summary>
        /// <param name="requestedVal">Value requested.</param>
        /// <returns>Value to use.</returns>
        protected override ValueEventArgs RestrictValue(ValueEventArgs requestedVal)
        {
            ValueEventArgs startedMarkers = requestedVal;

            PathDisplayNumMapValueEventArgs num = requestedVal as PathDisplayNumMapValueEventArgs;

            // Values of the wrong type are traced and replaced with the initial value.
            if (num == null)
            {
                startedMarkers = this.InitValue;
                ConditionFactory.Trace.TraceEvent(
                    System.Diagnostics.TraceEventType.Error,
                    0,
                    "DisplayNumMapFunction.RestrictValue called with value of invalid type {0}",
                    requestedVal.GetType());
            }
            else
            {
                PathDisplayNumMapValueEventArgs initValue = this.InitValue as PathDisplayNumMapValueEventArgs;

                if (initValue == null)
                {
                    ConditionFactory.Trace.TraceEvent(
                        System.Diagnostics.TraceEventType.Error,
                        0,
                        "DisplayNumMapFunction.RestrictValue called but InitValue is of invalid type {0}",
                        this.InitValue.GetType());
                }
                else
                {
                    int count = initValue.DisplayNumMap.Count;
                    IReadOnlyList<int> numMap = num.DisplayNumMap;
                    int count2 = numMap.Count;

                    // The map length is forced to match InitValue's: longer maps are cut short,
                    // and shorter ones are padded with -1 (no display number). For example, an
                    // init of 4 and a request of [1,2] gives [1,2,-1,-1].
                    if (count2 != count)
                    {
                        IEnumerable<int> builder = null;
                        if (count2 > count)
                        {
                            builder = num.DisplayNumMap.Take(count);
                        }
                        else if (count2 < count)
                        {
                            builder = numMap.Concat(Enumerable.Repeat(-1, count - count2));
                        }

                        if (builder != null)
                        {
                            startedMarkers = new PathDisplayNumMapValueEventArgs(builder.ToList());
                        }
                    }
                }
            }

            return startedMarkers;
        }
    }
}
