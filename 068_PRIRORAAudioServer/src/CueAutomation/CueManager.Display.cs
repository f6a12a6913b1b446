/*
 * Pushes Cue Navigator state out to console buttons, LEDs and displays, and queues those updates
 * for later. Callers use RequestUpdateDisplays to add items to a shared pending set under
 * m_updateDisplaysLock. The same call sets a pending flag and a holdoff deadline, and it can also
 * set m_waitForDisplayUpdateRequired unless display is inhibited. InhibitDisplay and AllowDisplay
 * keep a nesting counter, and when it drops back to zero with updates pending, the wait handle is
 * set. UpdateSelectedDisplays hands the same item set to each area updater, and each one acts only
 * on the items it finds in it. UpdateButtons sets LED values, colours and input/output validity,
 * and passes the group edit controls to UpdateGroupEditButtons.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using ConsoleIO;
using PRIRORA.NetworkTypes;
using Processing = PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.Utils.Prirora.Display;
using Utils.Prirora.Console.LargeFormat;
using PRIRORA.UtilsLib;
using Prirora = PRIRORA.Utils.Prirora.Console;
using System;
using Options;
using PRIRORA.AudioServer.Snapshots;



namespace PRIRORA.AudioServer.CueAutomation
{
  public partial class CueManager
  {
    /// <summary>
    /// Updates all Cue Navigator buttons and displays except Current Cue Crossfade Filters.
    /// </summary>
    private void UpdateButtons(HashSet<ItemsToUpdate> displaysToUpdate)
    {
        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Updating Buttons");

        // The Abs LED lights only for absolute merge and the Rel LED only for relative merge, so
        // any other MergeType value turns both off.
        if (displaysToUpdate.Contains(ItemsToUpdate.MergeType))
        {
            m_cueNavigatorAbs.SendToDisplays(MergeType == MergeType.MergeTypeAbsolute ? LedValueEventArgs.On : LedValueEventArgs.Off);
            m_cueNavigatorRel.SendToDisplays(MergeType == MergeType.MergeTypeRelative ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        if(displaysToUpdate.Contains(ItemsToUpdate.GroupEdit))
        {
            UpdateGroupEditButtons();
        }
        if (displaysToUpdate.Contains(ItemsToUpdate.OperationMode))
        {
            m_cueManagerOpeationMode.SendToDisplays(EnumValueEventArgs<CueManagerMode>.GetEnumValueEventArgs(OperationMode));
            m_cueNavigatorOperationModeName.SendToDisplays(new StringListValueEventArgs(CueManagerModeHelper.ToLegends(OperationMode).ToList()));
            // In Live mode, Up and Down are green, lit when released and off when pressed. In
            // every other mode they are orange, with the pressed and released LED states swapped.
            m_cueNavigatorUp.SetBaseColour(OperationMode == CueManagerMode.Live ? LedColourType.Green : LedColourType.Orange);
            m_cueNavigatorUp.SetPressedLedStatus(OperationMode == CueManagerMode.Live ? LedStatus.Off : LedStatus.On);
            m_cueNavigatorUp.SetReleasedLedStatus(OperationMode == CueManagerMode.Live ? LedStatus.On : LedStatus.Off);
            m_cueNavigatorDown.SetBaseColour(OperationMode == CueManagerMode.Live ? LedColourType.Green : LedColourType.Orange);
            m_cueNavigatorDown.SetPressedLedStatus(OperationMode == CueManagerMode.Live ? LedStatus.Off : LedStatus.On);
            m_cueNavigatorDown.SetReleasedLedStatus(OperationMode == CueManagerMode.Live ? LedStatus.On : LedStatus.Off);
            // In Edit mode the Fire button is green only when the selected cue is also the current
            // cue, and orange otherwise. Outside Edit, green is used only for Live.
            if (OperationMode == CueManagerMode.Edit)
            {
                m_cueNavigatorFire.SetBaseColour((CurrentCueId == SelectedCueId) ? LedColourType.Green : LedColourType.Orange);
            }
            else
            {
                m_cueNavigatorFire.SetBaseColour(OperationMode == CueManagerMode.Live ? LedColourType.Green : LedColourType.Orange);
            }
            m_cueNavigatorScroll.SetBaseColour(OperationMode == CueManagerMode.Live ? LedColourType.Green : LedColourType.Orange);
        }

        // The Edit-mode Fire colour is also refreshed when SelectedCue or FiringStatus arrive
        // without OperationMode in the set. On a firing status change it is refreshed only once
        // firing has stopped, so a firing button keeps its colour.
        if (OperationMode == CueManagerMode.Edit)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.SelectedCue))
            {
                m_cueNavigatorFire.SetBaseColour((CurrentCueId == SelectedCueId) ? LedColourType.Green : LedColourType.Orange);
            }
            if (displaysToUpdate.Contains(ItemsToUpdate.FiringStatus) && !Firing())
            {
                m_cueNavigatorFire.SetBaseColour((CurrentCueId == SelectedCueId) ? LedColourType.Green : LedColourType.Orange);
            }
        }

        if (displaysToUpdate.Contains(ItemsToUpdate.AutoStore))
        {
            // When the current cue is locked, the AutoStore LED keeps its on/off state but is
            // shown red on black. Store input validity is then fixed to InvalidateLed whatever
            // AutoStore is, while Store output validity follows AutoStore in both branches.
            if(IsCueUnLocked(CurrentCue))
            {
                m_cueNavigatorAutoStore.SendToDisplays(AutoStore ? LedValueEventArgs.On : LedValueEventArgs.Off);
                m_cueNavigatorStore.SetOutputValidity(AutoStore ? OutputValidity.InvalidateLed : OutputValidity.InvalidateEvent);
                m_cueNavigatorStore.SetInputValidity(AutoStore ? InputValidity.InvalidateLed : InputValidity.InvalidateEvent);
            }
            else
            {
                m_cueNavigatorAutoStore.SendToDisplays(LedValueEventArgs.Create(AutoStore ? LedStatus.On : LedStatus.Off, LedColourType.Red, LedColourType.Black));
                m_cueNavigatorStore.SetOutputValidity(AutoStore ? OutputValidity.InvalidateLed : OutputValidity.InvalidateEvent);
                m_cueNavigatorStore.SetInputValidity(InputValidity.InvalidateLed);
            }
            // Group edit availability depends on the lock and AutoStore state shown here, so the
            // group edit controls are refreshed alongside.
            UpdateGroupEditButtons();
        }

        if (displaysToUpdate.Contains(ItemsToUpdate.AutoId))
        {
            m_cueNavigatorAutoId.SendToDisplays(AutoId ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        // SceneIdBypass changes only the validity of the AutoId control; its LED value is sent
        // separately under ItemsToUpdate.AutoId.
        if (displaysToUpdate.Contains(ItemsToUpdate.SceneIdBypass))
        {
            m_cueNavigatorAutoId.SetOutputValidity(SceneIdBypass ? OutputValidity.InvalidateLed : OutputValidity.InvalidateEvent);
            m_cueNavigatorAutoId.SetInputValidity(SceneIdBypass ? InputValidity.InvalidateLed : InputValidity.InvalidateEvent);
        }

        if (displaysToUpdate.Contains(ItemsToUpdate.FiringStatus))
        {
            // The Fire LED flashes while firing and is steady on otherwise. It is resent only when
            // nothing has been shown yet or the status differs from the last one displayed, so
            // repeated FiringStatus requests do not resend an unchanged status.
            var status = Firing() ? LedStatus.Flashing : LedStatus.On;

            if (m_cueNavigatorFire.LastDisplayedValue == null ||
                (m_cueNavigatorFire.LastDisplayedValue != null && 
                status != (((LedValueEventArgs) m_cueNavigatorFire.LastDisplayedValue).LedStatus)))
            {
                m_cueNavigatorFire.SendToDisplays(status.ToLedValueEventArgs());
            }
        }

        // Store colour priority is yellow flash in preview mode, then red flash when
        // m_changesFromPress is set, otherwise green flash. The LED is lit only while the current
        // cue has pending changes. A locked cue skips this, so the red locked display set under
        // LockedStatus is left in place.
        if (displaysToUpdate.Contains(ItemsToUpdate.CurrentCueHasChanges) && IsCueUnLocked(CurrentCue))
        {
            m_cueNavigatorStore.SetBaseColour(PreviewModeEnabled ? LedColourType.YellowFlash : m_changesFromPress ? LedColourType.RedFlash : LedColourType.GreenFlash);
            m_cueNavigatorStore.SendToDisplays(CurrentCueHasPendingChanges ? LedValueEventArgs.On : LedValueEventArgs.Off);
        }

        // Outside preview, Home validity depends on whether the current and selected cues are the
        // same. While preview is enabled, the preview block at the end of this method sets Home
        // instead.
        if (displaysToUpdate.Contains(ItemsToUpdate.CurrentCue) || displaysToUpdate.Contains(ItemsToUpdate.SelectedCue))
        {
            if (!PreviewModeEnabled)
            {
                m_cueNavigatorHome.SetOutputValidity(CurrentCueId == SelectedCueId ? OutputValidity.InvalidateLed : OutputValidity.InvalidateEvent);
                m_cueNavigatorHome.SetInputValidity(CurrentCueId == SelectedCueId ? InputValidity.InvalidateLed : InputValidity.InvalidateEvent);
                m_cueNavigatorHome.SendToDisplays(LedValueEventArgs.Off);
            }
        }

		if (displaysToUpdate.Contains(ItemsToUpdate.SelectedCue) || displaysToUpdate.Contains(ItemsToUpdate.CueList) 
		       || displaysToUpdate.Contains(ItemsToUpdate.CurrentCue) || displaysToUpdate.Contains(ItemsToUpdate.OperationMode))
		{
		    // Navigation is relative to the current cue in Live mode and to the selected cue
		    // otherwise. For example, at the first non-skipped cue there is no earlier one, so
		    // prevCue has no value and Up gets InvalidateLed; when a later non-skipped cue exists,
		    // Down gets InvalidateEvent.
		    var prevCue = PreviousNonSkippedCueIdx(OperationMode == CueManagerMode.Live ? CurrentCueIndex : SelectedCueIndex);  
			m_cueNavigatorUp.SetOutputValidity(prevCue.HasValue ? OutputValidity.InvalidateEvent : OutputValidity.InvalidateLed);

		    var nextCue = NextNonSkippedCueIndex(OperationMode == CueManagerMode.Live ? CurrentCueIndex : SelectedCueIndex);

		    m_cueNavigatorDown.SetOutputValidity(nextCue.HasValue ? OutputValidity.InvalidateEvent : OutputValidity.InvalidateLed);
		}

        if (displaysToUpdate.Contains(ItemsToUpdate.LockedStatus))
        {
            // A locked cue shows Store as red on black and blocks Store input. An unlocked cue
            // lights Store only when there are pending changes and AutoStore is off. Both branches
            // refresh group edit, because locking disables it.
            if (IsCueLocked(CurrentCue))
            {
                m_cueNavigatorStore.SetInputValidity(InputValidity.InvalidateLed);
                m_cueNavigatorStore.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Red, LedColourType.Black));
                m_cueNavigatorAutoStore.SendToDisplays(LedValueEventArgs.Create(AutoStore ? LedStatus.On : LedStatus.Off, LedColourType.Red, LedColourType.Black));
                UpdateGroupEditButtons();
            }
            else
            {
                m_cueNavigatorStore.SetInputValidity(AutoStore ? InputValidity.InvalidateLed : InputValidity.InvalidateEvent);
                m_cueNavigatorStore.SendToDisplays((CurrentCueHasPendingChanges && !AutoStore) ? LedValueEventArgs.On : LedValueEventArgs.Off);
                m_cueNavigatorAutoStore.SendToDisplays(AutoStore ? LedValueEventArgs.On : LedValueEventArgs.Off);
                UpdateGroupEditButtons();
            }
        }

        if (displaysToUpdate.Contains(ItemsToUpdate.UndoFire))
        {
            // Undo Fire validity follows m_lastCurrentCueUniqueId: zero gives InvalidateLed and
            // any other value gives InvalidateEvent. The LED is always sent as off.
            m_cueNavigatorUndoFire.SetOutputValidity(m_lastCurrentCueUniqueId == 0 ? OutputValidity.InvalidateLed : OutputValidity.InvalidateEvent);
            m_cueNavigatorUndoFire.SetInputValidity(m_lastCurrentCueUniqueId == 0 ? InputValidity.InvalidateLed : InputValidity.InvalidateEvent);
            m_cueNavigatorUndoFire.SendToDisplays(LedValueEventArgs.Off);
        }

        if (displaysToUpdate.Contains(ItemsToUpdate.RecallMode))
        {
            m_recallModeDisplay.SendToDisplays(EnumValueEventArgs<AutomationSceneRecallMode>.GetEnumValueEventArgs(RecallMode));
        }

        // The preview block runs last, so the Home and Fire values it sends are the final ones for
        // this call. This overrides anything sent earlier in the method.
        if (Options.Options.CueAutomationSupportsPreview)
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Updating Pre Preview Mode");

            if (displaysToUpdate.Contains(ItemsToUpdate.PreviewMode))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0,
                                   $"Updating Preview button Enabled - {PreviewModeEnabled}");
                m_cueNavigatorPreview.SendToDisplays(PreviewModeEnabled ? LedValueEventArgs.Flash : LedValueEventArgs.Off);
                m_previewModeEnabled.SendToDisplays(PreviewModeEnabled ? BoolValueEventArgs.True : BoolValueEventArgs.False);

                // While previewing, Home is always enabled and shown orange, and Fire flashes
                // yellow. Leaving preview restores Home validity by the same
                // current-equals-selected rule used outside preview, and returns Fire to steady
                // on.
                if (PreviewModeEnabled)
                {
                    m_cueNavigatorHome.SetOutputValidity(OutputValidity.InvalidateEvent);
                    m_cueNavigatorHome.SetInputValidity(InputValidity.InvalidateEvent);

                    m_cueNavigatorHome.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Orange, LedColourType.Black));
                    m_cueNavigatorFire.SendToDisplays(LedValueEventArgs.Create(LedStatus.Flashing, LedColourType.Black, LedColourType.YellowFlash));
                }
                else
                {
                    m_cueNavigatorHome.SetOutputValidity(CurrentCueId == SelectedCueId ? OutputValidity.InvalidateLed : OutputValidity.InvalidateEvent);
                    m_cueNavigatorHome.SetInputValidity(CurrentCueId == SelectedCueId ? InputValidity.InvalidateLed : InputValidity.InvalidateEvent);

                    m_cueNavigatorHome.SendToDisplays(LedValueEventArgs.Create(LedStatus.Off, LedColourType.Black, LedColourType.Black));
                    m_cueNavigatorFire.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, LedColourType.Black, LedColourType.Black));
                }
            }
        }
    }

    /// <summary>
    /// Sets Group Edit, Group Edit From Press, Abs and Rel together, and the first matching rule
    /// decides. Group edit bypassed or a locked cue disables all four. GroupEditAll enables them
    /// using GroupEditAllEnable. No group, or a group of fewer than two cues, disables them.
    /// Otherwise the current group's enable flag and colour are used.
    /// </summary>
    private void UpdateGroupEditButtons()
    {
        //Group edit is bypassed or the current cue is locked
        if ((GroupEditBypass || IsCueLocked(CurrentCue)))
        {
            m_cueNavigatorGroupEdit.SendToDisplays(LedValueEventArgs.Off);
            m_cueNavigatorGroupEdit.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorGroupEdit.SetInputValidity(InputValidity.InvalidateLed);

            m_cueNavigatorGroupEditFromPress.SendToDisplays(LedValueEventArgs.Off);
            m_cueNavigatorGroupEditFromPress.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorGroupEditFromPress.SetInputValidity(InputValidity.InvalidateLed);

            m_cueNavigatorAbs.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorAbs.SetInputValidity(InputValidity.InvalidateLed);
            m_cueNavigatorRel.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorRel.SetInputValidity(InputValidity.InvalidateLed);
            return;
        }

        //If the All button is enabled
        if (GroupEditAll)
        {
            // The LED is on in LoadOff mode and flashing in any other group edit mode when group
            // edit is enabled, and off when it is not. In All mode the colours are black rather
            // than a group colour.
            m_cueNavigatorGroupEdit.SendToDisplays(
                LedValueEventArgs.Create(GroupEditAllEnable ? (CurrentGroupEditMode == GroupEditMode.LoadOff ? LedStatus.On : LedStatus.Flashing) : LedStatus.Off,
                                         LedColourType.Black, 
                                         LedColourType.Black)); 
            m_cueNavigatorGroupEdit.SetOutputValidity(OutputValidity.InvalidateEvent);
            m_cueNavigatorGroupEdit.SetInputValidity(InputValidity.InvalidateEvent);

            m_cueNavigatorGroupEditFromPress.SendToDisplays(
                LedValueEventArgs.Create(GroupEditAllEnable ? (CurrentGroupEditMode == GroupEditMode.LoadOff ? LedStatus.On : LedStatus.Flashing) : LedStatus.Off,
                                         LedColourType.Black,
                                         LedColourType.Black));
            m_cueNavigatorGroupEditFromPress.SetOutputValidity(OutputValidity.InvalidateEvent);
            m_cueNavigatorGroupEditFromPress.SetInputValidity(InputValidity.InvalidateEvent);

            m_cueNavigatorAbs.SetOutputValidity(OutputValidity.InvalidateEvent);
            m_cueNavigatorAbs.SetInputValidity(InputValidity.InvalidateEvent);
            m_cueNavigatorRel.SetOutputValidity(OutputValidity.InvalidateEvent);
            m_cueNavigatorRel.SetInputValidity(InputValidity.InvalidateEvent);
            return;
        }

        // The group id is read only after the bypass, lock and All checks have returned, so those
        // cases never touch CurrentCue.GroupId.
        var currGroupId = CurrentCue.GroupId.GroupId;

        //The current cue is not in a group or the group has less than two cues in it
        if ((currGroupId == CueGroupId.NoGroupId) || (NumberOfCuesInThisGroup(currGroupId) <= 1))
        {
            m_cueNavigatorGroupEdit.SendToDisplays(LedValueEventArgs.Off);
            m_cueNavigatorGroupEdit.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorGroupEdit.SetInputValidity(InputValidity.InvalidateLed);

            m_cueNavigatorGroupEditFromPress.SendToDisplays(LedValueEventArgs.Off);
            m_cueNavigatorGroupEditFromPress.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorGroupEditFromPress.SetInputValidity(InputValidity.InvalidateLed);

            m_cueNavigatorAbs.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorAbs.SetInputValidity(InputValidity.InvalidateLed);
            m_cueNavigatorRel.SetOutputValidity(OutputValidity.InvalidateLed);
            m_cueNavigatorRel.SetInputValidity(InputValidity.InvalidateLed);
            return;
        }

        // EditGroupEnables and ColourConstants.EditGroupLedColours are both indexed by the group
        // id. This is reached only for a real group holding at least two cues.
        m_cueNavigatorGroupEdit.SendToDisplays(LedValueEventArgs.Create(EditGroupEnables[currGroupId] ? (CurrentGroupEditMode == GroupEditMode.LoadOff ? LedStatus.On : LedStatus.Flashing) : LedStatus.Off, ColourConstants.EditGroupLedColours[currGroupId], LedColourType.Black));
        m_cueNavigatorGroupEdit.SetOutputValidity(OutputValidity.InvalidateEvent);
        m_cueNavigatorGroupEdit.SetInputValidity(InputValidity.InvalidateEvent);

        m_cueNavigatorGroupEditFromPress.SendToDisplays(LedValueEventArgs.Create(EditGroupEnables[currGroupId] ? (CurrentGroupEditMode == GroupEditMode.LoadOff ? LedStatus.On : LedStatus.Flashing) : LedStatus.Off, ColourConstants.EditGroupLedColours[currGroupId], LedColourType.Black));
        m_cueNavigatorGroupEditFromPress.SetOutputValidity(OutputValidity.InvalidateEvent);
        m_cueNavigatorGroupEditFromPress.SetInputValidity(InputValidity.InvalidateEvent);

        m_cueNavigatorAbs.SetOutputValidity(OutputValidity.InvalidateEvent);
        m_cueNavigatorAbs.SetInputValidity(InputValidity.InvalidateEvent);
        m_cueNavigatorRel.SetOutputValidity(OutputValidity.InvalidateEvent);
        m_cueNavigatorRel.SetInputValidity(InputValidity.InvalidateEvent);
    }

    /// <summary>
    /// Refreshes the crossfade progress display when either progress item is requested. Fire
    /// progress comes from the SnapshotManager singleton and transition progress from
    /// m_transitionProgress.
    /// </summary>
    private void UpdateProgress(HashSet<ItemsToUpdate> displaysToUpdate)
    {
        if (displaysToUpdate.Contains(ItemsToUpdate.CurrentCueFireProgress) ||
            displaysToUpdate.Contains(ItemsToUpdate.CurrentCueTransitionProgress))
        {
            var id = CurrentCueId;
            // When the current cue has changed, the previous cue's progress is first reset to
            // zero. For example, moving from cue id 3 to 4 sends (3, 0, 0) and then (4, fire
            // progress, transition progress).
            if (id != m_lastProgressId)
            {
                m_progressDisplay.SendToDisplays(new CueNavigatorCrossfadeTransitionProgressValueEventArgs(m_lastProgressId, 0.0, 0.0));
            }

            m_progressDisplay.SendToDisplays(new CueNavigatorCrossfadeTransitionProgressValueEventArgs
                                                (CurrentCueId, Singleton<SnapshotManager>.Instance.Progress(), m_transitionProgress));
            m_lastProgressId = id;
        }
    }

    /// <summary>
    /// Relies on AllItemsToUpdate having been filled by CreateSetOfAllDisplayUpdates. If it is
    /// still empty, every updater finds nothing to do.
    /// </summary>
    private void UpdateAllDisplays()
    {
        UpdateSelectedDisplays(AllItemsToUpdate);
    }

    /// <summary>
    /// Every updater receives the same set and checks its own items. UpdateButtons runs before the
    /// crossfade filter updates, and UpdateProgress runs after the filter displays.
    /// </summary>
    private void UpdateSelectedDisplays(HashSet<ItemsToUpdate> displaysToUpdate)
    {
        UpdateCueNavigatorDisplay(displaysToUpdate);
        UpdateButtons(displaysToUpdate);
        UpdateDefaultCrossfadeFilterDisplay(displaysToUpdate);
        UpdateCurrentCueCrossfadeFilterDisplay(displaysToUpdate);
        UpdateSelectedCueStoreRecallFilterDisplay(displaysToUpdate);
        UpdateGlobalFilterDisplay(displaysToUpdate);
        UpdateProgress(displaysToUpdate);
        UpdateInputActionsDisplay(displaysToUpdate);
        UpdateOutputActionsDisplay(displaysToUpdate);
        UpdateSelectedCueTextDisplay(displaysToUpdate);
        UpdateGroupDisplay(displaysToUpdate);
    }

    private void CreateSetOfAllDisplayUpdates()
    {
        // Adds every ItemsToUpdate value. Because the target is a set, calling this again adds no
        // duplicates.
        foreach (ItemsToUpdate item in Enum.GetValues(typeof(ItemsToUpdate)))
        {
            AllItemsToUpdate.Add(item);
        }
    }

    /// <summary>
    /// Pending items accumulate across calls until the pending set is consumed. Each call resets
    /// the holdoff deadline to now plus holdoff milliseconds, so a later call with a shorter
    /// holdoff brings the deadline forward.
    /// </summary>
    private void RequestUpdateDisplays(IEnumerable<ItemsToUpdate> itemsToUpdate, bool signal, long holdoff)
    {
        s_trace.TraceEvent(TraceEventType.Verbose, 0, $"Request update displays (signal {signal}, holdoff {holdoff}), inhibited{DisplayInhibited()}");

        lock(m_updateDisplaysLock)
        {
            m_itemsToUpdate.UnionWith(itemsToUpdate);
            m_updateDisplays = true;
            m_displayHoldOffUntil = Environment.TickCount + holdoff;
        }

        // With no signal, or while display is inhibited, the pending flag stays set. AllowDisplay
        // can then set the wait handle once the inhibit count returns to zero.
        if (signal & !DisplayInhibited())
        {
            m_waitForDisplayUpdateRequired.Set();
        }
    }

    /// <summary>
    /// Moves the deadline only. No items are added and no signal is set.
    /// </summary>
    public void HoldoffDisplays(long holdoff)
    {
        lock (m_updateDisplaysLock)
        {
            m_displayHoldOffUntil = Environment.TickCount + holdoff;
        }
    }

    /// <summary>
    /// These overloads queue items with no signal and zero holdoff, so the deadline becomes now and
    /// the items wait for the next signal.
    /// </summary>
    private void RequestUpdateDisplays(params ItemsToUpdate[] items)
    {
        RequestUpdateDisplays(items, false, 0);
    }

    private void RequestUpdateDisplays(IReadOnlyCollection<ItemsToUpdate> items)
    {
        RequestUpdateDisplays(items, false, 0);
    }

    /// <summary>
    /// Inhibits nest, so each call must be matched by one AllowDisplay before the count returns to
    /// zero.
    /// </summary>
    private void InhibitDisplay()
    {
        lock (m_displayInhibitCountLock)
        {
            m_displayInhibitCount++;
        }
    }

    private void AllowDisplay(bool inhibitSignal = false)
    {
        lock (m_displayInhibitCountLock)
        {
            // Only the call that brings the count to zero signals, and only if updates are
            // pending. Passing inhibitSignal true suppresses that signal even at zero, leaving the
            // pending flag for a later request.
            m_displayInhibitCount--;
            if (!inhibitSignal && m_displayInhibitCount == 0 && m_updateDisplays)
            {
                m_waitForDisplayUpdateRequired.Set();
            }
        }
    }

    private bool DisplayInhibited()
    {
        lock (m_displayInhibitCountLock)
        {
            return m_displayInhibitCount > 0;
        }
    }

    /// <summary>
    /// Indicates that the console is displaying that the Cue Navigator is firing.
    /// </summary>
    public void IndicateFiring(bool firing)
    {
        // flash fire button
        if (firing)
        {
            // m_firingIndicated records what the Fire LED is showing. Unlike the FiringStatus path
            // in UpdateButtons, this sends the LED value without comparing it to the last
            // displayed value.
            m_cueNavigatorFire.SendToDisplays(LedValueEventArgs.Flash);
            m_firingIndicated = true;
        }
        else
        {
            m_cueNavigatorFire.SendToDisplays(LedValueEventArgs.On);
            m_firingIndicated = false;
        }
    }
  }
}
