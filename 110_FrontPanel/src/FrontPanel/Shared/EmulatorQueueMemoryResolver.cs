/*
 * Holds a query mode for one path type, chosen with radio buttons and saved with the showfile.
 * Whenever the mode changes, the shared QueryManager drops its current query and then applies the
 * new mode to that path type and to its dry counterpart.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    class EmulatorQueueMemoryResolver : EnumGenericFunction<QueryMode>
    {
        public EmulatorQueueMemoryResolver(string keywords, AssignerRegularity Path, int Id, int Tile, 
                EnumValueEventArgs<QueryMode> initial, AssignerRegularity type)
            : base(initial)
        {
            PathType = type;

            SetFunctions(
                new EnumGenericAssignerFunction<QueryMode>(keywords, Path, Id, Tile, new[] { "Mode", "Query Mode" },
                          this, DisplayAs.RadioButton),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Switch),
                new NoGenericGrouping(this)
            );
        }

        /// <summary>
        /// Set once at construction, and separate from the Path argument, which only addresses the
        /// assigner function.
        /// </summary>
        public AssignerRegularity PathType { get; private set; }


        protected override void UpdateHardware()
        {
            var drypath = AssignerRegularityHelper.ToDry(PathType);
            // The current query is cleared first, so no query stays live under the old mode.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(drypath, CurrentEnumValue.EnumValue);
        }
    }
}
