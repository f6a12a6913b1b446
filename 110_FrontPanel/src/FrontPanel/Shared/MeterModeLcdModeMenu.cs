namespace FrontPanel.Shared
{
    using PRIRORA.CmdInterpLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Meter Mode LCD Mode Menu
    /// </summary>
    public class MeterModeLcdModeMenu : ReferenceContextRegistryTree<PathLabelLcd>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="MeterModeLcdModeMenu" /> class.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="visibility">The visibility.</param>
        /// <param name="azimuthRad">The Azimuth Rad.</param>
        /// <param name="finalElevationRad">The Final Elevation Rad.</param>
        /// <param name="valueAttributes">The value attributes.</param>
        /// <param name="tokens">The tokens.</param>
        public MeterModeLcdModeMenu(string instanceName, AssignerRegularity visibility, int azimuthRad, int finalElevationRad, EnumValueEventArgs<PathLabelLcd> valueAttributes, string[] tokens = null)
            : base(valueAttributes)
        {
            // Without caller tokens, the labels fall back to "Show" and "Show Mode".
            this.PrintFunction(
                new ResourceTreeRegistryTree<PathLabelLcd>(instanceName, visibility, azimuthRad, finalElevationRad, tokens == null ? new[] { "Show", "Show Mode" } : tokens, this, DisplayAs.DecimalNoPlusSign),
                new ClientStreamRegistryTree(this, GenericStorageProjectItemType.FirmwareUpdate),
                new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // not relevant for tiles
        }
    }
}
