/*
 * A per-console boolean switch for overview screen zoom mode, defaulting to false. It is stored
 * with showfile misc items and has no grouping.
 */
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared
{
    public class OverviewZoomModeFunction : BoolGenericFunction
    {
        private static readonly BoolValueEventArgs defaultValue = BoolValueEventArgs.False;
        private static readonly string[] functionNames = { "OvZm", "Overview screen zoom mode" };

        public OverviewZoomModeFunction() : base(defaultValue, false)
        {
            SetFunctions(new SwitchGenericAssignerFunction("OverviewZoomModeFunction",
                AssignerRegularity.PerConsole, 0, 0,
                functionNames, this),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Misc),
                new NoGenericGrouping(this));
        }

        /// <summary>
        /// Left empty because the value drives no hardware; changes only update the function's
        /// state.
        /// </summary>
        protected override void UpdateHardware()
        {
            // No implementation
        }
    }
}
