/*
 * Lights an LED whenever the named route reports any entry for this function's source or
 * destination. The constructor creates a per-console helper control, assigns it to the network
 * function built from the route name at this function's regularity, regular and index, and listens
 * for its display changes. Each change is turned into on or off and sent to this function's
 * displays; input is ignored.
 */
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Provides a LED to indicate whether a particular source or destination appears in any active route. 
    /// That presumably is in the networked brain somewhere and so only references a route name as a
    /// constructor parameter
    /// </summary>
    public class RouteOnFunction : AssignerFunction
    {
        private AutoEventAssignerControl _helper;

        public RouteOnFunction(string name, AssignerRegularity regularity, int regular, int index, string route, LedColourType baseColour = LedColourType.NotSet)
            : base(name, regularity, regular, index, DisplayAs.DisplayAsSwitch, LedValueEventArgs.Off, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, baseColour)
        {
            _helper = new AutoEventAssignerControl(name + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            _helper.DisplayChanged += HelperDisplayChanged;
            // The id joins the route string with " Route Names", so a route of "Main" binds to
            // "Main Route Names".
            Assigner.TheAssigner.AssignById(_helper, new NetworkFunctionId(route + " Route Names", regularity, regular, index, AssignerFunctionLocation.Here));
        }

        private void HelperDisplayChanged(object sender, ValueEventArgs e)
        {
            SendToDisplays(ToLedValue(e));
        }

        /// <summary>
        /// A string list gives On only with at least one entry, and text gives On only when not
        /// null or empty. A null list, and any other value type, gives Off.
        /// </summary>
        private static LedValueEventArgs ToLedValue(ValueEventArgs value)
        {
            StringListValueEventArgs sle = value as StringListValueEventArgs;
            if (sle != null)
            {
                List<string> list = sle.StringListValue;
                return list != null && list.Count != 0
                    ? LedValueEventArgs.On
                    : LedValueEventArgs.Off;
            }

            TextValueEventArgs te = value as TextValueEventArgs;
            if (te != null)
            {
                return !string.IsNullOrEmpty(te.TxtValue)
                    ? LedValueEventArgs.On
                    : LedValueEventArgs.Off;
            }

            return LedValueEventArgs.Off;
        }

        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
