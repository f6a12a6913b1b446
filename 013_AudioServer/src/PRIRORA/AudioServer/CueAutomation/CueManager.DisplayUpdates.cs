/*
 * Turns flagged categories of change into LED, colour, value and validity updates on the cue
 * manager's display controls, deferring the work to a background loop. Callers queue categories
 * through BatchBuildPartition, which merges them into the pending set timerHandle under
 * versionToken and sets a holdoff deadline in previousVariable. The EditAssembly loop wakes on
 * activeContainer or every 20 ms, takes the pending set once the deadline has passed, and passes
 * it to DisableGroup, which runs a fixed sequence of handlers over the same set. A counter guarded
 * by nodeID, raised by ClearReference and lowered by EditBuilder, holds the loop back while it is
 * above zero. The bypass-state array and the input-action lookup helpers also queue updates or
 * resolve per-cue actions.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        #region Interface

        /// <summary>
        /// This method deduces the changes to our displays based on what changes they are flagged to perform.
        /// </summary>
        /// <param name="aItemsToUpdate">Describes what changes need to be performed on the displays.</param>
        private void RebuildDisk(HashSet<ItemsToUpdate> aItemsToUpdate)
        {
            managerList.TraceEvent(TraceEventType.Verbose, 0, "Updating Buttons");

            // The two merge-type LEDs are exclusive: windowEnabled lights only for MergeAbsolute
            // and lastName only for MergeRelative, so any other merge type leaves both off.
            if (aItemsToUpdate.Contains(ItemsToUpdate.MergeType))
            {
                windowEnabled.SendToDisplays(ResolveEmulator == MergeType.MergeAbsolute ? LedValueEventArgs.On : LedValueEventArgs.Off);
                lastName.SendToDisplays(ResolveEmulator == MergeType.MergeRelative ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.GroupEdit))
            {
                PublishSelection();
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.OperationMode))
            {
                // A mode change sends both the enum value and its legends, and then recolours the
                // navigation controls. The colour indices 3 and 5 are picked only by whether the
                // mode is Concert.
                fontMap.SendToDisplays(EnumValueEventArgs<CueManagerMode>.GetEnumValueEventArgs(SaveGroup));
                nextLine.SendToDisplays(new StringListValueEventArgs(CueManagerModeHelper.ToLegends(SaveGroup).ToList()));

                valuesHandle.SetBaseColour((LedColourType)(byte)(SaveGroup == CueManagerMode.Concert ? 3 : 5), true);
                // Pressed and released LED states are swapped between modes: in Concert a press
                // shows Off and a release shows On, and in every other mode the reverse.
                valuesHandle.SetPressedLedStatus(SaveGroup == CueManagerMode.Concert ? LedStatus.Off : LedStatus.On);
                valuesHandle.SetReleasedLedStatus(SaveGroup == CueManagerMode.Concert ? LedStatus.On : LedStatus.Off);
                firstPropStore.SetBaseColour((LedColourType)(byte)(SaveGroup == CueManagerMode.Concert ? 3 : 5), true);
                firstPropStore.SetPressedLedStatus(SaveGroup == CueManagerMode.Concert ? LedStatus.Off : LedStatus.On);
                firstPropStore.SetReleasedLedStatus(SaveGroup == CueManagerMode.Concert ? LedStatus.On : LedStatus.Off);
                // In Hybrid mode the rootWindow colour follows whether CurrentCueId equals
                // BuildBookmark rather than the mode, matching the Hybrid-only block below.
                if (SaveGroup == CueManagerMode.Hybrid)
                {
                    rootWindow.SetBaseColour((LedColourType)(byte)(CurrentCueId == BuildBookmark ? 3 : 5), true);
                }
                else
                {
                    rootWindow.SetBaseColour((LedColourType)(byte)(SaveGroup == CueManagerMode.Concert ? 3 : 5), true);
                }
                nextCaption.SetBaseColour((LedColourType)(byte)(SaveGroup == CueManagerMode.Concert ? 3 : 5), true);
            }

            // In Hybrid mode the rootWindow colour is also re-evaluated on a selection change, or
            // on a firing-status change while ClearDialog() is false, so it tracks BuildBookmark
            // without needing an OperationMode update.
            if (SaveGroup == CueManagerMode.Hybrid)
            {
                if (aItemsToUpdate.Contains(ItemsToUpdate.SelectedCue))
                {
                    rootWindow.SetBaseColour((LedColourType)(byte)(CurrentCueId == BuildBookmark ? 3 : 5), true);
                }

                if (aItemsToUpdate.Contains(ItemsToUpdate.FiringStatus) && !ClearDialog())
                {
                    rootWindow.SetBaseColour((LedColourType)(byte)(CurrentCueId == BuildBookmark ? 3 : 5), true);
                }
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.AutoStore))
            {
                // Both branches set parentSyncObject's output validity from DisconnectSymbol. They
                // differ in the LED form sent to valuesCount and in input validity, which is
                // forced invalid when CloneDockingPane(CurrentCue) is false.
                if (CloneDockingPane(CurrentCue))
                {
                    valuesCount.SendToDisplays(DisconnectSymbol ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    parentSyncObject.SetOutputValidity(DisconnectSymbol ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                    parentSyncObject.SetInputValidity(DisconnectSymbol ? InputValidity.InputInvalid : InputValidity.InputValid, true);
                }
                else
                {
                    valuesCount.SendToDisplays(LedValueEventArgs.Create(DisconnectSymbol ? LedStatus.On : LedStatus.Off, (LedColourType)(int)LedColourType.Orange, (LedColourType)(int)LedColourType.NotSet));
                    parentSyncObject.SetOutputValidity(DisconnectSymbol ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                    parentSyncObject.SetInputValidity(InputValidity.InputInvalid, true);
                }

                // AutoStore changes can alter the state PublishSelection reads, so the group
                // controls are refreshed in the same pass.
                PublishSelection();
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.AutoId))
            {
                // rootPath carries two independent states: its LED follows DeployTeltanex under
                // AutoId, and its validity follows SceneIdBypass under SceneIdBypass.
                rootPath.SendToDisplays(DeployTeltanex ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.SceneIdBypass))
            {
                rootPath.SetOutputValidity(SceneIdBypass ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                rootPath.SetInputValidity(SceneIdBypass ? InputValidity.InputInvalid : InputValidity.InputValid, true);
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.FiringStatus))
            {
                var ledStatus = ClearDialog() ? LedStatus.Flash : LedStatus.On;
                // The firing LED is resent only when nothing has been shown yet or the shown
                // LedStatus differs. Repeated FiringStatus updates with an unchanged ClearDialog()
                // result therefore send nothing.
                if ((object)rootWindow.LastDisplayedValue == null ||
                    ((object)rootWindow.LastDisplayedValue != null && ledStatus != ((LedValueEventArgs)rootWindow.LastDisplayedValue).LedStatus))
                {
                    rootWindow.SendToDisplays(ledStatus.ToLedValueEventArgs());
                }
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.CurrentCueHasChanges) && CloneDockingPane(CurrentCue))
            {
                // Colour priority is preview first (Orange), then lockCache (Magenta), then
                // Yellow; the LED is lit only while AllocateForm is true.
                parentSyncObject.SetBaseColour(PreviewModeEnabled ? LedColourType.Orange : lockCache ? LedColourType.Magenta : LedColourType.Yellow, true);
                parentSyncObject.SendToDisplays(AllocateForm ? LedValueEventArgs.On : LedValueEventArgs.Off);
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.CurrentCue) ||
                aItemsToUpdate.Contains(ItemsToUpdate.SelectedCue))
            {
                // While preview is on this block is skipped, so it cannot overwrite the green
                // logLength state that the PreviewMode block below sets.
                if (!PreviewModeEnabled)
                {
                    logLength.SetOutputValidity(CurrentCueId == BuildBookmark ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                    logLength.SetInputValidity(CurrentCueId == BuildBookmark ? InputValidity.InputInvalid : InputValidity.InputValid, true);
                    logLength.SendToDisplays(LedValueEventArgs.Off);
                }
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.SelectedCue) ||
                aItemsToUpdate.Contains(ItemsToUpdate.CueList) ||
                aItemsToUpdate.Contains(ItemsToUpdate.CurrentCue) ||
                aItemsToUpdate.Contains(ItemsToUpdate.OperationMode))
            {
                // The search start is Uncheck in Concert mode and CleanServer otherwise.
                // valuesHandle becomes invalid when PreviousNonSkippedCueIndex finds nothing, and
                // firstPropStore when NextNonSkippedCueIndex finds nothing.
                var nextCueId = PreviousNonSkippedCueIndex(SaveGroup == CueManagerMode.Concert ? Uncheck : CleanServer);
                valuesHandle.SetOutputValidity(nextCueId == null ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                var previousCueId = NextNonSkippedCueIndex(SaveGroup == CueManagerMode.Concert ? Uncheck : CleanServer);
                firstPropStore.SetOutputValidity(previousCueId == null ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.LockedStatus))
            {
                // When JoinMemory(CurrentCue) is true, parentSyncObject takes no input and shows a
                // steady orange LED. Otherwise its input follows DisconnectSymbol and it lights
                // only when AllocateForm is true and DisconnectSymbol is false. Both paths end by
                // refreshing the group controls.
                if (JoinMemory(CurrentCue))
                {
                    parentSyncObject.SetInputValidity(InputValidity.InputInvalid, true);
                    parentSyncObject.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, (LedColourType)(int)LedColourType.Orange, (LedColourType)(int)LedColourType.NotSet));
                    valuesCount.SendToDisplays(LedValueEventArgs.Create(DisconnectSymbol ? LedStatus.On : LedStatus.Off, (LedColourType)(byte)LedColourType.Orange, (LedColourType)(byte)LedColourType.NotSet));
                    PublishSelection();
                }
                else
                {
                    parentSyncObject.SetInputValidity(DisconnectSymbol ? InputValidity.InputInvalid : InputValidity.InputValid, true);
                    parentSyncObject.SendToDisplays(AllocateForm && !DisconnectSymbol ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    valuesCount.SendToDisplays(DisconnectSymbol ? LedValueEventArgs.On : LedValueEventArgs.Off);
                    PublishSelection();
                }
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.UndoFire))
            {
                // userDataMap is enabled only while userDataEnabled is non-zero, and its LED is
                // always sent as Off.
                userDataMap.SetOutputValidity(userDataEnabled == 0 ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                userDataMap.SetInputValidity(userDataEnabled == 0 ? InputValidity.InputInvalid : InputValidity.InputValid, true);
                userDataMap.SendToDisplays(LedValueEventArgs.Off);
            }

            if (aItemsToUpdate.Contains(ItemsToUpdate.RecallMode))
            {
                generatorMap.SendToDisplays(EnumValueEventArgs<AutomationSceneRecallMode>.GetEnumValueEventArgs(TestXmlFile));
            }

            managerList.TraceEvent(TraceEventType.Verbose, 0, "Updating Pre Preview Mode");
            // This block runs last in RebuildDisk, so within one pass its rootWindow and logLength
            // states override those sent by the FiringStatus and CurrentCue blocks above.
            if (aItemsToUpdate.Contains(ItemsToUpdate.PreviewMode))
            {
                managerList.TraceEvent(TraceEventType.Verbose, 0, String.Format("Updating Preview button Enabled - {0}", PreviewModeEnabled));
                queryCache.SendToDisplays(PreviewModeEnabled ? LedValueEventArgs.Flash : LedValueEventArgs.Off);
                activeMessage.SendToDisplays(PreviewModeEnabled ? BoolValueEventArgs.True : BoolValueEventArgs.False);
                // Preview forces logLength valid and green and makes rootWindow flash, with Orange
                // as the second colour. Leaving preview restores logLength's BuildBookmark-based
                // validity and a steady rootWindow.
                if (PreviewModeEnabled)
                {
                    logLength.SetOutputValidity(OutputValidity.OutputValid, true);
                    logLength.SetInputValidity(InputValidity.InputValid, true);
                    logLength.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, (LedColourType)(byte)LedColourType.Green, (LedColourType)(byte)LedColourType.NotSet));
                    rootWindow.SendToDisplays(LedValueEventArgs.Create(LedStatus.Flash, (LedColourType)(byte)LedColourType.NotSet, (LedColourType)(byte)LedColourType.Orange));
                }
                else
                {
                    logLength.SetOutputValidity(CurrentCueId == BuildBookmark ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, true);
                    logLength.SetInputValidity(CurrentCueId == BuildBookmark ? InputValidity.InputInvalid : InputValidity.InputValid, true);
                    logLength.SendToDisplays(LedValueEventArgs.Create(LedStatus.Off, (LedColourType)(byte)LedColourType.NotSet, (LedColourType)(byte)LedColourType.NotSet));
                    rootWindow.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, (LedColourType)(byte)LedColourType.NotSet, (LedColourType)(byte)LedColourType.NotSet));
                }
            }
        }

        /// <summary>
        /// This method triggers the update to the group displays and placed in this function to avoid clutter.
        /// </summary>
        private void PublishSelection()
        {
            // There are three outcomes. Group controls are disabled outright when SearchClient is
            // set or JoinMemory(CurrentCue) is true. They follow BatchBuildOptions when SaveMenu
            // is set. Otherwise they follow the current cue's group. windowEnabled and lastName
            // only get validity here; their LED states are set by the MergeType block.
            if (SearchClient || JoinMemory(CurrentCue))
            {
                nextManager.SendToDisplays(LedValueEventArgs.Off);
                nextManager.SetOutputValidity(OutputValidity.OutputInvalid, true);
                nextManager.SetInputValidity(InputValidity.InputInvalid, true);
                lastPropStore.SendToDisplays(LedValueEventArgs.Off);
                lastPropStore.SetOutputValidity(OutputValidity.OutputInvalid, true);
                lastPropStore.SetInputValidity(InputValidity.InputInvalid, true);
                windowEnabled.SetOutputValidity(OutputValidity.OutputInvalid, true);
                windowEnabled.SetInputValidity(InputValidity.InputInvalid, true);
                lastName.SetOutputValidity(OutputValidity.OutputInvalid, true);
                lastName.SetInputValidity(InputValidity.InputInvalid, true);
            }
            else if (SaveMenu)
            {
                // The LED rule is Off when BatchBuildOptions is false, On when it is true and
                // DeleteOutline is 0, and Flash when it is true and DeleteOutline is non-zero.
                nextManager.SendToDisplays(LedValueEventArgs.Create(BatchBuildOptions ? (DeleteOutline == 0 ? LedStatus.On : LedStatus.Flash) : LedStatus.Off, (LedColourType)(byte)LedColourType.NotSet, (LedColourType)(byte)LedColourType.NotSet));
                nextManager.SetOutputValidity(OutputValidity.OutputValid, true);
                nextManager.SetInputValidity(InputValidity.InputValid, true);
                lastPropStore.SendToDisplays(LedValueEventArgs.Create(BatchBuildOptions ? (DeleteOutline == 0 ? LedStatus.On : LedStatus.Flash) : LedStatus.Off, (LedColourType)(byte)LedColourType.NotSet, (LedColourType)(byte)LedColourType.NotSet));
                lastPropStore.SetOutputValidity(OutputValidity.OutputValid, true);
                lastPropStore.SetInputValidity(InputValidity.InputValid, true);
                windowEnabled.SetOutputValidity(OutputValidity.OutputValid, true);
                windowEnabled.SetInputValidity(InputValidity.InputValid, true);
                lastName.SetOutputValidity(OutputValidity.OutputValid, true);
                lastName.SetInputValidity(InputValidity.InputValid, true);
            }
            else
            {
                // This branch reads CurrentCue directly, so it needs a current cue to exist.
                var groupId = CurrentCue.GroupId.GroupId;

                // Group editing is disabled when the cue has no group or when IncreaseReference
                // returns 1 or less for that group. For example, a return of 1 disables the
                // controls and a return of 2 enables them.
                if (groupId == CueGroupId.NoGroupId || IncreaseReference(groupId) <= 1)
                {
                    nextManager.SendToDisplays(LedValueEventArgs.Off);
                    nextManager.SetOutputValidity(OutputValidity.OutputInvalid, true);
                    nextManager.SetInputValidity(InputValidity.InputInvalid, true);
                    lastPropStore.SendToDisplays(LedValueEventArgs.Off);
                    lastPropStore.SetOutputValidity(OutputValidity.OutputInvalid, true);
                    lastPropStore.SetInputValidity(InputValidity.InputInvalid, true);
                    windowEnabled.SetOutputValidity(OutputValidity.OutputInvalid, true);
                    windowEnabled.SetInputValidity(InputValidity.InputInvalid, true);
                    lastName.SetOutputValidity(OutputValidity.OutputInvalid, true);
                    lastName.SetInputValidity(InputValidity.InputInvalid, true);
                }
                else
                {
                    // This uses the same On/Flash/Off rule as the SaveMenu branch, but keyed by
                    // SelectComponent[groupId] and coloured from EditGroupLedColours for the
                    // group, so groupId must be a valid index into both.
                    nextManager.SendToDisplays(LedValueEventArgs.Create(SelectComponent[groupId] ? (DeleteOutline == 0 ? LedStatus.On : LedStatus.Flash) : LedStatus.Off, ColourConstants.EditGroupLedColours[groupId], (LedColourType)(byte)LedColourType.NotSet));
                    nextManager.SetOutputValidity(OutputValidity.OutputValid, true);
                    nextManager.SetInputValidity(InputValidity.InputValid, true);
                    lastPropStore.SendToDisplays(LedValueEventArgs.Create(SelectComponent[groupId] ? (DeleteOutline == 0 ? LedStatus.On : LedStatus.Flash) : LedStatus.Off, ColourConstants.EditGroupLedColours[groupId], (LedColourType)(byte)LedColourType.NotSet));
                    lastPropStore.SetOutputValidity(OutputValidity.OutputValid, true);
                    lastPropStore.SetInputValidity(InputValidity.InputValid, true);
                    windowEnabled.SetOutputValidity(OutputValidity.OutputValid, true);
                    windowEnabled.SetInputValidity(InputValidity.InputValid, true);
                    lastName.SetOutputValidity(OutputValidity.OutputValid, true);
                    lastName.SetInputValidity(InputValidity.InputValid, true);
                }
            }
        }

        /// <summary>
        /// This method tracks the changes to the current cue's firing progress and transition progress and directly influences a display.
        /// </summary>
        /// <param name="aItemsToUpdate">Describes what changes need to be performed on the displays.</param>
        private void CloneTemplate(HashSet<ItemsToUpdate> aItemsToUpdate)
        {
            if (aItemsToUpdate.Contains(ItemsToUpdate.CurrentCueFireProgress) ||
                aItemsToUpdate.Contains(ItemsToUpdate.CurrentCueTransitionProgress))
            {
                // rootFont holds the cue id last reported on currentLine.
                var cueId = CurrentCueId;
                if (cueId != rootFont)
                {
                    // When the current cue has changed, a zero-progress message is first sent for
                    // the previous cue id, so its progress display is cleared before the new cue's
                    // progress is sent.
                    currentLine.SendToDisplays(new CueNavigatorCrossfadeTransitionProgressValueEventArgs(rootFont, 0, 0));
                }
                currentLine.SendToDisplays(new CueNavigatorCrossfadeTransitionProgressValueEventArgs(CurrentCueId, Singleton<global::AudioServer.MenuItemType>.Instance.PrintAction(), wrapperHandle));
                rootFont = cueId;
            }
        }

        private void TestSymbol()
        {
            // Pushes every category through the handlers at once. This depends on ClearAction
            // having filled AllItemsToUpdate; with an empty set, RebuildDisk and CloneTemplate
            // change no display.
            DisableGroup(AllItemsToUpdate);
        }

        /// <summary>
        /// This method applies the given groups of updates to the displays.
        /// </summary>
        private void DisableGroup(HashSet<ItemsToUpdate> aItemsToUpdate)
        {
            // Every handler receives the same set and runs in this fixed order on the calling
            // thread, so a later handler can overwrite a control state set by an earlier one.
            SelectTextFile(aItemsToUpdate);
            RebuildDisk(aItemsToUpdate);
            ExtractToolbar(aItemsToUpdate);
            EditDomain(aItemsToUpdate);
            DeleteRegistry(aItemsToUpdate);
            ResolveTextFile(aItemsToUpdate);
            CloneTemplate(aItemsToUpdate);
            AddXmlFile(aItemsToUpdate);
            UnregisterForm(aItemsToUpdate);
            GenerateToolbox(aItemsToUpdate);
            FreeDrive(aItemsToUpdate);
        }

        /// <summary>
        /// This method fills the set of all groups of display updates.
        /// </summary>
        private void ClearAction()
        {
            // Adds each value of the ItemsToUpdate enum; because the target is a HashSet, calling
            // this more than once adds no duplicates.
            foreach (ItemsToUpdate v in Enum.GetValues(typeof(ItemsToUpdate)))
            {
                AllItemsToUpdate.Add(v);
            }
        }

        /// <summary>
        /// This method defers group(s) of displays to be updated by a daemon setting a flag and placing the displays into a list which the daemon will update.
        /// </summary>
        /// <param name="aItemsToUpdate">Describes what changes need to be performed on the displays.</param>
        /// <param name="aImmediate">Describes whether the displays are updated imediately or not.</param>
        /// <param name="aHoldOff">A holding off period before the daemon starts updating the display's content.</param>
        private void BatchBuildPartition(
            IEnumerable<ItemsToUpdate> aItemsToUpdate,
            Boolean aImmediate,
            long aHoldOff)
        {
            managerList.TraceEvent(TraceEventType.Verbose, 0, String.Format("Request update displays (signal {0}, holdoff {1}), inhibited{2}", aImmediate, aHoldOff, DeployPackage()));
            // Every call replaces the deadline instead of extending it. For example, a call with
            // holdoff 500 at tick 1000 sets the deadline to 1500, and a call with holdoff 0 at
            // tick 1100 moves it back to 1100, making the merged set due at once.
            lock (versionToken)
            {
                // Categories from many calls accumulate in timerHandle until the loop swaps it
                // out. parentCancel marks that there is work to do.
                timerHandle.UnionWith(aItemsToUpdate);
                parentCancel = true;
                previousVariable = Environment.TickCount + aHoldOff;
            }

            // Without a signal, or while updates are inhibited, the loop still polls every 20 ms.
            // When inhibition ends, EditBuilder signals it if work is pending.
            if (aImmediate && !DeployPackage())
            {
                activeContainer.Set();
            }
        }

        /// <summary>
        /// This method holds off the update interval for this DSP object for a specified amount of milliseconds.
        /// </summary>
        /// <param name="holdoff">The desired holdoff period in ms.</param>
        public void HoldoffDisplays(long holdoff)
        {
            // This only moves the deadline and adds no categories. It can shorten an earlier,
            // longer holdoff as well as lengthen it.
            lock (versionToken)
            {
                previousVariable = Environment.TickCount + holdoff;
            }
        }

        /// <summary>
        /// This method batches and defers group(s) of displays to be updated.
        /// </summary>
        /// <param name="aItemsToUpdate">Describes what changes need to be performed on the displays.</param>
        private void BatchBuildPartition(params ItemsToUpdate[] aItemsToUpdate)
        {
            // Queued categories are not signalled and have no holdoff, so they are applied on the
            // loop's next 20 ms poll.
            BatchBuildPartition(aItemsToUpdate, false, 0);
        }

        /// <summary>
        /// Raises the inhibit counter. Each call must be paired with one EditBuilder call, or
        /// display updates stay held back.
        /// </summary>
        private void ClearReference()
        {
            lock (nodeID)
            {
                nextGenerator++;
            }
        }

        private void EditBuilder(Boolean aImmediate = false)
        {
            lock (nodeID)
            {
                // When the count reaches zero with work pending, the loop is woken unless
                // aImmediate is true. In that case the pending work waits for the next 20 ms poll.
                nextGenerator--;

                if (aImmediate == false && nextGenerator == 0 && parentCancel)
                {
                    activeContainer.Set();
                }
            }
        }

        /// <summary>
        /// This method determines if this DSP's updating is inhibited.
        /// </summary>
        /// <returns>A flag indicating status of whether this DSP's updating is inhibited.</returns>
        private Boolean DeployPackage()
        {
            lock (nodeID)
            {
                // Updates are inhibited while the counter is above zero; the read takes the same
                // nodeID lock that ClearReference and EditBuilder use to change it.
                return nextGenerator > 0;
            }
        }

        /// <summary>
        /// Sends the firing LED straight to rootWindow on the caller's thread, bypassing the queue,
        /// and records the state in colorHeader.
        /// </summary>
        public void IndicateFiring(Boolean firing)
        {
            if (firing == true)
            {
                rootWindow.SendToDisplays(LedValueEventArgs.Flash);
                colorHeader = true;
            }
            else
            {
                rootWindow.SendToDisplays(LedValueEventArgs.On);
                colorHeader = false;
            }
        }

        /// <summary>
        /// This method serves as the update daemon.  This method invokes the partial updating.
        /// </summary>
        private void EditAssembly()
        {
            ThreadManager.Add();

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    // Returns when activeContainer is signalled or after 20 ms, so an expired
                    // holdoff is noticed within about one poll interval even without a signal.
                    activeContainer.WaitOne(20);

                    // Updates run only while dataPosition is false and nothing holds the inhibit
                    // counter; queued categories stay in timerHandle until both conditions hold.
                    if (dataPosition == false && !DeployPackage())
                    {
                        Boolean updatePending = false;
                        HashSet<ItemsToUpdate> pendingItemsToUpdate = null;

                        lock (versionToken)
                        {
                            // The difference is cast unchecked to int so the test stays correct
                            // when Environment.TickCount wraps. For example, at tick 1000 with a
                            // deadline of 1500 the result is -500, so nothing is due; at tick 1500
                            // it is 0 and the set is taken.
                            if (unchecked((int)(Environment.TickCount - previousVariable)) >= 0)
                            {
                                updatePending = parentCancel;
                                parentCancel = false;

                                // The set is swapped rather than cleared under the lock, so
                                // callers can keep queuing into the new set while DisableGroup
                                // works on the old one outside the lock.
                                pendingItemsToUpdate = timerHandle;
                                timerHandle = new HashSet<ItemsToUpdate>();
                            }
                        }

                        if (updatePending)
                        {
                            DisableGroup(pendingItemsToUpdate);
                        }
                    }
                }
                catch (Exception x)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, String.Format("Unhandled exception: {0}", x));

                    // When unhandled exceptions are set to end the process, the rethrow also ends
                    // this loop; otherwise the error is only traced and the loop continues.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

		/// <summary>
        /// This property returns the active bypass action states and stores the inputs when they are set.  Each element can indicate true if frozen,
        /// and false to show its bypass state is cleared.  The property queues up an update to the various inputs being frozen.
        /// </summary>
        private Boolean[] DisconnectControl
        {
            get
            {
                return idHandle;
            }
            // Setting replaces the whole array, marks the project as needing a save and queues a
            // bypass update. Writes to single elements through the getter skip this, so the
            // methods below do both steps themselves.
            set
            {
                NeedToSave = true;
                idHandle = value;

                BatchBuildPartition(ItemsToUpdate.BypassInputActions);
            }
        }

        private void DeleteNetwork(Int32 aChannel)
        {
            // Toggles one channel's bypass state; aChannel must be a valid index into the array.
            DisconnectControl[aChannel] = !DisconnectControl[aChannel];
            NeedToSave = true;

            BatchBuildPartition(ItemsToUpdate.BypassInputActions);
        }

        private void ConnectReference(Boolean aLockState)
        {
            // Sets only channels 0 to 2 to the same lock state, so the array needs at least three
            // elements.
            for (int channel = 0; channel < 3; channel++)
            {
                DisconnectControl[channel] = aLockState;
            }
            NeedToSave = true;

            BatchBuildPartition(ItemsToUpdate.BypassInputActions);
        }

        public MultiInputActionsConfiguration GetInputActions(Int32 cueUniqueId)
        {
            // Returns null when no cue has the given unique id.
            Cue cue = FindCueByUniqueId(cueUniqueId);
            if (cue != null)
            {
                return cue.InputActions;
            }
            return null;
        }

        public InputAction FindInputAction(Int32 cueUniqueId, Int32 actionIndex)
        {
            // A missing cue gives null here too, so callers must handle null either way.
            MultiInputActionsConfiguration cueActions = GetInputActions(cueUniqueId);
            if (cueActions != null)
            {
                return cueActions.GetAction(actionIndex);
            }
            return null;
        }

        private InputAction SelectActivator(InputActionCmdEventArgs aCommand, Cue aCue)
        {
            if (aCue != null)
            {
                // Index 0 selects the cue's trigger time. Indices 1 to 3 map to input actions 0 to
                // 2; for example, index 2 returns GetAction(1). Any other index, or a null cue,
                // gives null.
                if (aCommand.InputActionIndex == 0)
                {
                    return aCue.TriggerTime;
                }
                else if (aCommand.InputActionIndex > 0 && aCommand.InputActionIndex <= 3)
                {
                    return aCue.InputActions.GetAction(aCommand.InputActionIndex - 1);
                }
            }
            return null;
        }

        #endregion
    }
}
