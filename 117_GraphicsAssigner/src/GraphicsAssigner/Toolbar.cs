/*
 * Singleton that creates a MethodSettings per regularity and regular on demand and keeps the most
 * recently selected one in selected. A MethodSettings reports selection through its
 * outputInitialized event. OnOutputInitialized then switches the old one off and sends the new
 * pair out through the MasterFaderPath control. The control's own display changes come back
 * through OnDisplayChanged, which selects or clears by setting ReduceStore directly.
 * OnPrepareChanged re-sends the current pair.
 */
namespace GraphicsAssigner
{
    using System;
    using System.Collections.Generic;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    public class Toolbar : Singleton<Toolbar>
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("MasterFaderPathBlock", true);

        private readonly AutoEventAssignerControl control;

        private MethodSettings selected;

        /// <summary>
        /// Keyed by the (regularity, regular) tuple, which compares by value, so repeated lookups
        /// reuse one instance.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, MethodSettings> functions = new Dictionary
            <Tuple<AssignerRegularity, int>, MethodSettings>();

        public Toolbar()
        {
            control = new AutoEventAssignerControl("MasterFaderPathBlockCtrl", AssignerRegularity.MasterSwitch);
            control.DisplayChanged += this.OnDisplayChanged;
            control.PrepareChanged += this.OnPrepareChanged;
            Assigner.TheAssigner.AssignByName(control, "MasterFaderPath", AssignerRegularity.MasterConfiguration, 0, 0);
        }

        private void OnPrepareChanged(object sender, PrepareEventArgs e)
        {
            if (selected != null)
            {
                control.Send(new RegularityRegularValueEventArgs(selected.Regularity, selected.Regular));
            }
        }

        private void OnDisplayChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regRegArgs = e as RegularityRegularValueEventArgs;
            if (regRegArgs == null)
            {
                return;
            }

            if (regRegArgs.Regularity == AssignerRegularity.Invalid)
            {
                // The control port has been deselected, so deselect the MasterFaderPathBlock.
                if (selected != null)
                {
                    selected.ReduceStore = false;
                    selected = null;
                }
            }
            else
            {
                // Passing true creates the function if needed and sets its ReduceStore to true
                // before it replaces the previous selection, whose flag is then cleared.
                MethodSettings switcher = this.TestReference(regRegArgs.Regularity, regRegArgs.Regular, true);
                if (selected != switcher)
                {
                    if (selected != null)
                    {
                        selected.ReduceStore = false;
                    }
                    selected = switcher;
                }
            }
        }

        /// <summary>
        /// Handler for outputInitialized: a false isSelected leaves selected unchanged, and true is
        /// returned in both cases.
        /// </summary>
        private bool OnOutputInitialized(MethodSettings function, bool isSelected)
        {
            if (isSelected)
            {
                if (selected != function)
                {
                    if (selected != null)
                    {
                        selected.ReduceStore = false;
                    }
                    selected = function;
                }
                // Sent even when function was already selected.
                control.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular));
            }
            return true;
        }

        public MethodSettings TestReference(AssignerRegularity regularity, int regular, bool select = false)
        {
            Tuple<AssignerRegularity, int> activePerson = new Tuple<AssignerRegularity, int>(regularity, regular);
            if (!this.functions.ContainsKey(activePerson))
            {
                // A new function starts with the select argument, and its handler is attached
                // before it is stored.
                MethodSettings newPassthrough = new MethodSettings("MasterFaderPath()", regular, regularity, 0, select, true);
                newPassthrough.outputInitialized += this.OnOutputInitialized;
                this.functions.Add(activePerson, newPassthrough);
            }
            // For an existing function, select still sets ReduceStore to true; a false select
            // never clears it here.
            if (select)
            {
                this.functions[activePerson].ReduceStore = true;
            }
            return this.functions[activePerson];
        }
    }
}
