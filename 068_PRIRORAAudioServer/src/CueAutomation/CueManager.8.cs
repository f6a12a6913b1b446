/*
 * Turns cue-navigator control actions into cue-list operations (creating, storing, firing,
 * selecting, preview, group edit, merge type and flag toggles) and keeps the control-surface
 * displays that show cue state up to date. The filter command handlers send each network command
 * to the selected cue's filter, to every unlocked cue, or to the unlocked cues in the selected
 * cue's group, and they hold the cue-list write lock while doing so. Each display update method
 * takes the set of items flagged for refresh and sends to its display only when one of its items
 * is in that set. The navigator update copies cue state under the read lock, then builds and sends
 * its arguments outside the lock, reusing cached per-cue arguments unless the list changed.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GpiIO;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine.IO;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.Utils.Prirora.Display;
using PRIRORA.Utils.Prirora.InputActionLib;
using PRIRORA.Utils.Prirora.OutputActionLib;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {
        #region Private

        /// <summary>
        /// Marks every assigner function as disconnected on both its input and output side;
        /// EnableAllDisplays below reverses this by marking them connected.
        /// </summary>
        private void DisableAllDisplays()
        {
            foreach (var function in m_assignerFunctions)
            {
                function.SetInputValidity(InputValidity.ValidDisconnected);
                function.SetOutputValidity(OutputValidity.ValidDisconnected);
            }
        }

        private void EnableAllDisplays()
        {
            foreach (var function in m_assignerFunctions)
            {
                function.SetInputValidity(InputValidity.ValidConnected);
                function.SetOutputValidity(OutputValidity.ValidConnected);
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Sends nothing itself; it only queues the GlobalCrossfadeFilter item so that
        /// UpdateDefaultCrossfadeFilterDisplay resends it on the next refresh.
        /// </summary>
        private void DefaultCrossfadeFilterChanged(object sender, CrossfadeFilter.CrossfadeFilterChangedEventArgs e)
        {
            RequestUpdateDisplays(ItemsToUpdate.GlobalCrossfadeFilter);
        }

        /// <summary>
        /// Sends one store/recall filter command to one cue, to all cues, or to one group's cues,
        /// as chosen by the command's UpdateMode; any other mode matches no case and does nothing.
        /// </summary>
        private void SetSelectedCueStoreRecallFilterCallback(object o,
            SetSceneFilterValueEventArgs setSceneFilterValueEventArgs)
        {
            // The write lock covers the whole switch, so the cue list and the selected cue cannot
            // change while the code loops over them and compares group ids.
            using (m_cueListLock.Write("SetSelectedCueStoreRecallFilterCallback"))
            {
                switch (setSceneFilterValueEventArgs.UpdateMode)
                {
                    case FilterUpdateMode.SelectedChannel:
                        m_selectedCueSceneFilter.HandleNetWorkCmd(setSceneFilterValueEventArgs);
                        break;
                    case FilterUpdateMode.AllChannels:
                        // Locked cues are passed over. An empty cue list means the command has no
                        // effect.
                        foreach (var cue in m_cueList)
                        {
                            if (IsCueUnLocked(cue))
                            {
                                cue.Scene.Filter.HandleNetWorkCmd(setSceneFilterValueEventArgs);
                            }
                        }
                        break;
                    case FilterUpdateMode.CurrentGroup:
                        // The selected cue's own filter is included when it is unlocked, since its
                        // group id matches itself. A selected cue outside any group falls back to
                        // the single-cue path, as in SelectedChannel mode.
                        if (SelectedCue.GroupId.InGroup)
                        {
                            foreach (var cue in m_cueList)
                            {
                                if (cue.GroupId.GroupId == SelectedCue.GroupId.GroupId && IsCueUnLocked(cue))
                                {
                                    cue.Scene.Filter.HandleNetWorkCmd(setSceneFilterValueEventArgs);
                                }
                            }
                        }
                        else
                        {
                            m_selectedCueSceneFilter.HandleNetWorkCmd(setSceneFilterValueEventArgs);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// The global filter is not part of the cue list, so the cue-list lock is not taken here.
        /// </summary>
        private void SetGlobalStoreRecallFilterCallback(object o, SetSceneFilterValueEventArgs setGlobalFilterValueEventArgs)
        {
            m_globalFilter.HandleNetWorkCmd(setGlobalFilterValueEventArgs);
        }

        /// <summary>
        /// Works like the store/recall handler above, but applies the command to each target cue's
        /// crossfade filter instead of its scene filter.
        /// </summary>
        private void SetSelectedCueCrossfadeFilterCallback(object o, SetCrossfadeFilterValueEventArgs setCrossfadeFilterValueEventArgs)
        {
            using (m_cueListLock.Write("SetSelectedCueCrossfadeFilterCallback"))
            {
                switch (setCrossfadeFilterValueEventArgs.UpdateMode)
                {
                    case FilterUpdateMode.SelectedChannel:
                        m_seletedCueCrossfadeFilter.HandleNetworkCommand(setCrossfadeFilterValueEventArgs);
                        break;
                    case FilterUpdateMode.AllChannels:
                        foreach (var cue in m_cueList)
                        {
                            if (IsCueUnLocked(cue))
                            {
                                cue.Scene.CrossfadeFilter.HandleNetworkCommand(setCrossfadeFilterValueEventArgs);
                            }
                        }
                        break;
                    case FilterUpdateMode.CurrentGroup:
                        if (SelectedCue.GroupId.InGroup)
                        {
                            foreach (var cue in m_cueList)
                            {
                                if (cue.GroupId.GroupId == SelectedCue.GroupId.GroupId && IsCueUnLocked(cue))
                                {
                                    cue.Scene.CrossfadeFilter.HandleNetworkCommand(
                                        setCrossfadeFilterValueEventArgs);
                                }
                            }
                        }
                        else
                        {
                            m_seletedCueCrossfadeFilter.HandleNetworkCommand(setCrossfadeFilterValueEventArgs);
                        }
                        break;
                }
            }
        }

        /// <summary>
        /// Updates the default crossfade settings directly without the cue-list lock. The change
        /// handler DefaultCrossfadeFilterChanged then asks for the display refresh.
        /// </summary>
        private void SetGlobalCrossfadeFilterCallback(object o, SetCrossfadeFilterValueEventArgs setCrossfadeFilterValueEventArgs)
        {
            m_crossfadeDefaults.HandleNetworkCommand(setCrossfadeFilterValueEventArgs);
        }

        /// <summary>
        /// Passes the navigator's choice straight to the RecallMode property;
        /// CueNavigatorOperationMode does the same for OperationMode.
        /// </summary>
        private void CueNavigatorRecallMode(AutomationSceneRecallMode recallMode)
        {
            RecallMode = recallMode;
        }

        private void CueNavigatorOperationMode(CueManagerMode operationMode)
        {
            OperationMode = operationMode;
        }

        private void CueNavigatorNew()
        {
            //prevent new cue when a cue is firing - this is because
            //because only use matrix and snapshot fireing for fast scene recall
            //hence the crosspoint states wouldn't change and so no new points
            //would be added in the cue.
            if (Firing())
            {
                m_cueNavigatorNew.SendMessage(new WarningMsgEventArgs("Cannot create new Cue while a Cue is firing."));
                return;
            }

            // Uses >=, so once the list holds exactly MaxAllowedCues cues the request is refused
            // with a warning and no cue is created.
            if (CueListLength() >= MaxAllowedCues)
            {
                m_cueNavigatorNew.SendMessage(new WarningMsgEventArgs(CueListFullMessage));
                return;
            }
            //now actually create a new cue - show some visual feedback on the function - it won't be
            //possible to do this from inside the cue manager since Indicate functions block
            //is a dedicated thread (if there are many cues in the cue list this operation could take
            //some time).
            m_cueNavigatorNew.SendToDisplays(LedValueEventArgs.On);
            s_trace.TraceEvent(TraceEventType.Information,0, "Cue navigator new function actioned");
            CreateNewCueAndInsert();
            m_cueNavigatorNew.SendToDisplays(LedValueEventArgs.Off);
        }

        /// <summary>
        /// Unlike New, a Store request during a fire is dropped without a warning message.
        /// </summary>
        private void CueNavigatorStore()
        {
            if (Firing())
            {
                return;
            }

            // The store LED flashes only for the time StoreChangesToCurrentCue runs and is then
            // switched off.
            m_cueNavigatorStore.SendToDisplays(LedValueEventArgs.Flash);
            
            StoreChangesToCurrentCue();
            
            m_cueNavigatorStore.SendToDisplays(LedValueEventArgs.Off);
            // Runs after the store so that the pending-changes state is checked again against the
            // newly stored cue.
            TriggerCheckForPendingChanges();
        }

        private void CueNavigatorFire()
        {
            // A fresh CueFireStats object records Environment.TickCount at the key press, so fire
            // timing starts before selection and firing begin.
            CueFireStats = new CueFireStats
            {
                FireStart = Environment.TickCount
            };

            IndicateFiring(true);
            
            // only increment the position when the cue manager is in timeline mode. HUB has different rules
            // control RCP doesn't have a "Fire" key so ignoring that
            if (OperationMode == CueManagerMode.Timeline || OperationMode == CueManagerMode.TimelineAutomapCueNums)
            {
                // In both timeline modes, a selected cue that is already the current (fired) cue
                // moves on first, skipping skipped cues but allowing locked ones. For example,
                // with current = selected = cue 3, the selection moves to the next eligible cue,
                // say 4, and cue 4 fires, so repeated Fire presses step through the list. If the
                // selection differs from the current cue, that selected cue fires as it is.
                if (CurrentCueId == SelectedCueId)
                {
                    SelectNextCue(false, true);
                    
                }
            }

            FireSelectedCue("Cue Navigator Fire");
        }

        /// <summary>
        /// Counts from the current cue, not the selection, and leaves the selection unchanged. When
        /// no non-skipped cue follows, the index is null and nothing is fired. The fire request is
        /// made while the write lock is still held.
        /// </summary>
        private void CueNavigatorFireNext()
        {
            using (m_cueListLock.Write("FireNextCue"))
            {
                var nextIndex = NextNonSkippedCueIndex(CurrentCueIndex);
                if (nextIndex.HasValue)
                {
                    RequestFireCue(m_cueList[nextIndex.Value].UniqueId, "FireNextCue");
                }
            }
        }

        private void CueNavigatorFirePrev()
        {
            using (m_cueListLock.Write("FirePrevCue"))
            {
                int? previousNonSkippedCueIdx = PreviousNonSkippedCueIdx(CurrentCueIndex);
                if (previousNonSkippedCueIdx.HasValue)
                {
                    RequestFireCue(m_cueList[previousNonSkippedCueIdx.Value].UniqueId, "FirePrevCue");
                }
            }
        }

        /// <summary>
        /// Same search as FireNext, but it also moves the selection to the cue it fires, so the
        /// selected and fired cues stay the same.
        /// </summary>
        private void CueNavigatorSelectAndFireNext()
        {
            using (m_cueListLock.Write("SelectAndFireNextCue"))
            {
                var nextIndex = NextNonSkippedCueIndex(CurrentCueIndex);
                if (nextIndex.HasValue)
                {
                    SelectCue(m_cueList[nextIndex.Value].UniqueId);
                    RequestFireCue(m_cueList[nextIndex.Value].UniqueId, "SelectAndFireNextCue");
                }
            }
        }

        private void CueNavigatorSelectAndFirePrev()
        {
            using (m_cueListLock.Write("SelectAndFirePrevCue"))
            {
                int? previousNonSkippedCueIdx = PreviousNonSkippedCueIdx(CurrentCueIndex);
                if (previousNonSkippedCueIdx.HasValue)
                {
                    SelectCue(m_cueList[previousNonSkippedCueIdx.Value].UniqueId);
                    RequestFireCue(m_cueList[previousNonSkippedCueIdx.Value].UniqueId, "SelectAndFirePrevCue");
                }
            }
        }

        /// <summary>
        /// Only plain Timeline mode, not TimelineAutomapCueNums, resets the selection to the
        /// current cue before stepping back and firing. Example: current 5, selected 8 in Timeline
        /// mode gives selection 5, then 4, and cue 4 fires. In other modes the selection only moves
        /// from 8 to 7 and nothing fires.
        /// </summary>
        private void CueNavigatorUp()
        {
            if(OperationMode == CueManagerMode.Timeline)
            {
                CueFireStats = new CueFireStats
                {
                    FireStart = Environment.TickCount
                };

                IndicateFiring(true);
                SelectedCueIndex = CurrentCueIndex;
            }

            SelectPreviousCue(false, true);
            if(OperationMode == CueManagerMode.Timeline)
            {
                FireSelectedCue("Cue Navigator Up");
            }
        }

        /// <summary>
        /// Mirror of CueNavigatorUp: in Timeline mode it fires the cue after the current one, and
        /// in other modes it only moves the selection down by one.
        /// </summary>
        private void CueNavigatorDown()
        {
            if(OperationMode == CueManagerMode.Timeline)
            {
                CueFireStats = new CueFireStats
                {
                    FireStart = Environment.TickCount
                };

                IndicateFiring(true);
                SelectedCueIndex = CurrentCueIndex;
            }

            SelectNextCue(false, true);
            if(OperationMode == CueManagerMode.Timeline)
            {
                FireSelectedCue("Cue Navigator Down");
            }
        }

        /// <summary>
        /// Skipped cues may be selected here, but locked cues are passed over. The Previous variant
        /// below keeps the same rule.
        /// </summary>
        private void CueNavigatorSelectNextNonLocked()
        {
            CueNavigatorSelectNext(selectSkippedCues: true, selectLockedCues: false);
        }

        private void CueNavigatorSelectPreviousNonLocked()
        {
            CueNavigatorSelectPrevious(selectSkippedCues: true, selectLockedCues: false);
        }

        internal void CueNavigatorSelectNext(bool selectSkippedCues, bool selectLockedCues)
        {
            SelectNextCue(selectSkippedCues, selectLockedCues);
        }

        internal void CueNavigatorSelectPrevious(bool selectSkippedCues, bool selectLockedCues)
        {
            SelectPreviousCue(selectSkippedCues, selectLockedCues);
        }

        private void CueNavigatorUndoFire()
        {
            RequestUndoFire();
        }

        private void CueNavigatorHome()
        {
            SelectCurrentCue();
        }

        /// <summary>
        /// Active forces preview on, Inactive forces it off and Toggle flips it; any other switch
        /// value leaves the required mode unchanged. SetPreviewMode is called only when the mode
        /// really changes, so pressing Active again while preview is on does nothing beyond the
        /// trace.
        /// </summary>
        private void HandleCueNavigatorPreviewSwitch(SwitchValueEventArgs switchArgs)
        {
            var currentPreviewMode = PreviewModeEnabled;            
            var requiredPreviewMode = currentPreviewMode;
            switch (switchArgs.SwitchValue)
            {
                case SwitchEventType.Active:
                    requiredPreviewMode = true;
                    break;
                case SwitchEventType.Inactive:
                    requiredPreviewMode = false;
                    break;
                case SwitchEventType.Toggle:
                    requiredPreviewMode = !currentPreviewMode;
                    break;
            }
            s_trace.TraceEvent(TraceEventType.Information, 0, $"Updating Preview Mode, Currently {currentPreviewMode}, Required {requiredPreviewMode}");
            if (requiredPreviewMode != currentPreviewMode )
            {
                SetPreviewMode(requiredPreviewMode);
            }
        }
        
        /// <summary>
        /// Abs and Rel set MergeType directly; the two handlers differ only in the value they
        /// assign.
        /// </summary>
        private void CueNavigatorAbs()
        {
            MergeType = MergeType.Absolute;
        }

        private void CueNavigatorRel()
        {
            MergeType = MergeType.Relative;
        }
    
        /// <summary>
        /// Both group-edit handlers call the same toggle. They differ only in which pending changes
        /// the group edit takes: all of them, or only those made since the press.
        /// </summary>
        private void CueNavigatorGroupEdit()
        {
            ToggleCurrentCueGroupEditEnableAndSetMode(GroupEditMode.AllPendingChanges);
        }

        private void CueNavigatorGroupEditFromPress()
        {
            ToggleCurrentCueGroupEditEnableAndSetMode(GroupEditMode.PendingChangesFromPress);
        }

        /// <summary>
        /// Trace of (GroupEditAll, GroupEditBypass): (off, off) gives (on, off); (on, off) gives
        /// (off, on); (off, on) gives (off, off). The both-on state (on, on) also goes straight to
        /// (off, off). So presses cycle off, all, bypass, off.
        /// </summary>
        private void CueNavigatorGroupMode()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Updating Group Mode");
            // This does the cycle from off to full to bypass and back to the start again
            // however it they are in bype mode when the group mode is on we need to turn group mode off first
            var turnOffBypass = GroupEditAll || !GroupEditBypass;
            var turnOffGroupEditMode = GroupEditBypass || GroupEditAll;

            if (turnOffBypass)
            {
                GroupEditAll = !GroupEditAll;
            }

            if (turnOffGroupEditMode)
            {
                GroupEditBypass = !GroupEditBypass;
            }

        }

        /// <summary>
        /// AutoStore and AutoId are plain toggles; each press flips the current value.
        /// </summary>
        private void CueNavigatorAutoStore()
        {
            AutoStore = !AutoStore;
        }

        private void CueNavigatorAutoId()
        {
            AutoId = !AutoId;
        }

        private void CueNavigatorReorderList()
        {
            ReorderAll();
        }
        #endregion
        
        #region Update Displays
        /// <summary>
        /// Rebuilt when the text, the selection or the pending-change state is flagged, since all
        /// three appear in the string.
        /// </summary>
        private void UpdateSelectedCueTextDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.SelectedCueText) ||
                displaysToUpdate.Contains(ItemsToUpdate.SelectedCue) ||
                displaysToUpdate.Contains(ItemsToUpdate.CurrentCueHasChanges)
            )
            {
                var selectedIsCurrent = SelectedCueIndex == CurrentCueIndex;
            
                // The dash markers show that the selected cue is not the current one. The asterisk
                // appears only when the selection is on the current cue and that cue has pending
                // changes.
                string scrollLeftMarker = selectedIsCurrent ? string.Empty : "-";
                string scrollRightMarker = selectedIsCurrent ? string.Empty : "-";

                var pendingChangesAsterisk = selectedIsCurrent && CurrentCueHasPendingChanges ? "*" : "";
            
                // Example: cue number 12 named Intro, not current, gives "- 12    Intro -". The
                // same cue when current with pending changes gives " 12   * Intro ", because the
                // empty markers still keep their separating spaces.
                string cueDisplayText = string.Format("{0} {1}   {2} {3} {4}", scrollLeftMarker, SelectedCue.CueNumber,
                    pendingChangesAsterisk, SelectedCue.Name, scrollRightMarker
                );
            
                m_selectedCueTextDisplay.SendToDisplays(new TextValueEventArgs(cueDisplayText));
            }
        }

        private void UpdateDefaultCrossfadeFilterDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.GlobalCrossfadeFilter))
            {
                // The defaults are resolved against the global filter. The extra flag is true
                // while the manager is clearing or loading, and the same flag is passed to each
                // filter display below.
                var cfValueEventArgs = m_crossfadeDefaults.GetValueEventArgs(m_globalFilter, m_cueManagerClearing || m_cueManagerLoading);
            
                m_defaultCrossfadeDisplay.SendToDisplays(cfValueEventArgs);
            }
        }

        private void UpdateCurrentCueCrossfadeFilterDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.SelectedSceneCrossfadeFilter))
            {
                // Uses the selected cue's own crossfade filter, resolved against the same global
                // filter as the default display.
                var cfValueEventArgs = SelectedCue.Scene.CrossfadeFilter.GetValueEventArgs(m_globalFilter, m_cueManagerClearing || m_cueManagerLoading);

                m_selectedCueCrossfadeDisplay.SendToDisplays(cfValueEventArgs);
            }
        }

        private void UpdateSelectedCueStoreRecallFilterDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.SelectedSceneFileter))
            {
                // onlyRecallableChannels is false, so the display gets all channels, not only the
                // recallable ones.
                var sfValueEventArgs = SelectedCue.Scene.Filter.GetSceneFilterValueEventArgs(onlyRecallableChannels: false,
                    cueManagerClearing: m_cueManagerClearing || m_cueManagerLoading);

                m_slectedCueStoreRecallFilterDisplay.SendToDisplays(sfValueEventArgs);
            }
        }

        private void UpdateGlobalFilterDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.GlobalFilter))
            {
                var sfValueEventArgs =
                    m_globalFilter.GetSceneFilterValueEventArgs(onlyRecallableChannels: false,
                        cueManagerClearing: m_cueManagerClearing || m_cueManagerLoading);

                m_fineGlobalFilterDisplay.SendToDisplays(sfValueEventArgs);
            }
        }

        private void UpdateInputActionsDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.SelectedCueInputActions))
            {
                var cue = SelectedCue;
                var settings = cue.InputActions.Settings;
                // Builds an array in step with the settings: for index i it takes that action's
                // routable destination and uses the GPI uid when the destination is a
                // GpiSignalDest, or -1 for any other type or null. Example: a GPI destination with
                // uid 7 and then a non-GPI destination gives [7, -1].
                var routes = settings
                    .Select((InputActionEventArgs setting, int i) => cue.InputActions.GetRoutableDest(i))
                    .Select((ITriggerSignalDest dest) => dest as GpiSignalDest)
                    .Select((GpiSignalDest gpiSignalDest) => gpiSignalDest?.Uid ?? -1)
                    .ToArray();
                var args = new InputActionsListValueEventArgs(SelectedCueId, settings, routes);
                m_selectedCueInputActions.SendToDisplays(args);
            }
        }

        private void UpdateOutputActionsDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            if (displaysToUpdate.Contains(ItemsToUpdate.SelectedCueOutputActions))
            {
                var cue = SelectedCue;
                var settings = cue.OutputActions.Settings;
                // Same mapping as for input actions, but over routable sources: a GpiSelriFen
                // source gives its Uid and anything else gives -1. The cue's output-action fire
                // points are also sent with it.
                var routes = settings
                    .Select((OutputActionEventArgs setting, int i) => cue.OutputActions.GetRoutableSource(i))
                    .Select((ITriggerSelriFen source) => source as GpiSelriFen)
                    .Select((GpiSelriFen gpiSelriFen) => gpiSelriFen?.Uid ?? -1)
                    .ToArray();

                var args = new OutputActionsListValueEventArgs(SelectedCueId, settings, routes, cue.OutputActionFirePoints);
                m_selectedCueOutputActions.SendToDisplays(args);
            }
        }
        
        private void UpdateCueNavigatorDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            // Runs when any of the items in CueNavigatorDisplayItemsToUpdate is flagged, not just
            // one particular item.
            if (displaysToUpdate.Overlaps(CueNavigatorDisplayItemsToUpdate))
            {
                s_trace.TraceEvent(TraceEventType.Verbose, 0, "UPDATING THE CUE NAVIGATOR!");

                List<Cue> cuelist;
                int currentCueId, selectedCueId;
                int? nextCueIdx;
                bool currentCueGroupIsActive;
                int previewSelectedCueId;
                int previewActiveCueId;

                // Copies everything that depends on the cue list under the read lock, so the ids,
                // the next cue and the list copy all match one state. The arguments are then built
                // and sent after the lock is released.
                using (m_cueListLock.Read("UpdateCueNavigatorDisplay"))
                {
                    cuelist = new List<Cue>(m_cueList);
                    currentCueId = CurrentCueId;
                    selectedCueId = SelectedCueId;
                    // The next cue is worked out from the selected cue, not the current cue.
                    nextCueIdx = NextNonSkippedCueId(SelectedCueId);
                    currentCueGroupIsActive = CuesGroupIsActive(CurrentCueId);
                    previewSelectedCueId = this.PreviewSelectedCueId;
                    previewActiveCueId = this.PreviewActiveCueId;
                }

                // Starts from the arguments cached by the last rebuild, so when nothing about the
                // list is flagged the per-cue arguments are not collated again.
                List<CueValueEventArgs> cueListArgs = m_lastCuelist;
                List<bool> groupActiveStates = m_lastGroupActiveStates;

                // The cache is rebuilt only when CueList is flagged or the cue count has changed.
                // A change inside a cue that keeps the count the same shows up only once CueList
                // is flagged. The group-active states are rebuilt in step so the two lists stay
                // index-aligned.
                if (displaysToUpdate.Contains(ItemsToUpdate.CueList) || cueListArgs.Count != cuelist.Count)
                {
                    cueListArgs = new List<CueValueEventArgs>();
                    groupActiveStates = new List<bool>();
                    foreach (Cue c in cuelist)
                    {
                        cueListArgs.Add(c.CollateCueValueEventArgs());
                        groupActiveStates.Add(CuesGroupIsActive(c));
                    }

                    m_lastCuelist = cueListArgs;
                    m_lastGroupActiveStates = groupActiveStates;
                }

                // The cue-list display is resent every time the navigator updates, even when the
                // cached arguments were reused.
                var cuelistvalueeventargs = new CueListValueEventArgs(cueListArgs);
                m_cueListDisplay.SendToDisplays(cuelistvalueeventargs);
                // The bypass flags, the pending-changes state, AllSkipped() and PreviewModeEnabled
                // are read here at send time, not taken from the snapshot above.
                var cueNavigatorValueEventArgs = new CueNavigatorValueEventArgs(
                    currentCueId, selectedCueId, nextCueIdx, CurrentCueHasPendingChanges,
                    cueListArgs, GoBypass, AllSkipped(), SkipBypass, BypassTriggerTimes,
                    BypassInputActions, CrossfadeBypass, GroupEditBypass, BypassOutputActions, TransitionBypass, currentCueGroupIsActive,
                    groupActiveStates, GroupEditAll, SceneIdBypass, LockMode, previewSelectedCueId, previewActiveCueId, PreviewModeEnabled
                );
            
                m_navigatorDisplay.SendToDisplays(cueNavigatorValueEventArgs);
            }
        }

        private void UpdateGroupDisplay(HashSet<ItemsToUpdate> displaysToUpdate)
        {
            // Also runs when the selection changes, because the LED shows the group of the
            // selected cue.
            if (displaysToUpdate.Contains(ItemsToUpdate.GroupEdit) || displaysToUpdate.Contains(ItemsToUpdate.SelectedCue))
            {
                var groupId = SelectedCue.GroupId;
                // The LED is on when GroupEditAll is set or the selected cue is in a group. Its
                // colour is Colour1 in all-cues mode; otherwise it comes from EditGroupLedColours,
                // indexed by the cue's group id.
                m_cueNavigatorGroup.SendToDisplays(
                        LedValueEventArgs.Create(
                            GroupEditAll ? 
                                LedStatus.AlwaysOn : 
                                groupId.InGroup ? 
                                    LedStatus.AlwaysOn : 
                                    LedStatus.AlwaysOff,
                            GroupEditAll ? 
                                LedColourType.Colour1 : 
                                ColourConstants.EditGroupLedColours[groupId.GroupId], 
                            LedColourType.Colour1)
                    )
                ;
                // The group control counts as connected only when bypass is off and either
                // all-cues mode is on or the selected cue belongs to a group.
                var hasGroupValidity = !GroupEditBypass && (GroupEditAll || groupId.InGroup);
                
                this.m_cueNavigatorGroup.SetOutputValidity(
                    hasGroupValidity 
                        ? OutputValidity.ValidConnected 
                        : OutputValidity.ValidDisconnected
                );
                this.m_cueNavigatorGroup.SetInputValidity(
                    hasGroupValidity
                        ? InputValidity.ValidConnected
                        : InputValidity.ValidDisconnected);
                
                // The mode LED matches the GroupMode cycle: Clear while editing all cues, Colour3
                // while bypassed, and off with Colour1 when neither is set.
                this.m_cueNavigationGroupMode.SendToDisplays(LedValueEventArgs.Create(
                    GroupEditAll || GroupEditBypass
                        ? LedStatus.AlwaysOn
                        : LedStatus.AlwaysOff,
                    GroupEditAll 
                        ? LedColourType.Clear 
                        : GroupEditBypass 
                            ? LedColourType.Colour3
                            : LedColourType.Colour1,
                    LedColourType.Colour1));
            }
        }
        #endregion
    }
}
