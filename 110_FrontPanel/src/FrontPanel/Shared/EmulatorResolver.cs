/*
 * Defines a rotary function named CopyPath in the status functions group, with its index set by
 * the constructor argument and an initial regularity value of the default kind. Every value it
 * receives is discarded.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace FrontPanel.Shared
{
    public class EmulatorResolver : AssignerFunction
    {
        public EmulatorResolver(int nextPropStore) : base( "CopyPath", 
            AssignerRegularity.StatusFunctions, 0, nextPropStore, DisplayAs.RotaryAbsolute, new RegularityRegularValueEventArgs(),
            InputValidity.Enabled, OutputValidity.Enabled, DisplayUnits.Leds,
            LedColourType.Lamp, true){    }

        #region Assigner Function Overrides

        /// <summary>
        /// No received value is forwarded to the displays or anywhere else.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            //ignore all input
        }

        #endregion
    }
}
