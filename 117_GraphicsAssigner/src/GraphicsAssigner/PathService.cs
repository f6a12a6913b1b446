using System;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Display a PRIRORA.NetworkTypes.FaderPath instance composed of a Regularity and Regular.
    /// </summary>
    public class PathService : AssignerFunction
    {
        AssignerRegularity regularity;
        readonly bool longLabel;

        /// <summary>
        /// Constructs an PRIRORA.NetworkTypes.FaderPath instance composed of a PRIRORA.NetworkTypes.AssignerRegularity and Regular number.
        /// </summary>
        /// <param name="childHandler">UI configuration Id</param>
        /// <param name="sessionPosition">assigner Regularity is shown as 'MF', 'FF', etc.</param>
        public PathService(string childHandler, bool sessionPosition)
            : base(childHandler, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch,
                new TextValueEventArgs(AssignerRegularityHelper.Label(AssignerRegularity.NotSet)),  //s = 4 or 8 character - can change at runtime
                InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            longLabel = sessionPosition;
        }

        /// <summary>
        /// Set which path is displayed.
        /// Allow user to change between the three path assigners.
        /// </summary>
        public AssignerRegularity BatchBuildForm
        {
            set
            {
                // Setting the same regularity again does not refresh the label.
                if (regularity != value)
                {
                    regularity = value;
                    UpdateDisplay();
                }
            }
        }

        /// <summary>
        /// Input is ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            return; // Do nothing because output text can't be changed.
        }

        private void UpdateDisplay()
        {
            // longLabel picks the long text over the short two-letter style label.
            string newLabel = (longLabel) ? regularity.LongLabel() : regularity.Label();
            SendToDisplays(new TextValueEventArgs(newLabel));
        }
    }
}
