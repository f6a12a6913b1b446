using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Provides an associated LED to show the same colour as a control on the desk. 
    /// This could be a pad or button below a potentiometer 
    /// </summary>
    public class ColourFunction : AssignerFunction
    {
        /// <summary>
        /// Shows as a numeric control whose only purpose is to carry the base colour; input and
        /// output are both ignored.
        /// </summary>
        public ColourFunction(string name, AssignerRegularity regularity, int regular, int index, LedColourType colour)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsReal, new RealValueEventArgs(0.0), InputValidity.InputInvalid, OutputValidity.OutputInvalid, DisplayUnits.DisplayUnitsUnknown, colour)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        protected override void CollatePrepareData()
        {
            if (PrepareData == null)
            {
                PrepareData = new RealPrepareEventArgs();
            }
            RealPrepareEventArgs dt = PrepareData as RealPrepareEventArgs;
            // A fixed 0.0 to 0.1 range with a starting value of 0.0, so the control carries no
            // real travel.
            dt.TravelMin = dt.ScaledMin = 0.0;
            dt.TravelMax = dt.ScaledMax = 0.1;
            base.CollatePrepareData();
            // Touch state is reset after the base class has filled in the prepare data, so the
            // base call cannot set it again.
            ResetTouch(PrepareData);
        }
    }
}
