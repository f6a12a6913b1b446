/*
 * Holds a show mode for one path type, chosen with radio buttons and saved with the showfile. A
 * change clears the shared QueryManager's current query and then applies the new mode to that path
 * type.
 */
using Options;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class SelectionInfoMemoryResolver : EnumGenericFunction<ShowMode>
    {
        public SelectionInfoMemoryResolver(string keywords, AssignerRegularity Path, int Id, int Tile,
                EnumValueEventArgs<ShowMode> initial, AssignerRegularity type)
            : base(initial)
        {
            // Kept apart from Path, which only addresses the assigner function.
            PathType = type;

            SetFunctions(
                new EnumGenericAssignerFunction<ShowMode>(keywords, Path, Id, Tile, new[] { "Mode", "Show Mode" },
                          this, DisplayAs.RadioButton),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Switch),
                new NoGenericGrouping(this)
            );
        }

        public AssignerRegularity PathType { get; private set; }
       
        protected override void UpdateHardware()
        {
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);
            // The dry counterpart gets the mode only when the options report dry paths; otherwise
            // only PathType is updated.
            if (Options.Options.HasDryPaths)
            {
                var drypath = AssignerRegularityHelper.ToDry(PathType);
                Singleton<QueryManager>.Instance.SetShowMode(drypath, CurrentEnumValue.EnumValue);
            }
        }
    }
}
