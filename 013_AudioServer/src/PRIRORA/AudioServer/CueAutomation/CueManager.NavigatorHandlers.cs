/*
 * Handlers for cue navigator controls and display refreshes. Input handlers change the cue
 * manager's state: they set display functions valid or invalid, route filter edits to one cue, all
 * cues or the selected cue's group, create and fire cues, step to the next or previous cue, and
 * toggle the preview, group, merge and bypass settings. Edits to the cue list run under the write
 * side of childFilter, and the navigator snapshot is taken under its read side. Each refresh
 * method takes a HashSet<ItemsToUpdate>, does nothing unless its own item is in the set, and
 * otherwise builds event args from the selected cue (EnableToolbox) or the global filters and
 * sends them to one display target.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using AudioServer;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.DisplayUtils;
using PRIRORA.EventManagement;
using PRIRORA.GpiIO;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.ProjectLib;
using PRIRORA.UtilsLib;
using ServerOptions = PRIRORA.AudioServer.CueAutomation.CueFireStats;
using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
using ActionConfiguration = PRIRORA.IOActionManagement.MultiActionsConfiguration<
    PRIRORA.TalbeVik.InputActionLib.InputAction,
    PRIRORA.IOActionManagement.InputActionHost,
    PRIRORA.NetworkTypes.InputActionLib.InputActionEventArgs>;
using OutputActionConfiguration = PRIRORA.IOActionManagement.MultiActionsConfiguration<
    PRIRORA.TalbeVik.OutputActionLib.OutputAction,
    PRIRORA.IOActionManagement.OutputActionHost,
    PRIRORA.NetworkTypes.OutputActionLib.OutputActionEventArgs>;

namespace PRIRORA.AudioServer.CueAutomation
{
	public partial class CueManager : Singleton<CueManager>, IProjectItem, IProjectCallback, IIOActionProvider, IGrantsDspConnectionPermission
	{
		#region Private Methods

		/// <summary>
		/// Marks every function in nextFont invalid for both input and output; OpenCondition below
		/// is its exact inverse.
		/// </summary>
		private void ClosePlugin()
		{
			foreach (var cueNavigatorDisplayAssignerFunction in nextFont)
			{
				cueNavigatorDisplayAssignerFunction.SetInputValidity(InputValidity.InputInvalid, prepareAgain: true);
				cueNavigatorDisplayAssignerFunction.SetOutputValidity(OutputValidity.OutputInvalid, prepareAgain: true);
			}
		}

		private void OpenCondition()
		{
			foreach (var cueNavigatorDisplayAssignerFunction in nextFont)
			{
				cueNavigatorDisplayAssignerFunction.SetInputValidity(InputValidity.InputValid, prepareAgain: true);
				cueNavigatorDisplayAssignerFunction.SetOutputValidity(OutputValidity.OutputValid, prepareAgain: true);
			}
		}

		/// <summary>
		/// Any change of the global crossfade filter queues a GlobalCrossfadeFilter refresh instead
		/// of updating displays here.
		/// </summary>
		private void GenerateAssistant(object sender, CrossfadeFilter.CrossfadeFilterChangedEventArgs e)
		{
			BatchBuildPartition(ItemsToUpdate.GlobalCrossfadeFilter);
		}

		/// <summary>
		/// Routes a scene filter edit by mode: EditSingle goes to previousSyncObject, EditAll to
		/// every cue that passes CloneDockingPane, and EditGroup to cues sharing the selected cue's
		/// group id. Any other mode is ignored.
		/// </summary>
		private void UncheckTreeNode(SetSceneFilterValueEventArgs e)
		{
			// The whole dispatch runs under the write lock, so cue filters cannot change while the
			// loops walk nextPropStore.
			using (this.childFilter.Write("SetSelectedCueStoreRecallFilterCallback"))
			{
				if (e.UpdateMode == FilterUpdateMode.EditSingle)
				{
					this.previousSyncObject.HandleNetWorkCmd(e);
				}
				else
				{
					if (e.UpdateMode == FilterUpdateMode.EditAll)
					{
						foreach (var item in this.nextPropStore)
						{
							if (this.CloneDockingPane(item))
							{
								item.EditSymbol.Filter.HandleNetWorkCmd(e);
							}
						}
						// Returns early so the EditGroup test below is skipped; the same return in
						// ExtractStream does likewise.
						return;
					}

					if (e.UpdateMode == FilterUpdateMode.EditGroup)
					{
						if (this.EnableToolbox.GroupId.InGroup)
						{
							foreach (var item in this.nextPropStore)
							{
								if (item.GroupId.GroupId == this.EnableToolbox.GroupId.GroupId && this.CloneDockingPane(item))
								{
									item.EditSymbol.Filter.HandleNetWorkCmd(e);
								}
							}
						}
						else
						{
							// When the selected cue is in no group, a group edit falls back to the
							// single-cue path.
							this.previousSyncObject.HandleNetWorkCmd(e);
						}
					}
				}
			}
		}

		/// <summary>
		/// Global scene filter edits bypass the mode routing and the lock, and go straight to
		/// addressHandle.
		/// </summary>
		private void ClearContext(SetSceneFilterValueEventArgs e)
		{
			this.addressHandle.HandleNetWorkCmd(e);
		}

		/// <summary>
		/// Mirrors UncheckTreeNode for crossfade filters: single and no-group edits go to
		/// colorList, and per-cue edits go to each cue's EditSymbol.CrossfadeFilter.
		/// </summary>
		private void ExtractStream(SetCrossfadeFilterValueEventArgs e)
		{
			using (this.childFilter.Write("SetSelectedCueCrossfadeFilterCallback"))
			{
				if (e.UpdateMode == FilterUpdateMode.EditSingle)
				{
					this.colorList.HandleNetworkCommand(e);
				}
				else
				{
					if (e.UpdateMode == FilterUpdateMode.EditAll)
					{
						foreach (var item in this.nextPropStore)
						{
							if (this.CloneDockingPane(item))
							{
								item.EditSymbol.CrossfadeFilter.HandleNetworkCommand(e);
							}
						}
						return;
					}

					if (e.UpdateMode == FilterUpdateMode.EditGroup)
					{
						if (this.EnableToolbox.GroupId.InGroup)
						{
							foreach (var item in this.nextPropStore)
							{
								if (item.GroupId.GroupId == this.EnableToolbox.GroupId.GroupId && this.CloneDockingPane(item))
								{
									item.EditSymbol.CrossfadeFilter.HandleNetworkCommand(e);
								}
							}
						}
						else
						{
							this.colorList.HandleNetworkCommand(e);
						}
					}
				}
			}
		}

		private void DeletePage(SetCrossfadeFilterValueEventArgs e)
		{
			this.outputInstance.HandleNetworkCommand(e);
		}

		private void ExitProcess(AutomationSceneRecallMode data)
		{
			TestXmlFile = data;
		}

		private void FindSymbol(CueManagerMode data)
		{
			SaveGroup = data;
		}

		/// <summary>
		/// Creating a cue is refused with a warning while ClearDialog() reports a firing cue, or
		/// once EnableSelection() has reached the caption limit. In either case the LED is never
		/// lit.
		/// </summary>
		private void ConnectAssembly()
		{
			if (ClearDialog())
			{
				this.captionDisposed.SendMessage(new WarningMsgEventArgs("Cannot create new Cue while a Cue is firing.", MsgAssignerArgs.StatusMessageDuration.Long, Guid.Empty));
				return;
			}

			if (EnableSelection() >= caption)
			{
				this.captionDisposed.SendMessage(new WarningMsgEventArgs(reasonCache, MsgAssignerArgs.StatusMessageDuration.Long,
					Guid.Empty));
				return;
			}

			// The LED is on only while TestAction runs, giving feedback for the length of the
			// creation.
			this.captionDisposed.SendToDisplays(LedValueEventArgs.On);
			managerList.TraceEvent(TraceEventType.Information, 0, "Cue navigator new function actioned");
			TestAction();
			this.captionDisposed.SendToDisplays(LedValueEventArgs.Off);
		}

		/// <summary>
		/// Does nothing while ClearDialog() is true. Otherwise it flashes the LED around SearchView
		/// and calls ViewSymbol after the LED is off.
		/// </summary>
		private void BuildStream()
		{
			if (!ClearDialog())
			{
				this.parentSyncObject.SendToDisplays(LedValueEventArgs.Flash);
				SearchView();
				this.parentSyncObject.SendToDisplays(LedValueEventArgs.Off);
				ViewSymbol();
			}
		}

		/// <summary>
		/// Records the start tick (Environment.TickCount, in milliseconds) for CueFireStats before
		/// signalling firing, so the elapsed time includes the steps that follow.
		/// </summary>
		private void ResolvePage()
		{
			CueFireStats = new ServerOptions
			{
				FireStart = Environment.TickCount
			};
			IndicateFiring(firing: true);
			// Only in Theatre or Concert mode, and only when the current cue is the one in
			// BuildBookmark, is RegisterAspect run in the foreground before DeleteEmulator.
			if (SaveGroup == CueManagerMode.Theatre || SaveGroup == CueManagerMode.Concert)
			{
				if (CurrentCueId == BuildBookmark)
				{
					RegisterAspect(force_in_background: false, wait_further: true);
				}
			}
			DeleteEmulator("Cue Navigator Fire");
		}

		/// <summary>
		/// Finds the next non-skipped cue after Uncheck and fires it while still holding the write
		/// lock. A null index, when there is no such cue, fires nothing.
		/// </summary>
		private void DeleteServer()
		{
			using (this.childFilter.Write("FireNextCue"))
			{
				var result = NextNonSkippedCueIndex(this.Uncheck);
				if (result != null)
				{
					RequestFireCue(this.nextPropStore[result.Value].UniqueId, "FireNextCue");
				}
			}
		}

		/// <summary>
		/// Same as DeleteServer but searches backwards from Uncheck.
		/// </summary>
		private void SaveOptions()
		{
			using (this.childFilter.Write("FirePrevCue"))
			{
				var result = PreviousNonSkippedCueIndex(this.Uncheck);
				if (result != null)
				{
					RequestFireCue(this.nextPropStore[result.Value].UniqueId, "FirePrevCue");
				}
			}
		}

		/// <summary>
		/// In Concert mode this also starts fire timing, sets CleanServer to Uncheck and calls
		/// DeleteEmulator. In other modes only JoinDatabase runs, in the foreground and waiting.
		/// </summary>
		private void DisableFile()
		{
			if (SaveGroup == CueManagerMode.Concert)
			{
				CueFireStats = new ServerOptions
				{
					FireStart = Environment.TickCount
				};
				IndicateFiring(firing: true);
			}
			if (SaveGroup == CueManagerMode.Concert)
			{
				CleanServer = Uncheck;
			}
			JoinDatabase(force_in_background: false, wait_further: true);
			if (SaveGroup == CueManagerMode.Concert)
			{
				DeleteEmulator("Cue Navigator Up");
			}
		}

		/// <summary>
		/// Counterpart of DisableFile that calls RegisterAspect instead of JoinDatabase.
		/// </summary>
		private void SelectDirectory()
		{
			if (SaveGroup == CueManagerMode.Concert)
			{
				CueFireStats = new ServerOptions
				{
					FireStart = Environment.TickCount
				};
				IndicateFiring(firing: true);
			}
			if (SaveGroup == CueManagerMode.Concert)
			{
				CleanServer = Uncheck;
			}
			RegisterAspect(force_in_background: false, wait_further: true);
			if (SaveGroup == CueManagerMode.Concert)
			{
				DeleteEmulator("Cue Navigator Down");
			}
		}

		/// <summary>
		/// Runs RegisterAspect in the background without waiting, unlike the foreground call in
		/// SelectDirectory.
		/// </summary>
		private void TestQueue()
		{
			CloneImage(force_in_background: true, wait_further: false);
		}

		/// <summary>
		/// Background, non-waiting counterpart of the JoinDatabase call in DisableFile.
		/// </summary>
		private void ViewFile()
		{
			DeployMenu(force_in_background: true, wait_further: false);
		}

		internal void CloneImage(Boolean force_in_background, Boolean wait_further)
		{
			RegisterAspect(force_in_background, wait_further);
		}

		internal void DeployMenu(Boolean force_in_background, Boolean wait_further)
		{
			JoinDatabase(force_in_background, wait_further);
		}

		private void ChangeBookmark()
		{
			FindStub();
		}

		private void SplitNode()
		{
			ViewTreeNode();
		}

		/// <summary>
		/// On and Off force the value and Press toggles it. Any other switch value keeps the
		/// current setting. DisposeMethod is called only when the value actually changes; for
		/// example, Press while enabled gives result false, so DisposeMethod(false) runs.
		/// </summary>
		private void ReplaceSolution(SwitchValueEventArgs e)
		{
			var enable = PreviewModeEnabled;
			var result = enable;
			switch (e.SwitchValue)
			{
				case SwitchEventType.On:
					result = true;
					break;

				case SwitchEventType.Off:
					result = false;
					break;

				case SwitchEventType.Press:
					result = !enable;
					break;
			}

			managerList.TraceEvent(TraceEventType.Information, 0, $"Updating Preview Mode, Currently {enable}, Required {result}");
			if (result != enable)
			{
				DisposeMethod(result);
			}
		}

		private void FreePartition()
		{
			ResolveEmulator = MergeType.MergeAbsolute;
		}

		private void FormatPane()
		{
			ResolveEmulator = MergeType.MergeRelative;
		}

		private void ChangeImage()
		{
			OrderNode(GroupEditMode.AllPendingChanges);
		}

		private void ConnectSolution()
		{
			OrderNode(GroupEditMode.PendingChangesFromPress);
		}

		private void OpenOutline()
		{
			managerList.TraceEvent(TraceEventType.Verbose, 0, "Updating Group Mode");
			// Each press moves to the next mode: off (both false) -> all (SaveMenu) -> bypass
			// (SearchClient) -> off.
			var exits = (SaveMenu) || (!SearchClient);
			// exits is false only in the bypass state (SaveMenu false, SearchClient true), and
			// edits is false only in the off state. So each press flips exactly one or both flags,
			// as the cycle needs.
			var edits = (SearchClient) || (SaveMenu);
			if (exits)
			{
				SaveMenu = !SaveMenu;
			}

			if (edits)
			{
				SearchClient = !SearchClient;
			}
		}

		private void GenerateAction()
		{
			DisconnectSymbol = !DisconnectSymbol;
		}

		private void SplitEmulator()
		{
			DeployTeltanex = !DeployTeltanex;
		}

		private void DeleteAspect()
		{
			BuildDirectory();
		}

		/// <summary>
		/// Redraws the selected cue line when its text or change state is flagged.
		/// </summary>
		private void GenerateToolbox(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.SelectedCueText) || updateItems.Contains(ItemsToUpdate.CurrentCueHasChanges))
			{
					// When CleanServer differs from Uncheck, the line is wrapped in "-", for
					// example "- 5    Intro -". When they match and AllocateForm is set, a "*"
					// comes before the name: " 5   * Intro ".
					var groupCue = CleanServer == Uncheck;
					var beforeText = groupCue ? "" : "-";
					var afterText = (groupCue) && (AllocateForm) ? "*" : "";

				var text = $"{beforeText} {EnableToolbox.CueNumber}   {afterText} {EnableToolbox.Name} {beforeText}";
				this.propStoreEnabled.SendToDisplays(new TextValueEventArgs(text));
			}
		}

		private void ExtractToolbar(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.GlobalCrossfadeFilter))
			{
				// The same flag, parentUri OR nextVariable, is passed to every filter args builder
				// in these refresh methods.
				var gxcfValueEventArgs = this.outputInstance.GetValueEventArgs(this.addressHandle, this.parentUri || this.nextVariable);
				this.rootMessage.SendToDisplays(gxcfValueEventArgs);
			}
		}

		private void EditDomain(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.SelectedSceneCrossfadeFilter))
			{
				this.parentLock.SendToDisplays(EnableToolbox.EditSymbol.CrossfadeFilter.GetValueEventArgs(this.addressHandle, this.parentUri || this.nextVariable));
			}
		}

		private void DeleteRegistry(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.SelectedSceneFileter))
			{
				this.idToken.SendToDisplays(EnableToolbox.EditSymbol.Filter.GetSceneFilterValueEventArgs(false, this.parentUri || this.nextVariable));
			}
		}

		private void ResolveTextFile(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.GlobalFilter))
			{
				var gsValueEventArgs = this.addressHandle.GetSceneFilterValueEventArgs(false, this.parentUri || this.nextVariable);
				this.activeManager.SendToDisplays(gsValueEventArgs);
			}
		}

		/// <summary>
		/// Builds two parallel lists for the selected cue's input actions: the configured settings,
		/// and for each one the Index of the GpiSignalDest returned by AddCommand, or -1 when that
		/// result is null.
		/// </summary>
		private void AddXmlFile(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.SelectedCueInputActions))
			{
				var selectedCue = EnableToolbox;
				var settings = ((ActionConfiguration)selectedCue.InputActions).Settings;
				var inputActions = settings.Select((a, index) => selectedCue.AddCommand(a, index))
					.Select(i => (GpiSignalDest)i).Select(i => i?.Index ?? -1);
				// ToArray runs the lazy AddCommand projection once, here, before the data is sent.
				var cieData = new InputActionsListValueEventArgs(BuildBookmark, settings, inputActions.ToArray());
				this.fontToken.SendToDisplays(cieData);
			}
		}

		/// <summary>
		/// Output-action version of AddXmlFile, which also sends the cue's output action fire
		/// points.
		/// </summary>
		private void UnregisterForm(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.SelectedCueOutputActions))
			{
				var selectedCue = EnableToolbox;
				var settings = ((OutputActionConfiguration)selectedCue.OutputActions).Settings;
				var outputActions = settings.Select((a, index) => selectedCue.AddCommand(a, index))
					.Select(i => (GpiSelriFen)i).Select(i => i?.Index ?? -1);
				var cueData = new OutputActionsListValueEventArgs(BuildBookmark, settings, outputActions.ToArray(), selectedCue.OutputActionFirePoints);
				this.propStore.SendToDisplays(cueData);
			}
		}

		private void SelectTextFile(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Overlaps(CueNavigatorDisplayItemsToUpdate))
			{
				managerList.TraceEvent(TraceEventType.Verbose, 0, "UPDATING THE CUE NAVIGATOR!");
				List<Cue> cuesList;
				int selectedCueId, selectedCueBank;
				int? nextCueIndex;
				bool firedCue;
				int selectedPreviewCueId;
				int activePreviewCueId;

				// Copies the cue list and the selection state under the read lock, so the messages
				// built after it are consistent without holding the lock while sending.
				using (this.childFilter.Read("UpdateCueNavigatorDisplay"))
				{
					cuesList = new List<Cue>(this.nextPropStore);
					selectedCueId = this.CurrentCueId;
					selectedCueBank = this.BuildBookmark;
					nextCueIndex = NextNonSkippedCueId(this.BuildBookmark);
					firedCue = ChangeNode(this.CurrentCueId);
					selectedPreviewCueId = this.PreviewSelectedCueId;
					activePreviewCueId = this.PreviewActiveCueId;
				}

				var cuesData = this.keywordsMap;

				var groupEditFlags = this.childLog;

				// The cached per-cue args (keywordsMap) and group edit flags (childLog) are
				// rebuilt only when CueList is flagged or the cue count has changed. Otherwise the
				// cached lists are reused as they are.
				if (updateItems.Contains(ItemsToUpdate.CueList) || cuesData.Count != cuesList.Count)
				{
					cuesData = new List<CueValueEventArgs>();
					groupEditFlags = new List<bool>();
					foreach (Cue cue in cuesList)
					{
						cuesData.Add(cue.CollateCueValueEventArgs());

						groupEditFlags.Add(ChangeNode(cue));
					}
					this.keywordsMap = cuesData;
					this.childLog = groupEditFlags;
				}

				var cueData = new CueListValueEventArgs(cuesData);
				this.firstFont.SendToDisplays(cueData);

				var displayASChangeValueEventArgs = new CueNavigatorValueEventArgs(selectedCueId, selectedCueBank, nextCueIndex, this.AllocateForm, cuesData, this.GoBypass,
					this.AllSkipped(), this.SkipBypass, this.UncheckContext, this.DisconnectControl, this.CrossfadeBypass, this.SearchClient, this.BatchBuildIcon,
					this.TransitionBypass, firedCue, groupEditFlags,
					this.SaveMenu, this.SceneIdBypass, this.RegisterProcess, selectedPreviewCueId, activePreviewCueId, this.PreviewModeEnabled);
				this.previousId.SendToDisplays(displayASChangeValueEventArgs);
			}
		}

		/// <summary>
		/// The group LED flashes uncoloured while SaveMenu is set, flashes in the group's colour
		/// when the selected cue is in a group, and otherwise stays on in the colour at index
		/// GroupId.
		/// </summary>
		private void FreeDrive(HashSet<ItemsToUpdate> updateItems)
		{
			if (updateItems.Contains(ItemsToUpdate.GroupEdit) || updateItems.Contains(ItemsToUpdate.SelectedCue))
			{
				var currentCueGroup = EnableToolbox.GroupId;
				this.valuesInstance.SendToDisplays(LedValueEventArgs.Create(this.SaveMenu
					? LedStatus.Flash
					: currentCueGroup.InGroup
						? LedStatus.Flash
						: LedStatus.On,
					this.SaveMenu ? LedColourType.NotSet : ColourConstants.EditGroupLedColours[currentCueGroup.GroupId],
					LedColourType.NotSet));

				// groupEnabled is true in bypass, or when neither all-group mode nor a group
				// applies. In that case the group control is marked invalid for input and output.
				var groupEnabled = this.SearchClient || !this.SaveMenu && !currentCueGroup.InGroup;
				this.valuesInstance.SetOutputValidity(groupEnabled ? OutputValidity.OutputInvalid : OutputValidity.OutputValid, prepareAgain: true);
				this.valuesInstance.SetInputValidity(groupEnabled ? InputValidity.InputInvalid : InputValidity.InputValid, prepareAgain: true);

				// The mode LED flashes orange for SaveMenu, flashes green for SearchClient alone,
				// and is on and uncoloured when both are off.
				this.parentId.SendToDisplays(LedValueEventArgs.Create(this.SaveMenu || this.SearchClient ? LedStatus.Flash : LedStatus.On,
					this.SaveMenu ? LedColourType.Orange : this.SearchClient ? LedColourType.Green : LedColourType.NotSet, LedColourType.NotSet));
			}
		}
		#endregion
	}
}
