/*
 * This part of CueManager does maintenance passes over the whole cue list and registers the
 * terminal diagnostic commands. Methods that walk the cue list (nextPropStore) hold a read lock
 * from childFilter, and the reordering call OrderSymbol runs under a write lock instead.
 * UpdatePackage builds a "Cueman" command level with a "CRossfade" sub-level and hangs it under
 * the "AUTO" level of Interp. Each command is bound to a private handler below. Handlers that take
 * a cue index turn that zero-based index into a Cue, then call into the cue's EditSymbol or a
 * manager-level method. Several handlers only flip a flag and print its new value.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.Severity;
using PRIRORA.ProjectLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.GpioLib;
using System.Linq;
using PRIRORA.EventManagement;
using PRIRORA.AudioServer.Common;
using PRIRORA.StatusBarLib;
using PRIRORA.TempestAppInit;
using System.ComponentModel.Composition;

using CrossfadeFilter = PRIRORA.AudioServer.Snapshots.CrossfadeFilter;
using Sect = PRIRORA.NetworkTypes.AutoSection;
using RegY = PRIRORA.NetworkTypes.AssignerRegularity;




namespace PRIRORA.AudioServer.CueAutomation
{
	public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
	{
		/// <summary>
		/// Removes matching mementos from every cue's EditSymbol and calls
		/// childData.BatchBuildRegistry with each cue's UniqueId, all under a read lock. It then
		/// calls OrderSymbol(false, null) under a write lock. The call is refused while any of the
		/// three states named in the error trace (loading, clearing, firing) is set.
		/// </summary>
		public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento memento)
		{
			// Because || short-circuits, ClearDialog() is only evaluated here when nextVariable
			// and parentUri are both false.
			if (nextVariable || parentUri || ClearDialog())
			{
				// The error is traced only when InsertDockingPane on the MenuItemType singleton is
				// false, but the early return below happens in either case.
				if (!Singleton<global::AudioServer.MenuItemType>.Instance.InsertDockingPane)
				{
					((TraceSource)managerList).TraceEvent(TraceEventType.Error, 0, "Invalid call to RemoveAllMementosWhichMatchThisMementosIdentity loading:{0} clearing:{1} firing:{2}", nextVariable, parentUri, ClearDialog());
				}

				// The stack trace is written only when the switch passes Verbose, so the caller of
				// a refused call can be found without flooding normal logs.
				if (((TraceSource)managerList).Switch.ShouldTrace(TraceEventType.Verbose))
				{
					((TraceSource)managerList).TraceEvent(TraceEventType.Verbose, 0, "{0}", Environment.StackTrace);
				}
				return;
			}

			using (childFilter.Read("RemoveAllMementosWhichMatchThisMementosIdentity"))
			{
				foreach (Cue c in nextPropStore)
				{
					c.EditSymbol.RemoveAllMementosWhichMatchThisMementosIdentity(memento);
					childData.BatchBuildRegistry(c.UniqueId);
				}
			}

			// The read lock from the loop above is disposed before this write lock is requested,
			// because the two are taken in separate using blocks.
			using (childFilter.Write("RemoveAllMementosWhichMatchThisMementosIdentity"))
			{
				OrderSymbol(false, null);
			}
		}

		/// <summary>
		/// Asks every cue's scene filter to add or remove the given path. When at least one filter
		/// reports a change, it raises SceneChanged on every cue, marks the project as needing a
		/// save and requests refreshes of the selected scene's crossfade filter and scene filter.
		/// </summary>
		public void UpdateFiltersAfterPathFormatChange(RegularAndRegularity pathId, bool addPath)
		{
			((TraceSource)managerList).TraceEvent(TraceEventType.Information, 0, string.Format("CueManager has received path changes: {0} is being {1}", pathId, addPath ? "added" : "removed"));

			bool filtersChanged = false;
			using (childFilter.Read("UpdateFiltersAfterPathFormatChange"))
			{
				foreach (Cue c in nextPropStore)
				{
					// The single | evaluates UpdateFiltersForPath on every cue even after an
					// earlier cue returned true, which || would skip. The label joins number and
					// name, e.g. "12 Intro", or " Intro" when CueNumber is null.
					filtersChanged = c.EditSymbol.UpdateFiltersForPath(pathId, c.CueNumber?.ToString() + " " + c.Name, addPath) | filtersChanged;
				}
			}

			if (filtersChanged)
			{
				List<Cue> cues;
				// The list is copied under the lock so that RaiseSceneChanged, and anything it
				// notifies, runs after the lock has been released.
				using (childFilter.Read("FiltersUpdatedAfterPathChange"))
				{
					cues = new List<Cue>(nextPropStore);
				}

				foreach (Cue c in cues)
				{
					c.EditSymbol.RaiseSceneChanged();
				}

				childData.HideTemplate = true;
				NeedToSave = true;
				BatchBuildPartition(new ItemsToUpdate[] { ItemsToUpdate.SelectedSceneCrossfadeFilter, ItemsToUpdate.SelectedSceneFileter });
			}
		}

		/// <summary>
		/// Counts cues whose GroupId.GroupId equals groupId, under a read lock; returns 0 when no
		/// cue is in that group.
		/// </summary>
		private int IncreaseReference(int groupId)
		{
			using (childFilter.Read("NumberOfCuesInThisGroup"))
			{
				return nextPropStore.Count(c => c.GroupId.GroupId == groupId);
			}
		}

		/// <summary>
		/// When SaveMenu is set, BatchBuildOptions is returned without any lookup. Otherwise the
		/// cue is resolved by UniqueId under a read lock and the Cue overload decides. An unknown
		/// id gives false.
		/// </summary>
		private bool ChangeNode(int uniqueId)
		{
			if (SaveMenu)
			{
				return BatchBuildOptions;
			}

			using (childFilter.Read("CuesGroupIsActive"))
			{
				Cue c = FindCueByUniqueId(uniqueId);
				if (c != null)
				{
					return ChangeNode(c);
				}
			}
			return false;
		}

		/// <summary>
		/// A cue that has no group, or that is the only cue in its group, gives false. Only a group
		/// with two or more cues consults SelectComponent, e.g. two cues in group 3 give a count of
		/// 2, so SelectComponent[3] is returned.
		/// </summary>
		private bool ChangeNode(Cue cue)
		{
			if (SaveMenu)
			{
				return BatchBuildOptions;
			}

			if (cue.GroupId.GroupId != CueGroupId.NoGroupId)
			{
				if (IncreaseReference(cue.GroupId.GroupId) > 1)
				{
					return SelectComponent[cue.GroupId.GroupId];
				}
			}
			return false;
		}

		/// <summary>
		/// For every cue except CurrentCue (compared by reference), reconnects its mementos,
		/// passing tryReconnectSlaves, and purges values equal to the default. With show set, it
		/// prints each purged count.
		/// </summary>
		public void PurgeDefaultValues(bool show, bool tryReconnectSlaves)
		{
			using (childFilter.Read("PurgeDefaultValues"))
			{
				foreach (Cue c in nextPropStore)
				{
					if (!ReferenceEquals(c, CurrentCue))
					{
						c.EditSymbol.AllReconnect(tryReconnectSlaves);
						int purged = c.EditSymbol.AllPurgeDefaultValues();
						if (show)
						{
							Console.WriteLine("Purged {0} defaults from {1}", purged, c.EditSymbol.Name);
						}
					}
				}
			}
		}

		/// <summary>
		/// Does nothing when there is no current cue. Otherwise it reconnects with true and then
		/// calls AllSetCurrentMemento, in that order.
		/// </summary>
		public void ReconnectCurrentCue()
		{
			using (childFilter.Read("PurgeDefaultValues"))
			{
				if (CurrentCue != null)
				{
					CurrentCue.EditSymbol.AllReconnect(true);
					CurrentCue.EditSymbol.AllSetCurrentMemento();
				}
			}
		}

		/// <summary>
		/// Builds a fresh command level into activeNode. The CRossfade commands are added to
		/// l_xfadeGroup, which is itself a child of activeNode. Each Cmd binds a name, help text, a
		/// handler and its argument descriptors.
		/// </summary>
		private void UpdatePackage()
		{
			this.activeNode = new CmdLevel("Cueman", "Cue Manager Diagnostics");
			CmdLevel l_xfadeGroup = new CmdLevel("CRossfade","Crossfade filter commands");
			this.activeNode.AddCmd(l_xfadeGroup);
			
			this.activeNode.AddCmd(new Cmd("Cuelist", "Show the cue list", this.LoadDialog, new SwitchArgument('v', "verbose", "Verbose mode with extra information.")));
			this.activeNode.AddCmd(new Cmd("SHowdetail", "<idx> Show the cue(s) in detail", this.HideTeltanex));
			this.activeNode.AddCmd(new Cmd("SHowRolled", "<idx> Show the rolled snapshot for the given Cue", this.OrderFile, new MandatoryArgument("idx", "Zero-based index of the Cue to show the rolled Snapshot for.")));
			this.activeNode.AddCmd(new Cmd("Fire", "<idx> Fire the Cue with the given zero-based index", this.TestDialog, new MandatoryArgument("idx", "Zero-based index of the Cue to show the rolled Snapshot for.")));
			this.activeNode.AddCmd(new Cmd("CHanges", "Show the changes snapshot", this.ViewNode));
			this.activeNode.AddCmd(new Cmd("FIlt", "<idx> [regularity] Show the scene filter for the given scene", this.CopyGroup));
			this.activeNode.AddCmd(new Cmd("SEtfilt", "<idx> <regularity> <autosection> <regular> <store> <recall> Set scene filter for given scene", this.HideBookmark));
			this.activeNode.AddCmd(new Cmd("Roll", "Create the rolled-up snapshots", this.ProcessSolution));
			this.activeNode.AddCmd(new Cmd("Duplicate", "<unique id> [insert at id]", this.SearchControl));
			this.activeNode.AddCmd(new Cmd("DElete", "<unique id>", this.RebuildConnection));
			this.activeNode.AddCmd(new Cmd("AUtostore", "Toggle Autostore", this.PublishDirectory));
			this.activeNode.AddCmd(new Cmd("BypassTrigTime", "Toggle Bypass TriggerTime", this.CloseFile));
			this.activeNode.AddCmd(new Cmd("BypassInputActionsCol", "Toggle Bypass InputActions column", this.AddLine, new MandatoryArgument("column", "Input Action column (1-{0})", 3)));
			this.activeNode.AddCmd(new Cmd("Settings", "Show the current settings", this.ConnectOutline));
			this.activeNode.AddCmd(new Cmd("Add", "Add a new cue to the list", this.TestSolution));
			this.activeNode.AddCmd(new Cmd("AUTOId", "Toggle auto ID", this.EditStore));
			this.activeNode.AddCmd(new Cmd("TRansition", "<idx> <time> Set the transition time for a Cue", this.SortReference, new MandatoryArgument("idx", "Index of Cue whose transition time you wish to set."), new MandatoryArgument("time", "Transition time in the format HH:MM:SS:FF")));
			this.activeNode.AddCmd(new Cmd("BypassOutputActionsCol", "Toggle Bypass OutputActions column", this.HideStore, new MandatoryArgument("column", "Output Action column (1-{0})", 9)));
			this.activeNode.AddCmd(new Cmd("TRBypass", "Toggle transition bypass", this.SelectAssembly));
			this.activeNode.AddCmd(new Cmd("triGGerTime", "<idx> <time HH:MM:SS:FF", this.SaveServer, new MandatoryArgument("idx", "Cue index"), new MandatoryArgument("time", "Trigger time in format HH:MM:SS:FF")));
			this.activeNode.AddCmd(new Cmd("MIDIaction", "Add a 'Note On' MIDI input action to selected Cue", this.ReduceOptions, new MandatoryArgument("idx", "Input action index, 1-3"), new MandatoryArgument("channel", "Midi channel 0-15"), new MandatoryArgument("note", "Midi note 0-127"), new MandatoryArgument("velocity", "Note velocity 0-127")));
			this.activeNode.AddCmd(new Cmd("MIDIOutaction", "Add a 'Note On' MIDI output action to the selected Cue", this.ProcessNode, new MandatoryArgument("idx", "Output action index, 1-8"), new MandatoryArgument("channel", "Midi channel 0-15"), new MandatoryArgument("note", "Midi note 0-127"), new MandatoryArgument("velocity", "Note velocity 0-127")));
			this.activeNode.AddCmd(new Cmd("GPIaction", "Add a GPI input action to the selected Cue", this.FindBookmark, new MandatoryArgument("idx", "Input action index, 1-3"), new MandatoryArgument("gpinum", "GPI number 0-11")));
			this.activeNode.AddCmd(new Cmd("GPOaction", "Add a GPO output action to the selected Cue", this.SelectTeltanex, new MandatoryArgument("idx", "Output action index 1-9"), new MandatoryArgument("gponum", "GPO number 0-11")));
			this.activeNode.AddCmd(new Cmd("CHReapply", "Check and reapply filter to best guess of what will be needed", this.SortLine));
			this.activeNode.AddCmd(new Cmd("INvalidate", "Invalidate store and recall filters to force the optimiser to reapply them", this.IncreaseActivator));
			this.activeNode.AddCmd(new Cmd("CHECK", "Trigger the check for changes thread", this.AttachServer));
			this.activeNode.AddCmd(new Cmd("Update", "Update all displays", this.HideSymbol));
			this.activeNode.AddCmd(new Cmd("UpdateSettings", "Show settings associated with display updates", this.RebuildForm));
			this.activeNode.AddCmd(new Cmd("OUT", "Show all output actions", this.FormatEmulator));
			this.activeNode.AddCmd(new Cmd("PERScenecopy", "Copy Scene 1 filter to all Scenes", this.PrintStream));
			this.activeNode.AddCmd(new Cmd("GLOBSHowfilt", "Show the global filter", this.ShowPartition, new OptionalArgument("regularity", "Regularity to show in detail")));
			this.activeNode.AddCmd(new Cmd("GLOBSEtfilt", "Set the global filter", this.InsertPartition, new MandatoryArgument("regularity", "Regularity of item to set"), new MandatoryArgument("section", "AutoSection of item to set"), new MandatoryArgument("regular", "Regular of item to set"), new MandatoryArgument("store", "Store t/f"), new MandatoryArgument("recall", "Recall t/f")));
			this.activeNode.AddCmd(new Cmd("PURGEDEfaults", "Purge mementos which represent the default value from all Scenes", this.ReduceCommand));
			this.activeNode.AddCmd(new Cmd("PURGEDUplicates", "Purge duplicate mementos from all Scenes", this.RebuildFile));
			this.activeNode.AddCmd(new Cmd("STats", "Enable/disable showing of Cue fire stats", this.ResolveDrive));
			this.activeNode.AddCmd(new Cmd("REorder", "Sort the cue list by cue number", this.FindPackage));
			this.activeNode.AddCmd(new Cmd("PROTSHowfilt", "Show the protect filter", this.CloneMenuItem, new MandatoryArgument("regularity", "Regularity to show in detail"), new MandatoryArgument("regular", "Regular to show in detail"), new OptionalArgument("section", "AutoSection of item to show")));
			l_xfadeGroup.AddCmd(new Cmd("DEFaults", "Show crossfade filter defaults.", this.EditEditor, new OptionalArgument("regularity", "Regularity")));
			l_xfadeGroup.AddCmd(new Cmd("CROss", "<idx> [regularity] Show a cue's crossfade filter.", this.FindLine, new MandatoryArgument("idx", "Cue index"), new OptionalArgument("regularity", "Regularity")));
			l_xfadeGroup.AddCmd(new Cmd("CROSSET", "Set crossfade defaults.", this.SearchStream, new MandatoryArgument("regularity", "Regularity (PerChan, PerAux, PerWhatever)"), new MandatoryArgument("section", "AutoSection"), new MandatoryArgument("item", "Item to set: \"S\" = Start time, \"D\" = Duration, \"@\" = Switch @."), new MandatoryArgument("value", "A real value to set the time to in seconds."), new OptionalArgument("regular", "Regular to apply settings to, or 0 to set all regulars."), new OptionalArgument("idx", "Index of the cue whose Scene's Crossfade Filter you wish to set, or nothing to change the defaults.")));
			l_xfadeGroup.AddCmd(new Cmd("CRBypass", "Toggle crossfade bypass", this.CloneStream));
			this.activeNode.AddCmd(new Cmd("PreviewDiagsToggle", "Toggle the preview diagnostics", this.CheckStream));
			this.activeNode.AddCmd(new Cmd("PreviewCHanges", "Show the preview changes snapshot", this.CloneDirectory)); 
			this.activeNode.AddCmd(new Cmd("PreviewSNapshot", "Show the preview snapshot", this.ViewClient));

			// FindOrAddLevel creates the "AUTO" level if it doesn't exist, so the Cueman level is
			// attached whether or not that level was registered earlier.
			Interp.Instance.FindOrAddLevel("AUTO", "Automation diagnostics").AddCmd(activeNode);
		}

		/// <summary>
		/// Handles Fire. The index is checked against the list count under the read lock, and an
		/// out-of-range index prints a hint instead of firing. RequestFireCue is called after the
		/// lock is released, with the cue's UniqueId and a text naming the terminal as the source.
		/// </summary>
		private void TestDialog(UserArgumentValues values)
		{
			int index;
			values.GetInt32ValueForArgument("idx", out index);

			Cue c = null;
			using (childFilter.Read("FireCmd"))
			{
				if (index >= 0 && index < nextPropStore.Count)
				{
					c = nextPropStore.ElementAt(index);
				}
			}

			if (c == null)
			{
				Console.WriteLine("No such cue. Use idx shown in the first column of the CUELIST cmd.");
				return;
			}

			RequestFireCue(c.UniqueId, "Fire from terminal command", false);
		}

		/// <summary>
		/// Flips logSet, which the help text links to showing cue fire statistics, and echoes the
		/// new value.
		/// </summary>
		private void ResolveDrive()
		{
			this.logSet = !this.logSet;
			Console.WriteLine("Show fire stats set to {0}", this.logSet);
		}

		private void ReduceCommand()
		{
			this.PurgeDefaultValues(true, true);
		}

		private void RebuildFile()
		{
			// The list is walked under a read lock on childFilter.
			using (childFilter.Read("PurgeDuplicatesCmd"))
			{
				// AllPurgeDuplicates(false) runs inside the format call, so each cue is purged and
				// its removed count printed in one step.
				foreach (Cue c in nextPropStore)
				{
					Console.WriteLine("Purged {0} duplicates from \"{1}\"", c.EditSymbol.AllPurgeDuplicates(false), c.EditSymbol.Name);
				}
			}
		}

		/// <summary>
		/// Copies the first cue's scene filter onto every cue, including the first. An empty list
		/// prints a message, and returning inside the using still releases the lock.
		/// </summary>
		private void PrintStream()
		{
			using (childFilter.Read("PerSceneCopyCmd"))
			{
				if (nextPropStore.Count == 0)
				{
					Console.WriteLine("No cues in the list.");
					return;
				}

				// Scene 1 is nextPropStore[0].
				SceneFilterValueEventArgs theFilter = nextPropStore[0].EditSymbol.Filter.GetSceneFilterValueEventArgs(true, false);
				foreach (Cue c in nextPropStore)
				{
					c.EditSymbol.Filter.ConfigureFromSceneFilterValueEventArgs(theFilter);
				}
			}
		}

		private void HideSymbol()
		{
			TestSymbol();
		}


		/// <summary>
		/// Prints update-related state under the labels shown. The hold-off is also printed as
		/// remaining ticks, previousVariable minus Environment.TickCount, e.g. 15000 and 12000 give
		/// "In 3000 ticks time". The value goes negative once the hold-off time has passed.
		/// </summary>
		private void RebuildForm()
		{
			Console.WriteLine("Update settings...");
			Console.WriteLine(string.Format("  m_updateDisplays {0}", parentCancel));
			Console.WriteLine("  m_itemsToUpdate " + timerHandle.ToAllString());
			Console.WriteLine(string.Format("  m_displayHoldOffUntil {0} (ticks now {1}) In {2} ticks time", previousVariable, Environment.TickCount, previousVariable - Environment.TickCount));
			Console.WriteLine(string.Format("  DisplayInhibited {0} (m_displayInhibitCount {1})", this.DeployPackage(), nextGenerator));
			Console.WriteLine(string.Format("  m_projectLoadingOrClearing {0}", dataPosition));
		}

		private void AttachServer()
		{
			ViewSymbol();
		}

		private void SortLine()
		{
			SearchFile();
		}

		private void IncreaseActivator()
		{
			this.DeployReference();
		}

		/// <summary>
		/// Flips TransitionBypass and prints the result.
		/// </summary>
		private void SelectAssembly()
		{
			this.TransitionBypass = !this.TransitionBypass;
			Console.WriteLine("Transition bypass is now {0}", this.TransitionBypass);
		}

		/// <summary>
		/// Flips DeployTeltanex, printed as AutoID.
		/// </summary>
		private void EditStore()
		{
			this.DeployTeltanex = !this.DeployTeltanex;
			Console.WriteLine("AutoID is now {0}", this.DeployTeltanex);
		}

		private void FindPackage()
		{
			BuildDirectory();
		}

		/// <summary>
		/// An invalid cueIndex prints a 'no such cue' message. Regularity defaults to
		/// ARU_PerChan.
		/// </summary>
		private void FindLine(UserArgumentValues values)
		{
			int cueIndex;
			values.GetInt32ValueForArgument("idx", out cueIndex);

			// PerChan stays in effect unless the regularity argument is present.
			AssignerRegularity regularity = AssignerRegularity.PerChan;

			if (values.ArgumentIsPresent("regularity"))
			{
				values.GetEnumValueForArgument("regularity", out regularity);
			}

			Cue cue = FindCueByIndex(cueIndex);
			if (cue != null)
				cue.EditSymbol.CrossfadeFilter.Show(regularity);
			else
				Console.WriteLine("No such cue. Use idx shown in the first column of the CUELIST cmd.");
		}

		/// <summary>
		/// Flips CrossfadeBypass and prints the result.
		/// </summary>
		private void CloneStream()
		{
			CrossfadeBypass = !CrossfadeBypass;
			Console.WriteLine("Crossfade bypass set to {0}", CrossfadeBypass);
		}

		/// <summary>
		/// Handles CROSSET. It sets a start time, duration or switch-at time, in seconds, on either
		/// the default crossfade filter or one cue's filter, then calls TestSymbol.
		/// </summary>
		private void SearchStream(UserArgumentValues values)
		{
			AssignerRegularity regularity;
			values.GetEnumValueForArgument("regularity", out regularity);

			AutoSection section;
			values.GetEnumValueForArgument("section", out section);

			string item;
			values.GetValueForArgument("item", out item);

			double seconds;
			values.GetDoubleValueForArgument("value", out seconds);

			// An absent regular and a regular of 0 both leave null, which the help text describes
			// as applying the setting to all regulars.
			int? regular = null;
			if (values.ArgumentIsPresent("regular"))
			{
				int reg;
				values.GetInt32ValueForArgument("regular", out reg);
				if (reg != 0)
				{
					regular = reg;
				}
			}

			// Work out which crossfade filter we're modifying.
			CrossfadeFilter cfToUpdate = this.outputInstance;
			// Without idx, outputInstance (the defaults also shown by DEFaults) is changed. With
			// idx, that cue's own CrossfadeFilter is used instead.
			if (values.ArgumentIsPresent("idx"))
			{
				int index;
				values.GetInt32ValueForArgument("idx", out index);
				cfToUpdate = this.nextPropStore[index].EditSymbol.CrossfadeFilter;
			}

			// The match is case-sensitive, so "s" or "d" fall through to the unrecognised-item
			// message.
			switch (item)
			{
				// Set down-fade start time.
				case "S":
					cfToUpdate.SetStartTimeSeconds(regularity, regular, section, seconds);
					break;

				// Set fade duration.
				case "D":
					cfToUpdate.SetDurationSeconds(regularity, regular, section, seconds);
					break;

				// Set up-fade start time (switch-at).
				case "@":
					cfToUpdate.SetSwitchAtSeconds(regularity, regular, section, seconds);
					break;

				default:
					Console.WriteLine("Unrecognised item to set - check the help for this command");
					break;
			}

			// TestSymbol is reached after every branch, including the unrecognised item.
			TestSymbol();
		}

		/// <summary>
		/// Prints outputInstance, the default crossfade filter, for PerChan unless a regularity is
		/// given.
		/// </summary>
		private void EditEditor(UserArgumentValues values)
		{
			Console.WriteLine("Crossfade filter default settings:");

			AssignerRegularity regularity = AssignerRegularity.PerChan;

			if (values.ArgumentIsPresent("regularity"))
			{
				values.GetEnumValueForArgument("regularity", out regularity);
			}

			this.outputInstance.Show(regularity);
		}

		private void TestSolution()
		{
			TestAction();
		}

		/// <summary>
		/// Sets a cue's trigger time. The index is resolved to the cue's UniqueId, the text is
		/// parsed into a Timecode built with this.uri, and the timecode input action is sent
		/// through ExecuteInputActionCmd. An unknown index prints a message and sends nothing.
		/// </summary>
		private void SaveServer(UserArgumentValues values)
		{
			int index;
			values.GetInt32ValueForArgument("idx", out index);

			int uniqueId;
			Cue recallCue = FindCueByIndex(index);

			if(recallCue != null)
				uniqueId = recallCue.UniqueId;
			else
			{
				Console.WriteLine("Cue at index {0} not found.", index);
				return;
			}

			string triggerTime;
			values.GetValueForArgument("time", out triggerTime);
			InputActionEventArgs changeTimeArgs = new TimecodeInputActionEventArgs(new Timecode(this.uri, triggerTime), true);

			// 0 sits in the position where FindBookmark passes the user's input action index.
			InputActionCmdEventArgs updateCmd = new InputActionCmdEventArgs(uniqueId, 0, new InputActionCmdDataSet(changeTimeArgs));
			ExecuteInputActionCmd(updateCmd);
		}

		/// <summary>
		/// Adds a single-GPI trigger that fires on the rising edge of gpinum and sends it through
		/// ExecuteInputActionCmd for input action idx. The target comes from BuildBookmark rather
		/// than from a cue lookup, in the position where SaveServer passes a cue's UniqueId.
		/// </summary>
		private void FindBookmark(UserArgumentValues values)
		{
			int idx;
			values.GetInt32ValueForArgument("idx", out idx);

			int gpinum;
			values.GetInt32ValueForArgument("gpinum", out gpinum);

			GpiCollection triggerGpis = new GpiCollection();
			triggerGpis.AddGpi(new Gpi(gpinum, Gpi.State.RisingEdge));

			GpioInputActionEventArgs triggerArgs = new GpioInputActionEventArgs(triggerGpis, true, false);
			InputActionCmdEventArgs triggerCmd = new InputActionCmdEventArgs(this.BuildBookmark, idx, new InputActionCmdDataSet(triggerArgs));
			ExecuteInputActionCmd(triggerCmd);
		}
	}
}
