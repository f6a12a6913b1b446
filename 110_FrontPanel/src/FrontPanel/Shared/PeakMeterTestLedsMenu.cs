namespace FrontPanel.Shared
{
    using System;
    using System.Text;

    using PRIRORA.CmdInterp;
    using PRIRORA.CmdInterpLib;
    using PRIRORA.GenericFunctionLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Device Backlight Colour Peak Meter Menu
    /// </summary>
    public class PeakMeterTestLedsMenu : ReferenceContextRegistryTree<BacklightColour>
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="PeakMeterTestLedsMenu" /> class.
        /// </summary>
        /// <param name="instanceName">Name of the instance.</param>
        /// <param name="visibility">The visibility.</param>
        /// <param name="azimuthRad">The Azimuth Rad.</param>
        /// <param name="finalElevationRad">The Final Elevation Rad.</param>
        /// <param name="valueAttributes">The value attributes.</param>
        /// <param name="scope">The scope.</param>
        /// <param name="tokens">The tokens.</param>
        public PeakMeterTestLedsMenu(string instanceName, AssignerRegularity visibility, int azimuthRad, int finalElevationRad, EnumValueEventArgs<BacklightColour> valueAttributes, SymbolScope scope = null, string[] tokens = null)
            : base(valueAttributes)
        {
            // Without caller tokens, the menu label falls back to "Back".
            this.PrintFunction(
                new ResourceTreeRegistryTree<BacklightColour>(instanceName, visibility, azimuthRad, finalElevationRad, tokens == null ? new[] { "Back" } : tokens, this, DisplayAs.DecimalNoPlusSign),
                new TextFileStackRegistryTree(this),
                new ToolboxOptionsRegistryTree(this));

            if (scope != null)
            {
                // Registers the console command; its help text lists every BacklightColour name
                // built by OrderMenu.
                scope.HideMethod(
                    new TeltanexScope(
                        "BACKlightColour",
                        "Reports or Sets the Tiles' Backlight Colour",
                        this.SelectComponent,
                        new PathHelper("value", "The new colour to use for Backlights:" + OrderMenu())));
            }
        }

        /// <summary>
        /// Updates the hardware.
        /// </summary>
        protected override void UpdateHardware()
        {
            // not relevant for tiles
        }

        /// <summary>
        /// Orders the menu.
        /// </summary>
        /// <returns>the collection of item strings</returns>
        private static string OrderMenu()
        {
            StringBuilder sb = new StringBuilder();
            // Iterates in the enum's value order, with each name prefixed by a space so it follows
            // the colon in the help text.
            foreach (BacklightColour backlightColour in Enum.GetValues(typeof(BacklightColour)))
            {
                sb.AppendFormat(" {0}", backlightColour);
            }

            return sb.ToString();
        }

        /// <summary>
        /// Commands the handler.
        /// </summary>
        /// <param name="inputArgs">The input arguments.</param>
        private void SelectComponent(IconDesigner inputArgs)
        {
            BacklightColour val;
            // With a value, the command sets the colour; without one, it reports the current
            // setting.
            if (inputArgs.NavigateSolution("value", out val))
            {
                // The new colour applies to all controls only after a reboot, as the console
                // message states.
                this.ProcessForm(new EnumValueEventArgs<BacklightColour>(val), false);
                Console.WriteLine("Reboot to apply new setting to all controls.");
            }
            else
            {
                Console.WriteLine("BacklightColour currently set to {0}.", this.DisconnectReference.EnumValue);
            }
        }
    }
}
