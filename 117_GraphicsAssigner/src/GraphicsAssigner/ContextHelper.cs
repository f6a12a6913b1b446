using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Graphics;

namespace GraphicsAssigner
{
    /// <summary>
    /// LED that stays on and gives a flash-then-on pulse on a double click. Every other switch
    /// event is ignored.
    /// </summary>
    public class ContextHelper : AssignerFunction
    {
        public ContextHelper(string childHandler, int sessionPosition, AssignerRegularity idInstance, int userDataAvailable, string[] containerInstance = null)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable, DisplayAs.FaderLed, new LedValueEventArgs(LedStatus.ON, LedColourType.None, LedColourType.None),
                   InputValidity.SingleChannel, OutputValidity.SingleChannel, DisplayUnits.Analogue, LedColourType.None, true)
        {
            if (containerInstance != null)
                foreach (string n in containerInstance)
                    this.AddLegend(n);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs)
            {
                if (((SwitchValueEventArgs)e).SwitchValue == SwitchEventType.DoubleClick)
                {
                    // Flashing is sent and then immediately followed by ON, so the LED always
                    // settles back to on.
                    this.SendToDisplays(new LedValueEventArgs(LedStatus.Flashing, LedColourType.None, LedColourType.None));
                    this.SendToDisplays(new LedValueEventArgs(LedStatus.ON, LedColourType.None, LedColourType.None));
                }
            }
        }
    }
}
