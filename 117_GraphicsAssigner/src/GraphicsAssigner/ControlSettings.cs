/*
 * A fixed "LayerPush" assigner function. It sends text input to an activator loader and pushes
 * named tile-layer data to its displays.
 */
namespace GraphicsAssigner {
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;

    internal class ControlSettings : AssignerFunction {
        private readonly ActivatorLoader loader;

        public ControlSettings(ActivatorLoader config) : base("LayerPush", AssignerRegularity.NoFunction, 0, 0, DisplayAs.Display22x16, null, InputValidity.Required, OutputValidity.Required, DisplayUnits.Switch, LedColourType.Monocolour, true) {
            this.loader = config;
        }

        /// <summary>
        /// Only TextValueEventArgs input is acted on, and its text goes to the loader's
        /// DeployToolbox. Any other argument type is ignored without error.
        /// </summary>
        protected override void Input(ValueEventArgs args) {
            TextValueEventArgs args2 = args as TextValueEventArgs;
            if (args2 != null) {
                this.loader.DeployToolbox(args2.TxtValue);
            }
        }

        /// <summary>
        /// The provider's AddDomain list is sent along with the name, so displays get that
        /// provider's current slots.
        /// </summary>
        public void GeneratePartition(string name, OptionsProvider groups) {
            base.SendToDisplays(new TileLayerEventArgs(name, groups.AddDomain));
        }
    }
}
