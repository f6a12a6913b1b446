using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// A DisplayControl that uses top-down IMenuTileBitmapDisplayControl.
    /// </summary>
    public class FPGroupLabelAssignerControl : AssignerControl
    {
        private readonly IMenuTileBitmapDisplayControl bitmapDisplay;
        /// <summary>
        /// True only while the most recent Prepare was a full, valid pass.
        /// </summary>
        private bool sessionInitialized = false;
        // The persistent store for the display value. Allows us to re-display it when the display is refreshed.
        private ValueEventArgs displayedValue;

        public FPGroupLabelAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            IMenuTileBitmapDisplayControl display)
            : base(name, regularity, regular, index)
        {
            bitmapDisplay = display;
        }
        // This allows presenting a well-formed empty display message to the tile to avoid artefacts.
        static readonly TextValueEventArgs emptyText = new TextValueEventArgs(string.Empty);

        // Prepare
        // If this is not a full preparation pass (OutputValidity.OutputValid) then clear the stored value and blank the display.
        // Display
        // Store any value that is not temporary text and show it. Until the session is initialised, empty text is shown instead.

        public override void Prepare(PrepareEventArgs e)
        {
            // Any Prepare that is not valid drops the stored label and blanks the tile at once.
            sessionInitialized = e.OutputValid == OutputValidity.OutputValid;
            if (!sessionInitialized)
            {
                displayedValue = null;
                Display();
            }
        }

        public override void Display(ValueEventArgs e)
        {
            // Temporary text is neither stored nor shown, so the stored label stays.
            if (!(e is TempTextValueEventArgs))
            {
                displayedValue = e;
                Display();
            }
        }

        private void Display()
        {
            var value = displayedValue;
            // Empty text is sent instead of null, so the tile always gets a well-formed message.
            bitmapDisplay.DisplayFPLabel((sessionInitialized && value != null) ? value : emptyText);
        }
    }
}
