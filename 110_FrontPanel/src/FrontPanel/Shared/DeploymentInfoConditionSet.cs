/*
 * Holds a ShowMode enum value as an assigner function that is shown as a pulse switch and saved
 * with the showfile storage. Each time the value is applied, it clears the current query and then
 * sets the mode on the QueryManager for PathType. When the options report dry paths, it also sets
 * the mode for the matching dry path.
 */
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.KnownFunctionIds;
using PRIRORA.NetworkTypes.Serialization.ValueTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class DeploymentInfoConditionSet : EnumGenericFunction<ShowMode>
    {
        private AssignerRegularity pathType;

        public DeploymentInfoConditionSet(string name, AssignerRegularity regularity, int index, int subIndex, EnumValueEventArgs<ShowMode> initialValue, AssignerRegularity path)
            : base(initialValue, null, false)
        {
            PathType = path;
            SetFunctions(new EnumGenericAssignerFunction<ShowMode>(
                name,
                regularity,
                index,
                subIndex,
                new[] { "Mode", "Show Mode" },
                this,
                DisplayAs.PulseSwitch),
                new ShowfileStorageGenericStorage(this, GenericStorageProjectItemType.Value),
                new NoGenericGrouping(this));
        }

        public AssignerRegularity PathType
        {
            get { return pathType; }
            private set { pathType = value; }
        }

        protected override void UpdateHardware()
        {
            // Unquery runs on every update, before either SetShowMode call.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetShowMode(PathType, CurrentEnumValue.EnumValue);
            // Without dry paths, only PathType itself receives the mode.
            if (Options.Options.HasDryPaths)
            {
                var dryPathType = PathType.ToDry();
                Singleton<QueryManager>.Instance.SetShowMode(dryPathType, CurrentEnumValue.EnumValue);
            }
        }
    }
}
