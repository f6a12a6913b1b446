using System.Collections.Generic;
using System.Drawing;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.USBTiles
{
    // Base definition of an interactive Tile Bitmap Display
    public abstract class TileBitmapDisplayControl : AssignerControl
    {
        private readonly TileBitmapDisplay tileBitmapDisplay;
        private bool inTestMode;

        protected TileBitmapDisplayControl(string name, AssignerRegularity regularity, int regular, int index, TileBitmapDisplay tileBitmapDisplay)
            : base(name, regularity, regular, index)
        {
            this.tileBitmapDisplay = tileBitmapDisplay;
        }

        protected TileBitmapDisplay BitmapDisplay
        {
            get { return tileBitmapDisplay; }
        }

        public bool InTestMode
        {
            get { return inTestMode; }
            set { inTestMode = value; }
        }

        // Clears and un-inverts the display when it is disconnected
        protected override void ProcessDisconnection()
        {
            // The display is cleared before the inversion is turned off, so the disconnection
            // state is shown on a blank, non-inverted screen.
            BitmapDisplay.Send(null);
            BitmapDisplay.InverseDisplay(false);
            base.ProcessDisconnection();
        }

        // An implementation not requiring any device to have been opened
        public override void Prepare(PrepareEventArgs e)
        {
        }

        // Values that a display does not show are ignored
        public override void Display(ValueEventArgs e)
        {
        }

        // Returns the longest string that fits, or null if none does
        protected string FindStringToFit(List<string> stringList, int x, int y, int width, int height, TileBitmapDisplayFonts.FontList font = TileBitmapDisplayFonts.FontList.Medium, bool toUpper = true)
        {
            if (stringList != null)
            {
                // Create a new TileBitmap in which to test the size of the string to display
                TileBitmap testBitmap = new TileBitmap(BitmapDisplay.BitmapWidth, BitmapDisplay.BitmapHeight);
                // Every pass removes at least the tested string, so the loop ends; the caller's
                // list is emptied as a side effect when nothing fits.
                while (stringList.Count > 0)
                {
                    // Each pass tries the longest remaining candidate; ties go to the later entry
                    // because of the >= comparison. Truncation is only allowed on the last
                    // candidate, so shorter alternatives are tried before any earlier one is cut
                    // down.
                    var longestString = stringList.Aggregate("", (longest, next) => (next.Length >= longest.Length) ? next : longest);
                    if (longestString != null && testBitmap.DrawString(longestString, x, y, width, height, font, toUpper, StringAlignment.Center, StringAlignment.Center, stringList.Count == 1))
                        return longestString;
                    // If string is too long remove all items from the list that are equal to it
                    stringList.RemoveAll(candidate => candidate == longestString);
                }
            }
            return null;
        }
    }
    /// <summary>
    /// Base class for displays that show various value legends, possibly with a white flash, interleaved with coloured specific legends
    /// </summary>
    public abstract class ValueLegendTileBitmapDisplayControl : TileBitmapDisplayControl, PRIRORA.DeviceManagement.IDisplaysLegendOrValue
    {
        /// <summary>
        /// The args from which the legend was most recently generated. Used to check if a new copy is needed
        /// </summary>
        protected PrepareEventArgs LastLegendPrepareEventArgs;

        protected ValueLegendTileBitmapDisplayControl(string name, AssignerRegularity regularity, int regular, int index, TileBitmapDisplay tileBitmapDisplay) : base(name, regularity, regular, index, tileBitmapDisplay) { }

        // Display value methods

        public void DisplayPrepareData(PrepareEventArgs args)
        {
            DisplayLegend(args);
        }


        public void DisplayLegend(PrepareEventArgs args)
        {
            // Keep a copy of the passed arguments unless they equal the last ones kept
            if (LastLegendPrepareEventArgs == null || !LastLegendPrepareEventArgs.Equals(args))
                LastLegendPrepareEventArgs = (PrepareEventArgs)args.Clone();
            CheckAndDrawLegend(args);
        }

        // Output the specific legend localisation,unit/range or "Disconnected" if the device has disconnected
        protected abstract void DrawLegend(PrepareEventArgs args);

        protected virtual void CheckAndDrawLegend(PrepareEventArgs args)
        {
            // The stored copy is drawn rather than the passed args, so overrides that call base
            // draw the last kept legend.
            DrawLegend(LastLegendPrepareEventArgs);
        }

        public virtual void DisplayValue(PRIRORA.DisplayUtils.ValueDisplayStringGenerator valueDisplayStringGenerator, ValueEventArgs args, PrepareEventArgs lastPrepareArgs, bool recentlyMoved)
        {
            // Only draw the value while the output is valid
            if (lastPrepareArgs.OutputValid == OutputValidity.OutputValid)
            {
                var displayString = valueDisplayStringGenerator.FullDisplayString(args, lastPrepareArgs);
                // Draw the masked display string
                DrawValueString(displayString);
            }
        }

        protected abstract void DrawValueString(string valueString);
    }
}
