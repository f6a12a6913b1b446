namespace FrontPanel.Shared
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Function that sends the layer position of the current strip spill to the panels.
    /// </summary>
    public class EditorScope : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="EditorScope"/> class.
        /// </summary>
        /// <param name="firstChannel">The first channel.</param>
        public EditorScope(int firstChannel)
            : base("SpillInfo", AssignerRegularity.Manual, 0, firstChannel, DisplayAs.SwitchMomentary, new LayerPositionValueEventArgs(), InputValidity.Valid, OutputValidity.Valid, DisplayUnits.None, default(LedColourType), true)
        {
        }

        /// <summary>
        /// Handles input from the panel.
        /// </summary>
        /// <param name="e">The event args corresponding to the activity on the panel.</param>
        protected override void Input(ValueEventArgs e)
        {
            // This is used for output only.
        }
    }
}
