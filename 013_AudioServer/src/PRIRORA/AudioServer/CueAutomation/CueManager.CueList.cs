using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;

using PRIRORA.EventManagement;
using PRIRORA.SolraLor;
using PRIRORA.AudioEngineLib;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using System.Threading;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : Singleton<CueManager>, IProjectItem, ProjectLib.IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
    {
        private int? NextNonSkippedCueIndex(int startIndex)
        {
            int? count = default(int?);
            using (childFilter.Read("NextNonSkippedCueIndex"))
            {
                ++startIndex;
                while (startIndex < nextPropStore.Count - 1 && nextPropStore[startIndex].Skip && !SkipBypass)
                {
                    ++startIndex;
                }

                if (startIndex < nextPropStore.Count)
                {
                    if (!nextPropStore[startIndex].Skip || SkipBypass)
                    {
                        count = startIndex;
                    }
                }
            }
            return count;
        }
        private int? NextCueIndex(int startIndex)
        {
            using (childFilter.Read("NextCueIdx"))
            {
                ++startIndex;

                if (startIndex < nextPropStore.Count)
                {
                    return startIndex;
                }
            }

            return null;
        }
        private int? NextNonSkippedCueId(int startIndex)
        {
            int? count = default(int?);
            using (childFilter.Read("NextNonSkippedCueId"))
            {
                int? idCount = this.FindIndexByUniqueId(startIndex);

                if (idCount != null)
                {
                    int? index = this.NextNonSkippedCueIndex(idCount.Value);
                    if (index != null)
                    {
                        count = nextPropStore[index.Value].UniqueId;
                    }
                }
            }
            return count;
        }
        private int? NextNonLockedCueIndex(int startIndex)
        {
            if (RegisterProcess == CueLockMode.AllLocked)
            {
                return null;
            }
            int? count = default(int?);
            using (childFilter.Read("NextNonLockedCueIdx"))
            {
                ++startIndex;
                while (startIndex < nextPropStore.Count - 1 && this.UpdateEvent(nextPropStore[startIndex]))
                {
                    ++startIndex;
                }

                if (startIndex < nextPropStore.Count && this.CloneDockingPane(nextPropStore[startIndex]))
                {
                    count = startIndex;
                }
            }
            return count;
        }
        private int? NextNonSkippedOrLockedCueIndex(int startIndex)
        {
            if (RegisterProcess == CueLockMode.AllLocked)
            {
                return null;
            }
            int? count = default(int?);
            using (childFilter.Read("NextNonSkippedOrLockedCueIndx"))
            {
                ++startIndex;
                while (startIndex < nextPropStore.Count - 1 && (nextPropStore[startIndex].Skip && !SkipBypass || this.UpdateEvent(nextPropStore[startIndex])))
                {
                    ++startIndex;
                }

                if (startIndex < nextPropStore.Count)
                {
                    if (!nextPropStore[startIndex].Skip || SkipBypass || this.CloneDockingPane(nextPropStore[startIndex]))
                    {
                        count = startIndex;
                    }
                }
            }
            return count;
        }
        private int? PreviousNonSkippedCueIndex(int startIndex)
        {
            int? count = default(int?);
            using (childFilter.Read("PreviousNonSkippedCueIdx"))
            {
                --startIndex;
                while (startIndex > 0 && (nextPropStore[startIndex].Skip && !SkipBypass))
                {
                    --startIndex;
                }

                if (startIndex >= 0)
                {
                    if (!nextPropStore[startIndex].Skip || SkipBypass)
                    {
                        count = startIndex;
                    }
                }
            }
            return count;
        }
        private int? PreviousCueIndex(int startIndex)
        {
            using (childFilter.Read("PreviousCueIdx"))
            {
                --startIndex;
                if (startIndex >= 0)
                {
                    return startIndex;
                }
            }

            return null;
        }
        private int? PreviousNonSkippedOrLockedCueIndex(int startIndex)
        {
            if (RegisterProcess == CueLockMode.AllLocked)
            {
                return null;
            }
            int? count = default(int?);
            using (childFilter.Read("PreviousNonSkippedOrLockedCueIdx"))
            {
                --startIndex;
                while (startIndex > 0 && (nextPropStore[startIndex].Skip && !SkipBypass || this.UpdateEvent(nextPropStore[startIndex])))
                {
                    --startIndex;
                }

                if (startIndex >= 0)
                {
                    if (!nextPropStore[startIndex].Skip || SkipBypass || this.CloneDockingPane(nextPropStore[startIndex]))
                    {
                        count = startIndex;
                    }
                }
            }
            return count;
        }
        private int? PreviousNonLockedCueIndex(int startIndex)
        {
            if (RegisterProcess == CueLockMode.AllLocked)
            {
                return null;
            }
            int? count = default(int?);
            using (childFilter.Read("PreviousNonLockedCueIdx"))
            {
                --startIndex;
                while (startIndex > 0 && this.UpdateEvent(nextPropStore[startIndex]))
                {
                    --startIndex;
                }

                if (startIndex >= 0 && this.CloneDockingPane(nextPropStore[startIndex]))
                {
                    count = startIndex;
                }
            }
            return count;
        }
        private void SelectNextCue(bool includeSkipped = false, bool includeLocked = true)
        {
            using (childFilter.Write("SelectNextCue"))
            {
                int? targetIndex;
                if (includeSkipped)
                {
                    if (includeLocked)
                    {
                        targetIndex = this.NextCueIndex(CleanServer);
                    }
                    else
                    {
                        targetIndex = this.NextNonLockedCueIndex(CleanServer);
                    }
                }
                else
                {
                    if (includeLocked)
                    {
                        targetIndex = this.NextNonSkippedCueIndex(CleanServer);
                    }
                    else
                    {
                        targetIndex = this.NextNonSkippedOrLockedCueIndex(CleanServer);
                    }
                }

                if (targetIndex.HasValue)
                {
                    this.SelectCue(nextPropStore[targetIndex.Value].UniqueId);
                }
            }
        }
        private void SelectPreviousCue(bool includeSkipped = false, bool includeLocked = true)
        {
            using (childFilter.Write("SelectPreviousCue"))
            {
                int? targetIndex;
                if (includeSkipped) // Skipped
                {
                    if (includeLocked)
                    {
                        targetIndex = this.PreviousCueIndex(CleanServer);
                    }
                    else
                    {
                        targetIndex = this.PreviousNonLockedCueIndex(CleanServer);
                    }
                }
                else
                {
                    if (includeLocked)
                    {
                        targetIndex = this.PreviousNonSkippedCueIndex(CleanServer);
                    }
                    else
                    {
                        targetIndex = this.PreviousNonSkippedOrLockedCueIndex(CleanServer);
                    }
                }

                if (targetIndex.HasValue)
                {
                    this.SelectCue(nextPropStore[targetIndex.Value].UniqueId);
                }
            }
        }
        public bool InsertIntoCueList(int index, Cue cue)
        {
            using (childFilter.Write("InsertIntoCueList"))
            {
                if (index < 0 || index > nextPropStore.Count)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, String.Format("InsertIntoCueList: Invalid insert index {0} for list of length {1}", index, nextPropStore.Count));
                    StatusBarLib.StatusBar.SendErrorMessage(new PRIRORA.NetworkTypes.ErrorMsgEventArgs("Failed to insert Cue into list as index is out-of-range.", NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                    return false;
                }

                if (FindCueByUniqueId(cue.UniqueId) != null)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, String.Format("InsertIntoCueList: List already contains an Cue with UniqueId {0}", cue.UniqueId));
                    StatusBarLib.StatusBar.SendErrorMessage(new PRIRORA.NetworkTypes.ErrorMsgEventArgs(String.Format("Failed to insert Cue into list as one with the same identity ({0}) is there.", cue.UniqueId), NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                    return false;
                }

                nextPropStore.Insert(index, cue);
                return true;
            }
        }

        public bool AddToCueList(Cue cue)
        {
            using (childFilter.Read("AddToCueList"))
            {
                if (FindCueByUniqueId(cue.UniqueId) != null)
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, string.Format("AddToCueList: List already contains a Cue with UniqueId {0}", cue.UniqueId));
                    StatusBarLib.StatusBar.SendErrorMessage(new PRIRORA.NetworkTypes.ErrorMsgEventArgs(string.Format("Failed to add Cue to list as one with the same identity ({0}) is there.", cue.UniqueId), NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
                    return false;
                }

                nextPropStore.Add(cue);
                return true;
            }
        }

        public Cue FindCueByUniqueId(int uniqueId)
        {
            using (childFilter.Read("FindCueByUniqueId"))
            {
                return nextPropStore.Find(cue => cue.UniqueId == uniqueId);
            }
        }
        private Cue FindCueByRoutingId(ushort routingId)
        {
            using (childFilter.Read("FindCueByRoutingId"))
            {
                return nextPropStore.Find(cue => cue.RoutingDomain.Index == routingId);
            }
        }
        private Cue FindCueByIndex(int index)
        {
            using (childFilter.Read("FindCueByIndex"))
            {
                if (index >= 0 && index < nextPropStore.Count)
                {
                    return nextPropStore[index];
                }
            }

            return null;
        }
        private int? FindIndexByUniqueId(int uniqueId)
        {
            int? index = null;
            using (childFilter.Read("FindIndexByUniqueId"))
            {
                int idx = nextPropStore.FindIndex(cue => cue.UniqueId == uniqueId);
                if (idx != -1)
                {
                    index = idx;
                }
            }
            return index;

        }
        internal void SelectCue(int uniqueId)
        {
            if (BuildBookmark == uniqueId)
            {
                // Ignore being asked to select an already-selected Cue.
                return;
            }

            using (childFilter.Write("SelectCue"))
            {
                this.ClearReference();

                try
                {
                    int? targetIndex = this.FindIndexByUniqueId(uniqueId);

                    if (managerList.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        managerList.TraceEvent(TraceEventType.Information, 0, "Select cue index {0}", targetIndex);
                    }

                    if (targetIndex != null)
                    {
                        CleanServer = targetIndex.Value;
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to select.");
                    }
                }
                finally
                {
                    this.EditBuilder();
                }
            }
        }

        internal void RenameCue(int uniqueId, string cueName)
        {
            Cue cue = FindCueByUniqueId(uniqueId);
            if (cue != null)
            {
                cue.Name = cueName;
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to rename.");
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueText);
        }
        internal void SetCueNotes(int uniqueId, string cueNotes)
        {
            Cue cue = FindCueByUniqueId(uniqueId);
            if (cue != null)
            {
                cue.Notes = cueNotes;
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to set notes.");
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList);
        }
        internal void UpdateCueNumber(int uniqueId, string cueNumber)
        {
            Cue cue = FindCueByUniqueId(uniqueId);
            if (cue != null)
            {
                if (!string.IsNullOrWhiteSpace(cueNumber))
                {
                    cue.CueNumber = new CueNumber(cueNumber);
                }
                else if(SceneIdBypass)
                {
                    previousTimer += 1;
                    cue.CueNumber = new CueNumber(previousTimer);
                }
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to renumber.");
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList);
        }
        internal void UpdateCueAutoTransitionTime(int uniqueId, Timecode timecode)
        {
            Cue cue = FindCueByUniqueId(uniqueId);
            if (cue != null)
            {
                if (timecode.FrameNumber == 0)
                {
                    cue.AutoTransitionTime = null;
                }
                else
                {
                    cue.AutoTransitionTime = timecode;
                }
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to set auto transition time.");
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList);
        }
        internal void RefreshCueSkip(int uniqueId, bool value)
        {
            using (childFilter.Write("SetCueSkip"))
            {
                int? targetIndex = this.FindIndexByUniqueId(uniqueId);
                if (targetIndex != null)
                {
                    nextPropStore[targetIndex.Value].Skip = value;

                    this.OrderSymbol(true, targetIndex.Value);
                }
                else
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find cue to set skip.");
                }
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList);
        }
        internal void RefreshCueGroup(int uniqueId, CueGroupId value)
        {
            Cue cue = FindCueByUniqueId(uniqueId);
            if (cue != null)
            {
                cue.GroupId = value;
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find cue to set group ID.");
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList, ItemsToUpdate.GroupEdit);
        }

        internal void RefreshCueLocked(int uniqueId, bool value)
        {
            this.ClearReference();
            if (RegisterProcess == CueLockMode.Individual)
            {
                Cue cue = FindCueByUniqueId(uniqueId);
                if (cue != null)
                {
                    cue.Locked = value;
                }
                else
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find cue to set locked.");
                }
            }
            else if (RegisterProcess == CueLockMode.AllLocked)
                {
                using (childFilter.Write("SetCueLockedAfterAllLockedMode"))
                {
                    foreach (Cue cue in nextPropStore)
                    {
                        cue.Locked = true;
                    }
                }
                Cue cue2 = FindCueByUniqueId(uniqueId);
                if (cue2 != null)
                {
                    cue2.Locked = false;
                }
                else
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find cue to unlock after LockMode AllLocked.");
                }
                RegisterProcess = CueLockMode.Individual;
            }
            else if (RegisterProcess == CueLockMode.AllUnlocked)
            {
                using (childFilter.Write("SetCueUnlockedAfterAllUnlockedMode"))
                {
                    foreach (Cue cue3 in nextPropStore)
                    {
                        cue3.Locked = false;
                    }
                }
                Cue cue4 = FindCueByUniqueId(uniqueId);
                if (cue4 != null)
                {
                    cue4.Locked = true;
                }
                else
                {
                    managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find cue to unlock after LockMode AllUnlocked.");
                }
                RegisterProcess = CueLockMode.Individual;
            }
            else
            {
                managerList.TraceEvent(TraceEventType.Error, 0, "Unknown Lock Mode. Scenes have not been changed");
            }

            this.EditBuilder();

            this.BatchBuildPartition(ItemsToUpdate.CueList, ItemsToUpdate.LockedStatus);
        }

        internal void DeleteCue(int uniqueId)
        {
            this.ClearReference();

            try
            {
                using (childFilter.Write("DeleteCue"))
                {
                    Cue cue = FindCueByUniqueId(uniqueId);

                    if (cue != null)
                    {
                        if (cue != nextPropStore[Uncheck])
                        {
                            int currUniqueId  = nextPropStore[Uncheck].UniqueId;
                            if (cue.UniqueId == nextPropStore[CleanServer].UniqueId)
                            {
                                this.SelectNextCue();
                                if (cue.UniqueId == nextPropStore[CleanServer].UniqueId)
                                {
                                    this.SelectPreviousCue();
                                    if (cue.UniqueId == nextPropStore[CleanServer].UniqueId)
                                    {
                                        this.CleanServer = this.Uncheck;
                                    }
                                }
                            }

                            int selUniqueId = nextPropStore[CleanServer].UniqueId;

                            this.NavigateDatabase(cue);
                            nextPropStore.Remove(cue);

                            int? targetIndex = this.FindIndexByUniqueId(currUniqueId);
                            if (targetIndex != null)
                            {
                                this.Uncheck = targetIndex.Value;
                            }
                            else
                            {
                                this.Uncheck = 0;
                                managerList.TraceEvent(TraceEventType.Error, 0, "Could not find current Cue after delete.");
                            }

                            int? newIndex = this.FindIndexByUniqueId(selUniqueId);
                            if (newIndex != null)
                            {
                                this.CleanServer = newIndex.Value;
                            }
                            else
                            {
                                this.CleanServer = this.Uncheck;
                                managerList.TraceEvent(TraceEventType.Error, 0, "Could not find selected Cue after delete.");
                            }

                            this.OrderSymbol(true);
                        }
                        else
                        {
                            managerList.TraceEvent(TraceEventType.Error, 0, "Cannot delete the current Cue.");
                        }
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to delete.");
                    }
                }

                if (DeployTeltanex)
                {
                    this.FreeProcess();
                }

                this.BatchBuildPartition(ItemsToUpdate.CueList);
            }
            finally
            {
                childData.HideTemplate = true;
                NeedToSave = true;
                this.EditBuilder();
            }
        }

        internal void DuplicateCue(List<int> uniqueIds, int? insertAtId = null)
        {
            using (childFilter.Read("DuplicateCue"))
            {
                // Can't cope with more Cues.
                if (nextPropStore.Count >= caption)
                {
                    StatusBar.SendMessage(new NetworkTypes.WarningMsgEventArgs(reasonCache, MsgAssignerArgs.StatusMessageDuration.Short));
                    return;
                }
            }

            this.ClearReference();

            try
            {
                int currUniqueId = nextPropStore[Uncheck].UniqueId;
                int selUniqueId = nextPropStore[CleanServer].UniqueId;

                int? targetAtUniqueIdIndex = insertAtId.HasValue ? this.FindIndexByUniqueId(insertAtId.Value) : null;

                var cuesToInsert = new List<Cue>(uniqueIds.Count);
                foreach (int aCueToMoveUniqueId in uniqueIds)
                {
                    Cue aCueToMove = FindCueByUniqueId(aCueToMoveUniqueId);
                    if (aCueToMove != null)
                    {
                        cuesToInsert.Add(aCueToMove);
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to Duplicate. Id {0}", aCueToMoveUniqueId);
                    }
                }

                foreach (Cue cue in cuesToInsert.OrderBy(c => c.CueNumber))
                {
                    Cue dupCue;
                    using (childFilter.Write("DuplicateCue"))
                    {
                        // Use protobuf to make a deeply-copied clone.
                        dupCue = cue.DuplicateUsingProtoBuf(this.DisableNode());

                        if (!dupCue.ConfigureRouting(this.DisconnectVector()))
                        {
                            managerList.TraceEvent(TraceEventType.Error, 0, "Could not configure routing for duplicated Cue.");
                        }
                        // Make duplicate routes to match original Cue's outgoing routes.
                        else
                        {
                            try
                            {
                                Router.Instance.RoutingServer.MakeEquivalentRoutes(cue.RoutingDomain.Address, dupCue.RoutingDomain.Address, default(HostID));
                            }
                            catch (NullReferenceException)
                            {
                                managerList.TraceEvent(TraceEventType.Error, 0, "Failed to make equivalent routes for duplicated Cue.");
                                throw;
                            }
                        }

                        dupCue.Name = cue.Name + " copy";

                        int? sourceCueIndex = this.FindIndexByUniqueId(cue.UniqueId);

                        bool inserted = false;

                        // If both Cues are in the list and we can find at-id we are in the middle of the list.
                        if (targetAtUniqueIdIndex != null && sourceCueIndex != null)
                        {
                            // If at-cue is after source cue, insert after.
                            if (targetAtUniqueIdIndex.Value > sourceCueIndex.Value)
                            {
                                if (targetAtUniqueIdIndex.Value + 1 < nextPropStore.Count)
                                {
                                    dupCue.CueNumber = new CueNumber(nextPropStore[targetAtUniqueIdIndex.Value].CueNumber, targetAtUniqueIdIndex.Value + 1 < nextPropStore.Count ? nextPropStore[targetAtUniqueIdIndex.Value + 1].CueNumber : null);
                                    this.InsertIntoCueList(targetAtUniqueIdIndex.Value + 1, dupCue);
                                    inserted = true;
                                }
                            }
                            // Insert before.
                            else if (targetAtUniqueIdIndex.Value < sourceCueIndex.Value)
                            {
                                dupCue.CueNumber = new CueNumber(targetAtUniqueIdIndex.Value > 0 ? nextPropStore[targetAtUniqueIdIndex.Value - 1].CueNumber : null, nextPropStore[targetAtUniqueIdIndex.Value].CueNumber);
                                this.InsertIntoCueList(targetAtUniqueIdIndex.Value, dupCue);
                                inserted = true;
                            }

                        }

                        managerList.TraceEvent(TraceEventType.Information, 0, "Copying cue {0} from {1} to {2} inserted {3}", cue.CueNumber, sourceCueIndex, targetAtUniqueIdIndex, inserted);

                        // If we didn't get inserted properly then dump it at the end of the list using low-level methods.
                        if (!inserted)
                        {
                            dupCue.CueNumber = new CueNumber(nextPropStore.Last().CueNumber, null);
                            this.AddToCueList(dupCue);
                        }

                    }

                    this.InsertConfig(dupCue);

                    // Only move the index forward, so multiple duplicates in order will be placed above/below correctly, and don't now try to insert before in the wrong order.
                    if (targetAtUniqueIdIndex != null)
                    {
                        targetAtUniqueIdIndex += 1;
                    }
                }

                // Re-evaluate indexes & IDs, and flag changes.
                int? insertedIndex = this.FindIndexByUniqueId(currUniqueId);
                if (insertedIndex != null)
                {
                    Uncheck = insertedIndex.Value;
                }
                else
                {
                    Uncheck = 0;
                    managerList.TraceEvent(TraceEventType.Error, 0, "Could not find current Cue after Duplicate.");
                }

                int? newIndex = this.FindIndexByUniqueId(selUniqueId);
                if (newIndex != null)
                {
                    CleanServer = newIndex.Value;
                }
                else
                {
                    CleanServer = Uncheck;
                    managerList.TraceEvent(TraceEventType.Error, 0, "Could not find selected Cue after Duplicate.");
                }

                this.OrderSymbol(true);

                if (DeployTeltanex)
                {
                    this.FreeProcess();
                }

                this.BatchBuildPartition(ItemsToUpdate.CueList);
            }
            finally
            {
                childData.HideTemplate = true;
                NeedToSave = true;
                this.EditBuilder();
            }
        }

        // Are all the Cues in the Cue List presently skipped?
        private bool AllSkipped()
        {
            using (childFilter.Read("AllSkipped"))
            {
                return nextPropStore.All(nl => nl.Skip);
            }
        }

        // Skips all Cues in the Cue List, or clears Skip on all if every Cue is already skipped.
        public void SkipAll()
        {
            using (childFilter.Write("SkipAll"))
            {
                bool skip = !this.AllSkipped();
                nextPropStore.ForEach(number => number.Skip = skip);
                this.OrderSymbol(true);
            }

            this.BatchBuildPartition(ItemsToUpdate.CueList);
        }
        public void MoveCue(List<int> cuesToMove, int? insertAtId = null)
        {
            this.ClearReference();

            try
            {
                int currUniqueId = nextPropStore[Uncheck].UniqueId;
                int selUniqueId = nextPropStore[CleanServer].UniqueId;


                int? targetAtIndex = insertAtId.HasValue ? this.FindIndexByUniqueId(insertAtId.Value) : null;

                var cuesToInsert = new List<Cue>(cuesToMove.Count);
                foreach (int aCueToMoveUniqueId in cuesToMove)
                {
                    Cue aCueToMove = FindCueByUniqueId(aCueToMoveUniqueId);
                    if (aCueToMove != null)
                    {
                        cuesToInsert.Add(aCueToMove);
                    }
                    else
                    {
                        managerList.TraceEvent(TraceEventType.Error, 0, "Failed to find Cue to Move. Id {0}", aCueToMoveUniqueId);
                    }
                }

                foreach (Cue cue in cuesToInsert.OrderBy(c=>c.CueNumber))
                {
                    using (childFilter.Write("MoveCue"))
                    {
                        // Trivial case move to same place.
                        if (cue.UniqueId == insertAtId)
                        {
                            managerList.TraceEvent(TraceEventType.Warning, 0, "Move to same position ignored.");
                            continue;
                        }

                        int? fromIndex = this.FindIndexByUniqueId(cue.UniqueId);
                        nextPropStore.Remove(cue);

                        bool inserted = false;


                        if (targetAtIndex != null && fromIndex != null)
                        {
                            // If position is after current item and we are taking an item out of the list before it, adjust index by one.
                            // Also, if target is less than current position just insert.
                            if (targetAtIndex.Value > fromIndex.Value || targetAtIndex.Value < fromIndex.Value)
                            {
                                this.InsertIntoCueList(targetAtIndex.Value, cue);
                                inserted = true;
                                if (targetAtIndex.Value < fromIndex.Value)
                                {
                                    targetAtIndex += 1;
                                }
                            }
                        }

                        managerList.TraceEvent(TraceEventType.Information, 0, "Moving cue {0} from {1} to {2} inserted {3}", cue.CueNumber, fromIndex, targetAtIndex, inserted);

                        if (!inserted)
                        {
                            this.AddToCueList(cue);
                        }
                    }
                }


                int? newIndex = this.FindIndexByUniqueId(currUniqueId);
                if (newIndex != null)
                {
                    Uncheck = newIndex.Value;
                }
                else
                {
                    Uncheck = 0;
                    managerList.TraceEvent(TraceEventType.Error, 0, "Could not find current Cue after Move.");
                }

                int? selIndex = this.FindIndexByUniqueId(selUniqueId);
                if (selIndex != null)
                {
                    CleanServer = selIndex.Value;
                }
                else
                {
                    CleanServer = Uncheck;
                    managerList.TraceEvent(TraceEventType.Error, 0, "Could not find selected Cue after Move.");
                }

                this.OrderSymbol(true);

                if (DeployTeltanex)
                {
                    this.FreeProcess();
                }

                this.BatchBuildPartition(ItemsToUpdate.CueList);
            }
            finally
            {
                childData.HideTemplate = true;
                NeedToSave = true;
                this.EditBuilder();
            }
        }
    }
}
