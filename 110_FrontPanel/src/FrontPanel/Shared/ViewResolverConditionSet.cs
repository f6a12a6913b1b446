/*
 * Holds a QueryMode enum value as an assigner function that is shown as a pulse switch and saved
 * with the showfile storage. Each update clears the current query, then sets the mode on the
 * QueryManager for both PathType and its dry counterpart.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.KnownFunctionIds;
using PRIRORA.NetworkTypes.Serialization.ValueTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class ViewResolverConditionSet : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity pathType;

        public ViewResolverConditionSet(string name, AssignerRegularity regularity, int index, int subIndex, EnumValueEventArgs<QueryMode> initialValue, AssignerRegularity path)
            : base(initialValue, null, false)
        {
            PathType = path;
            SetFunctions(new EnumGenericAssignerFunction<QueryMode>(name, regularity, index, subIndex, new[] { "Mode", "Query Mode" }, this, DisplayAs.PulseSwitch), 
                         new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Value), 
                         new NoGenericGrouping(this));
        }

        /// <summary>
        /// Fixed at construction, because the private setter is used only by the constructor.
        /// </summary>
        public AssignerRegularity PathType
        {
            get { return pathType; }
            private set { pathType = value; }
        }

        protected override void UpdateHardware()
        {
            AssignerRegularity dryPathType = PathType.ToDry();
            
            Singleton<QueryManager>.Instance.Unquery();

            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            // The dry path is set on every update, with no check of Options.HasDryPaths, unlike
            // the show mode condition set.
            Singleton<QueryManager>.Instance.SetQueryMode(dryPathType, CurrentEnumValue.EnumValue);
        }
    }
}
