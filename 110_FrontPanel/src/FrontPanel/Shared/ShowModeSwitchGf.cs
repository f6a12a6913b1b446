/*
 * ShowModeSwitchGf is a show-mode enum function tied to one path regularity. Its constructor wires
 * up a control converter, which uses the given name and address and is labelled "Mode"/"Show
 * Mode", together with a bitmap layout and a deployment scope. On each hardware update it clears
 * the bookmark context's actions and registers its path type with the current show mode. When the
 * HasDryPaths option is set, it also registers the dry variant of that path type.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.GenericFunctionLib;
using PRIRORA.UtilsLib;

namespace FrontPanel.Shared
{
    internal class ShowModeSwitchGf : FormHelper<ShowMode>
    {
        private AssignerRegularity pathType;

        /// <summary>
        /// The regularity, regular and index address the function itself, while pathRegularity,
        /// stored as PathType, names the path it controls. In ControlStack these are
        /// ControlShellFacilityTree and a switch-panel regularity.
        /// </summary>
        public ShowModeSwitchGf(string name, AssignerRegularity regularity, int regular, int index, EnumValueEventArgs<ShowMode> initialValue, AssignerRegularity pathRegularity)
            : base(initialValue)
        {
            PathType = pathRegularity;
            ReduceDatabase(new ControlConverter<ShowMode>(name, regularity, regular, index, new[] { "Mode", "Show Mode" }, this, DisplayAs.StretchFoot), new BitmapLayout(this, GenericStorageProjectItemType.Export), new DeploymentScope(this));
        }

        public AssignerRegularity PathType
        {
            get { return pathType; }
            private set { pathType = value; }
        }

        protected override void UpdateHardware()
        {
            // CleanAction runs before the registrations, so each update starts from an empty set
            // of actions.
            Singleton<BookmarkContext>.Instance.CleanAction();
            Singleton<BookmarkContext>.Instance.RegisterRegistry(PathType, LoadProcess.EnumValue);

            if (Options.Options.HasDryPaths)
            {
                // The dry path type is derived from PathType at each update and is not stored.
                AssignerRegularity dryPathType = AssignerRegularityHelper.ToDry(this.PathType);
                Singleton<BookmarkContext>.Instance.RegisterRegistry(dryPathType, LoadProcess.EnumValue);
            }
        }
    }
}
