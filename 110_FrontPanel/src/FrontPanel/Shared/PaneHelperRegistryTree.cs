/*
 * Holds a ShowMode value for one path regularity and pushes it to the network list when the value
 * changes. The constructor stores the path type and registers three child trees: a named ShowMode
 * resource tree shown in decimal, a client stream tree, and a toolbox options tree.
 */
namespace FrontPanel.Shared
{

    using PRIRORA.NetworkTypes;

    using PRIRORA.GenericFunctionLib;

    using PRIRORA.UtilsLib;

    internal class PaneHelperRegistryTree : ReferenceContextRegistryTree<PRIRORA.NetworkTypes.ShowMode>
    {
        PRIRORA.NetworkTypes.AssignerRegularity pathType;

        public PaneHelperRegistryTree(string name, AssignerRegularity regularity, int regular, int index, EnumValueEventArgs<PRIRORA.NetworkTypes.ShowMode> initialValue, AssignerRegularity pathType)
            : base(initialValue)
        {
            PathType = pathType;

            PrintFunction(
                new ResourceTreeRegistryTree<PRIRORA.NetworkTypes.ShowMode>(
                    name, regularity, regular, index, new[] { "Mode", "Show Mode" }, this, DisplayAs.DecimalOnly
                ),
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.None),
                new ToolboxOptionsRegistryTree(this)
            );
        }

        public AssignerRegularity PathType
        {
            get
            {
                return pathType;
            }

            private set
            {
                pathType = value;
            }
        }

        /// <summary>
        /// ProcessBuilder runs first. The current ShowMode is then sent for PathType and, when dry
        /// paths are enabled in the options, also for PathType.ToDry(), so wet and dry paths
        /// receive the same value.
        /// </summary>
        protected override void UpdateHardware()
        {
            Singleton<NetworkListRegistryTree>.Instance.ProcessBuilder();
            Singleton<NetworkListRegistryTree>.Instance.AllocateTextFileAndTestStream(PathType, DisconnectReference.EnumValue);

            if (Options.Options.HasDryPaths)
            {
                var drySelectType = PathType.ToDry();
                Singleton<NetworkListRegistryTree>.Instance.AllocateTextFileAndTestStream(drySelectType, DisconnectReference.EnumValue);
            }
        }
    }
}
