/*
 * Selects a fixed favourite view and lights its LED while that view is the selected one. A helper
 * bound to "SelectedSSFavoriteView" at this function's location reports the current view, and the
 * LED is set from a comparison with viewName. Any input sends viewName to the helper, and the LED
 * turns on only once the helper reports that name back.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function that selects a favourite view and lights
    /// while that view is the selected one.
    /// </summary>
    public class PluginSerializer : AssignerFunction
    {
        private string viewName;
        private AutoEventAssignerControl helperControl;

        public PluginSerializer(string funcName, int regular, AssignerRegularity regularity, int strip, string viewName)
            : base(funcName, regularity, regular, strip, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            this.viewName = viewName;
            helperControl = new AutoEventAssignerControl(funcName + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            helperControl.DisplayChanged += SelectedViewChanged;
            Assigner.TheAssigner.AssignByName(helperControl, "SelectedSSFavoriteView", regularity, regular, strip, AssignerFunctionLocation.Here);
        }

        /// <summary>
        /// Compares with C# string equality, which is ordinal and case-sensitive: with viewName
        /// "Mix", a reported "mix" gives Off.
        /// </summary>
        private void SelectedViewChanged(object sender, ValueEventArgs e)
        {
            LedStatus s = LedStatus.Off;
            if ((e as TextValueEventArgs).TxtValue == viewName)
            {
                s = LedStatus.On;
            }
            else 
            {
                s = LedStatus.Off;
            }
            this.SendToDisplays(LedValueEventArgs.Create(s));
        }
        /// <summary>
        /// The event is not inspected, so every input, a press or a release alike, sends viewName
        /// again.
        /// </summary>
        protected override void Input(ValueEventArgs e)
        {
            // On output.
            helperControl.Send(new TextValueEventArgs(viewName));
        }
    }
}
