/*
 * An enum function that holds a ShowMode for one path type and applies it through the QueryManager
 * singleton on each hardware update. It is built like QueryModeFunction, with the Mode/Show Mode
 * legends, showfile storage and no grouping, and it also uses the EnumChannelQueryMode display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.FrontPanel.Shared.Query;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class ShowModeFunction : EnumGenericFunction<ShowMode>
    {
        private AssignerRegularity pathType;

        /// <summary>
        /// A function to allow the setting of Show Mode as a class object
        /// </summary>
        public ShowModeFunction(string name, AssignerRegularity regularity, int group, int index, EnumValueEventArgs<ShowMode> initialValue, AssignerRegularity pathType)
            : base(initialValue, null, false)
        {
            // The path is set once here through the private setter and never changes afterwards.
            this.PathType = pathType;
            this.SetFunctions(new EnumGenericAssignerFunction<ShowMode>(name, regularity, group,
                                                                  index,
                                                             new[] { "Mode", "Show Mode" },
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
            // Any query is ended before the show mode changes.
            Singleton<QueryManager>.Instance.Unquery();
            Singleton<QueryManager>.Instance.SetShowMode(PathType, this.CurrentEnumValue.EnumValue);
            // The dry counterpart from ToDry is updated only when the options report dry paths.
            // For example, with HasDryPaths false only one SetShowMode call is made.
            if (Options.Options.HasDryPaths)
            {
                var otherPath = AssignerRegularityHelper.ToDry(PathType);
                Singleton<QueryManager>.Instance.SetShowMode(otherPath, this.CurrentEnumValue.EnumValue);
            }
        }
    }
}
