/*
 * Console commands for inspecting and adjusting the cue manager while debugging: a settings dump,
 * toggles for the bypass and autostore flags, deleting and duplicating cues, listing and showing
 * cues, filters and snapshots, setting per-cue or global filter entries, and timing the roll-up of
 * snapshots. Arguments come from one of two sources: named values in a UserArgumentValues object,
 * or tokens pulled in sequence from the shared Singleton<Interp> command line. For the
 * Interp-based commands the order of the GetInt and GetBoolean calls is the order the user must
 * type the tokens, and EndOfLine checks make trailing tokens optional.
 */
namespace PRIRORA.AudioServer.CueAutomation
{
    using System;
    using System.Collections.Generic;
    using System.Globalization;
    using System.Linq;
    using PRIRORA.CmdInterp;
    using IOActionManagement;
    using Snapshots;
    using NetworkTypes;
    using ProjectLib;
    using ProjectLib.Interfaces;
    using Utils;
    using Utils.Prirora.Console.Processing;

    // This class contains the commands required to assist development and debugging of Cues and the CueManager.
    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Writes one labelled line per setting. The read lock on m_cueListLock is held for the
        /// whole dump, so the list count and the SelectedCueIndex lookup are both read under it.
        /// The column loops are fixed at 3 input and 9 output columns, the same bounds the bypass
        /// commands below accept.
        /// </summary>
        private void SettingsCmd()
        {
            using (m_cueListLock.Read("SettingsCmd"))
            {
                Console.WriteLine("Cue Manager Settings:");
                Console.WriteLine("Cue list length .......... {0}", m_cueList.Count);
                Console.WriteLine("Current cue idx .......... {0}", CurrentCueIndex);
                Console.WriteLine("Current cue has changes .. {0}", CurrentCueHasPendingChanges);
                Console.WriteLine("Last current cue id ...... {0}", m_lastCurrentCueUniqueId);
                Console.WriteLine("Selected cue idx ......... {0}", SelectedCueIndex);
                // This looks up SelectedCueIndex with ElementAtOrDefault, so an empty list or no
                // selection prints a blank group ID.
                Console.WriteLine("Selected cue's group ID .. {0}", m_cueList.ElementAtOrDefault(SelectedCueIndex)?.GroupId);
                Console.WriteLine("Merge type ............... {0}", MergeType);
                Console.WriteLine("Group edit bypass ........ {0}", GroupEditBypass);
                Console.WriteLine("Group edit all ........... {0}", GroupEditAll);
                Console.WriteLine("Group edit all enable .... {0}", GroupEditAllEnable);
                Console.WriteLine("Group edit mode .......... {0}", CurrentGroupEditMode);
                Console.Write("Edit group enables ....... ");
                // Every edit group enable is written on one line as [index:value], for example
                // [0:True][1:False]. The empty WriteLine after the loop ends that line.
                for (int i = 0; i < m_editGroupEnables.Count; i++)
                {
                    Console.Write("[{0}:{1}]", i, m_editGroupEnables[i]);
                }
                Console.WriteLine("");
                Console.WriteLine("Operation mode ........... {0}", OperationMode.ToDescription());
                Console.WriteLine("Recall mode .............. {0}", RecallMode);
                Console.WriteLine("Skip bypass .............. {0}", SkipBypass);
                Console.WriteLine("Store filter set ......... {0}", m_storeFilterSet);
                Console.WriteLine("Best guess store filter .. {0}", BestGuessStore());
                Console.WriteLine("Optimising store filter .. {0}", m_optimisingStoreFilter);
                Console.WriteLine("Recall filter set ........ {0}", m_recallFilterSet);
                Console.WriteLine("Best guess recall filter . {0}", BestGuessRecall());
                Console.WriteLine("Optimising recall filter . {0}", m_optimisingRecallFilter);
                Console.WriteLine("Filters in use ........... {0}", m_filtersInUse);
                Console.WriteLine("Filters in use by ........ {0}", m_filterUser);
                Console.WriteLine("Optimising filters ....... {0}", m_optimising);
                Console.WriteLine("Stop optimising filters .. {0}", m_stopOptimising);
                // m_cueToFire has its own monitor lock. It is taken here while the cue list read
                // lock is already held, so these two locks nest in that order.
                lock (m_cueToFireLock)
                {
                    Console.WriteLine("Cue to fire .............. {0}", m_cueToFire);
                }
                Console.WriteLine("Autostore ................ {0}", AutoStore);
                Console.WriteLine("Bypass TriggerTimes ...... {0}", BypassTriggerTimes);
                // Columns are printed 1-based: i = 0 prints "Col1" with BypassInputActions[0].
                for (int i = 0; i < 3; i++)
                {
                    Console.WriteLine("Bypass InputActionsCol{0} .. {1}", i + 1, BypassInputActions[i]);
                }
                Console.WriteLine("OneShot InputActions Armed {0}", OneShotArmed);
                Console.WriteLine("Display inhibited ........ {0} [Count={1}]", DisplayInhibited(), m_displayInhibitCount);
                Console.WriteLine("Crossfade bypass ......... {0}", CrossfadeBypass);
                Console.WriteLine("Auto ID (renumber) ....... {0}", AutoId);
                for (int i = 0; i < 9; i++)
                {
                    Console.WriteLine("Bypass OutputActionsCol{0} .. {1}", i + 1, BypassOutputActions[i]);
                }
                Console.WriteLine("Transition bypass ........ {0}", TransitionBypass);
            }
        }

        /// <summary>
        /// The column argument is 1-based text. Values 1 to 3 map to array index 0 to 2 through col
        /// - 1, so "2" toggles index 1. Any other number is ignored without a message. The toggle
        /// goes through ToggleBypassInputActions rather than writing the array directly.
        /// </summary>
        private void BypassInputActionsCmd(UserArgumentValues args)
        {
            string column;
            args.GetValueForArgument("column", out column);
            // Convert.ToInt32 returns 0 for a null string, which fails the range check below.
            // Non-numeric text throws FormatException.
            int col = Convert.ToInt32(column);
            if (col > 0 && col <= 3)
            {
                this.ToggleBypassInputActions(col - 1);
                Console.WriteLine("Bypass Input Action column {0} set to {1}", col, BypassInputActions[col - 1]);
            }
        }

        /// <summary>
        /// Flips the flag and echoes the new value. There is no argument, so each call inverts the
        /// current state.
        /// </summary>
        private void BypassTriggerTimesCmd()
        {
            BypassTriggerTimes = !BypassTriggerTimes;
            Console.WriteLine("Bypass Trigger Times set to {0}", BypassTriggerTimes);
        }

        /// <summary>
        /// Same 1-based scheme as the input columns but over 1 to 9. The element of
        /// BypassOutputActions is flipped in place, so "9" toggles index 8.
        /// </summary>
        private void BypassOutputActionsCmd(UserArgumentValues args)
        {
            string column;
            args.GetValueForArgument("column", out column);
            int col = Convert.ToInt32(column);
            if (col > 0 && col <= 9)
            {
                BypassOutputActions[col - 1] = !BypassOutputActions[col - 1];
                Console.WriteLine("Bypass Output Action column {0} set to {1}", col, BypassOutputActions[col - 1]);
            }
        }

        private void AutoStoreCmd()
        {
            AutoStore = !AutoStore;
            Console.WriteLine("Autostore set to {0}", AutoStore);
        }

        /// <summary>
        /// Reads the next integer from the interpreter's current line and hands it to DeleteCue
        /// unchanged.
        /// </summary>
        private void DeleteCmd()
        {
            int cue;
            Singleton<Interp>.Instance.GetInt(out cue);
            DeleteCue(cue);
        }

        /// <summary>
        /// The first integer names the cue to duplicate. An optional second integer becomes
        /// insertAfter. If the line ends after the first, insertAfter stays null and placement is
        /// left to DuplicateCue. The single cue is wrapped in a list because DuplicateCue takes a
        /// list, so "5 2" becomes DuplicateCue([5], 2).
        /// </summary>
        private void DuplicateCmd()
        {
            int cue;
            Singleton<Interp>.Instance.GetInt(out cue);
            int? insertAfter = null;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                int idx;
                Singleton<Interp>.Instance.GetInt(out idx);
                insertAfter = idx;
            }
            DuplicateCue(new List<int> { cue }, insertAfter);
        }

        /// <summary>
        /// Prints a header row, then one fixed-width row per cue in m_cueList. The "verbose"
        /// argument adds a Skip column to both the header and the rows. The Idx column is the list
        /// position that SHOWFILT, SETFILT and the rolled-up snapshot command expect.
        /// </summary>
        private void CuelistCmd(UserArgumentValues args)
        {
            bool wantVerbose = args.ArgumentIsPresent("verbose");

            Console.Write("Idx  ");
            if (wantVerbose)
            {
                Console.Write("Skip ");
            }
            Console.Write("UniqueId   ");
            Console.Write("RtgId ");
            Console.Write("Number     ");
            Console.Write("Name                 ");
            Console.Write("GroupID    ");
            Console.Write("TriggerTime   ");
            Console.Write("TransitionTime ");
            Console.Write("Xfade ");
            Console.WriteLine();
            for (int idx = 0; idx < m_cueList.Count; idx++)
            {
                Cue cue = m_cueList[idx];
                // InvariantCulture keeps digits free of locale formatting. PadRight(4) plus the
                // trailing space gives five characters, matching the width of the "Idx  " header.
                Console.Write(idx.ToString(CultureInfo.InvariantCulture).PadRight(4) + " ");
                if (wantVerbose)
                {
                    Console.Write((cue.Skip ? "S   " : "    ") + " ");
                }
                Console.Write(cue.UniqueId.ToString(CultureInfo.InvariantCulture).PadRight(10) + " ");
                Console.Write(cue.RoutingId.ToString(CultureInfo.InvariantCulture).PadRight(5) + " ");
                Console.Write(string.Format("{0,-10} ", cue.CueNumber));
                Console.Write(string.Format("{0,-20} ", cue.Name));
                Console.Write(string.Format("{0,-10} ", cue.GroupId.GroupId));
                // The first field is "A" only when a trigger time exists and is armed, otherwise a
                // blank. The second field is the trigger data, or the placeholder "--:--:--:--"
                // when the cue has no trigger time, left-aligned in 11 characters.
                Console.Write(string.Format("{0} {1,-11} ", (cue.TriggerTime != null) ? (cue.TriggerTime.Armed ? "A" : " ") : " ", cue.TriggerTime?.Data.ToString() ?? "--:--:--:--"));
                Console.Write(string.Format("{0,-14} ", cue.AutoTransitionTime));
                // The Xfade column is the longest crossfade time, in seconds, reported by the
                // cue's scene crossfade filter.
                Console.Write(string.Format("{0} ", cue.Scene.CrossfadeFilter.GetMaxCrossfadeTimeSeconds()));
                Console.WriteLine();
            }
        }

        /// <summary>
        /// Shows cues with their mementos. OutCmd is the same call with mementos left out.
        /// </summary>
        private void ShowCueCmd()
        {
            ShowCues(true);
        }

        private void OutCmd()
        {
            ShowCues(false);
        }

        /// <summary>
        /// The index token is optional. It starts at -1 and stays there when the line has ended,
        /// and -1 selects every cue, each followed by a blank line. Any other value shows only the
        /// cue at that list position.
        /// </summary>
        private void ShowCues(bool showMementos)
        {
            int idx = -1;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                Singleton<Interp>.Instance.GetInt(out idx);
            }
            Console.WriteLine("");
            if (idx != -1)
            {
                m_cueList.ElementAt(idx).Show(showMementos);
                Console.WriteLine("");
            }
            else
            {
                foreach (Cue cue in m_cueList)
                {
                    cue.Show(showMementos);
                    Console.WriteLine("");
                }
            }
        }

        /// <summary>
        /// ElementAtOrDefault returns null for an out-of-range index, including a negative one, so
        /// a bad index prints a message instead of throwing. A cue whose RolledUpSnapshot is null
        /// gets its own message. Otherwise the snapshot's mementos print with a two-space indent.
        /// </summary>
        private void ShowRolledCmd(UserArgumentValues args)
        {
            int idx;
            args.GetInt32ValueForArgument("idx", out idx);
            Console.WriteLine("Rolled up Snapshot for Cue at index {0}:", idx);
            Cue cue = m_cueList.ElementAtOrDefault(idx);
            if (cue == null)
            {
                Console.WriteLine("  No Cue found at index {0}.", idx);
                return;
            }
            if (cue.RolledUpSnapshot == null)
            {
                Console.WriteLine("  No rolled up Snapshot found for Cue at index {0}.", idx);
                return;
            }
            cue.RolledUpSnapshot.ShowMementos("  ");
        }

        /// <summary>
        /// Prints the pending changes snapshot with a four-space indent. A null snapshot is
        /// reported as no changes.
        /// </summary>
        private void ShowChanges()
        {
            var snapshot = GetPendingChangesSnapshot();
            if (snapshot == null)
            {
                Console.WriteLine("No changes.");
                return;
            }
            Console.WriteLine("Changes snapshot contains:");
            snapshot.ShowMementos("    ");
            Console.WriteLine();
        }

        /// <summary>
        /// Flips m_previewDiagnosticsEnabled without printing anything, so the new state is only
        /// visible through its effects.
        /// </summary>
        private void TogglePreviewDiagsCmd() => m_previewDiagnosticsEnabled = !m_previewDiagnosticsEnabled;


        /// <summary>
        /// Same pattern as ShowChanges, applied to the preview changes snapshot.
        /// </summary>
        private void ShowPreviewChanges()
        {
            var snapshot = GetPreviewChangesSnapshot();
            if (snapshot == null)
            {
                Console.WriteLine("No preview changes.");
                return;
            }
            Console.WriteLine("Preview changes snapshot contains:");
            snapshot.ShowMementos("    ");
            Console.WriteLine();
        }

        /// <summary>
        /// Same pattern again, for the whole preview project snapshot.
        /// </summary>
        private void ShowPreviewSnap()
        {
            var snapshot = GetPreviewProjectSnapshot();
            if (snapshot == null)
            {
                Console.WriteLine("No Preview snapshot.");
                return;
            }
            Console.WriteLine("Preview snapshot contains:");
            snapshot.ShowMementos("    ");
            Console.WriteLine();
        }

        /// <summary>
        /// The tokens are an optional cue index, then an optional regularity number, which can only
        /// be given after an index. With no index, every cue's filter is shown at Regularity_Data.
        /// With an index and no regularity, reg stays 0. Then the header carries no regularity, but
        /// (AssignerRegularity)0 is still passed to Show.
        /// </summary>
        private void ShowFiltCmd()
        {
            int idx = -1;
            if (!Singleton<Interp>.Instance.EndOfLine())
            {
                Singleton<Interp>.Instance.GetInt(out idx);
            }
            if (idx != -1)
            {
                Cue cue = m_cueList.ElementAtOrDefault(idx);
                if (cue == null)
                {
                    Console.WriteLine("No such cue. Use idx show in the first column of the CUELIST cmd.");
                    return;
                }
                int reg = 0;
                if (!Singleton<Interp>.Instance.EndOfLine())
                {
                    Singleton<Interp>.Instance.GetInt(out reg);
                }
                Console.Write("Filter for Cue number {0}", idx);
                if (reg == 0)
                {
                    Console.WriteLine("");
                }
                else
                {
                    // Casting an int to the enum prints the member name when the value is defined
                    // and the bare number when it is not.
                    Console.WriteLine(" regularity {0}", (AssignerRegularity)reg);
                }
                cue.Scene.Filter.Show((AssignerRegularity)reg);
            }
            else
            {
                Console.WriteLine("Showing all Cue filters:\n");
                int i = 0;
                foreach (Cue cue in m_cueList)
                {
                    Console.WriteLine("Filter for Cue number {0}", i++);
                    cue.Scene.Filter.Show(AssignerRegularity.Regularity_Data);
                }
            }
        }

        /// <summary>
        /// The regularity argument is optional. When GetEnumValueForArgument reports it absent, the
        /// global filter is shown at Regularity_Data.
        /// </summary>
        private void GlobShowCmd(UserArgumentValues args)
        {
            AssignerRegularity assignerRegularity;
            if (args.GetEnumValueForArgument("regularity", out assignerRegularity))
            {
                m_globalFilter.Show(assignerRegularity);
            }
            else
            {
                m_globalFilter.Show(AssignerRegularity.Regularity_Data);
            }
        }

        /// <summary>
        /// Only the section argument selects between the two ShowProtectFilter overloads. The
        /// results of reading regularity and regular are not checked, so those are passed as
        /// whatever the out parameters hold.
        /// </summary>
        private void ProtShowCmd(UserArgumentValues args)
        {
            AssignerRegularity assignerRegularity;
            args.GetEnumValueForArgument("regularity", out assignerRegularity);
            int regular;
            args.GetInt32ValueForArgument("regular", out regular);
            AutoSection section;
            if (args.GetEnumValueForArgument("section", out section))
            {
                m_protectFilter.ShowProtectFilter(assignerRegularity, regular, section);
            }
            else
            {
                m_protectFilter.ShowProtectFilter(assignerRegularity, regular);
            }
        }

        /// <summary>
        /// Tokens are read in the order cue index, regularity, section, regular, store flag, recall
        /// flag. For example "3 1 2 7" followed by two booleans targets cue 3, regularity 1,
        /// section 2, regular 7. The cue is checked before the rest are read, so a bad index
        /// returns with the remaining tokens unread.
        /// </summary>
        private void SetFiltCmd()
        {
            int idx;
            Singleton<Interp>.Instance.GetInt(out idx);
            Cue cue = m_cueList.ElementAtOrDefault(idx);
            if (cue == null)
            {
                Console.WriteLine("No such cue. Use idx show in the first column of the CUELIST cmd.");
                return;
            }
            int reg;
            Singleton<Interp>.Instance.GetInt(out reg);
            int section;
            Singleton<Interp>.Instance.GetInt(out section);
            int regular;
            Singleton<Interp>.Instance.GetInt(out regular);
            bool storeEnable = Singleton<Interp>.Instance.GetBoolean();
            bool recallEnable = Singleton<Interp>.Instance.GetBoolean();
            // The regular number is passed first here even though it was typed last. Store and
            // recall are set by two separate calls on the same regular, regularity and section.
            cue.Scene.Filter.SetRegularRegularitySectionStore(regular, (AssignerRegularity)reg, (AutoSection)section, storeEnable);
            cue.Scene.Filter.SetRegularRegularitySectionRecall(regular, (AssignerRegularity)reg, (AutoSection)section, recallEnable);
        }

        /// <summary>
        /// Named-argument form of SETFILT aimed at m_globalFilter, with the same store-then-recall
        /// pair of calls. None of the Get results are checked, so an absent argument contributes
        /// its out value as is.
        /// </summary>
        private void GlobSetCmd(UserArgumentValues args)
        {
            AssignerRegularity assignerRegularity;
            args.GetEnumValueForArgument("regularity", out assignerRegularity);
            AutoSection section;
            args.GetEnumValueForArgument("section", out section);
            int regular;
            args.GetInt32ValueForArgument("regular", out regular);
            bool storeEnable;
            args.GetBoolValueForArgument("store", out storeEnable);
            bool recallEnable;
            args.GetBoolValueForArgument("recall", out recallEnable);
            m_globalFilter.SetRegularRegularitySectionStore(regular, assignerRegularity, section, storeEnable);
            m_globalFilter.SetRegularRegularitySectionRecall(regular, assignerRegularity, section, recallEnable);
        }

        /// <summary>
        /// Environment.TickCount counts milliseconds, so the "ticks" figure printed is the elapsed
        /// milliseconds taken by CreateRolledUpSnapshots.
        /// </summary>
        private void RollCmd()
        {
            Console.WriteLine("Rolling up...");
            long ticks = Environment.TickCount;
            CreateRolledUpSnapshots();
            Console.WriteLine("Took {0} ticks.", Environment.TickCount - ticks);
        }
    }
}
