/*
 * Runs the background loop that batches display refreshes, applies edit commands to the input and
 * output actions of cues, handles column bypass and arm-all requests, and wires preview licensing
 * into the preview navigator. Commands carry a cue unique id and an action index; the cue is found
 * under a read lock on m_cueList and its action configuration is changed. The cue's parent project
 * item is then flagged for saving and RequestUpdateDisplays is called. Those requests collect in
 * m_updateDisplays and m_itemsToUpdate under m_updateDisplaysLock, and AutomationDisplayThread
 * drains them in batches.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Runtime.CompilerServices;
using PRIRORA.AssignerLib;
using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.LicenceManagerArgs.LicenceFeatures;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora;
using PRIRORA.Utils.Prirora.Console;
using PRIRORA.Utils.Prirora.Console.LargeFormat.SettingsViewer;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.Utils.Prirora.InputActionLib;
using PRIRORA.Utils.Prirora.OutputActionLib;
using PRIRORA.NetworkTypes.EventLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    using Options = PRIRORA.AudioServer.Options.Options;

    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// When true, the IGrantsDspConnectionPermission member further down reports that a DSP
        /// connection is not permitted.
        /// </summary>
        private bool m_previewForcesDspDisconnect;

        /// <summary>
        /// Long-running loop that turns queued display requests into one UpdateSelectedDisplays
        /// call per pass; it exits only once LifetimeManagement reports shutdown.
        /// </summary>
        private void AutomationDisplayThread()
        {
            // Registers the current thread with ThreadManager before the loop starts.
            ThreadManager.Add();

            // Keep going until we are terminating the application
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Waits up to 20 ms for a signal, so a pass runs at least every 20 ms even
                    // with no signal and the shutdown flag is rechecked at that rate.
                    m_waitForDisplayUpdateRequired.WaitOne(20);

                    // Nothing is drawn while a project is loading or clearing, because the cue
                    // data may be half built; pending requests stay queued for a later pass.
                    if (m_projectLoadingOrClearing)
                    {
                        continue;
                    }

                    // Skipped while InhibitDisplay is in force, for example during a column skip
                    // change; queued requests are kept and not discarded.
                    if (DisplayInhibited())
                    {
                        continue;
                    }

                    bool toUpdate = false;
                    HashSet<ItemsToUpdate> itemsToUpdate = null;
                    lock (m_updateDisplaysLock)
                    {
                        // Wrap-safe tick comparison: the difference is cast to int, so its sign
                        // stays correct across the TickCount rollover. For example, with a
                        // hold-off of int.MaxValue - 10 and TickCount at int.MinValue + 5, the
                        // difference is 16 and the update proceeds. With TickCount 1000 and a
                        // hold-off of 1050 the difference is -50, so the pass waits.
                        if (unchecked((int)(Environment.TickCount - m_displayHoldOffUntil)) >= 0)
                        {
                            // The flag and the item set are taken and reset together under the
                            // lock. Any request that arrives while UpdateSelectedDisplays runs
                            // goes into the fresh set and is handled on the next pass instead of
                            // being lost.
                            toUpdate = m_updateDisplays;
                            m_updateDisplays = false;
                            itemsToUpdate = m_itemsToUpdate;
                            m_itemsToUpdate = new HashSet<ItemsToUpdate>();
                        }
                    }

                    if (toUpdate)
                    {
                        // Runs outside the lock so that callers of RequestUpdateDisplays are not
                        // blocked while the displays are drawn.
                        UpdateSelectedDisplays(itemsToUpdate);
                    }
                }
                catch (Exception e)
                {
                    // An exception in one pass is logged, and the loop carries on with the next
                    // pass.
                    s_trace.TraceEvent(TraceEventType.Error, (int) SeverityTraceSource.TraceEventsToTrap.General, $"Unhandled exception: {e}");

                    // The exception is rethrown, ending the thread, only when the process is set
                    // to terminate on unhandled exceptions.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
#pragma warning disable CS0162 // Unreachable code detected
                    {
                        throw;
                    }
#pragma warning restore CS0162 // Unreachable code detected
                }
            }
        }

        /// <summary>
        /// The setter replaces the whole array and itself marks the project for saving and requests
        /// a display update. Writing one element through the getter does neither, so each caller
        /// that does that must do both itself.
        /// </summary>
        private bool[] BypassInputActions
        {
            get => m_bypassInputActions;
            set
            {
                NeedToSave = true;
                m_bypassInputActions = value;
                RequestUpdateDisplays(ItemsToUpdate.BypassInputActions);
            }
        }
        /// <summary>
        /// Flips one column's bypass flag. The index is zero-based and is not range-checked here,
        /// so an index outside the array throws.
        /// </summary>
        private void ToggleBypassInputActions(int index)
        {
             // Writes into the array returned by the getter, so the property setter does not run.
             BypassInputActions[index] = !BypassInputActions[index] ;

            // When we modify the bypass, that's always a project change.
            NeedToSave = true;

            RequestUpdateDisplays(ItemsToUpdate.BypassInputActions);
        }

        /// <summary>
        /// Sets the first Options.NumberInputActions flags to the same state and then raises the
        /// save flag and one display request, instead of one per column.
        /// </summary>
        private void BypassAllInputActions(bool state)
        {
            for (int i = 0; i < Options.NumberInputActions; ++i)
                BypassInputActions[i] = state;

            // When we modify the bypass, that's always a project change.
            NeedToSave = true;

            RequestUpdateDisplays(ItemsToUpdate.BypassInputActions);
        }

        /// <summary>
        /// Returns null when no cue has the given unique id.
        /// </summary>
        public MultiInputActionsConfiguration GetInputActions(int cueUniqueId)
        {
            Cue cue = FindCueByUniqueId(cueUniqueId);

            return cue?.InputActions;
        }
        /// <summary>
        /// Null when either the cue or the action is absent; the index is passed to GetAction as
        /// given.
        /// </summary>
        public InputAction FindInputAction(int cueUniqueId, int actionIndex)
        {
            var inputActions = GetInputActions(cueUniqueId);
            return inputActions?.GetAction(actionIndex);
        }

        /// <summary>
        /// Clears one action slot of the cue; when the cue is unknown nothing happens, and no
        /// display request is made.
        /// </summary>
        public void ResetInputAction(int cueUniqueId, int actionIndex)
        {
            var inputActions = GetInputActions(cueUniqueId);
            if (inputActions is not null)
            {
                inputActions.DeconfigureAction(actionIndex);
                RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueInputActions);
            }
        }
        /// <summary>
        /// Maps a command index onto the cue: TriggerTimeCommandIndex selects the cue's trigger
        /// time, and the configurable range selects an input action slot. Any other index, or a
        /// null cue, gives null.
        /// </summary>
        private InputAction InputActionFromCmdEventArgs(InputActionCmdEventArgs args, Cue cue)
        {
            if (cue is null)
            {
                return null;
            }

            // Cue triggertime
            if (args.InputActionIndex == Cue.TriggerTimeCommandIndex)
            {
                return cue.TriggerTime;
            }

            // InputActions
            if (args.InputActionIndex >= Cue.FirstInputActionCommandIndex && args.InputActionIndex < Cue.FirstInputActionCommandIndex + InputActionsConfiguration.NumConfigurableActions)
            {
                // The command index is one higher than the slot, so command index 3 reads slot 2.
                return cue.InputActions.GetAction(args.InputActionIndex - 1);
            }

            return null;
        }
        /// <summary>
        /// Applies a Set, Delete, SetEnabled or SetOneShot command to one cue's trigger time or
        /// input action. The whole change happens under the cue-list read lock, and the display
        /// request follows once the lock is released. An unknown cue, missing settings or a bad
        /// index is logged, and the method returns with no save flag and no display update.
        /// </summary>
        public void ExecuteInputActionCmd(InputActionCmdEventArgs args)
        {
            if (args is null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Arm and one-shot changes refresh only the cue list. Every other change also
            // refreshes the selected cue's input action view.
            bool needToResetSelectActiveState = true;
            using (m_cueListLock.Read("ExecuteInputActionCmd"))
            {
                var cue = FindCueByUniqueId(args.UniqueId);
                if (cue is not null)
                {
                    // Is this a Set command
                    if (args.Data is InputActionCmdDataSet inputActionCmdDataSet)
                    {
                       // Set payload; a null value is logged and the command is dropped.
                       InputActionEventArgs actionArgs = inputActionCmdDataSet.InputAction;
                        if (actionArgs is null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "ExecuteInputActionCmd: Failed to find settings for InputAction Set command.");
                            return;
                        }

                        // A new Trigger time has been set up
                        if (args.InputActionIndex == Cue.TriggerTimeCommandIndex)
                        {
                            // An existing trigger keeps its Uid and is edited in place. Without
                            // one, a new action is created whose firing calls cue.FireMe.
                            var oldData = InputActionFromCmdEventArgs(args, cue);
                            InputAction newInputAction;
                            if (oldData is null)
                            {
                                newInputAction = InputActionManager.Create(actionArgs, cue.FireMe);
                            }
                            else
                            {
                                newInputAction = InputActionManager.Edit(oldData.Uid, actionArgs);
                            }

                            // The cast assumes the settings describe a timecode action; any other
                            // action type throws InvalidCastException here.
                            cue.TriggerTime = (TimecodeInputAction)newInputAction;
                        }

                        // An input action has been set up
                        else
                        {
                            try
                            {
                                // See if this input action is trigged by event. If so remove it from any active output action
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
                                if (actionArgs is EventInputActionEventArgs eventInputActionEventArgs &&
                                    eventInputActionEventArgs.Message is EventModuleInfo eventSpecifier &&
                                    eventSpecifier != (EventModuleInfo)null &&
                                    eventSpecifier.EventUniqueId != 0 &&
                                    eventSpecifier.EventModuleUniqueId != 0)
                                {
                                    // Unlike the output variant, this scan does not skip the
                                    // current cue, so the event is cleared from every cue that
                                    // holds it, this one included, before the new slot is
                                    // configured.
                                    RemoveEventInputActionFromOtherQueues(eventSpecifier.EventUniqueId, eventSpecifier.EventModuleUniqueId);
                                }
#pragma warning restore CS0252 // Possible unintended reference comparison; left hand side needs cast

                                // Many input actions cannot be armed by events from the sidecar. If we attempt to do that, the set of an actual input action may
                                // be sent to the safe index. When receiving the command, we need to assign this input action to the correct InputActionIndex
                                int sideCarInputActionIndex = -1;
                                {
                                    if (actionArgs is EventInputActionEventArgs eventSideCarInputActionEventArgs &&
                                        eventSideCarInputActionEventArgs.Message is EventModuleInfo eventSideCarInfo &&
                                        eventSideCarInfo != (EventModuleInfo)null &&
                                        eventSideCarInfo.EventUniqueId != 0 &&
                                        eventSideCarInfo.EventModuleUniqueId != 0)
                                    {
                                        sideCarInputActionIndex = cue.InputActions.GetActionIndexFromEventModuleInfo(eventSideCarInfo.EventUniqueId, eventSideCarInfo.EventModuleUniqueId);
                                        // Only a match at a slot other than the target leads to a
                                        // deconfigure. A match at the target slot is left for
                                        // ConfigureAction to overwrite.
                                        if (sideCarInputActionIndex != -1 && sideCarInputActionIndex != args.InputActionIndex - 1)
                                        {
                                            // We need to delete the old one - this will be because we were warned that this would already be happening.
                                            cue.OutputActions.DeconfigureAction(sideCarInputActionIndex);
                                        }
                                    }
                                }

                                // Command index minus one gives the slot, as in
                                // InputActionFromCmdEventArgs.
                                cue.InputActions.ConfigureAction(args.InputActionIndex - 1, actionArgs);
                            }
                            catch (ArgumentOutOfRangeException)
                            {
                                // An out-of-range slot ends the command here, before the save flag
                                // and the display request.
                                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "Invalid index for InputAction Set command.");
                                return;
                            }
                        }
                    }
                    else
                    {

                        // An action has been modified
                        var action = InputActionFromCmdEventArgs(args, cue);
                        if (action is null)
                        {
                            // Delete, enable and one-shot commands need an existing action. A null
                            // here means the index is outside the mapped range or the slot is
                            // empty.
                            s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "ExecuteInputActionCmd: Failed to find InputAction to modify.");
                            return;
                        }

                        // It has been deleted
                        if (args.Data is InputActionCmdDataDelete)
                        {
                            if (args.InputActionIndex == Cue.TriggerTimeCommandIndex)
                            {
                                // The trigger is unhooked from the cue before the manager deletes
                                // it by Uid, so the cue never points at a deleted action.
                                cue.TriggerTime = null;
                                InputActionManager.Delete(action.Uid);
                            }
                            else
                            {
                                // Input action slots are deconfigured through the cue's
                                // configuration, not deleted through the manager directly.
                                cue.InputActions.DeconfigureAction(args.InputActionIndex - 1);
                            }
                        }
                        else if (args.Data is InputActionCmdDataSetEnabled inputActionCmdDataSetEnabled)
                        {
                            // Arm state is changed through the manager by Uid instead of on the
                            // action object.
                            InputActionManager.SetArmed(action.Uid, inputActionCmdDataSetEnabled.Enabled);
                            needToResetSelectActiveState = false;
                        }
                        else if (args.Data is InputActionCmdDataSetOneShot inputActionCmdDataSetOneShot)
                        {
                            InputActionManager.SetOneShot(action.Uid, inputActionCmdDataSetOneShot.OneShot);
                            needToResetSelectActiveState = false;
                        }
                        else
                        {
                            // Any other payload type throws out of the method, and the read lock
                            // is released by the using block.
                            throw new ArgumentOutOfRangeException(nameof(args), "Invalid InputAction command");
                        }
                    }

                    // Reached only when the command succeeded, because every failure path returns
                    // or throws first.
                    m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "ExecuteInputActionCmd: failed to find Cue.");
                    return;
                }
            }

            // Runs after the lock is released, so that the display thread is not held up by the
            // cue-list lock.
            if (needToResetSelectActiveState)
            {
                RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueInputActions);
            }
            else
            {
                RequestUpdateDisplays(ItemsToUpdate.CueList);
            }
        }

        /// <summary>
        /// Scans every cue for an input action bound to the given event and module and deconfigures
        /// each match. Each cue changed is logged and flagged for saving.
        /// </summary>
        private void RemoveEventInputActionFromOtherQueues(int eventUniqueId, int? eventModuleUniqueId)
        {
            // A null event id matches nothing, so the scan is skipped.
            if (eventUniqueId == EventInfo.kNullUniqueId)
            {
                return;
            }

            // Takes the cue-list read lock again even when the caller already holds it, as
            // ExecuteInputActionCmd does.
            using (m_cueListLock.Read("RemoveInputEventFromOtherQueues"))
            {
                    foreach (Cue cue in m_cueList)
                    {
                        // -1 means this cue has no input action for that event.
                        int inputActionIndex = cue.InputActions.GetActionIndexFromEventModuleInfo(eventUniqueId, eventModuleUniqueId);
                        if (inputActionIndex != -1)
                        {
                            cue.InputActions.DeconfigureAction(inputActionIndex);
                            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.TraceEventsToTrap.General, "Input Action with EventId {0} and ModuleId {1} has been removed from Cue {2} at index {3}.", eventUniqueId, eventModuleUniqueId, cue.Name, inputActionIndex);
                            m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                        }
                    }
            }
        }

        /// <summary>
        /// Column indexes: TriggerTimeCommandIndex selects the trigger-time column, any negative
        /// value selects all columns, and 1 to NumberInputActions selects one input column.
        /// Anything else is logged. For example, column 2 sets flag index 1.
        /// </summary>
        public void SkipInputActionColumn(SetSkipInputActionColumnEventArgs args)
        {
            // Prevents the main UI from redrawing until we're done, because the columns
            // will shift around
            InhibitDisplay();
            try
            {
                using (m_cueListLock.Read("SkipInputActionColumn"))
                {
                    // Checked before the negative test, so the trigger-time index always wins even
                    // if it is negative.
                    if (args.ColumnIndex == Cue.TriggerTimeCommandIndex)
                    {
                        BypassTriggerTimes = args.Skip;
                        return;
                    }

                    if (args.ColumnIndex < 0)
                    {
                        BypassAllInputActions(args.Skip);
                        return;
                    }

                    if (args.ColumnIndex >= 1 && args.ColumnIndex <= Options.NumberInputActions)
                    {
                        // Writes one element through the getter, so the save flag and display
                        // request below are needed.
                        BypassInputActions[args.ColumnIndex - 1] = args.Skip;

                        // When we modify the bypass, that's always a project change.
                        NeedToSave = true;

                        RequestUpdateDisplays(ItemsToUpdate.BypassInputActions);
                        return;
                    }

                    s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "SkipInputActionColumn: Bad column index {0}", args.ColumnIndex);
                }
            }
            finally
            {
                // Runs on every path, early returns included, so the display is never left
                // inhibited.
                AllowDisplay(false);
            }
        }
        /// <summary>
        /// Sets Armed on every configured input action of every cue, skipping empty hosts and hosts
        /// with no action. The arm state goes straight onto the action objects rather than through
        /// InputActionManager.
        /// </summary>
        private void ArmAllInputActions(bool arm)
        {
            using (m_cueListLock.Read("ArmAllInputActions"))
            {
                foreach (Cue cue in m_cueList)
                {
                    foreach (InputActionHost inputActionHost in cue.InputActions.ActionHosts)
                    {
                        if (inputActionHost is not null && inputActionHost.Action is not null)
                        {
                            inputActionHost.Action.Armed = arm;
                        }
                    }
                }
                
                // The display request is made while the read lock is still held.
                RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueInputActions);
            }
        }
        private void DisableAllInputActions() => ArmAllInputActions(false);
        private void EnableAllInputActions() => ArmAllInputActions(true);

        /// <summary>
        /// Same contract as BypassInputActions: only a whole-array assignment sets the save flag
        /// and requests a display update.
        /// </summary>
        private bool[] BypassOutputActions
        {
            get => m_bypassOutputActions;
            set
            {
                NeedToSave = true;
                m_bypassOutputActions = value;
                RequestUpdateDisplays(ItemsToUpdate.BypassOutputActions);
            }
        }

        /// <summary>
        /// Updates the first Options.NumberOutputActions flags in place, so the save flag and
        /// display request are raised once at the end.
        /// </summary>
        private void BypassAllOutputActions(bool state)
        {
            for (int i = 0; i < Options.NumberOutputActions; ++i)
                BypassOutputActions[i] = state;

            // When we modify the bypass, that's always a project change.
            NeedToSave = true;

            RequestUpdateDisplays(ItemsToUpdate.BypassOutputActions);
        }

        /// <summary>
        /// Null when no cue has the given unique id.
        /// </summary>
        public MultiOutputActionsConfiguration GetOutputActions(int cueUniqueId)
        {
            Cue cue = FindCueByUniqueId(cueUniqueId);

            return cue?.OutputActions;
        }
        /// <summary>
        /// Null if either the cue or the slot's action is missing.
        /// </summary>
        public OutputAction FindOutputAction(int cueUniqueId, int actionIndex)
        {
            var outputActions = GetOutputActions(cueUniqueId);
            return outputActions?.GetAction(actionIndex);
        }

        /// <summary>
        /// Does nothing for an unknown cue.
        /// </summary>
        public void ResetOutputAction(int cueUniqueId, int actionIndex)
        {
            var outputActions = GetOutputActions(cueUniqueId);
            if (outputActions is not null)
            {
                outputActions.DeconfigureAction(actionIndex);
                RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueOutputActions);
            }
        }
        /// <summary>
        /// Unlike the input mapping, output command indexes are zero-based slots, valid from 0 to
        /// NumberOutputActions - 1. Anything else, or a null cue, gives null.
        /// </summary>
        private OutputAction OutputActionFromCmdEventArgs(OutputActionCmdEventArgs args, Cue cue)
        {
            if (cue is not null && args.OutputActionIndex >= 0 && args.OutputActionIndex < Options.NumberOutputActions)
            {
                return cue.OutputActions.GetAction(args.OutputActionIndex);
            }

            return null;
        }
        /// <summary>
        /// Applies a Set, Delete, SetEnabled or SetOneShot command to one output action slot under
        /// the cue-list read lock. On success the cue is flagged for saving, and displays are
        /// updated after the lock is released. An unknown cue, missing settings or a missing action
        /// is logged and returns early.
        /// </summary>
        public void ExecuteOutputActionCmd(OutputActionCmdEventArgs args)
        {
            if (args is null)
            {
                throw new ArgumentNullException(nameof(args));
            }

            // Arm and one-shot changes refresh only the cue list. Set and delete also refresh the
            // selected cue's output actions.
            bool needToResetSelectActiveState = true;
            using (m_cueListLock.Read("ExecuteOutputActionCmd"))
            {
                var cue = FindCueByUniqueId(args.UniqueId);
                if (cue is not null)
                {
                    // Looked up before the branch but used only by the modify path. A Set command
                    // may target an empty slot.
                    var action = OutputActionFromCmdEventArgs(args, cue);
                    if (args.Data is OutputActionCmdDataSet outputActionCmdDataSet)
                    {
                        // If we got this from a Set command, we need to create or edit the OutputAction
                        var actionArgs = outputActionCmdDataSet.OutputAction;
                        if (actionArgs is not null)
                        {
#pragma warning disable CS0252 // Possible unintended reference comparison; left hand side needs cast
                            if (actionArgs is EventOutputActionEventArgs eventOutputActionEventArgs &&
                                eventOutputActionEventArgs.Message is EventModuleInfo eventSpecifier &&
                                eventSpecifier != (EventModuleInfo)null &&
                                eventSpecifier.EventUniqueId != 0 &&
                                eventSpecifier.EventModuleUniqueId != 0)
                            {
                                // Clears the event from output actions in all other cues. The
                                // source cue is skipped here and is handled just below.
                                RemoveOutputEventFromOtherQueues(cue.UniqueId, eventSpecifier.EventUniqueId, eventSpecifier.EventModuleUniqueId);

                                // Since sidecar device event arming never happens. The Armed flag is abused to report if the event has happened. If we attempt to do that, 
                                // the set of an actual input action will be sent to the safe index. When receiving the command, we need to assign this input action to the correct InputActionIndex
                                int sideCarInputActionIndex = cue.OutputActions.GetActionIndexFromEventModuleInfo(eventOutputActionEventArgs.Message.EventUniqueId, eventSpecifier.EventModuleUniqueId);
                                // Within this cue a copy of the event in another slot is cleared.
                                // For example, if the event sits in slot 4 and the command targets
                                // slot 1, slot 4 is deconfigured and then slot 1 is configured.
                                if (sideCarInputActionIndex != -1 && sideCarInputActionIndex != args.OutputActionIndex)
                                {
                                    cue.OutputActions.DeconfigureAction(sideCarInputActionIndex);
                                }
                            }
#pragma warning restore CS0252 // Possible unintended reference comparison; left hand side needs cast

                            // The slot index is used as given; no range check is made on this
                            // path.
                            cue.OutputActions.ConfigureAction(args.OutputActionIndex, actionArgs);
                        }
                        else
                        {
                            s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "Failed to find settings for OutputAction Set command.");
                            return;
                        }
                    }
                    else
                    {
                        if (action is null)
                        {
                            s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "Failed to find OutputAction to modify.");
                            return;
                        }

                        // Delete works through the configuration, so the slot becomes empty for
                        // later lookups.
                        if (args.Data is OutputActionCmdDataDelete)
                        {
                            cue.OutputActions.DeconfigureAction(args.OutputActionIndex);
                        }
                        else if (args.Data is OutputActionCmdDataSetEnabled outputActionCmdDataSetEnabled)
                        {
                            // Arm and one-shot flags change through OutputActionManager by the
                            // action's Uid.
                            OutputActionManager.SetArmed(action.Uid, outputActionCmdDataSetEnabled.Enabled);
                            needToResetSelectActiveState = false;
                        }
                        else if (args.Data is OutputActionCmdDataSetOneShot outputActionCmdDataSetOneShot)
                        {
                            OutputActionManager.SetOneShot(action.Uid, outputActionCmdDataSetOneShot.OneShot);
                            needToResetSelectActiveState = false;
                        }
                        else
                        {
                            // An unrecognised payload throws, and the using block releases the
                            // read lock.
                            throw new ArgumentOutOfRangeException(nameof(args), "Invalid OutputAction command");
                        }
                    }

                    // Flags the cue's project item for saving only on the success paths.
                    m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                }
                else
                {
                    s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "Failed to find Cue for OutputAction command.");
                    return;
                }
            }

            if (needToResetSelectActiveState)
            {
                RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueOutputActions);
            }
            else
            {
                RequestUpdateDisplays(ItemsToUpdate.CueList);
            }
        }
        /// <summary>
        /// Same scan as the input variant, but over output actions and skipping the cue whose id is
        /// sourceCueId.
        /// </summary>
        private void RemoveOutputEventFromOtherQueues(int sourceCueId, int eventUniqueId, int? eventModuleUniqueId)
        {
            // A null event id matches nothing, so no cue is scanned.
            if (eventUniqueId == EventInfo.kNullUniqueId)
            {
                return;
            }

            using (m_cueListLock.Read("RemoveInputEventFromOtherQueues"))
            {
                foreach (Cue cue in m_cueList)
                {
                    if (cue.UniqueId != sourceCueId)
                    {
                        // -1 means this cue has no output action for that event.
                        int inputActionIndex = cue.OutputActions.GetActionIndexFromEventModuleInfo(eventUniqueId, eventModuleUniqueId);
                        if (inputActionIndex != -1)
                        {
                            cue.OutputActions.DeconfigureAction(inputActionIndex);
                            s_trace.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.TraceEventsToTrap.General, "Output Action with EventId {0} and ModuleId {1} has been removed from Cue {2} at index {3}.", eventUniqueId, eventModuleUniqueId, cue.Name, inputActionIndex);
                            m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                        }
                    }
                }
            }
        }

        /// <summary>
        /// A negative column index bypasses every output column, and 1 to NumberOutputActions
        /// bypasses one column. There is no trigger-time column on the output side.
        /// </summary>
        public void SkipOutputActionColumn(SetSkipOutputActionColumnEventArgs args)
        {
            // Prevents the main UI from redrawing until we're done, because the columns
            // will shift around
            InhibitDisplay();
            try
            {
                using (m_cueListLock.Read("SkipOutputActionColumn"))
                {
                    if (args.ColumnIndex < 0)
                    {
                        BypassAllOutputActions(args.Skip);
                        return;
                    }

                    if (args.ColumnIndex >= 1 && args.ColumnIndex <= Options.NumberOutputActions)
                    {
                        // Column index minus one gives the array element, so column 1 sets flag
                        // index 0.
                        BypassOutputActions[args.ColumnIndex - 1] = args.Skip;

                        // When we modify the bypass, that's always a project change.
                        NeedToSave = true;

                        RequestUpdateDisplays(ItemsToUpdate.BypassOutputActions);
                    }
                }
            }
            finally
            {
                // Re-enables display on every exit path.
                AllowDisplay(false);
            }
        }
        /// <summary>
        /// Sets when one output action fires within the cue. The index is zero-based, from 0 to
        /// NumberOutputActions - 1, and a bad index or unknown cue is only logged.
        /// </summary>
        public void SetCueOutputActionFirePoint(int uniqueId, int outputActionIndex, CueOutputActionFirePoint firePoint)
        {
            var cue = FindCueByUniqueId(uniqueId);
            if (cue is not null)
            {
                if (outputActionIndex >= 0 && outputActionIndex < Options.NumberOutputActions)
                {
                    cue.OutputActionFirePoints[outputActionIndex] = firePoint;
                    return;
                }
                s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "SetCueOutputActionFirePoint: Invalid output action index {0}", outputActionIndex);
                return;
            }
            s_trace.TraceEvent(TraceEventType.Error, (int)SeverityTraceSource.TraceEventsToTrap.General, "SetCueOutputActionFirePoint: Could not find Cue with unique ID {0}", uniqueId);
        }

        /// <summary>
        /// Arms or disarms every output action of every cue directly on the action objects,
        /// skipping empty hosts, then requests the cue list and output action views.
        /// </summary>
        private void ArmAllOutputActions(bool arm)
        {
            using (m_cueListLock.Read("ArmAllOutputActions"))
            {
                foreach (Cue cue in m_cueList)
                {
                    foreach (OutputActionHost inputActionHost in cue.OutputActions.ActionHosts)
                    {
                        if (inputActionHost is not null && inputActionHost.Action is not null)
                        {
                            inputActionHost.Action.Armed = arm;
                        }
                    }
                }

                RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueOutputActions);
            }
        }
        private void DisableAllOutputActions() => ArmAllOutputActions(false);
        private void EnableAllOutputActions() => ArmAllOutputActions(true);
        public Snapshot IncomingPreviewChangesSnapshot { get; set; }
        public Snapshot IncomingPreviewProjectSnapshot { get; set; }

        #region IGrantsDspConnectionPermission
        /// <summary>
        /// Permission is the inverse of the preview-forced disconnect flag.
        /// </summary>
        bool IGrantsDspConnectionPermission.DspConnectionPermitted => !m_previewForcesDspDisconnect;
        public event Action DspConnectionPermittedChanged;
        #endregion IGrantsDspConnectionPermission

        /// <summary>
        /// Maps the stored preview-active index to a cue unique id under the read lock. An index
        /// outside m_cueList throws instead of returning a sentinel.
        /// </summary>
        public int PreviewActiveCueId
        {
            get
            {
                using (m_cueListLock.Read("CurrentPreviewCueId"))
                {
                    return m_cueList[m_previewActiveCueIndex].UniqueId;
                }
            }
        }

        /// <summary>
        /// Same as PreviewActiveCueId but for the preview-selected index.
        /// </summary>
        public int PreviewSelectedCueId
        {
            get
            {
                using (m_cueListLock.Read("SelectedPreviewCueId"))
                {
                    return m_cueList[m_previewSelectedCueIndex].UniqueId;
                }
            }
        }

        /// <summary>
        /// Asserts that preview is supported, builds the preview project and preview change
        /// snapshot items, and subscribes to licence changes when a licence viewer exists.
        /// </summary>
        internal void InitialisePreviewSystem()
        {
            PriroraAssert.Assert(Options.CueAutomationSupportsPreview, "This system does not support Preview");

            m_previewProjectSnapshotProjectItem = new PreviewProjectSnapshotProjectItem();
            m_previewChangesSnapshotProjectItem = new PreviewChangesSnapshotProjectItem(m_projectSaveChangesFilter);

            var licenceViewer = SystemSettingsViewer.TheSettingsViewer.LicenceViewer;
            if (licenceViewer is not null)
            {
#pragma warning disable CS8450 // The value will be copied if it is a struct
#pragma warning disable CS8450 // The value will be copied if it is a struct
                licenceViewer.ValueChanged += LicenceViewer_OnLicensedFeaturesChanged;
#pragma warning restore CS8450 // The value will be copied if it is a struct
#pragma warning restore CS8450 // The value will be copied if it is a struct
                // Calls the handler once straight away so that the preview navigator matches the
                // current licence state without waiting for a change event.
                LicenceViewer_OnLicensedFeaturesChanged(this, EventArgs.Empty);
            }
        }

        /// <summary>
        /// Asks the licence viewer again on each call rather than reading the event arguments.
        /// </summary>
        private void LicenceViewer_OnLicensedFeaturesChanged(object sender, EventArgs e)
        {
            PriroraAssert.Assert(Options.CueAutomationSupportsPreview, "This system does not support Preview");

            var isLicensed = SystemSettingsViewer.TheSettingsViewer.LicenceViewer
                .GetLicensedFeatures().IsFeatureLicensed(LicensedFeature.LiveCuePreviewing);

            s_previewTrace.TraceEvent(TraceEventType.Information, (int)SeverityTraceSource.TraceEventsToTrap.General, $"Licensed Features Changed - IsValid {isLicensed}");

            // Input and output validity always move together: Connected when live cue previewing
            // is licensed, and Unused otherwise.
            m_cueNavigatorPreview.SetOutputValidity(isLicensed ? OutputValidity.Connected : OutputValidity.Unused);
            m_cueNavigatorPreview.SetInputValidity(isLicensed ? InputValidity.Connected : InputValidity.Unused);
        }
    }
}
