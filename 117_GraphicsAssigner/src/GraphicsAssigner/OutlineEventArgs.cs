/*
 * Builds a string-valued assigner function whose legend is a format string filled with a display
 * number. If a number regularity is given, the number comes from the path number map for this
 * function's index, and the function listens for map changes to rebuild and resend the legend;
 * otherwise the raw index is shown. Input is ignored, so text only flows out to displays.
 */
using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.PathNumberMapViewer;

namespace GraphicsAssigner
{
    /// <summary>
    /// AssignerFunction for the bitmap object associated with the unit
    /// number assigned to the console
    /// </summary>
    public class OutlineEventArgs : AssignerFunction
    {
        /// <summary>
        /// Initialize the function
        /// </summary>
        public OutlineEventArgs(string name, AssignerRegularity regularity, int location, int index,
            string legendFormat, AssignerRegularity numberRegularity, LedColourType ledColour = LedColourType.NotSet)
            : base(name, regularity, location, index,
                   DisplayAs.DisplayAsString, null, InputValidity.InputValid,
                   OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, ledColour)
        {
            this.legendFormat = legendFormat;
            this.numberRegularity = numberRegularity;
            // Default for the NotSet case, e.g. index 3 with format "Unit {0}" shows "Unit 3".
            displayNumber = index;
            
            if (numberRegularity != AssignerRegularity.NotSet)
            {
                displayNumber = PathNumMapViewer.TheViewer.GetDisplayNumber(numberRegularity, index);
                // Subscribing only here means map changes are handled only when the number is
                // mapped.
                PathNumMapViewer.TheViewer.MapChanged += OnMapChanged;
            }
            // A display number of -1 is shown as "-".
            string number = (displayNumber == -1) ? "-" : displayNumber.ToString();
            string legend = String.Format(legendFormat, number);

            base.AddLegend(legend);

            SendToDisplays(new TextValueEventArgs(legend));
        }

        /// <summary>
        /// Respond to changes in the appropriate PathNumberMap by possibly
        /// changing the display number in the bitmap
        /// </summary>
        void OnMapChanged(object sender, AssignerRegularityEventArgs e)
        {
            if (e.Regularity == numberRegularity)
            {
                int number = PathNumMapViewer.TheViewer.GetDisplayNumber(numberRegularity, Index);
                // Only a real change rebuilds and resends the legend, so unrelated map updates
                // send nothing.
                if (number != displayNumber)
                {
                    displayNumber = number;
                    string numberString = (displayNumber == -1) ? "-" : displayNumber.ToString();
                    string legend = String.Format(legendFormat, numberString);

                    // Replacing rather than adding keeps a single current legend.
                    base.ReplaceLegends(new[] { legend });
                    SendToDisplays(new TextValueEventArgs(legend));
                }
            }
        }

        private string legendFormat;
        private AssignerRegularity numberRegularity;
        private int displayNumber;

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
