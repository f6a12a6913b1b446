/*
 * Lights an LED while the route names of another named function are non-empty. A per-console
 * helper control is bound to "<functionName> Route Names" at this function's location, and each
 * display change from it is turned into an LED status by GetStatus and sent to this function's
 * displays. Switch input has no effect, so the LED only follows the route names.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function that lights its LED when the route names
    /// of the named function are not empty.
    /// </summary>
    public class MethodEditor : AssignerFunction
    {
        private AutoEventAssignerControl helperControl;

        public MethodEditor(string funcName, AssignerRegularity regularity, int regular, int strip, string functionName, LedColourType colour = LedColourType.NotSet)
            : base(funcName, regularity, regular, strip, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Create(LedStatus.Off), InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, colour, true)
        {
            helperControl = new AutoEventAssignerControl(funcName + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            helperControl.DisplayChanged += RouteNamesChanged;
            // The target name is built by appending " Route Names" to functionName, for example
            // "Aux 1" becomes "Aux 1 Route Names".
            Assigner.TheAssigner.AssignByName(helperControl, functionName + " Route Names", regularity, regular, strip, AssignerFunctionLocation.Here);
        }

        private void RouteNamesChanged(object sender, ValueEventArgs e)
        {
            this.SendToDisplays(LedValueEventArgs.Create(GetStatus(e)));
        }

        /// <summary>
        /// Accepts either a string list or a single text value. A list counts as non-empty when it
        /// is non-null and has at least one entry, so ["A"] gives On and [] gives Off. A text value
        /// gives On unless it is null or "". Any other event type, or a null event, falls through
        /// to Off.
        /// </summary>
        private static LedStatus GetStatus(ValueEventArgs e)
        {
            StringListValueEventArgs list = e as StringListValueEventArgs;
            if (list != null)
            {
                List<string> names = list.StringListValue;
                if (names != null && names.Count != 0)
                {
                    return LedStatus.On;
                }
                return LedStatus.Off;
            }
            TextValueEventArgs text = e as TextValueEventArgs;
            if (text != null)
            {
                if (!string.IsNullOrEmpty(text.TxtValue))
                {
                    return LedStatus.On;
                }
                return LedStatus.Off;
            }
            return LedStatus.Off;
        }

        /// <summary>
        /// Switch presses are ignored.
        /// </summary>
        protected override void Input(ValueEventArgs e) { }
    }
}
