/*
 * Switch function that blinks its LED on each Press by sending Flash and then On, so the LED
 * always ends steady. Legends are optional.
 */
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    public class ContextHelper : AssignerFunction
    {
        public ContextHelper(string childHandler, int sessionPosition, AssignerRegularity idInstance, int userDataAvailable, string[] containerInstance = null)
            : base(childHandler, idInstance, sessionPosition, userDataAvailable, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Create(LedStatus.On, LedColourType.NotSet, LedColourType.NotSet),
                   InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // A null legend array is allowed and adds no legends. Otherwise each name is added in
            // array order.
            if (containerInstance != null)
                foreach (string n in containerInstance)
                    this.AddLegend(n);
        }

        protected override void Input(ValueEventArgs e)
        {
            if (e is SwitchValueEventArgs)
            {
                if (((SwitchValueEventArgs)e).SwitchValue == SwitchEventType.Press)
                {
                    // The order matters: sending On second leaves the LED steady after the flash
                    // request.
                    this.SendToDisplays(LedValueEventArgs.Create(LedStatus.Flash, LedColourType.NotSet, LedColourType.NotSet));
                    this.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.NotSet, LedColourType.NotSet));
                }
            }
        }
    }
}
