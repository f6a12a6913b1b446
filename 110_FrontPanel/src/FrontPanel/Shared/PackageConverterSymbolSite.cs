/*
 * Holds a query mode for one kind of path as a togglespin panel control that is saved in the
 * showfile. Each time the value is applied, it clears any active query in the query manager and
 * sets the same mode for both the path kind and its dry counterpart. This keeps the two in step.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.FrontPanel.Shared.Query;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;
    using PRIRORA.UtilsLib;

    internal class PackageConverterSymbolSite : EnumGenericFunction<QueryMode>
    {
        /// <summary>
        /// Fixed at construction; the setter is private, so the path kind never changes afterwards.
        /// </summary>
        private AssignerRegularity pathType;

        public PackageConverterSymbolSite(string name, AssignerRegularity regularity, int regular, int subRegular, EnumValueEventArgs<QueryMode> defaultValue, AssignerRegularity pathRegularity)
            : base(defaultValue, null, false)
        {
            PathType = pathRegularity;

            SetFunctions(
                    new EnumGenericAssignerFunction<QueryMode>(name, regularity, regular, subRegular, new[] { "Mode", "Query Mode" }, this, DisplayAs.Togglespin),
                    new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.ContainerSelectionItem),
                    new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get => pathType; 
            private set => pathType = value;
        }

        /// <summary>
        /// Unquery comes first, so a query started under the old mode does not survive into the new
        /// one.
        /// </summary>
        protected override void UpdateHardware()
        {
            // ToDry maps the path kind to its dry partner, which is given the same mode on the
            // next lines.
            AssignerRegularity dryType = AssignerRegularityHelper.ToDry(PathType);

            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetQueryMode(PathType, CurrentEnumValue.EnumValue);
            Singleton<QueryManager>.Instance.SetQueryMode(dryType, CurrentEnumValue.EnumValue);
        }
    }
}
