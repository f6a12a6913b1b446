using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Links a surface control to a console function and shows a plain LED that starts off, with
    /// optional legends.
    /// </summary>
    public class IconInvoker : AssignerFunction
    {
        /// <summary>
        /// Basic Function - nothing special, can also have a legend.
        /// </summary>
        public IconInvoker(string funcName, int regular, AssignerRegularity regularity, int strip, string[] legends = null) : base(funcName, regularity, regular, strip, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Create(LedStatus.Off), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            // A null legends array adds no legends; each entry is added in array order.
            if (legends != null)
            {
                foreach(string s in legends)
                    this.AddLegend(s);
            }
        }

        /// <summary>
        /// Only the option switch does anything here; every other input is ignored and the LED
        /// stays off.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // When the option switch is used, flash the LED on and then off again.
            if (e is SwitchValueEventArgs && ((SwitchValueEventArgs)e).SwitchValue == SwitchEventType.Press)
            {
                // The on and off states are sent back to back, so the LED ends up off after each
                // option press.
                this.SendToDisplays(LedValueEventArgs.Create(LedStatus.On));
                this.SendToDisplays(LedValueEventArgs.Create(LedStatus.Off));
            }
        }
    }
}
