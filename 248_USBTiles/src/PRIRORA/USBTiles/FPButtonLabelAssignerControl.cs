/*
 * Shows one button's label on a shared menu-tile bitmap display, at the corner fixed when the
 * control is built. Prepare messages are ignored, and each non-null value goes straight to that
 * display for the stored location.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;


namespace PRIRORA.USBTiles
{
    /// <summary>
    /// A DisplayControl that uses top-down IMenuTileBitmapDisplayControl.
    /// </summary>
    public class FPButtonLabelAssignerControl : AssignerControl
    {
        public enum Location
        {
            TopLeft,
            BottomLeft,
            BottomRight
        }

        private readonly IMenuTileBitmapDisplayControl bitmapDisplay;
        private readonly Location buttonLocation;

        public FPButtonLabelAssignerControl(string name, AssignerRegularity regularity, int regular, int index,
            IMenuTileBitmapDisplayControl display, Location location)
            : base(name, regularity, regular, index)
        {
            bitmapDisplay = display;
            buttonLocation = location;
        }

        public override void Prepare(PrepareEventArgs e)
        {
            // Don't need to do anything, we don't care when prepare happens
        }

        public override void Display(ValueEventArgs e)
        {
            if (e != null)
            {
                // A null value is dropped, so the label keeps whatever it showed last.
                bitmapDisplay.DisplayButtonLabel(buttonLocation, e);
            }
        }
    }
}
