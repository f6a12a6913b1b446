namespace GraphicsAssigner
{
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Function for the coloured list
    /// </summary>
    internal class FileTableMethodTree : AssignerFunction
    {
        /// <summary>
        /// Initializes a new instance of the <see cref="ListPopulateFunction"/> class.
        /// </summary>
        /// <param name="controlName">The control name</param>
        public FileTableMethodTree(string controlName)
            : base(
                controlName + ".SelectedIndex",
                AssignerRegularity.Regularity,
                0,
                0,
                DisplayAs.Integer,
                null,
                InputValidity.Off,
                OutputValidity.On,
                DisplayUnits.Local,
                LedColourType.Colour,
                true)
        {
        }

        /// <summary>
        /// Sets the index
        /// </summary>
        public int EnableEditor
        {
            // The property is write-only; each assignment is sent straight to the displays and is
            // not stored.
            set
            {
                // Input is turned off for this function, so the index only goes out to displays
                // and never comes back in.
                SendToDisplays(new IntValueEventArgs(value));
            }
        }

        /// <summary>
        /// Process input.
        /// </summary>
        /// <param name="e">The event.</param>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
