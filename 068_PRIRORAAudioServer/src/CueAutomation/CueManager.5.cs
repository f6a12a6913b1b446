/*
 * Registers the Cue Manager's terminal diagnostics and implements the handlers they call.
 * AddDiagnostics builds a "Cueman" command level, with a nested crossfade level and, when enabled
 * in options, preview commands, then hangs it under the interpreter's "AUTO" level. Each handler
 * reads its named arguments from UserArgumentValues and hands the real work to other CueManager
 * members, such as RequestFireCue, ExecuteInputActionCmd, ExecuteOutputActionCmd or
 * UpdateAllDisplays. Commands that take an index treat it as the zero-based position in the cue
 * list, while the action commands act on SelectedCueId. Toggle commands flip a property or field
 * and echo the new value.
 */
using System;
using System.Linq;
using PRIRORA.AudioServer.Options;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.Processing;

namespace PRIRORA.AudioServer.CueAutomation
{
    public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
    {
        #region Commands

        /// <summary>
        /// Builds the command tree once. Each Cmd pairs a name, help text and handler with its
        /// declared arguments, which the handler later reads back by the same argument name.
        /// </summary>
        private void AddDiagnostics()
        {
            // Mixed case in command names such as "Cueman" or "SHowdetail" is kept as written,
            // since it is the text the interpreter is given for each command.
            m_cuemanLevel = new CmdLevel("Cueman", "Cue Manager Diagnostics");
            // add cmd
            var xfc = new CmdLevel("CRossfade", "Crossfade filter commands");
            m_cuemanLevel.AddCmd(xfc);
            // The 'v'/"verbose" switch is declared here so the interpreter accepts it for Cuelist.
            m_cuemanLevel.AddCmd(new Cmd("Cuelist", "Show the cue list", CuelistCmd, new SwitchArgument('v', "verbose", "Verbose mode with extra information.")));
            m_cuemanLevel.AddCmd(new Cmd("SHowdetail", "<idx> Show the cue(s) in detail", ShowCueCmd));
            m_cuemanLevel.AddCmd(new Cmd("SHowRolled", "<idx> Show the rolled snapshot for the given Cue", ShowRolledCmd, new MandatoryArgument("idx", "Zero-based index of the Cue to show the rolled Snapshot for.")));
            m_cuemanLevel.AddCmd(new Cmd("Fire", "<idx> Fire the Cue with the given zero-based index", FireCmd, new MandatoryArgument("idx", "Zero-based index of the Cue to show the rolled Snapshot for.")));
            m_cuemanLevel.AddCmd(new Cmd("CHanges", "Show the changes snapshot", ShowChanges));
            m_cuemanLevel.AddCmd(new Cmd("FIlt", "<idx> [regularity] Show the scene filter for the given scene", ShowFiltCmd));
            m_cuemanLevel.AddCmd(new Cmd("SEtfilt", "<idx> <regularity> <autosection> <regular> <store> <recall> Set scene filter for given scene", SetFiltCmd));
            m_cuemanLevel.AddCmd(new Cmd("Roll", "Create the rolled-up snapshots", RollCmd));
            m_cuemanLevel.AddCmd(new Cmd("Duplicate", "<unique id> [insert at id]", DuplicateCmd));
            m_cuemanLevel.AddCmd(new Cmd("DElete", "<unique id>", DeleteCmd));
            m_cuemanLevel.AddCmd(new Cmd("AUtostore", "Toggle Autostore", AutoStoreCmd));
            m_cuemanLevel.AddCmd(new Cmd("BypassTrigTime", "Toggle Bypass TriggerTime", BypassTriggerTimesCmd));
            m_cuemanLevel.AddCmd(new Cmd("BypassInputActionsCol", "Toggle Bypass InputActions column",
                BypassInputActionsCmd, new MandatoryArgument("column", "Input Action column (1-{0})", 3)));
            m_cuemanLevel.AddCmd(new Cmd("Settings", "Show the current settings", SettingsCmd));
            m_cuemanLevel.AddCmd(new Cmd("Add", "Add a new cue to the list", AddCueCmd));
            m_cuemanLevel.AddCmd(new Cmd("AUTOId", "Toggle auto ID", AutoIdCmd));
            m_cuemanLevel.AddCmd(new Cmd("TRansition", "<idx> <time> Set the transition time for a Cue", TransitionCmd,
                new MandatoryArgument("idx", "Index of Cue whose transition time you wish to set."), new MandatoryArgument("time", "Transition time in the format HH:MM:SS:FF")));
            m_cuemanLevel.AddCmd(new Cmd("BypassOutputActionsCol", "Toggle Bypass OutputActions column",
                BypassOutputActionsCmd, new MandatoryArgument("column", "Output Action column (1-{0})", 9)));
            m_cuemanLevel.AddCmd(new Cmd("TRBypass", "Toggle transition bypass", TrasitionBypassCmd));
            m_cuemanLevel.AddCmd(new Cmd("triGGerTime", "<idx> <time HH:MM:SS:FF",
                TriggerCmd, new MandatoryArgument("idx", "Cue index"), new MandatoryArgument("time", "Trigger time in format HH:MM:SS:FF")));
            m_cuemanLevel.AddCmd(new Cmd("MIDIaction", "Add a 'Note On' MIDI input action to selected Cue", 
                MidiInputActionCommand, 
                new MandatoryArgument("idx", "Input action index, 1-3"), 
                new MandatoryArgument("channel", "Midi channel 0-15"), 
                new MandatoryArgument("note", "Midi note 0-127"), 
                new MandatoryArgument("velocity", "Note velocity 0-127")));
            m_cuemanLevel.AddCmd(new Cmd("MIDIOutaction", "Add a 'Note On' MIDI output action to the selected Cue", 
                MidiOutputActionCommand, 
                new MandatoryArgument("idx", "Output action index, 1-8"), 
                new MandatoryArgument("channel", "Midi channel 0-15"), 
                new MandatoryArgument("note", "Midi note 0-127"), 
                new MandatoryArgument("velocity", "Note velocity 0-127")));
            m_cuemanLevel.AddCmd(new Cmd("GPIaction", "Add a GPI input action to the selected Cue", 
                GpiInputActionCommand, 
                new MandatoryArgument("idx", "Input action index, 1-3"), 
                new MandatoryArgument("gpinum", "GPI number 0-11")));
            m_cuemanLevel.AddCmd(new Cmd("GPOaction", "Add a GPO output action to the selected Cue", 
                GpoOutputActionCommand, 
                new MandatoryArgument("idx", "Output action index 1-9"), 
                new MandatoryArgument("gponum", "GPO number 0-11")));
            
            // The next three commands only trigger filter and change-check work elsewhere in
            // CueManager; their handlers add no logic of their own.
            m_cuemanLevel.AddCmd(new Cmd("CHReapply", "Check and reapply filter to best guess of what will be needed", CheckReapplyCmd));
            m_cuemanLevel.AddCmd(new Cmd("INvalidate", "Invalidate store and recall filters to force the optimiser to reapply them", InvalidateFiltersCmd));
            m_cuemanLevel.AddCmd(new Cmd("CHECK", "Trigger the check for changes thread", CheckCmd));
            m_cuemanLevel.AddCmd(new Cmd("Update", "Update all displays", UpdateCmd));
            m_cuemanLevel.AddCmd(new Cmd("UpdateSettings", "Show settings associated with display updates", UpdateSettingsCmd));
            m_cuemanLevel.AddCmd(new Cmd("OUT", "Show all output actions", OutCmd));
            m_cuemanLevel.AddCmd(new Cmd("PERScenecopy", "Copy Scene 1 filter to all Scenes", PerSceneCopyCmd));
            m_cuemanLevel.AddCmd(new Cmd("GLOBSHowfilt", "Show the global filter", GlobShowCmd, new OptionalArgument("regularity", "Regularity to show in detail")));
            m_cuemanLevel.AddCmd(new Cmd("GLOBSEtfilt", "Set the global filter", GlobSetCmd, 
                new MandatoryArgument("regularity", "Regularity of item to set"), 
                new MandatoryArgument("section", "AutoSection of item to set"),
                new MandatoryArgument("regular", "Regular of item to set"), 
                new MandatoryArgument("store", "Store t/f"),
                new MandatoryArgument("recall", "Recall t/f")));
            m_cuemanLevel.AddCmd(new Cmd("PURGEDEfaults", "Purge mementos which represent the default value from all Scenes", PurgeDefaultsCmd));
            m_cuemanLevel.AddCmd(new Cmd("PURGEDUplicates", "Purge duplicate mementos from all Scenes", PurgeDuplicatesCmd));
            m_cuemanLevel.AddCmd(new Cmd("STats", "Enable/disable showing of Cue fire stats", StatsCmd));
            m_cuemanLevel.AddCmd(new Cmd("REorder", "Sort the cue list by cue number", ReorderListCmd));
            m_cuemanLevel.AddCmd(new Cmd("PROTSHowfilt", "Show the protect filter", ProtShowCmd,
                new MandatoryArgument("regularity", "Regularity to show in detail"),
                new MandatoryArgument("regular", "Regular to show in detail"),
                new OptionalArgument("section", "AutoSection of item to show")));

            // crossfade
            xfc.AddCmd(new Cmd("DEFaults", "Show crossfade filter defaults.", DefaultCmd, new OptionalArgument("regularity", "Regularity")));
            xfc.AddCmd(new Cmd("CROss", "<idx> [regularity] Show a cue's crossfade filter.", CrossCmd, new MandatoryArgument("idx", "Cue index"), new OptionalArgument("regularity", "Regularity")));
            xfc.AddCmd(new Cmd("CROSSET", "Set crossfade defaults.", CrossSetCmd, new MandatoryArgument("regularity", "Regularity (PerChan, PerAux, PerWhatever)"),
                new MandatoryArgument("section", "AutoSection"),
                new MandatoryArgument("item", "Item to set: \"S\" = Start time, \"D\" = Duration, \"@\" = Switch @."),
                new MandatoryArgument("value", "A real value to set the time to in seconds."),
                new OptionalArgument("regular", "Regular to apply settings to, or 0 to set all regulars."),
                new OptionalArgument("idx", "Index of the cue whose Scene's Crossfade Filter you wish to set, or nothing to change the defaults.")));
            xfc.AddCmd(new Cmd("CRBypass", "Toggle crossfade bypass", CrBypassCmd));

            // preview Diags
            if (Options.Options.CueAutomationSupportsPreview)
            {
                m_cuemanLevel.AddCmd(new Cmd("PreviewDiagsToggle", "Toggle the preview diagnostics", TogglePreviewDiagsCmd));
                m_cuemanLevel.AddCmd(new Cmd("PreviewCHanges", "Show the preview changes snapshot", ShowPreviewChanges));
                m_cuemanLevel.AddCmd(new Cmd("PreviewSNapshot", "Show the preview snapshot", ShowPreviewSnap));
            }

            // The interpreter is a shared singleton, and "AUTO" is looked up or added, so the
            // Cueman level ends up beneath that root level.
            var cmdInterp = Singleton<Interp>.Instance;
            var rootLevel = cmdInterp.FindOrAddLevel("AUTO", "Automation diagnostics");
            rootLevel.AddCmd(m_cuemanLevel);
        }

        /// <summary>
        /// Resolves the index to a cue under the read lock, then fires by UniqueId once the lock
        /// has been released.
        /// </summary>
        private void FireCmd(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out int idx);
            Cue cue = null;
            using (m_cueListLock.Read("FireCmd"))
            {
                // Indices outside 0 to Count-1, including negative ones, leave cue null and lead
                // to the error message. With 3 cues, idx 3 fails and idx 2 fires the last cue.
                if (idx >= 0 && idx < m_cueList.Count)
                {
                    cue = m_cueList.ElementAt(idx);
                }
            }

            if (cue != null)
            {
                // Firing goes through the same request path as other fire sources, and the text
                // labels where the request came from.
                RequestFireCue(cue.UniqueId, "Fire from terminal command");
            }
            else
            {
                Console.WriteLine("No such cue. Use idx shown in the first column of the CUELIST cmd.");
            }
        }

        private void StatsCmd()
        {
            // Only flips the flag. Whatever reads m_showFireStats decides what is shown when a cue
            // fires.
            m_showFireStats = !m_showFireStats;
            Console.WriteLine("Show fire stats set to {0}", m_showFireStats);
            
        }

        private void PurgeDefaultsCmd()
        {
            PurgeDefaultValues();
        }

        private void PurgeDuplicatesCmd()
        {
            // Holds the read lock across the whole loop, so the set of cues being visited stays
            // the same while each Scene purges.
            using (m_cueListLock.Read())
            {
                foreach (var cue in m_cueList)
                {
                    // AllPurgeDuplicates returns the count that is printed. The call runs while
                    // the format arguments are built, so the purge happens even though it sits
                    // inside a WriteLine.
                    Console.WriteLine("Purged {0} duplicates from \"{1}\"", cue.Scene.AllPurgeDuplicates(false), cue.Scene.Name);
                }
            }
        }

        /// <summary>Copies the filter from Scene 1 (index 0) to all other Scenes, including fast updates.
        /// Useful for testing the Optimiser + Coroutine Combination's performance and correctness.</summary>
        private void PerSceneCopyCmd()
        {
            using (m_cueListLock.Read())
            {
                // The empty-list check must come first, because m_cueList[0] would otherwise be
                // indexed on an empty list.
                if (m_cueList.Count == 0)
                {
                    Console.WriteLine("No cues in the list.");
                    return;
                }

                // The first cue's filter settings are captured once as event args, and then every
                // cue, including the first, is configured from that same object.
                SceneFilterValueEventArgs a = m_cueList[0].Scene.Filter.GetSceneFilterValueEventArgs(true);

                foreach (var cue in m_cueList)
                {
                    cue.Scene.Filter.ConfigureFromSceneFilterValueEventArgs(a);
                }
            }
        }

        #region Display updates

        /// <summary>Updates all displays, regardless of whether any change is pending or not,</summary>
        private void UpdateCmd()
        {
            UpdateAllDisplays();
        }

        private void UpdateSettingsCmd()
        {
            Console.WriteLine("Update settings...");
            Console.WriteLine($"  m_updateDisplays {m_updateDisplays}");
            // ToAllString renders the pending update set as one string for the console.
            Console.WriteLine("  m_itemsToUpdate " + m_itemsToUpdate.ToAllString());
            // The last figure is the hold-off deadline minus the current tick count. A deadline of
            // 10500 at tick 10000 prints 500, and a deadline already passed prints a negative
            // number.
            Console.WriteLine($"  m_displayHoldOffUntil {m_displayHoldOffUntil} (ticks now {Environment.TickCount}) In {m_displayHoldOffUntil - Environment.TickCount} ticks time");
            Console.WriteLine($"  DisplayInhibited {DisplayInhibited()} (m_displayInhibitCount {m_displayInhibitCount})");
            Console.WriteLine($"  m_projectLoadingOrClearing {m_projectLoadingOrClearing}");
        }
        #endregion

        private void CheckCmd()
        {
            TriggerCheckForPendingChanges();
        }

        private void CheckReapplyCmd()
        {
            SetFiltersToBestGuess();
        }

        private void InvalidateFiltersCmd()
        {
            InvalidateFilters();
        }

        private void TrasitionBypassCmd()
        {
            // The property setter runs, so any side effects it has happen on each toggle, and the
            // echoed value is read back through the getter.
            TransitionBypass = !TransitionBypass;
            Console.WriteLine("Transition bypass is now {0}", TransitionBypass);
        }

        private void AutoIdCmd()
        {
            AutoId = !AutoId;
            Console.WriteLine("AutoID is now {0}", AutoId);
        }

        private void ReorderListCmd()
        {
            ReorderAll();
        }

        private void CrossCmd(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out var idx);
            // When the regularity argument is absent, the enum value 0 is passed to Show.
            AssignerRegularity ard = 0;
            if (args.ArgumentIsPresent("regularity"))
                args.GetEnumValueForArgument("regularity", ref ard);
            // The result of FindCueByIndex is null-checked, and null leads to the same message
            // FireCmd prints.
            Cue cue = FindCueByIndex(idx);
            if (cue != null)
                cue.Scene.CrossfadeFilter.Show(ard);
            else
                Console.WriteLine("No such cue. Use idx shown in the first column of the CUELIST cmd.");
        }

        private void CrBypassCmd()
        {
            CrossfadeBypass = !CrossfadeBypass;
            Console.WriteLine("Crossfade bypass set to {0}", CrossfadeBypass);
        }

        /// <summary>
        /// Sets one timing item of a crossfade filter, either the shared defaults or, when idx is
        /// given, that cue's scene filter, and then refreshes all displays.
        /// </summary>
        private void CrossSetCmd(UserArgumentValues args)
        {
            AssignerRegularity arg = default;
            args.GetEnumValueForArgument("regularity", ref arg);
            AutoSection sec = default;
            args.GetEnumValueForArgument("section", ref sec);
            args.GetValueForArgument("item", out string item);
            args.GetDoubleValueForArgument("value", out double val);
            // A null regular is passed through when the argument is absent or given as 0. The help
            // text describes this as applying the setting to all regulars.
            int? reg = null;
            if (args.ArgumentIsPresent("regular"))
            {
                args.GetInt32ValueForArgument("regular", out var regularInt);
                if (regularInt != 0) reg = regularInt;
            }
            // Starts from the shared defaults object and switches to a cue's own filter only if
            // idx is present.
            var cf = m_crossfadeDefaults;
            if (args.ArgumentIsPresent("idx"))
            {
                args.GetInt32ValueForArgument("idx", out var idx);
                cf = m_cueList[idx].Scene.CrossfadeFilter;
            }

            // Item matching is exact and case-sensitive: "S" sets start time, "D" sets duration
            // and "@" sets switch-at, all in seconds. For example, item "D" with value 2.5 and
            // regular 4 calls SetDurationSeconds(arg, 4, sec, 2.5) on the chosen filter.
            switch (item)
            {
                case "S":
                    cf.SetStartTimeSeconds(arg, reg, sec, val);
                    break;
                case "D":
                    cf.SetDurationSeconds(arg, reg, sec, val);
                    break;
                case "@":
                    cf.SetSwitchAtSeconds(arg, reg, sec, val);
                    break;
                default:
                    Console.WriteLine("Unrecognised item to set - check the help for this command");
                    break;
            }

            // Runs even when the item was unrecognised and nothing was changed.
            UpdateAllDisplays();
        }

        /// <summary>
        /// Shows the shared crossfade defaults; an absent regularity passes enum value 0, as in
        /// CrossCmd.
        /// </summary>
        void DefaultCmd(UserArgumentValues args)
        {
            Console.WriteLine("Crossfade filter default settings:");
            AssignerRegularity ard = 0;
            if (args.ArgumentIsPresent("regularity"))
                args.GetEnumValueForArgument("regularity", ref ard);
            m_crossfadeDefaults.Show(ard);
        }

        #endregion

        private void AddCueCmd()
        {
            CreateNewCueAndInsert();
        }

        /// <summary>
        /// Adds a timecode trigger to the cue at the given index by sending it through the common
        /// input-action path, as if it had come from any other source.
        /// </summary>
        private void TriggerCmd(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out int idx);

            int selCueId;
            // Unlike the GPI and MIDI commands, this one targets a cue by list index rather than
            // SelectedCueId, and the lookup failure returns before the time string is read.
            Cue cue = FindCueByIndex(idx);
            if (cue != null)
            {
                selCueId = cue.UniqueId;
            }
            else
            {
                Console.WriteLine("Cue at index {0} not found.", idx);
                return;
            }

            args.GetValueForArgument("time", out string t);

            // The text is turned into a Timecode using the current frame rate, so the same
            // "HH:MM:SS:FF" string gives different frame positions at different rates.
            var iae = new TimecodeInputActionEventArgs(new Timecode(m_currentFrameRate, t));
            // Input action slot 0 is always used for the trigger time, while the GPI and MIDI
            // commands pass the user's idx as the slot.
            var iace = new InputActionCmdEventArgs(selCueId, 0, new InputActionCmdDataSet(iae));
            ExecuteInputActionCmd(iace);
        }

        /// <summary>Handles the GpiInputActionCommand (GPIaction).</summary>
        private void GpiInputActionCommand(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out int idx);
            args.GetInt32ValueForArgument("gpinum", out int gpi);
            // The collection holds exactly one GPI, with state Low, which becomes the input
            // action's match condition.
            var gc = new GpiCollection();
            gc.AddGpi(new Gpi(gpi, Gpi.State.Low));

            var iae = new GpioInputActionEventArgs(gc);
            // Applies to the currently selected cue. The idx is passed on unchanged and not
            // checked here against the 1-3 range given in the help.
            var iace = new InputActionCmdEventArgs(SelectedCueId, idx, new InputActionCmdDataSet(iae));
            ExecuteInputActionCmd(iace);
        }

        private void GpoOutputActionCommand(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out int idx);
            args.GetInt32ValueForArgument("gponum", out int gpo);

            // Mirrors the GPI command for outputs: one GPO at state Low, placed in the selected
            // cue's output slot idx.
            var gc = new GpoCollection();
            gc.AddGpo(new Gpo(gpo, Gpo.State.Low));

            var oae = new GpioOutputActionEventArgs(gc);
            var oace = new OutputActionCmdEventArgs(SelectedCueId, idx, new OutputActionCmdDataSet(oae));
            ExecuteOutputActionCmd(oace);
        }

        private void MidiInputActionCommand(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out int idx);
            args.GetInt32ValueForArgument("channel", out int midiChannel);
            args.GetInt32ValueForArgument("note", out int note);
            args.GetInt32ValueForArgument("velocity", out int velocity);

            // Note and velocity are cast to byte, so values above 255 wrap rather than fail; 300
            // becomes 44. The channel is passed on as an int.
            var ma = MidiMessage.BuildNoteOn(midiChannel, (byte)note, (byte)velocity);

            var iae = new MidiInputActionEventArgs(ma);
            // The built Note On message goes into the selected cue's input slot idx through the
            // same path as other input-action edits.
            var iace = new InputActionCmdEventArgs(SelectedCueId, idx, new InputActionCmdDataSet(iae));
            ExecuteInputActionCmd(iace);
        }

        private void MidiOutputActionCommand(UserArgumentValues args)
        {
            args.GetInt32ValueForArgument("idx", out int idx);
            args.GetInt32ValueForArgument("channel", out int midiChannel);
            args.GetInt32ValueForArgument("note", out int note);
            args.GetInt32ValueForArgument("velocity", out int velocity);

            var ma = MidiMessage.BuildNoteOn(midiChannel, (byte)note, (byte)velocity);

            var oae = new MidiOutputActionEventArgs(ma);
            // Same message construction as the MIDI input command, but wrapped as an output action
            // and sent through the output-action path.
            var oace = new OutputActionCmdEventArgs(SelectedCueId, idx, new OutputActionCmdDataSet(oae));
            ExecuteOutputActionCmd(oace);
        }

        /// <summary>Handles the TransitionCmd</summary>
        private void TransitionCmd(UserArgumentValues pArgs)
        {
            pArgs.GetInt32ValueForArgument("idx", out int idx);

            // The time string is converted to a Timecode before the cue lookup, so it is converted
            // even when the index later proves invalid.
            pArgs.GetValueForArgument("time", out string t);
            var tc = new Timecode(m_currentFrameRate, t);

            Cue cue = FindCueByIndex(idx);
            if (cue != null)
            {
                // The transition time is set by UniqueId. The index serves only to find the cue,
                // which matches the other setters that key on UniqueId.
                SetAutoTransitionTime(cue.UniqueId, tc);
            }
            else
            {
                Console.WriteLine("Cue at index {0} not found.", idx);
            }
        }
    }
}
