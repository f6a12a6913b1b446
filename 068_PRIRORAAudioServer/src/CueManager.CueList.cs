/*
 * Edits the cue list of the cue manager by unique ID: per-cue properties (notes, number,
 * auto-transition time, skip, group, lock), and deleting, duplicating and moving cues. Because
 * list indices shift during these edits, the structural operations first record the current and
 * selected cues by unique ID, edit the list under the write lock of m_cueListLock, and then
 * resolve both IDs back to indices, falling back to index 0 or to the current cue. Edits that can
 * change what cues contribute call InvalidateRolledUpSnapshots, and most end with
 * RequestUpdateDisplays. The larger edits run between InhibitDisplay and AllowDisplay(false) and
 * mark the manager and its parent project item as needing a save. It also propagates memento
 * removal and path-format changes to every cue's scene, decides whether a cue's edit group is
 * active, and reconnects or purges scene defaults.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.EventLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.RoutingEngine;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.Processing;

namespace PRIRORA.AudioServer
{
    namespace CueAutomation
    {
        public partial class CueManager : global::PRIRORA.ProjectLib.Interfaces.IProjectItem, global::PRIRORA.ProjectLib.IProjectCallback, global::PRIRORA.IOActionManagement.IIOActionProvider, global::System.IDisposable, IGrantsDspConnectionPermission
        {
            /// <summary>
            /// Sets the free-text notes on the cue with this unique ID. A missing cue is only
            /// traced as an error; the cue-list display refresh is still requested either way.
            /// </summary>
            internal void SetNotes(int uniqueId, string newNotes)
            {
                var tapTargetCue = FindCueByUniqueId(uniqueId);
                if(tapTargetCue != null)
                {
                    tapTargetCue.Notes = newNotes;
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Cue to set notes.");
                }
                RequestUpdateDisplays(new[]{ItemsToUpdate.CueList});
            }
            /// <summary>
            /// Renumbers a cue. A non-blank string becomes the new CueNumber. A blank string with
            /// SceneIdBypass set assigns the next value of the static s_tappedCueNumber counter. A
            /// blank string without the bypass leaves the number as it was.
            /// </summary>
            internal void RenumberCue(int uniqueId, string newNumber)
            {
                var tapTargetCue = FindCueByUniqueId(uniqueId);
                if (tapTargetCue != null)
                {
                    if (!string.IsNullOrWhiteSpace(newNumber))
                    {
                        tapTargetCue.CueNumber = new CueNumber(newNumber);
                    }
                    else if (SceneIdBypass)
                    {
                        // The counter is static, so it is shared by every CueManager instance and
                        // increases by one on each blank renumber. For example, if it holds 7, the
                        // cue receives number 8.
                        s_tappedCueNumber++;
                        tapTargetCue.CueNumber = new CueNumber(s_tappedCueNumber);
                    }
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Cue to renumber.");
                }
                RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
            }
            /// <summary>
            /// Stores the cue's automatic transition time. A timecode whose FrameNumber is 0 is
            /// stored as null rather than as a zero-length time.
            /// </summary>
            internal void SetAutoTransitionTime(int uniqueId, global::PRIRORA.NetworkTypes.TimecodeLib.Timecode autoTransitionTime)
            {
                var cueToChange = FindCueByUniqueId(uniqueId);
                if(cueToChange != null)
                {
                    // A frame count of zero clears the setting instead of storing zero.
                    if (autoTransitionTime.FrameNumber == 0)
                    {
                        cueToChange.AutoTransitionTime = null;
                    }
                    else
                    {
                        cueToChange.AutoTransitionTime = autoTransitionTime;
                    }
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Cue to set auto transition time.");
                }
                RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
            }
            /// <summary>
            /// Sets or clears the skip flag. Unlike the other setters, it looks up the index and
            /// writes the flag inside one write-lock scope, so the cached rolled-up snapshots can
            /// be invalidated from that index before another thread reads the list.
            /// </summary>
            internal void SetCueSkip(int uniqueId, bool skip)
            {
                using (this.m_cueListLock.Write("SetCueSkip"))
                {
                    var index = FindIndexByUniqueId(uniqueId);
                    if (index != null)
                    {
                        this.m_cueList[index.Value].Skip = skip;
                        // The index of the changed cue is passed along with the flag, so the
                        // invalidation is told where in the list the change happened.
                        InvalidateRolledUpSnapshots(true, index);
                    }
                    else
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find cue to set skip.");
                    }
                }
                RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
            }
            /// <summary>
            /// Assigns the cue to a cue group. Both the cue list and the group-edit display are
            /// refreshed, because group membership affects CuesGroupIsActive and
            /// NumberOfCuesInThisGroup.
            /// </summary>
            internal void SetCueGroupId(int uniqueId, CueGroupId cueGroupId)
            {
                var cueToChange = FindCueByUniqueId(uniqueId);
                if(cueToChange != null)
                {
                    cueToChange.GroupId = cueGroupId;
                }
                else
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find cue to set group ID.");
                }
                RequestUpdateDisplays(new[] { ItemsToUpdate.CueList, ItemsToUpdate.GroupEdit });
            }
            /// <summary>
            /// Applies a lock change according to LockMode. In SingleLock mode only the given cue
            /// takes the requested value. The two "all" modes first set every cue to one state and
            /// then give the named cue the opposite state, so the locked argument is not consulted
            /// there. Both of those modes drop back to SingleLock afterward. Display updates are
            /// held off until the whole switch has run.
            /// </summary>
            internal void SetCueLocked(int uniqueId, bool locked)
            {
                InhibitDisplay();

                switch (LockMode)
                {
                    case CueLockMode.SingleLock:
                        {
                            var cueToChange = FindCueByUniqueId(uniqueId);
                            if (cueToChange != null)
                            {
                                cueToChange.Locked = locked;
                            }
                            else
                            {
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find cue to set locked.");
                            }
                        }
                        break;
                    case CueLockMode.AllLocked:
                        {
                            // Every cue is locked under the write lock. The lookup of the named
                            // cue happens after that lock scope ends.
                            using (this.m_cueListLock.Write("SetCueLockedAfterAllLockedMode"))
                            {
                                foreach (var cue in m_cueList)
                                {
                                    cue.Locked = true;
                                }
                            }

                            var cueToChange = FindCueByUniqueId(uniqueId);
                            if (cueToChange != null)
                            {
                                cueToChange.Locked = false;
                            }
                            else
                            {
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find cue to unlock after LockMode AllLocked.");
                            }

                            // After the first per-cue change in an all-locked list, later calls
                            // take the SingleLock branch and affect only one cue.
                            LockMode = CueLockMode.SingleLock;
                        }
                        break;
                    case CueLockMode.AllUnlocked:
                        {
                            // The mirror of the AllLocked case: unlock everything, then lock just
                            // the named cue.
                            using (this.m_cueListLock.Write("SetCueUnlockedAfterAllUnlockedMode"))
                            {
                                foreach (var cue in m_cueList)
                                {
                                    cue.Locked = false;
                                }
                            }

                            var cueToChange = FindCueByUniqueId(uniqueId);
                            if (cueToChange != null)
                            {
                                cueToChange.Locked = true;
                            }
                            else
                            {
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find cue to unlock after LockMode AllUnlocked.");
                            }

                            LockMode = CueLockMode.SingleLock;
                        }
                        break;
                    default:
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unknown Lock Mode. Scenes have not been changed");
                        break;
                }

                AllowDisplay(false);
                RequestUpdateDisplays(new[] { ItemsToUpdate.CueList, ItemsToUpdate.LockedStatus });
            }
            /// <summary>
            /// Removes a cue by unique ID. The current cue cannot be deleted. If the doomed cue is
            /// the selected one, selection moves to the next cue, else the previous one, else the
            /// current one. The finally block always marks the project dirty and re-enables
            /// display, even when nothing was deleted or an exception was thrown.
            /// </summary>
            internal void DeleteCue(int uniqueId)
            {
                InhibitDisplay();

                try
                {
                    using (this.m_cueListLock.Write("DeleteCue"))
                    {
                        var cueToDelete = FindCueByUniqueId(uniqueId);
                        if (cueToDelete != null)
                        {
                            // Reference comparison against the cue at CurrentCueIndex. Deleting
                            // that cue is refused and only traced.
                            if (!ReferenceEquals(cueToDelete, m_cueList[CurrentCueIndex]))
                            {
                                // The current cue is remembered by unique ID because Remove shifts
                                // later indices down by one.
                                var currentCueId = m_cueList[CurrentCueIndex].UniqueId;

                                if (cueToDelete.UniqueId == m_cueList[SelectedCueIndex].UniqueId)
                                {
                                    // Each of these fallbacks is checked again, since
                                    // SelectNextCue or SelectPreviousCue can leave the selection
                                    // unchanged, for example at the end of the list.
                                    SelectNextCue(false, true);

                                    if (cueToDelete.UniqueId == m_cueList[SelectedCueIndex].UniqueId)
                                    {
                                        SelectPreviousCue(false, true);

                                        if (cueToDelete.UniqueId == m_cueList[SelectedCueIndex].UniqueId)
                                        {
                                            SelectedCueIndex = CurrentCueIndex;
                                        }
                                    }
                                }

                                // Captured after any reselection, so the selection is restored to
                                // the cue chosen above rather than to the deleted one.
                                var selectedCueId = m_cueList[SelectedCueIndex].UniqueId;

                                // The cue is retired before it is taken out of the list.
                                RetireOldCue(cueToDelete);
                                m_cueList.Remove(cueToDelete);

                                // Re-resolves the current cue's new index. For example, if the
                                // current cue was at index 5 and a cue at index 2 was deleted, it
                                // is now found at index 4.
                                var delCueIndex = FindIndexByUniqueId(currentCueId);
                                if (delCueIndex != null)
                                {
                                    CurrentCueIndex = delCueIndex.Value;
                                }
                                else
                                {
                                    CurrentCueIndex = 0;
                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find current Cue after delete.");
                                }

                                var selectedCueIndex = FindIndexByUniqueId(selectedCueId);
                                if (selectedCueIndex != null)
                                {
                                    SelectedCueIndex = selectedCueIndex.Value;
                                }
                                else
                                {
                                    SelectedCueIndex = CurrentCueIndex;
                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find selected Cue after delete.");
                                }

                                InvalidateRolledUpSnapshots(true);
                            }
                            else
                            {
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Cannot delete the current Cue.");
                            }
                        }
                        else
                        {
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Cue to delete.");
                        }
                    }

                    // Automatic renumbering runs after the write lock has been released.
                    if (AutoId)
                    {
                        RenumberAll();
                    }

                    RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
                }
                finally
                {
                    m_cuesParentProjectItem.NeedToSave = true;
                    NeedToSave = true;
                    AllowDisplay(false);
                }
            }

            /// <summary>
            /// Copies the listed cues and inserts the copies next to the cue identified by
            /// insertAtId, or appends them when no usable insertion point exists. Copies are made
            /// in CueNumber order, whatever order the IDs were given in. Each copy gets fresh
            /// routing that mirrors the source routes, a name ending in " copy", and event actions
            /// that are no longer linked to events.
            /// </summary>
            internal void DuplicateCue(List<int> cuesToCopy, int? insertAtId = null)
            {
                // Performing an estimate check if duplicating cues will breach the cue cap limit

                using (this.m_cueListLock.Read("DuplicateCue"))
                {
                    // The count check counts every requested ID, including any that later fail to
                    // resolve. For example, with 10 cues, 3 requested and a MaxAllowedCues of 12,
                    // 13 > 12 rejects the whole request, and nothing is copied.
                    if ((this.m_cueList.Count + cuesToCopy.Count) > MaxAllowedCues)
                    {
                        // Valid operation but would breach the cue cap - would have duplicated cues over 500 cues
                        StatusBarLib.StatusBar.SendMessage(new NetworkTypes.WarningMsgEventArgs(
                            CueListInsufficientSpaceMessage, NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short, Guid.Empty));
                        // Returning here, before InhibitDisplay, means no AllowDisplay is needed
                        // on this path.
                        return;
                    }
                }

                InhibitDisplay();

                try
                {
                    var currentCueId = m_cueList[CurrentCueIndex].UniqueId;
                    var selectedCueId = m_cueList[SelectedCueIndex].UniqueId;
                    // The insertion index is resolved once, before any copies are added. It is
                    // advanced by hand after each copy so that successive copies stay in order.
                    int? insertAtIndex = insertAtId == null ? null : FindIndexByUniqueId(insertAtId.Value);

                    List<Cue> sortedCues = new List<Cue>(cuesToCopy.Count);
                    foreach (var by in cuesToCopy)
                    {
                        var foundCue = FindCueByUniqueId(by);
                        if (foundCue != null)
                            sortedCues.Add(foundCue);
                        else
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Cue to Duplicate. Id {0}", by);
                    }
                    // Sorting by CueNumber makes the copies appear in show order, whatever order
                    // the IDs were supplied in.
                    sortedCues = sortedCues.OrderBy(cue => cue.CueNumber).ToList();

                    foreach (var cueToDuplicate in sortedCues)
                    {
                        Cue duplicatedCue;
                        using (this.m_cueListLock.Write("DuplicateCue"))
                        {
                            // The copy is built from a protobuf round trip of the source cue into
                            // a new model from MakeModel.
                            duplicatedCue = cueToDuplicate.DuplicateUsingProtoBuf(MakeModel());
                            // The copy needs its own routing ID. Routes are mirrored from the
                            // source only if routing was configured. If configuration fails, the
                            // copy is still named, inserted and registered.
                            if (duplicatedCue.ConfigureRouting(this.CreateUniqueRoutingId()) == false)
                            {
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not configure routing for duplicated Cue.");
                            }
                            else
                            {
                                try
                                {
                                    // Copies the routes of the source cue's routing domain to the
                                    // duplicate's domain.
                                    RoutingServer.Instance.MakeEquivalentRoutes(cueToDuplicate.RoutingDomain.Address, duplicatedCue.RoutingDomain.Address, new HostID());
                                }
                                catch (NullReferenceException)
                                {
                                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to make equivalent routes for duplicated Cue.");
                                    // Rethrown after tracing. The outer finally still marks the
                                    // project dirty and re-enables display, and copies made in
                                    // earlier iterations stay in the list.
                                    throw;
                                }
                            }

                            duplicatedCue.Name = cueToDuplicate.Name + " copy";

                            var cueIndex = FindIndexByUniqueId(cueToDuplicate.UniqueId); // found index of duplicated Cue
                            var wasInserted = false;

                            // The insertion case depends on the relative order of source and
                            // target. For a target after the source, with a cue following it, the
                            // copy goes just after the target and is numbered between the target
                            // and that next cue. For a target before the source, it goes at the
                            // target's index (just before the target) and is numbered between the
                            // previous cue and the target.
                            if (insertAtIndex != null && cueIndex != null)
                            {
                                // For example, with the source at index 1 and the target at index
                                // 3 in a six-cue list, the copy gets a number between cues 3 and 4
                                // and is inserted at index 4.
                                if (insertAtIndex.Value > cueIndex.Value && insertAtIndex.Value + 1 < m_cueList.Count) // if duplicated cue is before the duplication  
                                {
                                    duplicatedCue.CueNumber =
                                        new CueNumber(m_cueList[insertAtIndex.Value].CueNumber,
                                            insertAtIndex.Value + 1 < m_cueList.Count
                                                ? m_cueList[insertAtIndex.Value + 1].CueNumber
                                                : null);
                                    this.InsertIntoCueList(insertAtIndex.Value + 1, duplicatedCue);
                                    wasInserted = true;
                                }
                                else if (insertAtIndex.Value < cueIndex.Value)
                                {
                                    // When the target is at index 0 there is no previous cue, so
                                    // the lower bound of the new number is null.
                                    duplicatedCue.CueNumber =
                                        new CueNumber(insertAtIndex.Value > 0 ? m_cueList[insertAtIndex.Value - 1].CueNumber : null,
                                            m_cueList[insertAtIndex.Value].CueNumber);
                                    this.InsertIntoCueList(insertAtIndex.Value, duplicatedCue);
                                    wasInserted = true;
                                }
                            }
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Copying cue {0} from {1} to {2} inserted {3}", cueToDuplicate.CueNumber, cueIndex, insertAtIndex, wasInserted);
                            if (!wasInserted)
                            {
                                // Fallback when no insertion happened: the target is the source
                                // itself, the target is the last cue, or either index is unknown.
                                // The copy gets a number after the last cue and is appended.
                                duplicatedCue.CueNumber = new CueNumber(m_cueList.Last().CueNumber, (CueNumber)null);
                                this.AddToCueList(duplicatedCue);
                            }

                            // The copy must not keep links to the same events as the original. Its
                            // event actions are rebuilt without an event ID while the write lock
                            // is still held.
                            UnlinkAllLinkedEventActions(duplicatedCue);
                        }

                        // Registration happens outside the write lock, after the copy is already
                        // in the list.
                        RegisterNewCue(duplicatedCue);

                        // Moving the insertion point past the copy just added keeps later copies
                        // after it. For example, a first copy inserted at index 4 sends the next
                        // one to index 5.
                        if (insertAtIndex != null)
                        {
                            // each new cue is added after the last one
                            insertAtIndex += 1;
                        }
                    }

                    // Insertions shift indices, so the current and selected cues are found again
                    // by the unique IDs saved at the start.
                    var currentCueIndex = FindIndexByUniqueId(currentCueId);
                    var selectedCueIndex = FindIndexByUniqueId(selectedCueId);

                    if (currentCueIndex != null)
                    {
                        CurrentCueIndex = currentCueIndex.Value;
                    }
                    else
                    {
                        CurrentCueIndex = 0;
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find current Cue after Duplicate.");
                    }

                    if (selectedCueIndex != null)
                    {
                        SelectedCueIndex = selectedCueIndex.Value;
                    }
                    else
                    {
                        SelectedCueIndex = CurrentCueIndex;
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find selected Cue after Duplicate.");
                    }

                    bool duplicateCueInCueList = true;
                    InvalidateRolledUpSnapshots(duplicateCueInCueList);

                    if (AutoId)
                    {
                        RenumberAll();
                    }

                    RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
                }
                finally
                {
                    m_cuesParentProjectItem.NeedToSave = true;
                    NeedToSave = true;
                    AllowDisplay(false);
                }
            }

            /// <summary>
            /// For every input and output action whose settings are an event action already linked
            /// to an event (EventUniqueId &gt; 0), the action is destroyed and rebuilt as an
            /// unlinked Take event action. The Armed and OneShot settings are kept. Other actions
            /// and null hosts are left untouched.
            /// </summary>
            private static void UnlinkAllLinkedEventActions(Cue cue)
            {
                var outputActionHosts = cue.OutputActions.ActionHosts;
                var inputActionHosts = cue.InputActions.ActionHosts;

                foreach (var item in outputActionHosts)
                {
                    if (!((item?.Action.Settings is EventOutputActionEventArgs action)) || !(action.Message.EventUniqueId > 0))
                    {
                        continue;
                    }

                    // Armed and OneShot are read before DestroyAction so the rebuilt action keeps
                    // the same behaviour.
                    var armed = action.Armed;
                    var oneShot = action.OneShot;

                    item.DestroyAction();

                    // unlink event
                    item.BuildOrEditAction(new EventOutputActionEventArgs(new EventInfo(Instruction.Take), armed, oneShot));
                }

                foreach (var item in inputActionHosts)
                {
                    if (!((item?.Action.Settings is EventInputActionEventArgs action)) || !(action.Message.EventUniqueId > 0))
                    {
                        continue;
                    }

                    var armed = action.Armed;
                    var oneShot = action.OneShot;

                    item.DestroyAction();

                    // unlink event
                    item.BuildOrEditAction(new EventInputActionEventArgs(new EventInfo(Instruction.Take), armed, oneShot));
                }
            }

            /// <summary>
            /// True when every cue is skipped. An empty list also yields true.
            /// </summary>
            private bool AllSkipped()
            {
                using (this.m_cueListLock.Read("AllSkipped"))
                {
                    return m_cueList.All(cue => cue.Skip);
                }
            }

            /// <summary>
            /// Toggles skip for the whole list. If every cue is already skipped they are all
            /// unskipped; otherwise all are skipped. For example, with 3 of 4 cues skipped, all 4
            /// end up skipped. AllSkipped is called while this method already holds the write lock.
            /// </summary>
            public void SkipAll()
            {
                using (this.m_cueListLock.Write("SkipAll"))
                {
                    var skip = !AllSkipped();
                    m_cueList.ForEach(delegate (Cue c)
                                      {
                                          c.Skip = skip;
                                      });
                    InvalidateRolledUpSnapshots(true);
                }

                RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
            }

            /// <summary>
            /// Moves the listed cues, in CueNumber order, next to the cue identified by insertAtId,
            /// or to the end of the list when there is no usable target. The cue that is itself the
            /// target is left where it is.
            /// </summary>
            public void MoveCue(List<int> cuesToMove, int? insertAtId = null)
            {
                InhibitDisplay();

                try
                {
                    var currentCueId = m_cueList[CurrentCueIndex].UniqueId;
                    var selectedCueId = m_cueList[SelectedCueIndex].UniqueId;
                    // The target index is computed before any removal, and the code below relies
                    // on how removal shifts it.
                    int? insertAtIndex = insertAtId == null ? null : FindIndexByUniqueId(insertAtId.Value);

                    List<Cue> sortedCues = new List<Cue>(cuesToMove.Count);
                    foreach (var by in cuesToMove)
                    {
                        var foundCue = FindCueByUniqueId(by);
                        if (foundCue != null)
                            sortedCues.Add(foundCue);
                        else
                            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Failed to find Cue to Move. Id {0}", by);
                    }
                    sortedCues = sortedCues.OrderBy(cue => cue.CueNumber).ToList();

                    foreach (var cueToMove in sortedCues)
                    {
                        using (this.m_cueListLock.Write("MoveCue"))
                        {
                            if (cueToMove.UniqueId != insertAtId)
                            {
                                var cueIndex = FindIndexByUniqueId(cueToMove.UniqueId);
                                // The cue is removed before it is reinserted. When the target lies
                                // after the source, the removal shifts the target one place left,
                                // so inserting at the old index puts the cue just after the
                                // target. For example, moving A to C in [A,B,C,D] gives [B,C,A,D].
                                m_cueList.Remove(cueToMove);

                                var wasInserted = false;
                                if ((insertAtIndex != null) && (cueIndex != null))
                                {
                                    // Equal indices fall through to the append below. This can
                                    // happen once earlier moves have shifted the list.
                                    if ((insertAtIndex.Value > cueIndex.Value) || (insertAtIndex.Value < cueIndex.Value))
                                    {
                                        this.InsertIntoCueList(insertAtIndex.Value, cueToMove);
                                        wasInserted = true;

                                        // When moving upward, the cue lands before the target, and
                                        // the index is advanced so the next moved cue follows it.
                                        // For example, moving D to B in [A,B,C,D] gives [A,D,B,C]
                                        // with the next insert at index 2. When moving downward no
                                        // advance is needed, because each removal already shifts
                                        // the target left.
                                        if (insertAtIndex.Value < cueIndex.Value)
                                        {
                                            insertAtIndex += 1; // after insert at index, new cue will inserted after it
                                        }
                                    }
                                }
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Moving cue {0} from {1} to {2} inserted {3}", cueToMove.CueNumber, cueIndex, insertAtIndex, wasInserted);
                                if (!wasInserted)
                                {
                                    // With no target, or with equal indices, the cue goes to the
                                    // end of the list.
                                    AddToCueList(cueToMove);
                                }
                            }
                            else
                            {
                                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Move to same position ignored.");
                            }
                        }
                    }

                    var currentCueIndex = FindIndexByUniqueId(currentCueId);
                    var selectedCueIndex = FindIndexByUniqueId(selectedCueId);

                    if (currentCueIndex != null)
                    {
                        CurrentCueIndex = currentCueIndex.Value;
                    }
                    else
                    {
                        CurrentCueIndex = 0;
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find current Cue after Move.");
                    }

                    if (selectedCueIndex != null)
                    {
                        SelectedCueIndex = selectedCueIndex.Value;
                    }
                    else
                    {
                        SelectedCueIndex = CurrentCueIndex;
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Could not find selected Cue after Move.");
                    }

                    bool moveCueInCueList = true;
                    InvalidateRolledUpSnapshots(moveCueInCueList);

                    if (AutoId)
                    {
                        RenumberAll();
                    }

                    RequestUpdateDisplays(new[] { ItemsToUpdate.CueList });
                }
                finally
                {
                    m_cuesParentProjectItem.NeedToSave = true;
                    NeedToSave = true;
                    AllowDisplay(false);
                }
            }
            /// <summary>
            /// Removes mementos matching the given one's identity from the scene of every cue,
            /// marks each cue's project item for saving, and invalidates the rolled-up snapshots.
            /// While the manager is loading, clearing or firing, the call is ignored. It is traced
            /// as an error only when it does not come from the snapshot recall thread.
            /// </summary>
            public void RemoveAllMementosWhichMatchThisMementosIdentity(global::PRIRORA.GenericFunctionLib.ISnapshotMemento memento)
            {
                if(m_cueManagerLoading || m_cueManagerClearing || Firing())
                {
                    if(SnapshotManager.Instance.OnSnapshotRecallThread == false)
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Invalid call to RemoveAllMementosWhichMatchThisMementosIdentity loading:{0} clearing:{1} firing:{2}", m_cueManagerLoading, m_cueManagerClearing, Firing());
                    }
                    // The stack trace is built only when verbose tracing is on.
                    if(s_trace.Switch.ShouldTrace(TraceEventType.Verbose))
                    {
                        s_trace.TraceEvent(TraceEventType.Verbose, 0, "{0}", (object)Environment.StackTrace);
                    }
                    return;
                }
                using (m_cueListLock.Read("RemoveAllMementosWhichMatchThisMementosIdentity"))
                {
                    foreach (var cue in m_cueList)
                    {
                        cue.Scene.RemoveAllMementosWhichMatchThisMementosIdentity(memento);
                        m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(cue.UniqueId);
                    }
                }
                // Invalidation takes the write lock separately, after the read pass over all the
                // scenes has finished.
                using (m_cueListLock.Write("RemoveAllMementosWhichMatchThisMementosIdentity"))
                {
                    InvalidateRolledUpSnapshots(false);
                }
            }
            /// <summary>
            /// Adds or removes a path in every cue scene's filters, in the global filter and
            /// crossfade defaults, and resets the protect filter for that path. Only the parts that
            /// actually changed mark the project dirty and queue display items.
            /// </summary>
            public void UpdateFiltersAfterPathFormatChange(RegularAndRegularity pathId, bool addPath)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, string.Format(
                "CueManager has received path changes: {0} is being {1}",
                    pathId, addPath ? "added" : "removed"));

                bool needToRaiseAnncChg = false;
                using (this.m_cueListLock.Read("UpdateFiltersAfterPathFormatChange"))
                {
                    foreach (var cue in this.m_cueList)
                    {
                        // |= is used instead of ||, so every cue's scene is still updated after
                        // one of them reports a change. The label passed is the cue number and
                        // name separated by a space.
                        needToRaiseAnncChg |= cue.Scene.UpdateFiltersForPath(pathId, cue.CueNumber?.ToString() + " " + cue.Name, addPath);
                    }
                }

                // When any of these filter objects is null, its result counts as "no change".
                bool addedOrRemovedPathToGlobalFilter = m_globalFilter?.SetFilterToConform(pathId, "GlobalFilter", addPath) ?? false;
                bool addedOrRemovedPathToGlobalCrossFadeFilter = m_crossfadeDefaults?.SetFilterToConform(pathId, "CrossfadeDefaults", addPath) ?? false;
                bool protectedFilterWasReset = m_protectFilter?.ResetFilterForPath(pathId) ?? false;

                List<ItemsToUpdate> itemsToUpdate = new List<ItemsToUpdate>();
                if (needToRaiseAnncChg == true)
                {
                    List<Cue> cueList;
                    using (this.m_cueListLock.Read("FiltersUpdatedAfterPathChange"))
                    {
                        // A copy of the list is taken under the read lock so that the SceneChanged
                        // events are raised without holding it.
                        cueList = new List<Cue>(this.m_cueList);
                    }
                    foreach (var cue in cueList)
                    {
                        cue.Scene.RaiseSceneChanged();
                    }
                    m_cuesParentProjectItem.NeedToSave = true;
                    NeedToSave = true;
                    itemsToUpdate.Add(ItemsToUpdate.SelectedSceneCrossfadeFilter);
                    itemsToUpdate.Add(ItemsToUpdate.SelectedSceneFileter);
                }

                // A reset of the protect filter only marks the manager for saving. It queues no
                // display item.
                if (protectedFilterWasReset == true)
                {
                    NeedToSave = true;
                }

                if (addedOrRemovedPathToGlobalFilter == true)
                {
                    NeedToSave = true;
                    itemsToUpdate.Add(ItemsToUpdate.GlobalFilter);
                }

                if (addedOrRemovedPathToGlobalCrossFadeFilter == true)
                {
                    NeedToSave = true;
                    itemsToUpdate.Add(ItemsToUpdate.GlobalCrossfadeFilter);
                }

                // The list may be empty when nothing changed.
                RequestUpdateDisplays(itemsToUpdate);
            }

            /// <summary>
            /// Counts only the unlocked cues in the group. Locked members do not count toward the
            /// group's size.
            /// </summary>
            private int NumberOfCuesInThisGroup(int groupId)
            {
                using (this.m_cueListLock.Read("NumberOfCuesInThisGroup"))
                {
                    return (from cue
                            in m_cueList
                            where cue.GroupId.GroupId == groupId &&
                            IsCueUnLocked(cue)
                            select cue).Count();
                }
            }

            /// <summary>
            /// Looks up the cue by unique ID and applies the Cue overload. An unknown ID gives
            /// false. GroupEditAll overrides everything with GroupEditAllEnable.
            /// </summary>
            private bool CuesGroupIsActive(int uniqueId)
            {
                if (GroupEditAll)
                {
                    return GroupEditAllEnable;
                }

                using (this.m_cueListLock.Read("CuesGroupIsActive"))
                {
                    var cue = FindCueByUniqueId(uniqueId);

                    if (cue != null)
                    {
                        return CuesGroupIsActive(cue);
                    }
                }

                return false;
            }

            /// <summary>
            /// A cue's group is active only when the cue has a group and more than one unlocked cue
            /// belongs to it. For example, group 3 with two unlocked members returns
            /// EditGroupEnables[3], while a group with a single unlocked member returns false.
            /// </summary>
            private bool CuesGroupIsActive(Cue cue)
            {
                if (GroupEditAll)
                {
                    return GroupEditAllEnable;
                }

                if (cue.GroupId.GroupId != CueGroupId.NoGroupId)
                {
                    if (NumberOfCuesInThisGroup(cue.GroupId.GroupId) > 1)
                    {
                        return EditGroupEnables[cue.GroupId.GroupId];
                    }
                }
                return false;
            }

            /// <summary>
            /// For every cue except the current one, reconnects its scene and then purges default
            /// values from it. With show set, the purge count for each scene is printed to the
            /// console. The current cue is skipped, and ReconnectCurrentCue handles it on its own.
            /// </summary>
            public void PurgeDefaultValues(bool show, bool tryReconnectSlaves)
            {
                using (this.m_cueListLock.Read("PurgeDefaultValues"))
                {
                    foreach (var cue in m_cueList)
                    {
                        if (!ReferenceEquals(cue, CurrentCue))
                        {
                            cue.Scene.AllReconnect(tryReconnectSlaves);
                            var count = cue.Scene.AllPurgeDefaultValues();
                            if (show)
                            {
                                System.Console.WriteLine("Purged {0} defaults from {1}", count, cue.Scene.Name);
                            }
                        }
                    }
                }
            }
            /// <summary>
            /// Reconnects the current cue's scene, always passing true, and then sets the current
            /// memento on it. It does nothing when there is no current cue.
            /// </summary>
            public void ReconnectCurrentCue()
            {
                using (this.m_cueListLock.Read("PurgeDefaultValues"))
                {
                    if (CurrentCue != null)
                    {
                        CurrentCue.Scene.AllReconnect(true);
                        CurrentCue.Scene.AllSetCurrentMemento();
                    }
                }
            }
        }
    }
}
