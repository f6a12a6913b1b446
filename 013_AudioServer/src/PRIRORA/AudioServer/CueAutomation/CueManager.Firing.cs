using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using Microsoft.Win32;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.EventManagement;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.ProjectLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.InputActionLib;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>,
        IProjectItem,
        IProjectCallback,
        IIOActionProvider,
        IGrantsDspConnectionPermission
    {
        #region Private Methods

        #region Private Methods: Initialise/ShutDown

        private void DeployPartition(bool suppressed)
        {
            CueFireStats.CallbackToCueMan = Environment.TickCount;
            if (managerList.Switch.ShouldTrace(TraceEventType.Information) || logSet)
            {
                CueFireStats.ShowStats();
            }
            CloneDevice();
            if (!suppressed)
            {
                Cue currentCue;

                // The current cue is read under the read lock but its output actions run outside
                // it, so action handlers that take the cue lock themselves do not run while it is
                // held.
                using (childFilter.Read("FireSnapshotCompletes"))
                {
                    currentCue = CurrentCue;
                }

                if (currentCue != null)
                {
                    // The cue whose id matches TestStub, if any, gets its CueUnSelected actions
                    // first, and only then does the newly current cue get its CueFired actions.
                    // Swapping these two calls would make the actions run in the wrong order.
                    Cue changedCue;
                    using (childFilter.Read("FireSnapshotCompletes"))
                    {
                        changedCue = nextPropStore.FirstOrDefault(TestStub);
                    }
                    if (changedCue != null)
                    {
                        changedCue.RunOutputActions(pathToken, CueOutputActionFirePoint.SceneEnd);
                    }
                    currentCue.RunOutputActions(pathToken, CueOutputActionFirePoint.AfterSceneRecall);
                    // Recording the fired cue's id here lets the next fire find the previous index
                    // through AllocateImage even if the list has been reordered in the meantime.
                    parentKeywords = currentCue.UniqueId;
                }
            }
            else
            {
                dataCache.TraceEvent(TraceEventType.Information, 0, "Snapshot fire was cancelled.");
            }
            List<ItemsToUpdate> itemsToUpdate =
                new List<ItemsToUpdate> { ItemsToUpdate.CueList, ItemsToUpdate.LockedStatus };
            // The selected-cue action lists are sent again only when nameCache equals
            // currentUserData. Otherwise only the list and the locked status are refreshed.
            if (nameCache == currentUserData)
            {
                itemsToUpdate.Add(ItemsToUpdate.SelectedCueInputActions);
                itemsToUpdate.Add(ItemsToUpdate.SelectedCueOutputActions);
            }
            BatchBuildPartition(itemsToUpdate.ToArray());
            IndicateFiring(false);
            ViewSymbol();
        }

        /// <summary>
        /// Decides the recall mode passed to ResolveNetwork. It is true when recall is Off, when
        /// firing index 0, when re-firing the same index, or when curIndex is the value
        /// NextNonSkippedCueIndex gives for prevIndex (the next cue in sequence). Any other jump returns
        /// false. It also returns false whenever reasonHandle is set, and that check comes after
        /// the Off and index 0 checks.
        /// </summary>
        private bool LoadQueue(int prevIndex, int curIndex)
        {
            if (TestXmlFile == AutomationSceneRecallMode.Simple)
            {
                return true;
            }
            if (curIndex == 0)
            {
                return true;
            }
            if (reasonHandle)
            {
                return false;
            }
            if (curIndex == prevIndex)
            {
                return true;
            }
            int? nonMovedInd = NextNonSkippedCueIndex(prevIndex);
            int secondInd = curIndex;
            // Example: prevIndex 3 with NextNonSkippedCueIndex(3) = 4 and curIndex 4 gives true. A
            // curIndex of 6 gives false. A null result never equals curIndex.
            if (nonMovedInd == secondInd)
            {
                return true;
            }
            return false;
        }

        #endregion

        #region Private Methods: Cue Firing & Undoing

        /// <summary>
        /// Runs only on the automation thread, which takes the request it handles out of
        /// propStoreCount. filterSet stays true for the whole fire and is cleared in the finally
        /// block even if an exception is thrown.
        /// </summary>
        private void PublishBitmap(ConditionService conditionToRun)
        {
            filterSet = true;
            IndicateFiring(true);

            ClearReference();

            CueFireStats.StopOptimiserStarts = Environment.TickCount;
            // The optimiser is stopped and any auto-store is waited on before the write lock is
            // taken, so neither one is left running on the cue list while the scene changes. A
            // failure to stop is logged and the fire still goes ahead.
            if (!DisposeConnection())
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "FireCue: failed to stop the optimiser.");
            }
            CueFireStats.StopOptimiserEnds = Environment.TickCount;

            CueFireStats.WaitForAutoStoreStarts = Environment.TickCount;
            ReduceAction();
            CueFireStats.WaitForAutoStoreEnds = Environment.TickCount;

            try
            {
                using (childFilter.Write("FireCue"))
                {
                    // Determine the index of the Cue we're going to fire
                    int? cueIndToFire = FindIndexByUniqueId(conditionToRun.CueId);
                    if (cueIndToFire.HasValue)
                    {
                        CueFireStats.FireCueStarts = Environment.TickCount;
                        // Finally we can fire this sucker
                        firstManager = EnableContext();
                        // The id of the cue that was current before this fire is saved as the undo
                        // target, along with the changes snapshot from EnableContext. SearchDisk
                        // uses both later.
                        userDataEnabled = nextPropStore[Uncheck].UniqueId;
                        int prevIndex;
                        // The previous index is taken from the last fired cue when it can still be
                        // found, and falls back to the current index when that cue no longer
                        // exists.
                        int? temp = FindIndexByUniqueId(parentKeywords);
                        if (temp.HasValue)
                        {
                            prevIndex = temp.Value;
                        }
                        else
                        {
                            prevIndex = Uncheck;
                        }
                        // This has to run before Uncheck changes, because LoadQueue compares
                        // against the old position.
                        bool curNormMemMode = LoadQueue(prevIndex, cueIndToFire.Value);
                        // Update the current index now, in case Cue recall results in Cue changing
                        Uncheck = cueIndToFire.Value;
                        // No automation as such in this mode
                        lastVersion = conditionToRun.InhibitAutoTransition ? (long)0 : Environment.TickCount;

                        ResolveNetwork(cueIndToFire.Value, prevIndex, conditionToRun.FireMode, curNormMemMode, conditionToRun.Reason,
                                               conditionToRun.ChangesSnap, conditionToRun.Priority);
                        CueFireStats.FireCueEnds = Environment.TickCount;
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0,
                                        "FireCue: could not find index for Cue to fire.");
                        IndicateFiring(false);
                    }
                }

                // While dataPosition is set (during project load, save or create), undo is cleared
                // so that it cannot point at a cue from another project.
                if (dataPosition)
                {
                    userDataEnabled = 0;
                }

                // Update the current index, and the stuff which results from that
                BatchBuildPartition(new[] { ItemsToUpdate.CurrentCueHasChanges, ItemsToUpdate.UndoFire });
            }
            finally
            {
                filterSet = false;
                EditBuilder(false);
            }
        }

        /// <summary>
        /// Puts back the cue that was current before the last fire. It restores the changes
        /// snapshot taken at that fire, always fires instantly, and allows only one level of undo,
        /// because both the undo id and the snapshot are cleared afterwards.
        /// </summary>
        private void SearchDisk()
        {
            filterSet = true;

            ClearReference();

            if (!DisposeConnection())
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "UndoFire: failed to stop the optimiser.");
            }
            ReduceAction();

            try
            {
                // And here we are not going to mess about with the memento - we simply want to
                // put back the last one, so that is what we'll do.
                using (childFilter.Write("UndoFire"))
                {
                    // A zero id means there is nothing to undo. That zero value is set in
                    // PublishBitmap during project changes, and again after every undo.
                    if (userDataEnabled != 0)
                    {

                        // Determine the index of the Cue we're going to fire
                        int? cueIndToFire = FindIndexByUniqueId(userDataEnabled);

                        if (cueIndToFire.HasValue)
                        {
                            CueFireStats.FireCueStarts = Environment.TickCount;

                            int prevIndex = Uncheck;
                            // We've fired back to here
                            Uncheck = cueIndToFire.Value;

                            // Select the Cue we've fired back to
                            CleanServer = cueIndToFire.Value;

                            if (managerList.Switch.ShouldTrace(TraceEventType.Verbose))
                            {
                                managerList.TraceEvent(TraceEventType.Verbose, 0, "Undo Fire: Start index: {0}, Cue to fire {1}, Mementos:", prevIndex, CleanServer);
                                nextPropStore[CleanServer].EditSymbol.ShowMementos("  ");

                                if (firstManager != null)
                                {
                                    managerList.TraceEvent(TraceEventType.Verbose, 0, "Undo Fire: Changes snap:");
                                    firstManager.ShowMementos("  ");
                                }
                                else
                                {
                                    managerList.TraceEvent(TraceEventType.Verbose, 0, "Undo Fire: No changes snap.");
                                }
                            }

                            // Fire instantly, restoring the changes snapshot taken before the last fire
                            ResolveNetwork(CleanServer, prevIndex, FireMode.InstantFire, false, "Undo Fire", firstManager, ThreadPriority.Normal);
                            firstManager = null;

                            // Stop Undo
                            userDataEnabled = 0;
                            CueFireStats.FireCueEnds = Environment.TickCount;
                        }
                        else
                        {
                            managerList.TraceEvent(TraceEventType.Error, 0,
                                            "UndoFire: failed to find index of last-fired cue. ID was {0}", userDataEnabled);
                        }
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0, "UndoFire: nothing to undo.");
                    }
                }

                // Update the current Cue's state and the undo availability
                BatchBuildPartition(new[] { ItemsToUpdate.CurrentCueHasChanges, ItemsToUpdate.UndoFire });
            }
            finally
            {
                filterSet = false;
                EditBuilder(false);
            }
        }
        #endregion

        #region Private Utility Methods

        /// <summary>
        /// Writes the TOTAL_CHANGES recall value of a filter for parts 1 to 4 to the console on one
        /// line. It is used only for verbose tracing.
        /// </summary>
        private void CheckMenu(string msg, ISnapshotFilter filter)
        {
            Console.Write(msg);
            for (int i = 1; i <= 4; i++)
            {
                Console.Write(" {0}", filter.Recall(i, AssignerRegularity.PerConsole, AutoSection.NotSet));
            }
            Console.WriteLine();
        }

        #endregion

        #region Private Methods: Cue Rolling

        /// <summary>
        /// Clears the cached rolled-up snapshots, and the filters too when filters is true, from
        /// allFrom to the end of the list. An allFrom that is null or out of range clears the whole
        /// list. The roller thread then rebuilds them.
        /// </summary>
        private void OrderSymbol(bool filters, int? allFrom = null)
        {
            managerList.TraceEvent(TraceEventType.Information, 0, "InvalidateRolledUpSnapshots: INVALIDATE Snapshots {0}", filters ? " and Filters" : "");

            using (childFilter.Write("InvalidateRolledUpSnapshots"))
            {
                // First all cues following usersId need to have their
                // rolled up data invalidated. Set them to this Id and
                // then when they're processed by the daemon they'll get
                // re-calculated.
                int startAt = 0;
                // An allFrom at or beyond Count is ignored and the clear starts from 0, so a bad
                // index clears too much rather than too little.
                if (allFrom.HasValue && allFrom.Value < nextPropStore.Count)
                {
                    startAt = allFrom.Value;
                }
                for (int i = startAt; i < nextPropStore.Count; i++)
                {
                    nextPropStore[i].RolledUpSnapshot = null;
                    if (filters)
                    {
                        nextPropStore[i].RolledUpFilter = null;
                    }
                }
            }

            JoinLine();
        }

        /// <summary>
        /// The time of the latest request is stored before the event is set, so that
        /// AttachActivator can wait until requests stop arriving.
        /// </summary>
        private void JoinLine()
        {
            // Signal the daemon thread to wake up and look at the new state of the world, rather than
            // us doing it now - simpler and avoids duplicating that logic
            activeCategory = EnvironmentEx.TickCount64;
            // Debounce: several changes made within a second of each other lead to a single
            // roll-up pass.
            lockToken.Set();
        }

        /// <summary>
        /// Background roller loop. It waits for JoinLine, then waits until a full second has gone
        /// by since the most recent request (checking every 100ms), and then rolls up from the
        /// first cue still lacking cached data. Nothing is rolled during project operations.
        /// </summary>
        private void AttachActivator()
        {
            ThreadManager.Add((string)null);
            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    lockToken.WaitOne();

                    // A request arriving during this wait pushes activeCategory forward, which
                    // makes the wait longer.
                    while (EnvironmentEx.TickCount64 < activeCategory + 1000)
                    {
                        Thread.Sleep(100);
                    }
                    if (!dataPosition)
                    {
                        using (childFilter.Write("RollerThread"))
                        {
                            // Say which was moved first - it will then 
                            // be rolled up from its own (already rolled up)
                            // context
                            int? firstNonRolledCueInd = CloseClient();
                            if (firstNonRolledCueInd.HasValue)
                            {
                                RebuildQueue(firstNonRolledCueInd);
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "Unhandled exception: {0}", e);
                    // Unless the process setting says exceptions should end it, the loop logs the
                    // error and goes on, so the roller keeps running after a failure.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }

        /// <summary>
        /// Rebuilds the cached rolled-up filter and snapshot for the cues that need it. It starts
        /// at the first cue found by NextNonSkippedCueIndex(-1), or at cueId if there is none, then walks
        /// forward with NextNonSkippedCueIndex, building each cue from a clone of the previous result plus
        /// its own scene. When cueId is given, the walk stops after that index.
        /// </summary>
        private void RebuildQueue(int? cueId = null)
        {
            long asGpOut = System.Diagnostics.Stopwatch.GetTimestamp();

            // Start with a non-rolled up cue - it'll be the first cue not skipped
            // if none are moved (which should've been taken care of by the caller)
            // then it'll be the first following a moved cue. If no non-rolled up
            // cues we'll update all cues *after* cueIndexToFire if it's not -1.
            managerList.TraceEvent(TraceEventType.Information, 0, "#### Rolling up BEGINS ####");

            // Find (non-rolled) cue with non-null context - if one exists, there is no
            // need to seed with null.
            int? firstCueInd = NextNonSkippedCueIndex(-1);

            // Seed value of null so that first cue (non-rolled up) will carry off items it's not set...
            if (!firstCueInd.HasValue)
            {
                // No non-specified-Cue non-rolled cues were found
                // This can happen if either the first cue isn't skipped
                // or when cues get moved so that the first non-skipped cue
                // happens to coincide with already-rolled-up cues.
                // In this case, rolling starts from the given cue, if any.
                if (!cueId.HasValue)
                {
                    // With no starting cue and no cueId, there is nothing to seed from, so nothing
                    // is rolled.
                    managerList.TraceEvent(TraceEventType.Error, 0, "No Cue which was not skipped found, and no cueInndexToFire. Aborting CreateRolledUpSnapshot");
                    return;
                }
                firstCueInd = cueId;
            }

            // The first cue seeds the chain from its own filter and scene with a null context.
            // Cues that already hold cached data keep it.
            if (nextPropStore[firstCueInd.Value].RolledUpFilter == null)
            {
                nextPropStore[firstCueInd.Value].RolledUpFilter =
                    (PerSceneFilter)nextPropStore[firstCueInd.Value].EditSymbol.Filter.Clone();
            }

            if (nextPropStore[firstCueInd.Value].RolledUpSnapshot == null)
            {
                nextPropStore[firstCueInd.Value].RolledUpSnapshot = new Snapshot();
                nextPropStore[firstCueInd.Value].RolledUpSnapshot.RollUp(
                    nextPropStore[firstCueInd.Value].EditSymbol,
                    nextPropStore[firstCueInd.Value].EditSymbol.Filter,
                    null, false, false);
            }
            managerList.TraceEvent(TraceEventType.Information, 0, "  Rolling up - first Cue is {0}",
                            firstCueInd.Value);

            if (managerList.Switch.ShouldTrace(TraceEventType.Verbose))

            {
                Console.WriteLine("Cue Number {0}", nextPropStore[firstCueInd.Value].CueNumber);
                Console.WriteLine("  Scene Mementos:");
                nextPropStore[firstCueInd.Value].EditSymbol.ShowMementos("    ");
                CheckMenu("  Scene Filter:",
                          nextPropStore[firstCueInd.Value].EditSymbol.Filter);
                Console.WriteLine("  Rolled-up Mementos:");
                nextPropStore[firstCueInd.Value].RolledUpSnapshot.ShowMementos("    ");
                CheckMenu("  Rolled-up filter:", nextPropStore[firstCueInd.Value].RolledUpFilter);
            }

            bool cueIndexToFireSeen = false;
            int prevNonSkippedIndex = firstCueInd.Value;

            // If we've been told to try re-rolling a particular cue, see if that's it now...
            if (cueId.HasValue && cueId.Value == firstCueInd.Value)
                cueIndexToFireSeen = true;


            // Now that we've found a non-skipped cue, find the first cue that has been skipped 
            // after it - then rollup from context for that non skipped cue through all subsequent 
            // non-skipped cues, up to but not including a skipped cue. Iterate until all cues
            // have been rolled.
            // Find first index of a cue which is skipped and none after which are non-skipped.
            var nextSkippedInd = cueIndexToFireSeen ? (int?)null : NextNonSkippedCueIndex(firstCueInd.Value);
            while (nextSkippedInd.HasValue)
            {
                // So nextSkippedInd is the index of the skipped cue after the non-skipped cue, OR
                // -1 if there were none - in which case there are no more backwards cues,
                // and -1 is the only valid value.

                // So, rollup from context to all cues up to nextSkippedInd, or all the rest if there were no more skipped cues
                managerList.TraceEvent(TraceEventType.Information, 0,
                                "  Rolling up for Cue {0} using previous Cue {1}",
                                nextSkippedInd.Value, prevNonSkippedIndex);

                // Each cue's result depends on the previous one in the walk, so that cue's
                // rolled-up data must already be set when this clone is made. Because the walk
                // goes in order, that is always true here.
                if (nextPropStore[nextSkippedInd.Value].RolledUpFilter == null)
                {
                    // Begin the filter rolled up, then use the correct result as we're going
                    // backwards. If we're doing lots, this should save us time.
                    nextPropStore[nextSkippedInd.Value].RolledUpFilter =
                        (PerSceneFilter)nextPropStore[prevNonSkippedIndex].RolledUpFilter.Clone();
                    nextPropStore[nextSkippedInd.Value].RolledUpFilter.RollUpRecall(
                        nextPropStore[nextSkippedInd.Value].EditSymbol.Filter);
                }
                if (nextPropStore[nextSkippedInd.Value].RolledUpSnapshot == null)
                {
                    // Same for the rolled up snapshots
                    nextPropStore[nextSkippedInd.Value].RolledUpSnapshot =
                        (Snapshot)nextPropStore[prevNonSkippedIndex].RolledUpSnapshot.Clone();
                    nextPropStore[nextSkippedInd.Value].RolledUpSnapshot.RollUp(
                        nextPropStore[nextSkippedInd.Value].EditSymbol,
                        nextPropStore[nextSkippedInd.Value].EditSymbol.Filter,
                        null, false, false);
                }

                if (managerList.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    Console.WriteLine("Cue Number {0}", nextPropStore[nextSkippedInd.Value].CueNumber);
                    Console.WriteLine("  Scene Mementos:");
                    nextPropStore[nextSkippedInd.Value].EditSymbol.ShowMementos("    ");
                    CheckMenu("  Scene Filter:",
                              nextPropStore[nextSkippedInd.Value].EditSymbol.Filter);
                    Console.WriteLine("  Rolled-up Mementos:");
                    nextPropStore[nextSkippedInd.Value].RolledUpSnapshot.ShowMementos("    ");
                    CheckMenu("  Rolled-up filter:", nextPropStore[nextSkippedInd.Value].RolledUpFilter);
                }

                prevNonSkippedIndex = nextSkippedInd.Value;

                if (cueId.HasValue && cueId.Value == nextSkippedInd.Value)
                    cueIndexToFireSeen = true;
                nextSkippedInd = NextNonSkippedCueIndex(nextSkippedInd.Value);
                // Jump out if we've been asked to roll up from a given cue
                // and we've met the limit.
                if (nextSkippedInd.HasValue && cueId.HasValue && nextSkippedInd.Value > cueId.Value)
                {
                    nextSkippedInd = null;
                }
                if (cueId.HasValue && (!nextSkippedInd.HasValue) && (!cueIndexToFireSeen))
                {
                    nextSkippedInd = cueId;
                }
            }

            managerList.TraceEvent(TraceEventType.Information, 0,
                            "#### Rolling up ENDS after {0}ms",
                            StopwatchHelperFunctions.TimestampTicksToMilliseconds(System.Diagnostics.Stopwatch.GetTimestamp() - asGpOut));
        }

        /// <summary>
        /// Builds the filter for a fire from startIndex to cueIndToFire. Going forwards, it folds
        /// in the filters of the cues passed between the two. Going backwards, it uses PreviousNonSkippedCueIndex
        /// to walk back and then ANDs the result with the target's cached rolled-up filter, so that
        /// every change since that cue counts. The result is published under urlPosition together
        /// with the target's id.
        /// </summary>
        private void CheckActivity(int cueIndToFire, int startIndex)
        {
            managerList.TraceEvent(TraceEventType.Information, 0,
                            "### Create rolled up filter starts...");
            bool createRolledUpForwards = cueIndToFire >= startIndex;

            // Find the first non-skipped cue which has a rolled up filter before cueIndToFire
            int? prevNonSkippedIndex = startIndex;
            prevNonSkippedIndex = createRolledUpForwards ? NextNonSkippedCueIndex(prevNonSkippedIndex.Value) : PreviousNonSkippedCueIndex(prevNonSkippedIndex.Value);

            // Now roll up cue context through all subsequent un-skipped
            // cues up to an including cueIndToFire. Skipped cues aren't involved at all.
            bool cueIndToFireSeen = ((prevNonSkippedIndex.HasValue) && createRolledUpForwards && (prevNonSkippedIndex.Value >= cueIndToFire)) ||
                                ((prevNonSkippedIndex.HasValue) && (!createRolledUpForwards) && (prevNonSkippedIndex.Value <= cueIndToFire));

            PerSceneFilter rolledUpFilter;
            if ((prevNonSkippedIndex.HasValue) && (!cueIndToFireSeen))
            {
                managerList.TraceEvent(TraceEventType.Information, 0,
                                "  Rolling up filter - first cue is {0}",
                                prevNonSkippedIndex.Value);
                rolledUpFilter = (PerSceneFilter)nextPropStore[prevNonSkippedIndex.Value].EditSymbol.Filter.Clone();

                if (managerList.Switch.ShouldTrace(TraceEventType.Information))
                {
                    CheckMenu("  Scene Filter:",
                              nextPropStore[prevNonSkippedIndex.Value].EditSymbol.Filter);
                    CheckMenu("  Rolled-up filter:", rolledUpFilter);
                }

                prevNonSkippedIndex = createRolledUpForwards ? NextNonSkippedCueIndex(prevNonSkippedIndex.Value) : PreviousNonSkippedCueIndex(prevNonSkippedIndex.Value);
                if (!prevNonSkippedIndex.HasValue)
                {
                    prevNonSkippedIndex = cueIndToFire;
                }
                while (prevNonSkippedIndex.HasValue)
                {
                    managerList.TraceEvent(TraceEventType.Information, 0,
                                    "  Rolling up for Cue {0}", prevNonSkippedIndex.Value);
                    rolledUpFilter.RollUpRecall(
                        nextPropStore[prevNonSkippedIndex.Value].EditSymbol.Filter);

                    if (managerList.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        CheckMenu("  Scene Filter:",
                                  nextPropStore[prevNonSkippedIndex.Value].EditSymbol.Filter);
                        CheckMenu("  Rolled-up filter:", rolledUpFilter);
                    }

                    if (cueIndToFire == prevNonSkippedIndex.Value)
                    {
                        // We've rolled up the cue
                        cueIndToFireSeen = true;
                    }

                    prevNonSkippedIndex = createRolledUpForwards ? NextNonSkippedCueIndex(prevNonSkippedIndex.Value) : PreviousNonSkippedCueIndex(prevNonSkippedIndex.Value);
                    // The walk stops at the target instead of going past it. If it ends without
                    // reaching the target, the target is visited last.
                    if ((prevNonSkippedIndex.HasValue) && createRolledUpForwards && (prevNonSkippedIndex.Value >= cueIndToFire) ||
                        (prevNonSkippedIndex.HasValue) && (!createRolledUpForwards) && (prevNonSkippedIndex.Value <= cueIndToFire))
                    {
                        prevNonSkippedIndex = null;
                    }

                    if ((!prevNonSkippedIndex.HasValue) && (!cueIndToFireSeen))
                    {
                        // indicate that we've got to rollup even though we're not after a non-skipped
                        // cue with a rolled up filter
                        prevNonSkippedIndex = cueIndToFire;
                    }
                }
            }
            else
            {
                // cueIndexToFire is not later than any non-skipped cues with RolledUpFilters, so
                // just use its own filter directly
                managerList.TraceEvent(TraceEventType.Information, 0,
                                "  Just use the rolled up filter for destination scene {0}.",
                                cueIndToFire);

                if (managerList.Switch.ShouldTrace(TraceEventType.Information))
                {
                    CheckMenu("  Scene Filter:",
                              nextPropStore[cueIndToFire].EditSymbol.Filter);
                }
                rolledUpFilter = (PerSceneFilter)nextPropStore[cueIndToFire].EditSymbol.Filter.Clone();
            }

            managerList.TraceEvent(TraceEventType.Information, 0, "  Finishing....");

            if (managerList.Switch.ShouldTrace(TraceEventType.Information))
            {
                CheckMenu("  Rolled-up filter:", rolledUpFilter);
            }

            // Anything backwards needs to consider all changes since cueIndex, not just
            // those since last cue.
            if (!createRolledUpForwards)
            {
                managerList.TraceEvent(TraceEventType.Information, 0, "  AND with rolled up filter for {0} as backwards", cueIndToFire);

                if (managerList.Switch.ShouldTrace(TraceEventType.Information))
                {
                    CheckMenu("  To AND with:",
                              nextPropStore[cueIndToFire].RolledUpFilter);
                }
                // Backwards fires need the target's RolledUpFilter to be filled. A null value here
                // depends on the roller having already run.
                rolledUpFilter.AndRecall(nextPropStore[cueIndToFire].RolledUpFilter);
            }

            if (managerList.Switch.ShouldTrace(TraceEventType.Information))
            {
                CheckMenu("  Final result:", rolledUpFilter);
            }

            // Both values are set together under the lock, so readers never see a filter paired
            // with another cue's id.
            lock (urlPosition)
            {
                pathCollection = rolledUpFilter;
                activeAddress = nextPropStore[cueIndToFire].UniqueId;
            }

            OrderAssembly();

            managerList.TraceEvent(TraceEventType.Information, 0,
                            "### Create rolled up filter ends.");
        }

        #endregion

        #region Private Methods: Automation

        /// <summary>
        /// Automation thread. It wakes every 20ms or when signalled. It advances to the next cue
        /// once the transition time has passed, updates the progress display in 1% steps, and runs
        /// pending fire and undo requests one at a time. Every cue fire and undo runs here.
        /// </summary>
        private void GenerateProcess()
        {
            ThreadManager.Add((string)null);

            bool bFiringMsgSent = false;
            bool bWasInAutomationMode = false;

            while (!LifetimeManagement.ApplicationIsShuttingDown)
            {
                try
                {
                    managerToken.WaitOne(20);

                    if ((!nextVariable) && (!parentUri))
                    {
                        // Timer driven firing of the next Cue after cueIndexToFire,
                        // which happens to be cueIndexToFire+1 since we turn on or off auto transitions
                        if (!TransitionBypass && lastVersion != 0 && !dataPosition)
                        {
                            Timecode secondTime;
                            using (childFilter.Read("AutomationActionThread"))
                            {
                                secondTime = nextPropStore[Uncheck].AutoTransitionTime;
                            }

                            if (secondTime != null)
                            {
                                bWasInAutomationMode = true;

                                // The transition time is turned into milliseconds using the last
                                // received timecode frame rate, uri, which is refreshed by
                                // CloneBitmap.
                                long asGpOut = secondTime.ToMilliseconds(uri);

                                // If we've hit the transition time, then time to fire the cue
                                if (Environment.TickCount >= lastVersion + asGpOut)
                                {
                                    Cue cueToFire = null;

                                    using (childFilter.Write("AutomationActionThread"))
                                    {
                                        int? otherIndex = NextNonSkippedCueIndex(Uncheck);
                                        if (otherIndex.HasValue)
                                        {
                                            // The next cue comes from NextNonSkippedCueIndex(Uncheck). It
                                            // is selected before the fire request is made. If
                                            // there is no next cue, only the timer is reset.
                                            CleanServer = otherIndex.Value;
                                            cueToFire = nextPropStore[otherIndex.Value];
                                        }
                                    }

                                    if (cueToFire != null)
                                    {
                                        CueFireStats = new CueFireStats
                                            {
                                                FireStart = Environment.TickCount
                                            };

                                        RequestFireCue(cueToFire.UniqueId, "Transition Time", false);
                                    }

                                    // The timer is cleared after a fire attempt, so a transition
                                    // fires at most once for each stamp. PublishBitmap sets a new
                                    // stamp.
                                    lastVersion = 0;
                                    wrapperHandle = 0.0;

                                    // Ensure we visually indicate 0%
                                    BatchBuildPartition(new[] { ItemsToUpdate.CurrentCueTransitionProgress });
                                }
                                else
                                {
                                    // What was the progress before this wait?
                                    int beforeInMmPerSec = (int)(wrapperHandle * 100);

                                    // What is the progress now?
                                    wrapperHandle =
                                        (Environment.TickCount - lastVersion) / (double)asGpOut;

                                    int afterInMmPerSec = (int)(wrapperHandle * 100);

                                    // If we've crossed a 1% boundary, update display
                                    if (beforeInMmPerSec != afterInMmPerSec)
                                    {
                                        BatchBuildPartition(new[] { ItemsToUpdate.CurrentCueTransitionProgress });
                                    }
                                }
                            }
                            else
                            {
                                lastVersion = 0;
                                wrapperHandle = 0.0;

                                // Ensure we visually indicate 0%
                                BatchBuildPartition(new[] { ItemsToUpdate.CurrentCueTransitionProgress });
                            }
                        }
                        else if (bWasInAutomationMode || wrapperHandle > 0)
                        {
                            lastVersion = 0;
                            wrapperHandle = 0.0;
                            bWasInAutomationMode = false;

                            // Ensure we visually indicate 0%
                            BatchBuildPartition(new[] { ItemsToUpdate.CurrentCueTransitionProgress });
                        }
                        else
                        {
                            // No other state-change processing to do if not in auto transition
                            // mode and not recently been in it (but still clear the transition
                            // timer and progress)
                            lastVersion = 0;
                            wrapperHandle = 0.0;
                        }

                        // Handle any pending fire request
                        if ((!nextVariable) && (!parentUri))
                        {
                            ToolboxEventArgs eventArgs;
                            // The pending request is taken and cleared under lineID. A later
                            // RequestFireCue replaces an earlier request that has not run yet, so
                            // only the newest one is handled.
                            lock (lineID)
                            {
                                eventArgs = propStoreCount;
                                propStoreCount = null;
                            }

                            if (eventArgs != null)
                            {
                                CueFireStats.AutoThreadGetsFire = Environment.TickCount;

                                // A fire still running in MenuItemType is stopped and given 100ms
                                // to settle before the new fire begins, and reasonHandle is set so
                                // that LoadQueue reports false.
                                if (Singleton<global::AudioServer.MenuItemType>.Instance.ClearDialog())
                                {
                                    reasonHandle = true;
                                    Singleton<global::AudioServer.MenuItemType>.Instance.ChangeMethod();
                                    Thread.Sleep(100);
                                }
                                CueFireStats.AutoThreadCallsFire = Environment.TickCount;

                                if (eventArgs is ActivatorOptions)
                                {
                                    SearchDisk();
                                }
                                else if (eventArgs is ConditionService)
                                {
                                    PublishBitmap(eventArgs as ConditionService);
                                }
                            }
                        }

                        if (!ClearDisk() && !ClearDialog())
                        {
                            if (!nextVariable && !parentUri)
                            {
                                FormatStub();
                            }
                        }

                        if (!DeployPackage())
                        {
                            if (ClearDialog())
                            {
                                bFiringMsgSent = true;
                                // Firing status is sent on every pass while firing, and once more
                                // when it finishes so that clients see it clear.
                                BatchBuildPartition(
                                    new[] { ItemsToUpdate.CurrentCueFireProgress, ItemsToUpdate.FiringStatus });
                            }
                            else if (bFiringMsgSent)
                            {
                                bFiringMsgSent = false;
                                BatchBuildPartition(
                                    new[] { ItemsToUpdate.CurrentCueFireProgress, ItemsToUpdate.FiringStatus });
                            }
                        }
                    }
                }
                catch (Exception e)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, String.Format("AutomationActionThread: Got exception: {0}", e));
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                }
            }
        }
        #endregion

        #region Private Methods: Event Handlers

        /// <summary>
        /// In preview mode, the selected cue is not moved to the current one. url is set and
        /// DisposeMethod(false) is called instead.
        /// </summary>
        private void ViewTreeNode()
        {
            if (!PreviewModeEnabled)
            {
                using (childFilter.Write("SelectCurrentCue"))
                {
                    SelectCue(nextPropStore[Uncheck].UniqueId);
                }
            }
            else
            {
                url = true;
                DisposeMethod(false);
            }
        }

        private void CloneBitmap(object sender, EventArgs e)
        {
            uri = SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate();
        }

        /// <summary>
        /// Before a project load, save or create: it stops automation and rolling (dataPosition),
        /// blocks input-action fires (nameHeader), and stops any fire in progress.
        /// </summary>
        private void ClearStub()
        {
            dataPosition = true;
            queryAvailable = false;
            nameHeader = true;
            ClosePlugin();
            if (Singleton<global::AudioServer.MenuItemType>.Instance.ClearDialog())
            {
                Singleton<global::AudioServer.MenuItemType>.Instance.ChangeMethod();
            }
        }

        /// <summary>
        /// After the project operation, it turns flags back on before anything is rebuilt, then
        /// wakes the roller through JoinLine so the new cue list gets rolled up.
        /// </summary>
        private void AllocateSymbol()
        {
            dataPosition = false;
            queryAvailable = true;
            nameHeader = false;
            OpenCondition();
            TestSymbol();
            ViewSymbol();
            JoinLine();
        }

        #endregion
        #endregion Private Methods

        #region Public Methods
        //*******************
        // PUBLIC METHODS FOR USE BY OTHER CLASSES
        //*******************

        public void RequestFireCue(int uniqueId, string reason,
                            bool inhibitAutoTransition = false,
                            FireMode? fireMode = null,
                            Snapshot changesSnap = null,
                            ThreadPriority priority = ThreadPriority.Normal)
        {
            CueFireStats.FireBegin = Environment.TickCount;
            lock (lineID)
            {
                ConditionService request = new ConditionService { Reason = reason, Priority = priority };

                if (fireMode.HasValue)
                {
                    request.FireMode = fireMode.Value;
                }
                else
                {
                    request.FireMode = CrossfadeBypass
                                                   ? FireMode.InstantFire
                                                   : FireMode.CrossfadeFire;
                }

                request.CueId = uniqueId;

                request.InhibitAutoTransition = inhibitAutoTransition;

                request.ChangesSnap = changesSnap;

                propStoreCount = request;
            }

            managerToken.Set();
            CueFireStats.FireRequested = Environment.TickCount;
        }

        /// <summary>
        /// An undo request uses the same single slot as a fire, so whichever request comes last
        /// takes its place.
        /// </summary>
        private void FindStub()
        {
            lock (lineID)
            {
                propStoreCount = new ActivatorOptions();
            }
            managerToken.Set();
        }


        #region Components for IIOActionProvider interface
        /// <summary>
        /// Called from the InputActionHost when an IOAction sends a FIRECUE command.
        /// </summary>
        /// <param name="cueUniqueId">The UniqueID of the Cue to fire</param>
        /// <param name="inputActionUniqueId">The UniqueId of the IOAction used to trigger the Cue.</param>
        // Also called when trigger time is reached
        public void InputActionRequestFireCue(int cueUniqueId, int inputActionUniqueId)
        {
            // Input actions are ignored while a project operation is running, and skipped cues are
            // never fired from one.
            if (!nameHeader)
            {

                using (childFilter.Write("InputActionRequestFireCue"))
                {
                    if (!CloneConfig(cueUniqueId))
                    {
                        int? idx = FindIndexByUniqueId(cueUniqueId);
                        if (idx.HasValue)
                        {
                            var cue = nextPropStore[idx.Value];

                            // A trigger-time match fires the cue once, unless UncheckContext is
                            // set. Otherwise each of the three hosts whose DisconnectControl entry
                            // is clear is checked, and each host with the action configured makes
                            // a request. Because there is only one slot, these come down to one
                            // fire.
                            if (cue.TriggerTime != null && cue.TriggerTime.Uid == inputActionUniqueId && !UncheckContext)
                            {
                                CueFireStats = new CueFireStats
                                    {
                                        FireStart = Environment.TickCount
                                    };
                                CleanServer = idx.Value;
                                RequestFireCue(cueUniqueId, "Trigger Time", false);
                            }
                            else
                            {
                                for (int n = 0; n < 3; n++)  // each host
                                {
                                    if (!DisconnectControl[n]
                                        && cue.InputActions.ActionIsConfigured(n, inputActionUniqueId))
                                    {
                                        CueFireStats = new CueFireStats
                                            {
                                                FireStart = Environment.TickCount
                                            };
                                        CleanServer = idx.Value;
                                        RequestFireCue(cueUniqueId, "Input Action", false);
                                    }
                                }
                            }

                        }
                        else
                        {
                            managerList.TraceEvent(TraceEventType.Error, 0,
                                            "InputActionRequestFireCue: failed to find Cue with ID {0}",
                                            cueUniqueId);
                        }
                    }
                }
            }
        }
        #endregion

        private void DeleteEmulator(string reason)
        {
            using (childFilter.Write("FireSelectedCue"))
            {
                RequestFireCue(nextPropStore[CleanServer].UniqueId, reason);
            }
        }

        #region Components for IProjectCallback interface
        /// <summary>
        /// From PRIRORA.ProjectLib.IProjectCallback - notification that a new project
        /// is being loaded, or the current one unloaded, and the callee needs to
        /// clean up and prepare for this.
        /// </summary>
        /// <param name="details">Details of the client initiating the preparation process.</param>
        /// <param name="opType">The operation about to be undertaken.</param>
        public void DoCallback(ProxyClientDetails details, CallbackOpType opType)
        {
            // We only care about particular clients and operations
            if (details.Type == ComponentType.FrontPanel)
            {
                if (opType == CallbackOpType.LoadStart ||
                    opType == CallbackOpType.SaveStart ||
                    opType == CallbackOpType.ClearStart)
                {
                    ClearStub();
                }

                if (opType == CallbackOpType.ClearEnd ||
                    opType == CallbackOpType.LoadEnd ||
                    opType == CallbackOpType.SaveEnd)
                {
                    AllocateSymbol();
                }
            }
        }
        #endregion

        /// <summary>
        /// Only stores the mode. Existing cues are not re-checked.
        /// </summary>
        public void SetLockMode(CueLockMode lockMode)
        {
            dataCache.TraceEvent(TraceEventType.Information, 0, string.Format("Lock Mode has been changed to {0} from {1}",
                lockMode, RegisterProcess));
            RegisterProcess = lockMode;
        }

        /// <summary>
        ///  Decide if an editable cue can be edited
        /// </summary>
        private bool CloneDockingPane(Cue cue)
        {
            // Editable when Unlocked, or when AllowLocked and the cue itself is not locked.
            return RegisterProcess == CueLockMode.AllUnlocked
                   || (RegisterProcess == CueLockMode.Individual && !cue.Locked);

        }


        /// <summary>
        ///  Decide if a cue is locked against editing
        /// </summary>
        private bool JoinMemory(Cue cue)
        {
            return RegisterProcess == CueLockMode.AllLocked
                   || (RegisterProcess == CueLockMode.Individual && cue.Locked);
        }

        private int EnableSelection()
        {
            return nextPropStore.Count;
        }

        /// <summary>
        /// Find whether a Cue, given its UniqueId, is to be skipped.
        /// </summary>
        /// <param name="uniqueId">The UniqueId of the Cue to query.</param>
        /// <returns>True if the Cue is skipped, otherwise false.</returns>
        private bool CloneConfig(int uniqueId)
        {
            // An unknown id counts as skipped, so input actions never fire a missing cue.
            // SkipBypass makes every known cue count as not skipped.
            bool doSkip = true;

            using (childFilter.Read("CueIsSkipped"))
            {
                Cue cue = FindCueByUniqueId(uniqueId);
                if (cue != null)
                {
                    doSkip = !SkipBypass && cue.Skip;
                }
            }

            return doSkip;
        }

        /// <summary>
        /// Returns the index of the first cue that is not skipped and is missing a rolled-up filter
        /// or snapshot, or null if there is none. Skipped cues lacking data do not count.
        /// </summary>
        private int? CloseClient()
        {
            using (childFilter.Read("FindFirstNonRolledCue"))
            {
                for (int i = 0; i < nextPropStore.Count; i++)
                {
                    if (nextPropStore[i].RolledUpFilter == null || nextPropStore[i].RolledUpSnapshot == null)
                    {
                        // Found an unrolled up cue - is it skipped, or does it have
                        // an unrolled up cue before it?
                        if (!nextPropStore[i].Skip)
                        {
                            // Found an unrolled up cue which isn't skipped - it had better have
                            // an unrolled up context or we'll assert when rolling it up
                            return i;
                        }
                    }
                }
            }

            return null;
        }

        #endregion
    }
}
