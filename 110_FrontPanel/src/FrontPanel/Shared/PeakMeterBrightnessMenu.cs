namespace FrontPanel.Shared
{
    using PRIRORA.CmdInterpLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Peak Meter Brightness Menu
    /// </summary>
    public class PeakMeterBrightnessMenu : ToolboxTableRegistryTree
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeakMeterBrightnessMenu" /> class.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="visibility">The visibility.</param>
        /// <param name="azimuthRad">The Azimuth Rad.</param>
        /// <param name="finalElevationRad">The Final Elevation Rad.</param>
        /// <param name="valueAttributes">The value attributes.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="lowerLimit">The lower limit.</param>
        /// <param name="upperLimit">The upper limit.</param>
        public PeakMeterBrightnessMenu(
            string instanceName,
            AssignerRegularity visibility,
            int azimuthRad,
            int finalElevationRad,
            RealValueEventArgs valueAttributes,
            string scope = null,
            double lowerLimit = 0.0,
            double upperLimit = 100.0)
            : base(valueAttributes, 0.0, 100.0, lowerLimit, upperLimit)
        {
            // The storage range is fixed at 0–100 percent, and lowerLimit and upperLimit narrow
            // the accepted values within it. The step is 1.0 and it is shown with one decimal and
            // the "Brt" label.
            base.PrintFunction(
                new ComponentEditorRegistryTree(
                instanceName,
                visibility,
                azimuthRad,
                finalElevationRad,
                DisplayAs.PlainDecimal1,
                new[] { "Brt" },
                this,
                false,
                ScaleType.Linear,
                double.NaN,
                double.NaN,
                1.0,
                DisplayUnits.Percent
                ),
                new CommandServiceRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));
        }

        /// <summary>
        /// Updates device hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // nothing
        }
    }
}
