/*
 * Provides an enum front-panel function over QueryMode, labelled "Mode"/"Query Mode", shown as a
 * dry single endless toggle and kept in showfile storage. It remembers the path regularity given
 * at construction. On each hardware update it clears all current queries through the QueryManager
 * singleton, then applies the current mode to that path and to its dry counterpart.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;


namespace FrontPanel.Shared
{
    internal class TreeNodeTreeMethodTree : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity parentOutputAndchildWrapper;

        public TreeNodeTreeMethodTree(string outputCollection, AssignerRegularity childWrapper, int previousLine, int logCollection, EnumValueEventArgs<QueryMode> cancelDisposed, AssignerRegularity queryPosition)
            : base(cancelDisposed)
        {
            PathType = queryPosition;

            SetFunctions(
                new EnumGenericAssignerFunction<QueryMode>(outputCollection, childWrapper, previousLine, logCollection, new[] { "Mode", "Query Mode" }, this, DisplayAs.DrySingleEndlessToggle),
                new ShowfileStorageGenericStorage(this, DataType.ShowfileStorageType),
                new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get { return parentOutputAndchildWrapper; }
            private set { parentOutputAndchildWrapper = value; }
        }

        protected override void UpdateHardware() { 
            // AssignerRegularityHelper.ToDry gives the dry regularity that matches PathType, so
            // both receive the same mode below.
            AssignerRegularity dryRegularity = AssignerRegularityHelper.ToDry(PathType);
            
            // unquery everything else first
            Singleton<QueryManager>.Instance.Unquery();

            // Because Unquery runs first, the mode is set starting from no active queries, and the
            // same enum value then goes to both regularities.
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(dryRegularity, CurrentEnumValue.EnumValue);
        }        
    }
}
