namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Singleton instance that creates the function holding the last
    /// touched master path.
    /// </summary>
    public class PluginConverterServerLayout : Singleton<PluginConverterServerLayout>
    {
        /// <summary>
        /// Initializes a new instance of the PluginConverterServerLayout class.
        /// </summary>
        public PluginConverterServerLayout()
        {
        }

        /// <summary>
        /// Creates the touched path function.
        /// </summary>
        public void SelectPartition()
        {
            // The instance is not stored. It stays alive only through whatever the base
            // constructor registers.
            new ToolbarSettingsServerLayout("MasterTouchedPath");
        }

        /// <summary>
        /// Derived class if for showing and communicating with GraphicsAssigner.
        /// </summary>
        private sealed class ToolbarSettingsServerLayout : AssignerFunction
        {
            /// <summary>
            /// Initializes a new instance of the ToolbarSettingsServerLayout class.
            /// </summary>
            /// <param name="name">The name of the function.</param>
            public ToolbarSettingsServerLayout(string name)
                : base(
                name,
                AssignerRegularity.PerConsole,
                0,
                0,
                DisplayAs.DisplayAsReal,
                new LayerPositionValueEventArgs(),
                InputValidity.InputValid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown,
                LedColourType.Red,
                true)
            {
            }

            /// <summary>
            /// Forwards incoming layer positions to the displays.
            /// </summary>
            /// <param name="e">The event arguments to use for input.</param>
            protected override void Input(ValueEventArgs e)
            {
                LayerPositionValueEventArgs args = e as LayerPositionValueEventArgs;
                if (args != null)
                {
                    // Any other event type is ignored, so only layer positions ever reach the
                    // displays.
                    this.SendToDisplays(args);
                }
            }
        }
    }
}
