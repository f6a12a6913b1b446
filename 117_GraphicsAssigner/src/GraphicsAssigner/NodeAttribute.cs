using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function to display text on a graphic.
    /// </summary>
    public class NodeAttribute : AssignerFunction
    {
        /// <summary>
        /// Constructor, calls all the base class members
        /// and sets up as normal.
        /// </summary>
        /// <param name="funcName"></param>
        /// <param name="regularity"></param>
        /// <param name="regular"></param>
        /// <param name="strip"></param>
        /// <param name="colour">Colour of label display.</param>
        public NodeAttribute(string funcName, AssignerRegularity regularity, int regular, int strip, LedColourType colour)
            : base(funcName, regularity, regular, strip, DisplayAs.Text, new RealValueEventArgs(0d), InputValidity.Analog, OutputValidity.Analog, DisplayUnits.Numeric, colour, true)
        {
        }

        /// <summary>
        /// Not used.
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e) { }

        /// <summary>
        /// Sets a fixed range for the prepare data.
        /// </summary>
        protected override void CollatePrepareData()
        {
            // Creates real-valued prepare data when none exists; if it exists but is not
            // real-valued, the cast gives null.
            if (this.PrepareData == null)
            {
                this.PrepareData = new RealPrepareEventArgs();
            }
            RealPrepareEventArgs prepare = PrepareData as RealPrepareEventArgs;
            // Fixes both the travel and the scaled range to 0 to 0.1 whatever was there before, so
            // the base collation sees only this range.
            prepare.TravelMin = prepare.ScaledMin = 0;
            prepare.TravelMax = prepare.ScaledMax = 0.1;
            base.CollatePrepareData();
        }
    }
}
