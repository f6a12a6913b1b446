/*
 * Declares an assigner function shown as a cue navigator, with valid input and output, unknown
 * units and a green LED.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioServer
{
    /// <summary>
    /// This class manages the CueMixer
    /// </summary>
    class FormInfo : AssignerFunction
    {
        /// <summary>
        /// Passes all four arguments straight to the base; no other state is kept.
        /// </summary>
        public FormInfo(string nameToken, AssignerRegularity reasonCount, int syncObjectLength, int activeKeywords)
            : base(nameToken, reasonCount,
                   syncObjectLength, activeKeywords, DisplayAs.DisplayAsCueNavigator, null,
                   InputValidity.InputValid, OutputValidity.OutputValid,
                   DisplayUnits.DisplayUnitsUnknown, LedColourType.Green, true)
        {
            
        }

        /// <summary>
        /// Empty override, so incoming values cause no action.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
