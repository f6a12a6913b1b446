/*
 * Holds a single boolean panel setting, starting true, that turns all switch following on or off.
 * ControlLoader builds one of these and checks its value before it looks at any individual follow
 * setting.
 */
namespace FrontPanel.Shared
{
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    internal class ActivitySite : ConnectionType
    {
        private static readonly BoolValueEventArgs DefaultValue = BoolValueEventArgs.True;
        private static readonly string[] Legends = new[] { "FwAc", "FollowActive" };

        private readonly ControlLoader loader;

        public ActivitySite(string beaconId, AssignerRegularity controlId, int functionId, int workspacePosition,
            ControlLoader wrapper)
            : base(DefaultValue)
        {
            ReduceDatabase
            (
                new TextFile(beaconId, controlId, functionId, workspacePosition, Legends, this),
                new BitmapLayout(this, GenericStorageProjectItemType.Normal),
                new DeploymentScope(this)
            );

            loader = wrapper;
        }

        protected override void UpdateHardware()
        {
            // ControlLoader.QuoteReference has no body, so a hardware update of this setting
            // causes nothing further.
            loader.QuoteReference();
        }
    }
}
