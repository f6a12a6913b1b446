/*
 * Holds the cue manager's selection, mode and bypass state, along with the operations that create,
 * insert, renumber, sort and retire cues. Most setters mark the manager as needing a save and
 * queue display refreshes through RequestUpdateDisplays. Some wrap the change in
 * InhibitDisplay/AllowDisplay so that several updates are grouped together. Reads of m_cueList and
 * the selected index go through m_cueListLock.Read, and structural changes go through Write. New
 * cues get a unique routing id, are hooked to filter and change events, and are added as child
 * project items; retired cues are unhooked and removed from the parent on a background task.
 * StartThreads launches the automation worker threads and only then turns on handling of user
 * input.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using System.Threading.Tasks;
using Options;
using PRIRORA.AudioServer;
using PRIRORA.AudioServer.Common;
using PRIRORA.AudioServer.Common.Pes;
using PRIRORA.AudioServer.Common.Pes.Exceptions;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.Console.Common;
using PRIRORA.Dante;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.Utils.Prirora.Console.SnaggingFilters;

namespace PRIRORA.AudioServer.CueAutomation
{
public partial class CueManager : IProjectItem, IProjectCallback, IIOActionProvider, IDisposable, IGrantsDspConnectionPermission
{
	/// <summary>
	/// Index of the selected cue in m_cueList, kept separately from CurrentCueIndex. The setter
	/// moves the selection-only event subscriptions onto the newly selected cue's scene filter and
	/// crossfade filter, so only that cue's filter edits raise selected-cue refreshes.
	/// </summary>
	private int SelectedCueIndex
	{
		get
		{
			using (m_cueListLock.Read("SelectedCueIndex"))
			{
				return m_selectedCueIndex;
			}
		}

		set
		{
			NeedToSave = true;
			using (m_cueListLock.Write("SelectedCueIndex"))
			{
				// Detach from the previously selected cue's filters first; otherwise the old cue
				// would keep raising selected-filter updates and reselecting the same cue would
				// stack duplicate handlers.
				if (m_selectedCueSceneFilter != null)
				{
					m_selectedCueSceneFilter.FilterChanged -= SelectedSceneFilterChanged;
					m_selectedCueSceneFilter.DisplayChanged -= SelectedSceneFilterDisplayChanged;
				}
				if (m_seletedCueCrossfadeFilter != null)
				{
					m_seletedCueCrossfadeFilter.FilterChanged -= SelectedCueCrossfadeFilterChanged;
				}
				
				// An out-of-range value is traced as an error and falls back to the first cue:
				// with 3 cues, both -1 and 3 select index 0.
				if (value >= 0 && value < m_cueList.Count)
					m_selectedCueIndex = value;
				else
				{
					s_trace.TraceEvent(TraceEventType.Error, 0, "SelectedCueIndex: Attempt to set the selected cue index to an invalid value {0} when the list has {1} Cues", value, m_cueList.Count);
					m_selectedCueIndex = 0;
				}

				m_selectedCueSceneFilter = m_cueList[m_selectedCueIndex].Scene.Filter;
				m_selectedCueSceneFilter.FilterChanged += SelectedSceneFilterChanged;
				m_selectedCueSceneFilter.DisplayChanged += SelectedSceneFilterDisplayChanged;

				m_seletedCueCrossfadeFilter = m_cueList[m_selectedCueIndex].Scene.CrossfadeFilter;
				m_seletedCueCrossfadeFilter.FilterChanged += SelectedCueCrossfadeFilterChanged;
 			}

			// The display request is made after the write lock is released, covering the
			// selection, its text, both filters and its input and output actions.
			RequestUpdateDisplays(
				ItemsToUpdate.SelectedCue,
				ItemsToUpdate.SelectedCueText,
				ItemsToUpdate.SelectedSceneCrossfadeFilter,
				ItemsToUpdate.SelectedSceneFileter,
				ItemsToUpdate.SelectedCueInputActions,
				ItemsToUpdate.SelectedCueOutputActions);

		}
	}

	/// <summary>
	/// Reads the index and the list under one read lock, so the id belongs to the cue that was
	/// selected at that moment.
	/// </summary>
	private int SelectedCueId
	{
		get
		{
			using (m_cueListLock.Read("SelectedCueId"))
			{
				return m_cueList[m_selectedCueIndex].UniqueId;
			}
		}
	}

	private Cue SelectedCue
	{
		get
		{
			using (m_cueListLock.Read("SelectedCue"))
			{
				return m_cueList[m_selectedCueIndex];
			}
		}
	}

	/// <summary>
	/// The bypass setters GoBypass, SkipBypass, TransitionBypass and CrossfadeBypass each flag a
	/// save and refresh only their own display item.
	/// </summary>
	public bool GoBypass
	{
		get { return m_goBypass; }
		set
		{
			NeedToSave = true;
			m_goBypass = value;
			RequestUpdateDisplays(ItemsToUpdate.GoBypass);
		}
	}

	public bool SkipBypass
	{
		get { return m_skipBypass; }
		set
		{
			NeedToSave = true;
			m_skipBypass = value;
			RequestUpdateDisplays(ItemsToUpdate.SkipBypass);
		}
	}

	public bool TransitionBypass
	{
		get { return m_transitionBypass; }
		set
		{
			NeedToSave = true;
			m_transitionBypass = value;
			RequestUpdateDisplays(ItemsToUpdate.TransitionBypass);
		}
	}

	public bool CrossfadeBypass
	{
		get { return m_crossfadeBypass; }
		set
		{
			NeedToSave = true;
			m_crossfadeBypass = value;
			RequestUpdateDisplays(ItemsToUpdate.CrossfadeBypass);
		}
	}

	/// <summary>
	/// Turning the scene id bypass on also clears s_tappedCueNumber to 0; turning it off leaves
	/// that value alone. The finally block re-allows display updates even if the refresh request
	/// throws.
	/// </summary>
	public bool SceneIdBypass
	{
		get { return m_sceneIdBypass; }
		set
		{
			NeedToSave = true;
			InhibitDisplay();
			try
			{
				m_sceneIdBypass = value;

				if (value)
				{
					s_tappedCueNumber = 0;
				}

				RequestUpdateDisplays(ItemsToUpdate.SceneIdBypass);
			}
			finally
			{
				AllowDisplay();
			}
		}
	}

	/// <summary>
	/// Choosing LastPreviewLast forces AutoId off through its setter, which nests its own
	/// InhibitDisplay/AllowDisplay pair inside this one. That is why both the mode and the AutoId
	/// items are refreshed here.
	/// </summary>
	private CueManagerMode OperationMode
	{
		get { return m_operationMode; }
		set
		{
			NeedToSave = true;
			InhibitDisplay();
			try
			{
				m_operationMode = value;

				if (m_operationMode == PRIRORA.NetworkTypes.CueManagerMode.LastPreviewLast)
				{
						AutoId = false;
				}

				RequestUpdateDisplays(ItemsToUpdate.OperationMode, ItemsToUpdate.AutoId);
			}
			finally
			{
				AllowDisplay();
			}
		}
	}


	/// <summary>
	/// Switching to Rolling invalidates the rolled-up snapshots under the cue list write lock.
	/// Switching to any other mode leaves them as they are.
	/// </summary>
	private AutomationSceneRecallMode RecallMode
	{
		get { return m_recallMode; }
		set
		{
			NeedToSave = true;

			InhibitDisplay();
			try
			{
				m_recallMode = value;

				RequestUpdateDisplays(ItemsToUpdate.RecallMode);

				if (m_recallMode == AutomationSceneRecallMode.Rolling)
				{
					using (m_cueListLock.Write("RecallMode"))
					{
						InvalidateRolledUpSnapshots();
					}
				}
			}
			finally
			{
				AllowDisplay();
			}
		}
	}

	/// <summary>
	/// Turning AutoId on renumbers every cue at once through RenumberAll. Turning it off keeps the
	/// existing numbers.
	/// </summary>
	private bool AutoId
	{
		get { return m_autoId; }
		set
		{
			NeedToSave = true;

			InhibitDisplay();
			try
			{
				m_autoId = value;

										if (AutoId) 
								{
										RenumberAll();
								}

								RequestUpdateDisplays(ItemsToUpdate.AutoId);
			}
			finally
			{
				AllowDisplay();
			}
		}
	}

	private MergeType MergeType
	{
		get { return m_mergeType; }
		set
		{
			NeedToSave = true;

			m_mergeType = value;
			RequestUpdateDisplays(ItemsToUpdate.MergeType);
		}
	}

	/// <summary>
	/// Unlike its neighbours, this setter flags a save but requests no display update.
	/// </summary>
	private bool OneShotArmed
	{
		get { return m_oneShotArmed; }
		set
		{
			NeedToSave = true;
			m_oneShotArmed = value;
		}
	}

	/// <summary>
	/// The group edit setters also trigger a pending-changes check, because they change whether
	/// edits spread to other cues in a group.
	/// </summary>
	internal bool GroupEditBypass
	{
		get { return m_groupEditBypass; }
		set
		{
			NeedToSave = true;
			m_groupEditBypass = value;
			TriggerCheckForPendingChanges();
			RequestUpdateDisplays(ItemsToUpdate.GroupEditBypass, ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
		}
	}

	internal bool GroupEditAll
	{
		get { return m_groupEditAll; }
		set
		{
			NeedToSave = true;
			m_groupEditAll = value;
			TriggerCheckForPendingChanges();
			RequestUpdateDisplays(ItemsToUpdate.GroupEditAll, ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
		}
	}

	internal bool GroupEditAllEnable
	{
		get { return m_groupEditAllEnable; }
		set
		{
			NeedToSave = true;
			m_groupEditAllEnable = value;
			TriggerCheckForPendingChanges();
			RequestUpdateDisplays(ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
		}
	}

	/// <summary>
	/// The only group edit setter here that does not set NeedToSave.
	/// </summary>
	internal GroupEditMode CurrentGroupEditMode
	{
		get { return m_currentGroupEditMode; }
		set
		{
			m_currentGroupEditMode = value;
			TriggerCheckForPendingChanges();
			RequestUpdateDisplays(ItemsToUpdate.GroupEdit);
		}
	}

	internal CueLockMode LockMode
	{
		get { return m_lockMode; }
		set
		{
			NeedToSave = true;
			m_lockMode = value;
			TriggerCheckForPendingChanges();
			RequestUpdateDisplays(ItemsToUpdate.LockedStatus, ItemsToUpdate.CueList);
		}
	}

	/// <summary>
	/// Turning auto store off also clears the group edit enable for the current cue. The
	/// pending-changes check runs after display updates are allowed again.
	/// </summary>
	private bool AutoStore
	{
		get { return m_autoStore; }
		set
		{
			NeedToSave = true;

			InhibitDisplay();
			try
			{
				m_autoStore = value;
				if (!m_autoStore)
				{
					SetCurrentCueEditGroupEnable(false);
				}

				RequestUpdateDisplays(ItemsToUpdate.AutoStore);
			}
			finally
			{
				AllowDisplay();
			}

			TriggerCheckForPendingChanges();
		}
	}

	private bool BypassTriggerTimes
	{
		get { return m_bypassTriggerTimes; }
		set
		{
			NeedToSave = true;
			m_bypassTriggerTimes = value;
			RequestUpdateDisplays(ItemsToUpdate.BypassTriggerTimes);
		}
	}

	private bool PreviewModeEnabled { get; set; }

	/// <summary>
	/// Does nothing unless the option CueAutomationSupportsPreview is set. The flag is raised
	/// before EnterPreviewMode and cleared only after ExitPreviewMode, so it reads true through
	/// both transitions.
	/// </summary>
	private void SetPreviewMode(bool previewMode)
	{
		if (Options.Options.CueAutomationSupportsPreview)
		{
			if (previewMode)
			{
				PreviewModeEnabled = true;
				EnterPreviewMode();
			}

			else
			{
				ExitPreviewMode();
				PreviewModeEnabled = false;
			}
		}
	}

	/// <summary>
	/// Subscribed to every registered cue's scene filter by RegisterNewCue. Any filter change, in
	/// any cue, invalidates the rolled-up snapshots under the write lock.
	/// </summary>
	private void AnySceneFilterChanged()
	{
		using (m_cueListLock.Write("AnySceneFilterChanged"))
		{
			InvalidateRolledUpSnapshots();
		}
	}

	/// <summary>
	/// Subscribed only to the selected cue's filter by the SelectedCueIndex setter.
	/// </summary>
	private void SelectedSceneFilterChanged()
	{
		s_trace.TraceEvent(TraceEventType.Verbose, 0, "SELECTED scene filter has changed.");

		RequestUpdateDisplays(ItemsToUpdate.SelectedSceneFileter);
		TriggerCheckForPendingChanges();

		NeedToSave = true;
	}
	/// <summary>
	/// Unlike SelectedSceneFilterChanged, this handler does not flag a save. It requests the filter
	/// refresh asynchronously with a 50 ms delay.
	/// </summary>
	private void SelectedSceneFilterDisplayChanged()
	{
		s_trace.TraceEvent(TraceEventType.Verbose, 0, "SELECTED scene filter display has changed.");

		const int displayAttemptCoolOffPeriodMs = 50;
		RequestUpdateDisplays(new HashSet<ItemsToUpdate> { ItemsToUpdate.SelectedSceneFileter }, syncAction:false, delayMs: displayAttemptCoolOffPeriodMs);

		TriggerCheckForPendingChanges();
	}

	/// <summary>
	/// Crossfade changes also refresh the cue list, not just the selected crossfade filter display.
	/// </summary>
	private void SelectedCueCrossfadeFilterChanged(object sender, CrossfadeFilter.CrossfadeFilterChangedEventArgs e)
	{
		RequestUpdateDisplays(ItemsToUpdate.SelectedSceneCrossfadeFilter, ItemsToUpdate.CueList);

		NeedToSave = true;
	}

	private List<bool> EditGroupEnables
	{
		get { return m_editGroupEnables; }
	}

	/// <summary>
	/// Ignored until StartThreads has launched every worker thread and set m_checkForUserInput.
	/// After that, each input marks both the changes snapshot and project snapshot items as needing
	/// a save.
	/// </summary>
	private void UserInput(object sender, EventArgs e)
	{
		if (m_checkForUserInput)
		{
			s_trace.TraceEvent(TraceEventType.Verbose, 0, "Cue manager sees user input from {0} value {1}", sender, e);
			TriggerCheckForPendingChanges();

			m_changesSnapshotProjectItem.NeedToSave = true;
			m_projectSnapshotProjectItem.NeedToSave = true;
		}
	}

	/// <summary>
	/// Clears the enables for group ids 0 to MaxGroupId - 1, so m_editGroupEnables must hold at
	/// least MaxGroupId entries.
	/// </summary>
	private void ResetEditGroupEnables()
	{
		for (int groupId = 0; groupId < CueGroupId.MaxGroupId; groupId++)
		{
			m_editGroupEnables[groupId] = false;
		}
	}

	/// <summary>
	/// Returns immediately; the threads are created on a thread-pool task. All five are background
	/// threads, so they do not keep the process alive. The change checker, filter optimiser and
	/// roller run at lowest priority. m_checkForUserInput is set last, so if any thread fails to
	/// start, user input stays ignored. The exception is rethrown only when
	/// ProcessUtil.UnhandledExceptionsTerminateProcess is set.
	/// </summary>
	public void StartThreads()
	{
		Task.Run(() =>
		{
			try
			{
				ThreadManager.AddAndSetDebugName("Start Automation Threads");
				var actionThread = new Thread(AutomationActionThread)
				{
					IsBackground = true,
					Name = "Automation Action",
					Priority = ThreadPriority.Normal
				};
				ThreadManager.Add(actionThread);
				actionThread.Start();

				var displayThread = new Thread(AutomationDisplayThread)
				{
					IsBackground = true,
					Name = "Automation Display",
					Priority = ThreadPriority.Normal
				};
				ThreadManager.Add(displayThread);
				displayThread.Start();

				m_checkForChangesThread = new Thread(AutomationCheckForChangesThread)
				{
					IsBackground = true,
					Name = "Automation Check for Changes",
					Priority = ThreadPriority.Lowest
				};
				ThreadManager.Add(m_checkForChangesThread);
				m_checkForChangesThread.Start();

				m_optimserThread = new Thread(FilterOptimiserThread)
				{
					IsBackground = true,
					Name = "Automation Filter Optimiser",
					Priority = ThreadPriority.Lowest
				};
				ThreadManager.Add(m_optimserThread);
				m_optimserThread.Start();

				var roller = new Thread(RollerThread)
				{
					IsBackground = true,
					Name = "Automation Roller",
					Priority = ThreadPriority.Lowest
				};
				ThreadManager.Add(roller);
				roller.Start();

				m_checkForUserInput = true;
			}
			catch (Exception exception)
			{
				s_trace.TraceEvent(TraceEventType.Error, 0, "StartThreads: {0}", exception);
				if (ProcessUtil.UnhandledExceptionsTerminateProcess)
				{
					throw;
				}
			}
			finally
			{
				ThreadManager.ClearDebugName();
			}
		});
	}

	/// <summary>
	/// Returns a new list holding the same Cue references. Callers can enumerate it without the
	/// lock while m_cueList itself changes, but the Cue objects are shared.
	/// </summary>
	internal List<Cue> GetCueListCopy()
	{
		using (m_cueListLock.Read("Cue List Copy"))
		{
			return new List<Cue>(m_cueList);
		}
	}

	/// <summary>
	/// Also true in the window where the manager is preparing to fire but the snapshot manager has
	/// not started yet.
	/// </summary>
	private bool Firing()
	{
		return Singleton<SnapshotManager>.Instance.Firing() || m_preparingToFire;
	}

	private bool FiringIndicated()
	{
		return m_firingIndicated;
	}

	/// <summary>
	/// Sets the mode and then flips the enable that applies. In group-all mode it flips
	/// GroupEditAllEnable. Otherwise it flips the current cue's group flag, but only if that group
	/// has more than one cue. For example, a group of 3 with two members toggles
	/// EditGroupEnables[3], while a single-member group leaves everything off. The baseline changes
	/// snapshot is captured only when the result is enabled in PendingChangesFromPress mode; in
	/// every other case it is cleared to null.
	/// </summary>
	private void ToggleCurrentCueGroupEditEnableAndSetMode(GroupEditMode mode)
	{
		using (m_cueListLock.Read("ToggleCurrentCueGroupEditEnableAndSetMode"))
		{
		    CurrentGroupEditMode = mode;

			bool newEnableState = false;

			if (!GroupEditBypass)
			{
				if (GroupEditAll)
				{
					GroupEditAllEnable = !GroupEditAllEnable;
					newEnableState = GroupEditAllEnable;
				}
				else if (m_cueList[CurrentCueIndex].GroupId.InGroup)
				{
					if (NumberOfCuesInThisGroup(m_cueList[CurrentCueIndex].GroupId.GroupId) > 1)
					{
						NeedToSave = true;
						EditGroupEnables[m_cueList[CurrentCueIndex].GroupId.GroupId] = !EditGroupEnables[m_cueList[CurrentCueIndex].GroupId.GroupId];
						newEnableState = EditGroupEnables[m_cueList[CurrentCueIndex].GroupId.GroupId];
					}
				}
			}

			m_changesAtGroupEditPressed = null;
			if (newEnableState && mode == GroupEditMode.PendingChangesFromPress)
			{
				m_changesAtGroupEditPressed = new Snapshot();
				Singleton<SnapshotManager>.Instance.StoreChangesSnapshot(m_changesAtGroupEditPressed, null);
			}

			TriggerCheckForPendingChanges();
		}

		NeedToSave = true;
		RequestUpdateDisplays(ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
	}

	/// <summary>
	/// Unlike the toggle, this does not check how many cues share the group. If the current cue is
	/// in no group and group-all mode is off, nothing changes apart from the refresh.
	/// </summary>
	private void SetCurrentCueEditGroupEnable(bool state)
	{	
		if (GroupEditAll)
		{
			GroupEditAllEnable = state;
		}
		else
		{
			using (m_cueListLock.Write("SetCurrentCueEditGroupEnable"))
			{
				if (m_cueList[CurrentCueIndex].GroupId.InGroup)
				{
					NeedToSave = true;
					EditGroupEnables[m_cueList[CurrentCueIndex].GroupId.GroupId] = state;
				}
			}
		}
		TriggerCheckForPendingChanges();
		RequestUpdateDisplays(ItemsToUpdate.GroupEdit, ItemsToUpdate.CueList);
	}

	/// <summary>
	/// Hides the section from the user and switches off both storing and recalling it, so a hidden
	/// section is not captured or applied.
	/// </summary>
	private void HideAndDisableSection(PerSceneFilter sceneFilter, AutoSection section)
	{
		sceneFilter.HideSectionFromUser(section);
		sceneFilter.SetSectionStore(section, false);
		sceneFilter.SetSectionRecall(section, false);
	}

	/// <summary>
	/// Steps m_lastUniqueRoutingId forward until no cue uses the value. For example, if the last id
	/// was 4 and a cue already holds 5, the result is 6.
	/// </summary>
	private ushort CreateUniqueRoutingId()
	{
		ushort newId;
		using (m_cueListLock.Read("CreateUniqueRoutingId"))
		{
			do
			{
				newId = ++m_lastUniqueRoutingId;
			} while (FindCueByRoutingId(newId) != null);
		}
		return newId;
	}

    /// <summary>
    /// The event subscriptions stay in place even if adding the child project item fails. That
    /// failure is traced and rethrown only under the process termination policy.
    /// </summary>
    private void RegisterNewCue(Cue cue)
    {
        cue.Scene.Filter.FilterChanged += AnySceneFilterChanged;
        cue.CueChanged += CueChanged;

        try
        {
            m_cuesParentProjectItem.AddChildProjectItem(cue.UniqueId);
        }
        catch (Exception exception)
        {
            s_trace.TraceEvent(TraceEventType.Error, 0, "RegisterNewCue: Failed to add child project item for Cue because {0}", exception);

            if (ProcessUtil.UnhandledExceptionsTerminateProcess)
            {
                throw;
            }
        }
    }

    /// <summary>
    /// Marks only the changed cue's child project item for saving, identified by its UniqueId.
    /// </summary>
    private void CueChanged(object sender, Cue.CueChangedEventArgs e)
    {
        m_cuesParentProjectItem.SetNeedToSaveOnChildProjectItem(e.UniqueId);
    }

    /// <summary>
    /// Each cue gets its own clone of the crossfade defaults. Its scene filter is a clone of the
    /// given filter, or a new filter built from m_sceneFilterDefaults when none is passed.
    /// </summary>
    private Cue CreateNewCue(PerSceneFilter sceneFilterToClone = null)
    {
        var newCue = new Cue(m_defaultCueName, (CrossfadeFilter) m_crossfadeDefaults.Clone(), (PerSceneFilter) sceneFilterToClone?.Clone() ?? new PerSceneFilter(m_sceneFilterDefaults), CreateUniqueRoutingId());

        RegisterNewCue(newCue);

        return newCue;
    }

    /// <summary>
    /// The Strict section is always hidden. The others depend on options: InLabel and OutLabel are
    /// hidden only on an inline console that also hides label filters. Without path linking
    /// display, the FileNameMediaDataType regularity is switched off as well.
    /// </summary>
    private void ConfigureSceneDefaultHiddenAndDisabledSections(PerSceneFilter sceneDefaultFilter)
    {
        if (Options.Options.HasSnapshottedPathFormat)
		{
			HideAndDisableSection(sceneDefaultFilter, AutoSection.Transform);
		}

		if (Options.Options.HasEffectsRack)
		{
			HideAndDisableSection(sceneDefaultFilter, AutoSection.EffectsRack);
            HideAndDisableSection(sceneDefaultFilter, AutoSection.PathEffectsRackOutputMute);
        }

		HideAndDisableSection(sceneDefaultFilter, AutoSection.Strict);

		if (Options.Options.HasPathLive)
		{
			HideAndDisableSection(sceneDefaultFilter, AutoSection.PathLive);
		}

		if (!Options.Options.DisplayAutoFiltersForLabels)
		{
			HideAndDisableSection(sceneDefaultFilter, AutoSection.Label);

			if (Options.Options.IsInlineConsole)
			{
				HideAndDisableSection(sceneDefaultFilter, AutoSection.InLabel);
				HideAndDisableSection(sceneDefaultFilter, AutoSection.OutLabel);
			}
		}
		
		if (!Options.Options.DisplayAutoFiltersForVcaGrouping)
		{
			HideAndDisableSection(sceneDefaultFilter, AutoSection.VcaGrouping);
		}
		
		if (Options.Options.HasFunctionPersistentLinks)
		{
			if (!Options.Options.DisplayAutoFiltersForPathLinking)
			{
				sceneDefaultFilter.SetRegularityStore(AssignerRegularity.FileNameMediaDataType, false);
				sceneDefaultFilter.SetRegularityRecall(AssignerRegularity.FileNameMediaDataType, false);

				HideAndDisableSection(sceneDefaultFilter, AutoSection.OutputClock);
			}
		}
	}

    /// <summary>
    /// Teardown and unhooking happen on the caller's thread. Removal from the parent project item
    /// runs on a task, so the caller does not wait for it; ResetCueList can wait for it when asked.
    /// </summary>
    private void RetireOldCue(Cue cue)
    {
        cue.TearDown();

        cue.Scene.Filter.FilterChanged -= AnySceneFilterChanged;
        cue.CueChanged -= CueChanged;

        Task.Run(() =>
        {
            try
            {
                ThreadManager.AddAndSetDebugName("CueManager.RetireOldCue");
                m_cuesParentProjectItem.RemoveChildProjectItem(cue.UniqueId);
            }
            catch (Exception exception)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "RetireOldCue: {0}", exception);
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        });       
	}

	/// <summary>
	/// m_cueList is null on the first call. The wait is capped at 10 * 1000 ms; a timeout is only
	/// traced, and the list is replaced either way.
	/// </summary>
	private void ResetCueList(bool waitForOldCuesToBeRemovedFromProjectItem)
	{
        if (m_cueList != null)
        {
            foreach (Cue cue in m_cueList)
            {
                RetireOldCue(cue);
            }
        }

	    if (waitForOldCuesToBeRemovedFromProjectItem)
	    {
	        if (!m_cuesParentProjectItem.WaitForProjectItemsCollectionToBeEmpty(timeOutMs: 10 * 1000))
	        {
	            s_trace.TraceEvent(TraceEventType.Error, 0, "ResetCueList: Failed to wait for Cues to be removed from Cues' parent project item!");
	        }
	    }

        m_cueList = new List<Cue>();
	}

	/// <summary>
	/// Leaves a list holding exactly one fresh cue, with both the current and selected index at 0.
	/// </summary>
	private void NewCueList(bool waitForOldCuesToBeRemovedFromProjectItem)
	{
		using (m_cueListLock.Write("NewCueList"))
		{
		    ResetCueList(waitForOldCuesToBeRemovedFromProjectItem);

			Cue cue = CreateNewCue();
			AddToCueList(cue);

			CurrentCueIndex = 0;
			SelectedCueIndex = 0;
		}		
	}

	/// <summary>
	/// Ignored while firing. The new cue clones the current cue's scene filter. Its number is built
	/// from the selected cue's number and the next cue's, or null as the next value when the
	/// selected cue is last. It is inserted after the selected cue and becomes both selected and
	/// current.
	/// </summary>
	private void CreateNewCueAndInsert()
	{
		if (!Firing())
		{
			InhibitDisplay();

			bool filterApplied = false;

			try
			{
				Cue newCue = CreateNewCue(CurrentCue.Scene.Filter);

                using (m_cueListLock.Read("CreateNewCueAndInsert"))
                {
                    CueNumber previousCueNumber;
                    CueNumber nextCueNumber = null;

                    previousCueNumber = m_cueList[SelectedCueIndex].CueNumber;
                    if (SelectedCueIndex < m_cueList.Count - 1)
                        nextCueNumber = m_cueList[SelectedCueIndex + 1].CueNumber;

                    newCue.CueNumber = new CueNumber(previousCueNumber, nextCueNumber);

                }

				// Captured before the insert, so the filter reapply below refers to the cue that
				// was current before the new one.
				m_lastCurrentChangesSnap = GetPendingChangesSnapshot();
				m_lastCurrentCueUniqueId = CurrentCueId;

				using (m_cueListLock.Write("CreateNewCueAndInsert"))
				{
					InsertIntoCueList(SelectedCueIndex + 1, newCue);
					++SelectedCueIndex;
					CurrentCueIndex = SelectedCueIndex;

					RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.UndoFire, ItemsToUpdate.LockedStatus);
				}

			    filterApplied = CheckReapplyAndUseFilter("CueNavigatorNew",
			        FilterSetMode.FromNewCueNumber,
			        new FilterIdent
			        {
			            CueIdForScene = m_lastCurrentCueUniqueId,
			            FilterType = FilterType.GlobalAndScene
			        });

                // Takes a new current snapshot for the new cue's scene after the filter is
                // applied. It then renumbers if AutoId is on, and invalidates the rolled-up
                // snapshots because the list has changed.
                Singleton<SnapshotManager>.Instance.TakeNewCurrentSnapshot(newCue.Scene);

				if (AutoId)
				{
					RenumberAll();
				}

				using (m_cueListLock.Write("CreateNewCueAndInsert"))
				{
					InvalidateRolledUpSnapshots();
				}
			}
			finally
			{
				AllowDisplay();

			    // UnuseFilter is called only when CheckReapplyAndUseFilter reported that it
			    // applied one, which keeps the two calls paired.
			    if (filterApplied)
			    {
			        UnuseFilter();
			    }

				TriggerCheckForPendingChanges();
			}
		}
	}

	/// <summary>
	/// Numbers cues in list order, building each from its predecessor's newly assigned number; the
	/// first cue is built from null.
	/// </summary>
	private void RenumberAll()
	{
	using (m_cueListLock.Write("RenumberAll"))
		{
			for (int i = 0; i < m_cueList.Count; i++)
			{
			    m_cueList[i].CueNumber = new CueNumber(i > 0 ? m_cueList[i - 1].CueNumber : null);
			}
		}
		RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCueText);
	}

	/// <summary>
	/// Sorts by CueNumber, with null numbers first. List.Sort is not stable, so cues with equal
	/// numbers may change their relative order. Both the cues' parent item and the manager are
	/// flagged for saving.
	/// </summary>
	private void ReorderAll()
	{
	    using (m_cueListLock.Write("ReorderAll"))
		{
			m_cueList.Sort((x, y) =>
			{
				if (x.CueNumber == null && y.CueNumber == null) return 0;
				if (x.CueNumber == null) return -1; // x goes first
				// A null right-hand number sorts first as well, so this comparison stays symmetric.
				if (y.CueNumber == null) return 1;

				return x.CueNumber.CompareTo(y.CueNumber);
			});

		}
		m_cuesParentProjectItem.NeedToSave = true;
		NeedToSave = true;
		RequestUpdateDisplays(ItemsToUpdate.CueList, ItemsToUpdate.SelectedCue);
	}

	/// <summary>
	/// True only when group edit is not bypassed and one of two cases holds. Either group-all mode
	/// is on with its enable set, or the current cue is in a group whose enable is set and at least
	/// one other cue shares that GroupId. Group membership is compared with Equals; the current cue
	/// is excluded by UniqueId.
	/// </summary>
	private bool GroupEditEnabledForCurrentCue()
	{
		using (m_cueListLock.Read("GroupEditEnabledForCurrentCue"))
		{
			if (GroupEditBypass)
				return false;

			if (GroupEditAll)
			{
				return GroupEditAllEnable && !GroupEditBypass;
			}

			if (!m_cueList[CurrentCueIndex].GroupId.InGroup)
				return false;

			if (!EditGroupEnables[m_cueList[CurrentCueIndex].GroupId.GroupId])
				return false;

			var otherCuesInThisGroup =
				m_cueList
					.Where(cue => cue.UniqueId != m_cueList[CurrentCueIndex].UniqueId)
					.Where(cue => cue.GroupId.Equals(m_cueList[CurrentCueIndex].GroupId));

			return otherCuesInThisGroup.Any();
		}
	}
}
}
