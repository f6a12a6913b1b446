/*
 * Declares an on/off assigner function with an empty initial value, active-high input and output
 * validity and a dark sea green LED, and whose Input override does nothing with incoming values.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ProjectSettings : AssignerFunction
    {
        public ProjectSettings(string name, AssignerRegularity regularity, int firstIndex,
            int secondIndex)
            : base(name, regularity, firstIndex, secondIndex, DisplayAs.OnOff, new ValueEventArgs(),
                InputValidity.ValidActiveHigh, OutputValidity.ValidActiveHigh, DisplayUnits.MillivoltsAsDbu, LedColourType.DarkSeaGreen,
                true)
        {}
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
