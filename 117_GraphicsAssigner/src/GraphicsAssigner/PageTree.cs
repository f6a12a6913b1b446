/*
 * Passes switch events on to whichever function the selected favourite view names. One helper is
 * bound to "SelectedSSFavoriteView" at this function's location, and each time it reports a view,
 * a second helper is reassigned to the function whose name is the view's text. Input forwards
 * every switch event to that second helper. The location is stored in fields because each view
 * change repeats the assignment with it.
 */
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerGroups;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigner Function that passes its switch to the function
    /// named by the selected favourite view.
    /// </summary>
    public class PageTree : AssignerFunction
    {
        private AutoEventAssignerControl viewHelperControl;
        private AutoEventAssignerControl selectHelperControl;


        private int regular;
        private AssignerRegularity regularity;
        private int strip;

        /// <summary>
        /// The constructor takes regular before regularity, the reverse of the base constructor's
        /// order, so callers must match this order.
        /// </summary>
        public PageTree(string funcName, int regular, AssignerRegularity regularity, int strip)
            : base(funcName, regularity, regular, strip, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            this.regular = regular;
            this.regularity = regularity;
            this.strip = strip;
            // Both helpers are created per console at 0, 0; where they point comes only from
            // AssignByName.
            viewHelperControl = new AutoEventAssignerControl(funcName + "_HelperCtrl", AssignerRegularity.PerConsole, 0, 0);
            selectHelperControl = new AutoEventAssignerControl(funcName + "_HelperSelectControl", AssignerRegularity.PerConsole, 0, 0);
            viewHelperControl.DisplayChanged += SelectedViewChanged;
            Assigner.TheAssigner.AssignByName(viewHelperControl, "SelectedSSFavoriteView", this.regularity, this.regular, this.strip, AssignerFunctionLocation.Here);
        }

        private void SelectedViewChanged(object sender, ValueEventArgs e)
        {
            // Reassigns the select helper on every view change, so later switch events reach the
            // function named by the newest view text.
            Assigner.TheAssigner.AssignByName(selectHelperControl, (e as TextValueEventArgs).TxtValue, regularity, regular, strip, AssignerFunctionLocation.Here);
        }
        protected override void Input(ValueEventArgs e)
        {
            // Any switch event, press or release, is forwarded unchanged; other event types are
            // dropped.
            if (e is SwitchValueEventArgs)
            {
                // On output.
                selectHelperControl.Send(e);
            }
        }
    }
}
