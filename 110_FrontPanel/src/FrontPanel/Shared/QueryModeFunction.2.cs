/*
 * An enum function that holds a QueryMode for one path type and pushes it to the QueryManager
 * singleton on each hardware update. The constructor fixes the path type and then registers an
 * enum assigner function with the Mode/Query Mode legends, showfile storage and no grouping.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class QueryModeFunction : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity pathType;

        /// <summary>
        /// A function to allow the setting of Query Mode as a class object
        /// </summary>
        public QueryModeFunction(string name, AssignerRegularity regularity, int group, int index, EnumValueEventArgs<QueryMode> initialValue, AssignerRegularity pathType)
            : base(initialValue, null, false)
        {
            // PathType has a private setter and is set only here, so each instance serves a single
            // path for its whole lifetime.
            this.PathType = pathType;
            this.SetFunctions(new EnumGenericAssignerFunction<QueryMode>(name, regularity, group, 
                                                                  index,
                                                             new[] { "Mode", "Query Mode" },
                                                             this, DisplayAs.EnumChannelQueryMode),
                                                                          new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Character),
                                                                          new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get { return this.pathType; }
            private set { this.pathType = value; }
        }

        protected override void UpdateHardware()
        {
            // ToDry maps PathType to its dry counterpart, and both paths receive the same mode
            // every time this runs.
            var otherPath = AssignerRegularityHelper.ToDry(PathType);

            // Any active query is ended first, so the new mode is applied while nothing is
            // queried.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, this.CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(otherPath, this.CurrentEnumValue.EnumValue);
        }
    }
}
