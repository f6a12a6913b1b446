using System;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Singleton class to maintain the other part of the 'select a fader path'. 
    /// If a source or destination is selected on another panel it needs to be shown on
    /// this panel somehow, and then the fader path LED can be toggled on to ask for all the channel faders
    /// to participate in all the path faders. We need to maintain currently displayed LED and fader path
    /// channel correctly. Create and maintain an assigner selected function and control on behalf of
    /// all LEDs and control that happen to be contributing to that path on this panel (some or none may be)
    /// </summary>
    public class MasterFaderPathBlock : Singleton<MasterFaderPathBlock>
    {
        /// <summary>
        /// Keyed by regularity and regular, so each path gets at most one SelectionFunction,
        /// created on first request and never removed.
        /// </summary>
        private readonly Dictionary<Tuple<AssignerRegularity, int>, SelectionFunction> _activeFunctions = new Dictionary<Tuple<AssignerRegularity, int>, SelectionFunction>();

        private SelectionFunction _masterPathSelected;
        
        private readonly AutoEventAssignerControl _parentControl;

        public MasterFaderPathBlock()
        {
            // One control shared by every contributing LED on this panel; it sends and receives
            // the networked "MasterFaderPath" value.
            _parentControl = new AutoEventAssignerControl("MasterFaderPathBlockCtrl", AssignerRegularity.PerConsole, 0, 0);
            _parentControl.DisplayChanged += ChangedRegularity;
            _parentControl.PrepareChanged += PrepareChanged;
            Assigner.TheAssigner.AssignByName(_parentControl, "MasterFaderPath", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.UseFunctionAtControlLocation);
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("MasterFaderPathBlock");

        private void PrepareChanged(object sender, PrepareEventArgs e)
        {
            // When a new prepare arrives, the current selection is sent again; with nothing
            // selected, nothing is sent, so the network value is left as it is.
            if (_masterPathSelected != null)
            {   // a new connection to the brain... bring it up to date
                _parentControl.Send(new RegularityRegularValueEventArgs(_masterPathSelected.Regularity, _masterPathSelected.Regular));
            }
        }

        /// <summary>
        /// One of our master faders (because it's a destination that is currently in the Selected Fader path name has sent us a message
        /// telling us to become the new master fader path. If its the same as a current master fader path, deselect it.
        /// </summary>
        /// <param name="sender"></param>
        /// <param name="e"></param>
        private void ChangedRegularity(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs regKindEvent = e as RegularityRegularValueEventArgs;
            if (regKindEvent == null)
            {
                return;
            }

            // Unknown is the "retract" message that OnSelectionChanged sends on deselect; here the
            // local selection is only cleared and nothing is sent back.
            if (regKindEvent.Regularity == AssignerRegularity.NotSet)  // Synthetic - so that things turn themselves off on the local panel
            {
                if (_masterPathSelected != null)
                {   // something switching themselves off, so they can step aside as the master path arrived
                    // Selected is set to false before the reference is dropped, so the old path's
                    // LED goes off even though this block stops tracking it.
                    _masterPathSelected.Selected = false;
                    _masterPathSelected = null;
                }
                return;
            }

            // A path named by another panel is created here if needed and marked selected, so this
            // panel follows it even when no local LED has asked for it.
            SelectionFunction sel = GetSelectedFunction(regKindEvent.Regularity, regKindEvent.Regular, true);
            // When the same path arrives again nothing changes, which stops a repeated network
            // value from deselecting the path.
            if (_masterPathSelected != sel)
            {
                if (_masterPathSelected != null)
                {
                    _masterPathSelected.Selected = false;
                }
                _masterPathSelected = sel;
            }
        }

        /// <summary>
        /// One of our master faders has been toggled on/off locally
        /// If this master fader is being turned on, tell the master fader path to deselect itself
        /// If this master fader is being turned off, tell the master fader path that we are going away 
        /// (we don't do it, so that the argument that the master fader path does can call this - recursion
        /// makes it difficult to maintain the state of all the selected buttons)
        /// </summary>
        /// <param name="function"></param>
        /// <param name="selected"></param>
        private void OnSelectionChanged(SelectionFunction function, bool selected)
        {
            if (selected)
            {   // the master fader path is being selected
                if (_masterPathSelected != function)
                {
                    if (_masterPathSelected != null)
                    {
                        _masterPathSelected.Selected = false;
                    }
                    _masterPathSelected = function;
                }
                // This is sent on every select, even when the path is already the current one, so
                // other panels are brought back in step.
                _parentControl.Send(new RegularityRegularValueEventArgs(function.Regularity, function.Regular));
            }
            else
            {   // master fader has been deselected, retract the selection
                // On deselect only the Unknown message is sent and _masterPathSelected is left
                // set; the shared state is cleared when that message comes back through
                // ChangedRegularity.
                _parentControl.Send(new RegularityRegularValueEventArgs(AssignerRegularity.NotSet, 0));
            }
        }

        public SelectionFunction GetSelectedFunction(AssignerRegularity regularity, int regular, bool select = false)
        {
            Tuple<AssignerRegularity, int> t = new Tuple<AssignerRegularity, int>(regularity, regular);
            if (!_activeFunctions.ContainsKey(t))
            {
                // The select flag is also passed to the constructor, so a new function can start
                // out selected before OnSelectionChanged is subscribed.
                SelectionFunction sf = new SelectionFunction("MasterFaderPath()", regular, regularity, 0, select);
                sf.OnSelect += OnSelectionChanged;
                _activeFunctions.Add(t, sf);
            }

            if (select)
            {
                // An existing function is set to selected on every call with select true, which
                // may raise OnSelectionChanged again.
                _activeFunctions[t].Selected = true;
            }
            return _activeFunctions[t];
        }
    }
}
