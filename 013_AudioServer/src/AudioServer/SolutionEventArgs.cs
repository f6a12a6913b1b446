/*
 * Makes an LED button that stands for one band and passes its switch events to a shared
 * BitmapContext. Legends are built from the band index plus one, and press events go to
 * BuildCommand. That method toggles the band only on Pressed and refuses to turn a band on when
 * the active limit is reached.
 */
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.Helpers;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.OptionsUtils;

namespace AudioServer
{
    // Represents the assignable button that switches a single band on or off
    internal class SolutionEventArgs : DisableableAssignerFunction
    {
        /// <summary>
        /// Legend templates whose {0} slot takes the one-based band number.
        /// </summary>
        private static readonly FormattedLegendCache fontInitialized = new FormattedLegendCache(new string[] { "{0}", "B{0}", "Band {0}" });

        private readonly BitmapContext currentNames;
        private readonly int previousNode;

        public SolutionEventArgs(string queryHeader, AssignerRegularity currentKeywords, int firstUserData, int timerMap, int nodeLength, BitmapContext nextReason, LedValueEventArgs parentQuery)
            : base(queryHeader, currentKeywords, firstUserData, timerMap, DisplayAs.ButtonWithLeds, parentQuery, InputValidity.Bipolar, OutputValidity.Bipolar, DisplayUnits.Decibel)
        {
            previousNode = nodeLength;
            currentNames = nextReason;
            // The index is zero-based, so band 0 gets legends built from 1, for example "B1".
            AddLegends(fontInitialized.GetLegends(previousNode + 1));
        }

        private void QuoteStream()
        {
        }

        /// <summary>
        /// What to do when the band button is pressed
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // Only switch events are handled. Other value types fail this cast.
            var switchStateEventArgs = e as SwitchValueEventArgs;
            if (switchStateEventArgs == null)
            {
                // Other value types are ignored here.
                return;
            }

            // Release events reach BuildCommand too, but leave the band state unchanged there.
            currentNames.BuildCommand(previousNode, switchStateEventArgs);
        }
    }
}
