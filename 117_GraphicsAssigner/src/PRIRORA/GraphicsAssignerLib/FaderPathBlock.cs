/*
 * Selection functions are created lazily, one per regularity and regular, and all of them report
 * to OnSelectionChanged. A user selection deselects the previous function, remembers the new one
 * and sends its regularity and regular through the control, while a deselection sends NotSet.
 * Values arriving on the control work the other way: NotSet clears the selection, and any other
 * value selects the matching function, creating it if needed. Each prepare event resends the
 * current selection, if there is one.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib {
    /// <summary>
    /// Singleton block that keeps track of the selection function whose fader path
    /// currently has the focus and publishes it through the "FocusFaderPath" assignment.
    /// </summary>
    public class FaderPathBlock : Singleton<FaderPathBlock>
    {
        private static readonly SeverityTraceSource Log = new SeverityTraceSource("FaderPathBlock", true);

        /// <summary>
        /// Each regularity and regular pair maps to a single function for the life of the block.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, SelectionFunction> selectionFunctions = new Dictionary<Tuple<AssignerRegularity, int>, SelectionFunction>();
        private readonly AutoEventAssignerControl control;
        private SelectionFunction currentSelection;

        public FaderPathBlock()
        {
            control = new AutoEventAssignerControl("FaderPathBlockCtrl", AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += OnDisplayChanged;
            control.PrepareChanged += OnPrepareChanged;
            // Constructing the block assigns the control to FocusFaderPath at once.
            Assigner.TheAssigner.AssignByName(control, "FocusFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs e) {
            if (currentSelection != null) {
                control.Send(new RegularityRegularValueEventArgs(currentSelection.Regularity, currentSelection.Regular));
            }
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e) {
            var value = e as RegularityRegularValueEventArgs;
            if ((value == null)) {
                return;
            }
            if (value.Regularity == AssignerRegularity.NotSet) {
                // Reset the selection.
                if (currentSelection != null) {
                    currentSelection.Selected = false;
                    currentSelection = null;
                }
            }
            else {
                // With select true this creates the function if needed and sets it Selected. The
                // previous function is deselected only if it is a different one.
                var sf = GetSelectedFunction(value.Regularity, value.Regular, true);
                if (currentSelection != sf) {
                    if (currentSelection != null) {
                        currentSelection.Selected = false;
                    }
                    currentSelection = sf;
                }
            }
        }

        private bool OnSelectionChanged(SelectionFunction function, bool selected)
        {
            // On deselection currentSelection is kept, and only a NotSet value with regular 0 is
            // sent out.
            if (selected) {
                // The new selection function was selected by user, therefore remove the old one
                if (currentSelection != function)
                {
                    if (currentSelection != null) {
                        currentSelection.Selected = false;                       
                    }
                    currentSelection = function;
                }
                // This is sent even when the function was already current, so a repeated selection
                // publishes it again.
                control.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular));
            }
            else {
                // Unassign only.
                control.Send(new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0));
            }
            return true;
        }

        public SelectionFunction GetSelectedFunction(AssignerRegularity regularity, int regular, bool select = false)
        {
            var key = new Tuple<AssignerRegularity, int>(regularity, regular);
            if (!selectionFunctions.ContainsKey(key))
            {
                // Every new function gets the fixed name FocusFaderPath() and index 0, so
                // functions differ only by regularity and regular.
                var fn = new SelectionFunction(
                    "FocusFaderPath()", regular,
                    regularity, 0,
                    select, true,
                    LedColourType.Yellow);
                fn.OnSelect += (f, s) => OnSelectionChanged(f, s);
                selectionFunctions.Add(key, fn);
            }
            // With select true, Selected is set on a cached function as well as on a new one.
            if (select) {
                selectionFunctions[key].Selected = true;
            }
            return selectionFunctions[key];
        }
    }
}
