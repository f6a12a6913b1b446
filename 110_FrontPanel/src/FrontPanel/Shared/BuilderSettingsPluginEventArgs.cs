/*
 * Enum function over QueryMode, shown with the Invert2BarBar display style and stored in the
 * showfile as a plugin-slot item. It remembers the query path type it was built with. On each
 * hardware update it clears the current query, then sets the new mode for that path type and for
 * the path type's dry form, so both share one mode.
 */
using System.Diagnostics.CodeAnalysis;
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class BuilderSettingsPluginEventArgs : EnumGenericFunction<QueryMode>
    {
        private AssignerRegularity pathType;

        public BuilderSettingsPluginEventArgs(string name, AssignerRegularity regularity, int regular,
            int subRegular, EnumValueEventArgs<QueryMode> initialValue,
            AssignerRegularity queryPathType)
            : base(initialValue)
        {
            // Set before SetFunctions, so PathType is already in place for any later
            // UpdateHardware.
            PathType = queryPathType;
            SetFunctions(
                new EnumGenericAssignerFunction<QueryMode>(name, regularity, regular, subRegular,
                    new[] {"Mode", "Query Mode"}, this, DisplayAs.Invert2BarBar),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.PluginSlot),
                new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get => pathType;
            private set => pathType = value;
        }

        #region Overrides of GenericAssignerFunction<EnumValueEventArgs<QueryMode>,QueryMode>

        protected override void UpdateHardware()
        {
            // The dry form is worked out from PathType on each update rather than stored.
            AssignerRegularity dryRegularity = AssignerRegularityHelper.ToDry(PathType);
            // The current query is cleared before either mode is set, so no query stays active
            // under the old mode.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(dryRegularity, CurrentEnumValue.EnumValue);
        }

        #endregion
    }
}
