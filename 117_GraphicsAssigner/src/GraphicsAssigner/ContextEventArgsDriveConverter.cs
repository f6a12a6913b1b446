namespace GraphicsAssigner
{
    using global::PRIRORA.AssignerLib;
    using global::PRIRORA.NetworkTypes;
    using global::PRIRORA.Severity;

    /// <summary>
    /// Specialisation of AssignerFunction.
    /// Reports the currently selected index of the SelectSwitchManager system to the displays.
    /// </summary>
    internal class ContextEventArgsDriveConverter : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ContextEventArgsDriveConverter"/> class.
        /// </summary>
        /// <param name="name">
        /// The AssignerFunction name
        /// </param>
        public ContextEventArgsDriveConverter(string name)
            : base(name + ".SelectedIndex", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsInt, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
        }

        /// <summary>
        /// Sets a new index to be shown as selected
        /// </summary>
        public int RebuildDeployment
        {
            set
            {
                // Setting the index only sends it to the displays; nothing is stored, so it has no
                // getter.
                this.SendToDisplays(new IntValueEventArgs(value));
            }
        }

        /// <summary>
        /// Model behavior upon receiving an AssignerArg
        /// </summary>
        /// <param name="e">
        /// The Assigner Event Argument
        /// </param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
