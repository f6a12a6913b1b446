/*
 * Per-strip switch function named StripHighlight for one strip on one screen, starting with an
 * integer value of 0. It turns switch input into an OnPressReceived event that passes the function
 * itself, so one handler can serve many strips.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.FrontPanel.Shared.Helper
{
    public class StripHighlightAssignerFunction : AssignerFunction
    {
        public delegate void OnPressReceivedDelegate(StripHighlightAssignerFunction func);

        public event OnPressReceivedDelegate OnPressReceived;

        public StripHighlightAssignerFunction(int stripIndex, int screenNumber)
            : base("StripHighlight",
                AssignerRegularity.PerStrip,
                stripIndex,
                screenNumber, 
                DisplayAs.DisplayAsSwitch, 
                new IntValueEventArgs(0),
                InputValidity.InputValid,
                OutputValidity.OutputValid, 
                DisplayUnits.DisplayUnitsUnknown, 
                LedColourType.NotSet, 
                true)
        {
        }

        /// <summary>
        /// Only a switch release raises the event; presses and non-switch values are ignored. The
        /// handler is copied to a local first, so an unsubscribe between the null check and the
        /// call cannot leave a null delegate.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            var switchArg = e as SwitchValueEventArgs;
            if (switchArg != null && switchArg.SwitchValue == SwitchEventType.Release)
            {
                var handler = OnPressReceived;
                if (handler != null)
                {
                    handler(this);
                }
            }
        }
    }
}
