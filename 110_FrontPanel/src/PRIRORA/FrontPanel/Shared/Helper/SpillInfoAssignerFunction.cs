/*
 * Defines a per-console assigner function named SpillInfo, with the legend "Spill Info", that
 * shows its value as a string on the channel-view number the caller passes in.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class SpillInfoAssignerFunction : AssignerFunction
    {
        public SpillInfoAssignerFunction(int channelViewNumber)
            :
                base(
                "SpillInfo",
                AssignerRegularity.PerConsole,
                0,
                channelViewNumber,
                DisplayAs.DisplayAsString,
                new LayerPositionValueEventArgs(),
                InputValidity.InputInvalid,
                OutputValidity.OutputValid,
                DisplayUnits.DisplayUnitsUnknown, 
                LedColourType.Green,
                true
            )
        {
            AddLegends(new[] { "Spill Info"});
        }

        /// <summary>
        /// Left empty, and the base is given InputInvalid, so nothing is done with incoming values.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            
        }
    }
}
