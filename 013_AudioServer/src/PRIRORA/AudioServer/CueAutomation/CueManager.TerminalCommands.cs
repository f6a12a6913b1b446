using System.Collections.Generic;
using System.Globalization;
using System;
using System.Linq;

using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.CmdInterp;
using PRIRORA.ProjectLib;
using PRIRORA.EventManagement;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Snapshots;

namespace PRIRORA.AudioServer.CueAutomation {

	/// <summary>
	/// The CueManager holds all active Cues, and coordinates any actions taken
	/// by the user on the Cues.
	///
	/// There is only one CueManager per project.
	/// </summary>
	public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission {

		#region CueManager Command Methods

		/// <summary>
		/// Pushes a high state out to a gpo.
		/// </summary>
		/// <param name="nameToken"></param>
		private void SelectTeltanex(UserArgumentValues nameToken) {
			int idx;
			nameToken.GetInt32ValueForArgument("idx", out idx);

			int gpoNum;
			nameToken.GetInt32ValueForArgument("gponum", out gpoNum);

			GpoCollection gpoCollection = new GpoCollection();
			gpoCollection.AddGpo(new Gpo(gpoNum, Gpo.State.On));

			GpioOutputActionEventArgs eventArgs = new GpioOutputActionEventArgs(gpoCollection, true, true);
			// The output action is addressed to the cue at idx; the GPO collection holds only the
			// one requested output, driven high.
			OutputActionCmdEventArgs args = new OutputActionCmdEventArgs(BuildBookmark, idx, new OutputActionCmdDataSet(eventArgs));
			ExecuteOutputActionCmd(args);
		}


		/// <summary>
		/// Sends an input action to the Cue.
		/// </summary>
		/// <param name="nameToken">The index of the Cue in the list, the midi parameters.</param>
		private void ReduceOptions(UserArgumentValues nameToken) {
			int idx;
			nameToken.GetInt32ValueForArgument("idx", out idx);

			int channel;
			nameToken.GetInt32ValueForArgument("channel", out channel);

			int note;
			nameToken.GetInt32ValueForArgument("note", out note);

			int velocity;
			nameToken.GetInt32ValueForArgument("velocity", out velocity);

			// Note and velocity are cast to byte without range checks, so values above 255 wrap;
			// for example 300 becomes 44.
			MidiInputActionEventArgs eventArgs = new MidiInputActionEventArgs(MidiMessage.BuildNoteOn(channel, (byte) note, (byte) velocity), true, false, true);
			InputActionCmdEventArgs args = new InputActionCmdEventArgs(BuildBookmark, idx, new InputActionCmdDataSet(eventArgs));
			ExecuteInputActionCmd(args);

		}

		/// <summary>
		/// Sends an output action to the Cue.
		/// </summary>
		/// <param name="nameToken">The index of the Cue in the list, the midi parameters.</param>
		private void ProcessNode(UserArgumentValues nameToken) {
			int idx;
			nameToken.GetInt32ValueForArgument("idx", out idx);

			int channel;
			nameToken.GetInt32ValueForArgument("channel", out channel);

			int note;
			nameToken.GetInt32ValueForArgument("note", out note);

			int velocity;
			nameToken.GetInt32ValueForArgument("velocity", out velocity);

			// Same note-on message as the input simulation, but sent as an output action; the byte
			// casts wrap out-of-range values the same way.
			MidiOutputActionEventArgs eventArgs = new MidiOutputActionEventArgs(MidiMessage.BuildNoteOn(channel, (byte)note, (byte)velocity), true, true, false);
			OutputActionCmdEventArgs args = new OutputActionCmdEventArgs(BuildBookmark, idx, new OutputActionCmdDataSet(eventArgs));
			ExecuteOutputActionCmd(args);
		}

		/// <summary>
		/// Reschedules the given Cue, allowing it to be triggered later than originally scheduled
		/// by the original timecode record.
		/// </summary>
		/// <param name="nameToken">The index and time values.</param>
		private void SortReference(UserArgumentValues nameToken) {
			int idx;
			nameToken.GetInt32ValueForArgument("idx", out idx);
			string time;
			nameToken.GetValueForArgument("time", out time);

			// Set up a time object.
			Timecode newTc = new Timecode(uri, time);

			// Reschedule the cue given by idx, unschedule and reschedule the cue at that index.
			Cue cue = FindCueByIndex(idx);
			if (cue != null) {
				// Re-registers by unique id rather than by index, so the cue is found even if list
				// positions change in between.
				UpdateCueAutoTransitionTime(cue.UniqueId, newTc); // Re-register the changed cue.
			} else {
				Console.WriteLine("Cue at index {0} not found.", idx);
			}
		}


		/// <summary>
		/// Rudimentary settings output.
		/// This is mainly intended for software debugging.
		/// </summary>
		private void ConnectOutline() {
			// All fields below are read under the read lock so the printed settings come from one
			// consistent moment.
			using (PRIRORA.UtilsLib.ReaderWriterLockSlimExternsions.Read(childFilter, "SettingsCmd")) {
				Console.WriteLine("Cue Manager Settings:");
				Console.WriteLine("Cue list length .......... {0}", nextPropStore.Count);
				Console.WriteLine("Current cue idx .......... {0}", Uncheck);
				Console.WriteLine("Current cue has changes .. {0}", AllocateForm);
				Console.WriteLine("Last current cue id ...... {0}", userDataEnabled);
				Console.WriteLine("Selected cue idx ......... {0}", CleanServer);
				// Looks up the cue at the selected index; an empty list or an out-of-range
				// selection prints an empty value.
				Console.WriteLine("Selected cue's group ID .. {0}", nextPropStore.ElementAtOrDefault(CleanServer)?.GroupId);
				Console.WriteLine("Merge type ............... {0}", ResolveEmulator);
				Console.WriteLine("Group edit bypass ........ {0}", SearchClient);
				Console.WriteLine("Group edit all ........... {0}", SaveMenu);
				Console.WriteLine("Group edit all enable .... {0}", BatchBuildOptions);
				Console.WriteLine("Group edit mode .......... {0}", DeleteOutline);
				Console.Write("Edit group enables ....... ");
				for (int i = 0; i < windowHeader.Count; i++) {
					Console.Write("[{0}:{1}]", i, windowHeader[i]);
				}
				
				Console.WriteLine("");
				Console.WriteLine("Operation mode ........... {0}", SaveGroup.ToDescription());
				Console.WriteLine("Recall mode .............. {0}", TestXmlFile);
				Console.WriteLine("Skip bypass .............. {0}", SkipBypass);
				Console.WriteLine("Store filter set ......... {0}", nodeAvailable);
				Console.WriteLine("Best guess store filter .. {0}", ViewOptions());
				Console.WriteLine("Optimising store filter .. {0}", handlerList);

				Console.WriteLine("Recall filter set ........ {0}", parentTimer);
				Console.WriteLine("Best guess recall filter . {0}", CopyPath());
				Console.WriteLine("Optimising recall filter . {0}", propStoreMap);

				Console.WriteLine("Filters in use ........... {0}", nextSession);
				Console.WriteLine("Filters in use by ........ {0}", timerCollection);
				Console.WriteLine("Optimising filters ....... {0}", rootCategory);
				Console.WriteLine("Stop optimising filters .. {0}", outputCache);

				// The cue-to-fire value is guarded by its own lock, separate from the read lock,
				// so it is taken briefly just for this read.
				lock (lineID) {
					Console.WriteLine("Cue to fire .............. {0}", propStoreCount);
				}
				
				Console.WriteLine("Autostore ................ {0}", DisconnectSymbol);

				Console.WriteLine("Bypass TriggerTimes ...... {0}", UncheckContext);

				// Three input-action bypass columns are kept; AddLine accepts column numbers 1..3
				// and maps them to slots 0..2 here.
				for (int i = 0; i < 3; i++) {
					Console.WriteLine("Bypass InputActionsCol{0} .. {1}", i + 1, DisconnectControl[i]);
				}

				Console.WriteLine("OneShot InputActions Armed {0}", CopyEmulator);
				Console.WriteLine("Display inhibited ........ {0} [Count={1}]", DeployPackage(), nextGenerator);
				Console.WriteLine("Crossfade bypass ......... {0}", CrossfadeBypass);
				Console.WriteLine("Auto ID (renumber) ....... {0}", DeployTeltanex);
				
				// Nine output-action bypass columns are kept; HideStore accepts 1..9 and maps them
				// to slots 0..8.
				for (int i = 0; i < 9; i++) {
					Console.WriteLine("Bypass OutputActionsCol{0} .. {1}", i + 1, BatchBuildIcon[i]);
				}

				Console.WriteLine("Transition bypass ........ {0}", TransitionBypass);
			}
		}

		/// <summary>
		/// Bypasses a single input action at some index in the list.
		/// </summary>
		/// <param name="nameToken">The index of the cue and the input action column to bypass.</param>
		private void AddLine(UserArgumentValues nameToken) {
			string column;
			nameToken.GetValueForArgument("column", out column);

			// Convert.ToInt32 throws on text that is not a number, and on an overflowing value;
			// null becomes 0, which the range check then ignores.
			int idx = Convert.ToInt32(column);
			// Column numbers are 1-based for the user; anything outside 1..3 is silently ignored.
			if (idx > 0 && idx <= 3) {
				DeleteNetwork(idx - 1);
				Console.WriteLine("Bypass Input Action column {0} set to {1}", idx, DisconnectControl[idx - 1]);
			}
		}

		/// <summary>
		/// Bypasses the given trigger, allowing it to be triggered again afterwards immediately.
		/// </summary>
		private void CloseFile() {
			UncheckContext = !UncheckContext;
			Console.WriteLine("Bypass Trigger Times set to {0}", UncheckContext);
		}

		/// <summary>
		/// Bypasses a single output action at some index in the list.
		/// </summary>
		/// <param name="nameToken">The index of the cue and the output action column to bypass.</param>
		private void HideStore(UserArgumentValues nameToken) {
			string column;
			nameToken.GetValueForArgument("column", out column);

			// Same parsing rules as the input column: non-numeric text throws, null yields 0 and
			// is ignored.
			int idx = Convert.ToInt32(column);
			// Only columns 1..9 are accepted; other values do nothing and print nothing.
			if (idx > 0 && idx <= 9) {
				// Toggles rather than sets, so running the command twice restores the original
				// bypass state.
				BatchBuildIcon[idx - 1] = !BatchBuildIcon[idx - 1];
				Console.WriteLine("Bypass Output Action column {0} set to {1}", idx, BatchBuildIcon[idx - 1]);
			}
		}

		/// <summary>
		/// Toggles whether or not to automatically store all scene changes to the current Cue.
		/// </summary>
		private void PublishDirectory() {
			DisconnectSymbol = !DisconnectSymbol;
			Console.WriteLine("Autostore set to {0}", DisconnectSymbol);
		}

		/// <summary>
		/// Recalls the cue at idx.
		/// </summary>
		private void RebuildConnection() {
			int idx;
			Singleton<Interp>.Instance.GetInt(out idx);
			DeleteCue(idx);
		}

		/// <summary>
		/// Disarms the cue at idx.
		/// </summary>
		private void SearchControl() {
			int idx;
			Singleton<Interp>.Instance.GetInt(out idx);

			// A second index is optional; it stays null when the line ends after the first value.
			int? idx2 = null;
			if (!Singleton<Interp>.Instance.EndOfLine()) {
				int x;
				Singleton<Interp>.Instance.GetInt(out x);
				idx2 = x;
			}

			// The single index is wrapped in a list because the disarm routine works on a set of
			// cues.
			DuplicateCue(new List<int> { idx }, idx2);
		}

		/// <summary>
		/// Outputs a list of all the cues stored in this project.
		/// </summary>
		/// <param name="nameToken">Can hold the verbose argument</param>
		private void LoadDialog(UserArgumentValues nameToken) {
			bool verbose = nameToken.ArgumentIsPresent("verbose");

			Console.Write("Idx  ");
			if (verbose) {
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

			for (int i = 0; i < nextPropStore.Count; i++) {
				Cue cue = nextPropStore[i];
				Console.Write(i.ToString(CultureInfo.InvariantCulture).PadRight(4) + " ");

				if (verbose) {
					Console.Write((cue.Skip ? "S   " : "    ") + " ");
				}

				Console.Write(cue.UniqueId.ToString(CultureInfo.InvariantCulture).PadRight(10) + " ");
				Console.Write(cue.RoutingId.ToString(CultureInfo.InvariantCulture).PadRight(5) + " ");
				Console.Write("{0,-10} ", cue.CueNumber);
				Console.Write("{0,-20} ", cue.Name);
				Console.Write("{0,-10} ", cue.GroupId.GroupId);
				// Prints "A" only when a trigger time exists and is armed; a missing trigger time
				// shows a blank flag and the placeholder "--:--:--:--".
				Console.Write("{0} {1,-11} ", cue.TriggerTime != null ? cue.TriggerTime.Armed ? "A" : " " : " ", cue.TriggerTime?.Data.ToString() ?? "--:--:--:--");
				Console.Write("{0,-14} ", cue.AutoTransitionTime);
				Console.Write("{0} ", cue.EditSymbol.CrossfadeFilter.GetMaxCrossfadeTimeSeconds());
				Console.WriteLine();
			}
		}

		/// <summary>
		/// Toggles the visibility of all cues to project.
		/// </summary>
		private void HideTeltanex() {
			InsertOptions(true);
		}

		/// <summary>
		/// Toggles the visibility of all cues to the client.
		/// </summary>
		private void FormatEmulator() {
			InsertOptions(false);
		}

		/// <summary>
		/// Chagnes whether the Cue is visible to the project or the client.
		/// </summary>
		/// <param name="projectOrClient">True if the visibility should be change to project, false if client.</param>
		private void InsertOptions(bool projectOrClient) {
			// -1 is the sentinel for "no index given", meaning every cue is shown.
			int x = -1;
			if (!Singleton<Interp>.Instance.EndOfLine()) {
				Singleton<Interp>.Instance.GetInt(out x);
			}

			// Display a single cue snapshot.
			Console.WriteLine("");

			if (x != -1) {
				// ElementAt throws for an index outside the list rather than returning null.
				nextPropStore.ElementAt(x).Show(projectOrClient);
				Console.WriteLine("");

				return;
			}

			// Display all cue snapshots.
			foreach (Cue cue in nextPropStore) {
				cue.Show(projectOrClient);
				Console.WriteLine("");
			}
		}

		/// <summary>
		/// Prints the cue's rolled up snapshot variables.
		/// </summary>
		/// <param name="nameToken">The index and time values.</param>
		private void OrderFile(UserArgumentValues nameToken) {
			int idx;
			nameToken.GetInt32ValueForArgument("idx", out idx);

			// Output a header.
			Console.WriteLine("Rolled up Snapshot for Cue at index {0}:", idx);

			// Navigate to the cue.
			Cue cue = nextPropStore.ElementAtOrDefault(idx);
			if (cue == null)
			{
				Console.WriteLine("  No Cue found at index {0}.", idx);
				return;
			}

			// Get the cue's rolled up snapshot.
			if (cue.RolledUpSnapshot == null)
			{
				Console.WriteLine("  No rolled up Snapshot found for Cue at index {0}.", idx);
				return;
			}

			cue.RolledUpSnapshot.ShowMementos("  ");
		}

		/// <summary>
		/// Prints the current settings (changes) not stored to cues.
		/// </summary>
		private void ViewNode() {
			Snapshot current = EnableContext();
			if (current == null) {
				Console.WriteLine("No changes.");
				return;
			}

			Console.WriteLine("Changes snapshot contains:");

			current.ShowMementos("    ");

			Console.WriteLine();
		}

		/// <summary>
		/// Toggles whether the Preview snapshot should be updated 
		/// when the setting monitor runs, or whether changes should be
		/// prevented from being stored to the Preview snapshot.
		/// </summary>
		private void CheckStream() {
			// Flips the flag; there is no console output confirming the new state.
			userDataSet = !userDataSet;
		}

		/// <summary>
		/// Outputs the current Preview snapshot, i.e. the settings
		/// which would be stored to cues were they to be armed.
		/// </summary>
		private void CloneDirectory() {
			Snapshot current = GetPreviewChangesSnapshot();
			if (current == null) {
				Console.WriteLine("No preview changes.");
				return;
			}

			Console.WriteLine("Preview changes snapshot contains:");

			current.ShowMementos("    ");

			Console.WriteLine();
		}

		/// <summary>
		/// Outputs the settings stored in the "Preview" snapshot which is stored
		/// separately for both project and client.
		/// </summary>
		private void ViewClient() {
			Snapshot current = GetPreviewProjectSnapshot();
			if (current == null) {
				Console.WriteLine("No Preview snapshot.");
				return;
			}

			Console.WriteLine("Preview snapshot contains:");

			current.ShowMementos("    ");

			Console.WriteLine();
		}

		/// <summary>
		/// Outputs all the filters for every cue, or one if specified.
		/// </summary>
		private void CopyGroup() {
			// -1 means no cue index was given, in which case every cue's filter is printed.
			int idx = -1;
			if (!Singleton<Interp>.Instance.EndOfLine()) {
				Singleton<Interp>.Instance.GetInt(out idx);
			}

			if (idx != -1) {
				// ElementAtOrDefault yields null on a bad index, which the check below reports.
				Cue cue = nextPropStore.ElementAtOrDefault(idx);

				if (cue == null) {
					Console.WriteLine("No such cue. Use idx show in the first column of the CUELIST cmd.");
					return;
				}

				// A regularity of 0 prints no regularity label; any other integer is cast directly
				// to the enum, including values it does not name.
				int regularity = 0;
				if (!Singleton<Interp>.Instance.EndOfLine()) {
					Singleton<Interp>.Instance.GetInt(out regularity);
				}

				Console.Write("Filter for Cue number {0}", idx);
				if (regularity == 0) {
					Console.WriteLine("");
				} else {
					Console.WriteLine(" regularity {0}", (AssignerRegularity) regularity);
				}

				cue.EditSymbol.Filter.Show((AssignerRegularity) regularity);
			} else {
				Console.WriteLine("Showing all Cue filters:\n");

				int x = 0;
				foreach (Cue cue in nextPropStore) {
					Console.WriteLine("Filter for Cue number {0}", x++);
					// When listing all cues, the regularity is always NONE.
					cue.EditSymbol.Filter.Show(AssignerRegularity.NotSet);
				}
			}
		}

		/// <summary>
		/// Displays the active and armed elements of the cue manager CueNavigatorFilter.
		/// </summary>
		/// <param name="nameToken">The parameterized regularity argument.</param>
		private void ShowPartition(UserArgumentValues nameToken) {
			AssignerRegularity regularity;
			// Falls back to NONE when the regularity argument is absent or cannot be parsed.
			if (nameToken.GetEnumValueForArgument("regularity", out regularity)) {
				addressHandle.Show(regularity);
			} else {
				addressHandle.Show(AssignerRegularity.NotSet);
			}
		}

		/// <summary>
		/// Clones the elements the user has actively selected from one regularity to another.
		/// </summary>
		/// <param name="nameToken">The regularity and section enums, and the template index.</param>
		private void CloneMenuItem(UserArgumentValues nameToken) {
			AssignerRegularity regularity;
			nameToken.GetEnumValueForArgument("regularity", out regularity);
			int idx;
			nameToken.GetInt32ValueForArgument("regular", out idx);
			AutoSection section;
			// Without a section argument the Auto section is used.
			if (nameToken.GetEnumValueForArgument("section", out section)) {
				nameList.ProcessStub(regularity, idx, section);
			} else {
				nameList.ProcessStub(regularity, idx, AutoSection.NotSet);
			}
		}

		/// <summary>
		/// Toggles the armed && active status of a filter from the CueNavigator GUI.
		/// </summary>
		private void HideBookmark()
		{
			// The cue index
			int idx;
			Singleton<Interp>.Instance.GetInt(out idx);
			// ElementAtOrDefault yields null for an invalid index, which the check below reports.
			Cue cue = nextPropStore.ElementAtOrDefault(idx);
			if (cue == null)
			{
				Console.WriteLine("No such cue. Use idx show in the first column of the CUELIST cmd.");
				return;
			}

			// The regularity
			int regularity;
			Singleton<Interp>.Instance.GetInt(out regularity);

			// The autosection
			int section;
			Singleton<Interp>.Instance.GetInt(out section);

			// The Template Index
			int itemIndex;
			Singleton<Interp>.Instance.GetInt(out itemIndex);

			// And actually toggle the active flag of the template
			bool active = Singleton<Interp>.Instance.GetBoolean();
			bool armed = Singleton<Interp>.Instance.GetBoolean();

			// The active flag and the armed flag are applied as two separate calls on the same
			// template.
			cue.EditSymbol.Filter.SetRegularRegularitySectionStore(itemIndex, (AssignerRegularity) regularity, (AutoSection) section, active);
			cue.EditSymbol.Filter.SetRegularRegularitySectionRecall(itemIndex, (AssignerRegularity) regularity, (AutoSection) section, armed);
		}

		/// <summary>
		/// Toggles the armed && active status of a filter from the CueNavigator GUI.
		/// </summary>
		/// <param name="nameToken">The parameterized regularity argument.</param>
		private void InsertPartition(UserArgumentValues nameToken)
		{
			AssignerRegularity regularity;
			nameToken.GetEnumValueForArgument("regularity", out regularity);

			AutoSection section;
			nameToken.GetEnumValueForArgument("section", out section);

			int idx;
			nameToken.GetInt32ValueForArgument("regular", out idx);

			bool active;
			// The "store" argument supplies the active flag and "recall" supplies the armed flag.
			nameToken.GetBoolValueForArgument("store", out active);

			bool armed;
			nameToken.GetBoolValueForArgument("recall", out armed);

			// And actually toggle the active flag of the template
			addressHandle.SetRegularRegularitySectionStore(idx, regularity, section, active);
			addressHandle.SetRegularRegularitySectionRecall(idx, regularity, section, armed);
		}

		/// <summary>
		/// Processes the rollup queue.
		/// </summary>
		private void ProcessSolution() {
			Console.WriteLine("Rolling up...");

			// Environment.TickCount is in milliseconds and wraps about every 24.9 days, so the
			// difference can be wrong across a wrap.
			long start = Environment.TickCount;

			RebuildQueue();

			Console.WriteLine("Took {0} ticks.", Environment.TickCount - start);
		}




		/// <summary>
		/// Gets the Change Summary, telling anything displaying the changes what exactly has changed and where, and what it needs to update.
		/// </summary>
		private HashSet<ItemsToUpdate> AllItemsToUpdate {
			get {
				return messageCount;
			}
		}

		


		/// <summary>
		/// Gets the items which need updating for the purposes of the Cue Navigator.
		/// </summary>
		private IEnumerable<ItemsToUpdate> CueNavigatorDisplayItemsToUpdate {
			get { return childQuery; }
		}




		#endregion
	}
}
