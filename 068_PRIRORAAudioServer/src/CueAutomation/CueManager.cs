/*
 * Keeps the single cue manager: a list of cues with a current-cue index, guarded by a recursive
 * reader-writer lock, plus the state that drives cue navigation, filtering, preview and displays.
 * The constructor registers the manager and three helper project items for serialization, builds a
 * default cue list while displays are held off, and hooks snapshot, timecode and project lifecycle
 * events. A background thread wakes on an auto-reset event and inspects pending changes against
 * the current cue's filter combiner. With auto store on and the cue unlocked it writes them into
 * the current cue; otherwise it captures them into a changes snapshot and tracks changes made
 * since group edit was pressed. WaitForAutoStore lets a caller wait briefly for a store in
 * progress.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Runtime.Serialization.Json;
using System.Threading;

using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.DSP;
using PRIRORA.AudioServer.EventSources;
using PRIRORA.AudioServer.NetworkNodeReceiveDef;
using PRIRORA.AudioServer.NetworkNodeSendDef;
using PRIRORA.AudioServer.ProjectLib;
using PRIRORA.AudioServer.ProjectLib.ProjectOptions;
using PRIRORA.AudioServer.RoutingInterface;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.IOActionManagement;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Snapshots;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.NetworkTypes.VFx.LedEvents;
using PRIRORA.NetworkTypes.VFx.VCockpitButton;
using PRIRORA.ProjectLib;
using PRIRORA.ProjectLib.Interfaces;
using PRIRORA.RoutingEngine;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;
using PRIRORA.Utils.Prirora.Console.Processing;
using PRIRORA.Utils.Prirora.Display;

using AssignerFunction = PRIRORA.AssignerLib.AssignerFunction;
using ConnectionUtilities = PRIRORA.AudioServer.ProjectLib.ConnectionUtilities;
using CueValueEventArgs = PRIRORA.NetworkTypes.CueValueEventArgs;
using DCEUtilities = PRIRORA.AudioServer.ProjectLib.DCEUtilities;
using UnlockingAutomationMode = PRIRORA.AudioServer.ProjectLib.ProjectOptions.Options.UnlockingAutomationMode;

namespace PRIRORA.AudioServer.CueAutomation
{
	using AutoStoreMode = UnlockingAutomationMode.AutoStoreMode;


	public partial class CueManager : IProjectItem, IProjectCallback, PRIRORA.IOActionManagement.IIOActionProvider
                         , IDisposable
        , IGrantsDspConnectionPermission
    {
        /// <summary>
        /// Used twice: as the longest WaitForAutoStore will poll, and as the sleep between passes
        /// of the check-for-changes thread.
        /// </summary>
        const int WaitForAutoStoreTimeoutMs = 1000;
        /// <summary>
        /// Null means no pending changes; only StorePendingChangesToChangesSnapshot assigns a
        /// non-null value, and only when the new snapshot holds at least one memento.
        /// </summary>
        private Snapshot m_currentChangesSnap;
		/// <summary>
		/// True when pending changes still hold something after subtracting the snapshot captured
		/// at the group edit press (m_changesAtGroupEditPressed).
		/// </summary>
		private bool m_changesFromPress;
		/// <summary>
		/// Raised around the auto store in CheckForPendingChanges and polled by WaitForAutoStore.
		/// </summary>
		private bool m_autoStoring;

		private Thread m_checkForChangesThread;
		/// <summary>
		/// Set by TriggerCheckForPendingChanges to wake AutomationCheckForChangesThread; being
		/// auto-reset, several sets before the thread waits yield a single wakeup.
		/// </summary>
		private readonly AutoResetEvent m_waitForChanges = new AutoResetEvent(false);
		/// <summary>
		/// WaitForAutoStore raises the thread above this priority only while it waits, then
		/// restores it.
		/// </summary>
		private const System.Threading.ThreadPriority CheckForChangesThreadDefaultPriority = System.Threading.ThreadPriority.Lowest;

		private const MergeType DefaultMergeType = MergeType.Merge;
        private const bool DefaultGroupEditBypass = false;
        private const bool DefaultGroupEditAll = false;
        private const bool DefaultGroupEditAllEnable = false;
        private const GroupEditMode DefaultGroupEditMode = GroupEditMode.AllPendingChanges;
        private const CueManagerMode DefaultMode = CueManagerMode.Normal;
        private const AutomationSceneRecallMode DefaultRecallMode = AutomationSceneRecallMode.Crossfade;
        private const bool DefaultBypassTriggerTimes = false;
        private const bool DefaultGoBypass = false;
        private const bool DefaultSkipBypass = false;
        private const bool DefaultAutoStore = false;
        private const bool DefaultAutoId = true;
        private const bool DefaultCrossfadeBypass = false;
        private const bool DefaultTransitionBypass = false;
		private const bool DefaultSceneIdBypass = false;
        private const CueLockMode DefaultCueLockedMode = CueLockMode.Unlocked;
        private const bool DefaultOneShotArmed = true;
		const int MaxAllowedCues = 500;
		const string CueListFullMessage = "The Cue List is full. You must delete some Cues before you can create new ones.";
		const string CueListInsufficientSpaceMessage = "There is insufficient space in the Cue List for this operation.";

		/// <summary>
		/// Read and replaced under m_cueListLock in the index and current-cue properties below.
		/// </summary>
		private List<Cue> m_cueList;
        private CueManager.AutoCmd m_cueToFire = null;
        private readonly object m_cueToFireLock = new Object();
        private int m_currentCueIndex;
		private Snapshot m_lastCurrentChangesSnap;
		private int m_lastCurrentCueUniqueId;
		private int m_lastSuccessfulCueFiredId;
		private int m_selectedCueIndex;

        [field: NonSerialized]
        private HashSet<ItemsToUpdate> AllItemsToUpdate { get; } = new HashSet<ItemsToUpdate>();

        /// <summary>
        /// The subset of display items that belong to the cue navigator display.
        /// </summary>
        [field: NonSerialized]
        private IEnumerable<ItemsToUpdate> CueNavigatorDisplayItemsToUpdate { get; } = new HashSet<ItemsToUpdate>
        {
            ItemsToUpdate.GroupEdit, 
			ItemsToUpdate.CueList, 
			ItemsToUpdate.SelectedCue, 
			ItemsToUpdate.SelectedCueText, 
			ItemsToUpdate.CurrentCue, 
			ItemsToUpdate.CurrentCueHasChanges, 
			ItemsToUpdate.AllSkipped, 
			ItemsToUpdate.GoBypass, 
			ItemsToUpdate.SkipBypass, 
			ItemsToUpdate.BypassTriggerTimes, 
			ItemsToUpdate.BypassInputActions, 
			ItemsToUpdate.CrossfadeBypass, 
			ItemsToUpdate.GroupEditBypass, 
			ItemsToUpdate.BypassOutputActions, 
			ItemsToUpdate.TransitionBypass, 
			ItemsToUpdate.GroupEditAll, 
			ItemsToUpdate.SceneIdBypass
        };

		private MergeType m_mergeType = DefaultMergeType;
        private bool m_groupEditBypass = DefaultGroupEditBypass;
        private bool m_groupEditAll = DefaultGroupEditAll;
        private bool m_groupEditAllEnable = DefaultGroupEditAllEnable;
        private GroupEditMode m_currentGroupEditMode = DefaultGroupEditMode;
        private CueManagerMode m_operationMode = DefaultMode;
        private AutomationSceneRecallMode m_recallMode = DefaultRecallMode;
        private bool m_bypassTriggerTimes = DefaultBypassTriggerTimes;
        private bool[] m_bypassInputActions = new bool[3];
        private bool m_oneShotArmed = true;
        private bool[] m_bypassOutputActions = new bool[9];
        private int m_previewSelectedCueIndex;
        private int m_previewActiveCueIndex;

        private AutoResetEvent m_waitForAction = new AutoResetEvent(false);
		private bool m_goBypass;
        private bool m_skipBypass;
        private bool m_sceneIdBypass;

        private ulong m_rollerThreadTriggerTime;
        private object m_updateDisplaysLock = new object();

        private bool m_autoStore = DefaultAutoStore;
		private bool m_autoId = DefaultAutoId;
		private PerSceneFilter m_globalFilter;
        private PerSceneFilter m_globalFilterDefaults;
        private PerSceneFilter m_sceneFilterDefaults;
        private ProtectFilter m_protectFilter;
        private ISnapshotFilter m_globalAndProtectFilter;
        private GlobalFilter m_projectFilter;
        private GlobalFilter m_projectFirstFireFilter;
        private GlobalFilter m_projectSaveChangesFilter;
        private CrossfadeFilter m_crossfadeDefaults = new CrossfadeFilter();
        private bool m_crossfadeBypass;
        private bool m_transitionBypass;
        private bool m_exitViaHomeBtn;
        private bool m_previewTransitionBypass;
        private bool m_previewCrossfadeBypass;
        private bool m_previewBypassTriggerTimes;
        private bool[] m_previewBypassOutputActions;
        private bool[] m_previewBypassInputActions;
        private PerSceneFilter m_previewSceneFilter = null;
        private FilterCombiner m_currentCueFilterCombiner;
        private FilterCombiner m_applyingFilterCombiner;
        private int m_applyingFilterCombinersStoreScenesCueId;
        private int m_applyingFilterCombinersRecallScenesCueId;
        private FilterCombiner m_rolledSceneFilterCombiner;
        private int m_rolledSceneFilterCueId;
        private PerSceneFilter m_rolledSceneFilter;
        private readonly object m_rolledSceneFilterLock = new object();
        private bool m_filtersInUse;
        private string m_filterUser;
        private readonly object m_filterSettingsLock = new object();
        private FilterIdent m_storeFilterSet = new FilterIdent { FilterType = FilterType.NotSet };
        private FilterIdent m_recallFilterSet = new FilterIdent { FilterType = FilterType.NotSet };
        private bool m_stopOptimising;
        private bool m_optimising;
        private readonly AutoResetEvent m_waitForOptimisationNeeded = new AutoResetEvent(false);
        private FilterIdent m_optimisingStoreFilter = new FilterIdent { FilterType = FilterType.NotSet };
        private FilterIdent m_optimisingRecallFilter = new FilterIdent { FilterType = FilterType.NotSet };
        private long m_lastFireTime = 0;
        private double m_transitionProgress = 0;
        private bool m_previewForcesDspDisconnect;
        private bool m_previousFireCancelled;
        private bool m_preparingToFire;
		private bool m_firingIndicated;
        /// <summary>
        /// One enable per cue group id from 0 to CueGroupId.MaxGroupId inclusive, all starting
        /// false.
        /// </summary>
        private readonly List<bool> m_editGroupEnables = new List<bool>(Enumerable.Repeat(false, CueGroupId.MaxGroupId + 1));
        private PerSceneFilter m_selectedCueSceneFilter;
        private CrossfadeFilter m_seletedCueCrossfadeFilter;
        private readonly string m_defaultCueName = "Scene";
        private bool m_invalidateDuringSet;
        CFrameRate m_currentFrameRate;
        bool m_checkForUserInput;
        private Thread m_optimserThread;
        private ushort m_lastUniqueRoutingId;
        /// <summary>
        /// SupportsRecursion lets a thread that already holds this lock take it again without
        /// deadlocking, for example when the CurrentCueIndex setter calls other members while
        /// holding the write lock.
        /// </summary>
        readonly ReaderWriterLockSlim m_cueListLock = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private readonly ChangesSnapshotProjectItem m_changesSnapshotProjectItem;
		private readonly ProjectSnapshotProjectItem m_projectSnapshotProjectItem;
		private readonly CuesParentProjectItem m_cuesParentProjectItem;
		private PreviewProjectSnapshotProjectItem m_previewProjectSnapshotProjectItem;
		private ProjectItemMemento m_previewProjectMemento;
		private PreviewChangesSnapshotProjectItem m_previewChangesSnapshotProjectItem;
		private ProjectItemMemento m_previewChangesMemento;
		private Snapshot m_changesAtGroupEditPressed;

        private const int CurrentIProjectItemMajorVersion = 9; 
		public const int CurrentIProjectItemMinorVersion = 36;
		private bool m_cueManagerLoading = false;
		private bool m_cueManagerClearing = false;
		private bool m_projectLoadingOrClearing = false;
		private bool m_inhibitInputActionsDuringProjectLoadClear;
        private Scene m_previewScene;
		private bool m_isExitingPreview;
		private bool m_showFireStats = false;
        private bool m_previewDiagnosticsEnabled = false;
        private static int s_tappedCueNumber;
		private readonly List<AssignerFunction> m_assignerFunctions = new List<AssignerFunction>();
		private CueLockMode m_lockMode = DefaultCueLockedMode;
		/// <summary>
		/// Assigned only as the constructor's last step, so TheCueManager stays null until
		/// construction completes.
		/// </summary>
		private static CueManager s_theCueManager;
		static Action<Cue> s_legacyRouteActionsToSyncCardAction;
		private readonly AutoResetEvent m_waitForDisplayUpdateRequired = new AutoResetEvent(false);
		private readonly AutoResetEvent m_waitForRollupRequired = new AutoResetEvent(false);

		private bool m_updateDisplays;
        private readonly object m_displayInhibitCountLock = new object();

		private List<CueValueEventArgs> m_lastCuelist;
		private List<bool> m_lastGroupActiveStates;
		private long m_displayHoldOffUntil;
		private int m_displayInhibitCount;
		private int m_lastProgressId;

		private HashSet<ItemsToUpdate> m_itemsToUpdate = new HashSet<ItemsToUpdate>();

		private ReadonlyBoolAssignerFunction m_previewModeEnabled;
		private CmdLevel m_cuemanLevel;
		private AssignerFunction m_cueNavigatorAbs;
		private AssignerFunction m_cueNavigatorRel;
		private AssignerFunction m_cueNavigatorGroupEdit;
		private AssignerFunction m_cueNavigatorGroupEditFromPress;
		private AssignerFunction m_cueManagerOpeationMode;
		private AssignerFunction m_cueNavigatorOperationModeName;
		private AssignerFunction m_cueNavigatorAutoStore;
		private CueNavigatorDisplayAssignerFunction m_navigatorDisplay;
		private CueListDisplayAssignerFunction m_cueListDisplay;
		private AssignerFunction m_progressDisplay;
		private AssignerFunction m_cueNavigatorNew;
		private AssignerFunction m_cueNavigatorFire;
		private AssignerFunction m_cueNavigatorFireNext;
		private AssignerFunction m_cueNavigatorFirePrev;
		private AssignerFunction m_cueNavigatorSelectAndFireNext;
		private AssignerFunction m_cueNavigatorSelectAndFirePrev;
		private AssignerFunction m_cueNavigatorStore;
		private LedEventTriggerSwitchAssignerFunction m_cueNavigatorUp;
		private LedEventTriggerSwitchAssignerFunction m_cueNavigatorDown;
		private AssignerFunction m_cueNavigatorHome;
		private AssignerFunction m_cueNavigatorPreview;
		private AssignerFunction m_cueNavigatorGroup;
		private EventTriggerSwitchAssignerFunction m_cueNavigationGroupMode;
		private AssignerFunction m_cueNavigatorAutoId;
		private AssignerFunction m_cueNavigatorReorderList;
		private AssignerFunction m_cueNavigatorUndoFire;
		private CrossfadeFilterDisplayAssignerFunction m_selectedCueCrossfadeDisplay;
		private CrossfadeFilterDisplayAssignerFunction m_defaultCrossfadeDisplay;
		private PerSceneFilterDisplayAssignerFunction m_slectedCueStoreRecallFilterDisplay;
		private PerSceneFilterDisplayAssignerFunction m_fineGlobalFilterDisplay;
		private InputActionsAssignerFunction m_selectedCueInputActions;
		private OutputActionsAssignerFunction m_selectedCueOutputActions;
		private StringDisplayAssignerFunction m_selectedCueTextDisplay;
		private AssignerFunction m_recallModeDisplay;
		private CueNavigatorScrollAssignerFunction m_cueNavigatorScroll;

		public CueManager(string defaultCueName = null)
        {
			// A second construction is reported here because the static instance is already set.
			PriroraAssert.Assert(s_theCueManager == null, "Only one CueManger can be created!");

			// A null, empty or whitespace name keeps the default "Scene".
			if (!string.IsNullOrWhiteSpace(defaultCueName))
				m_defaultCueName = defaultCueName;

			AddDiagnostics();
			// The changes snapshot item below is given m_projectSaveChangesFilter, which has no
			// field initializer, so filter setup has to run first.
			InitialiseFilters();

			// The manager itself is saved both with a protobuf model and as an LZ4-compressed data
			// contract of CueManagerMemento, with a callback that picks the scheme from the stored
			// version.
			var pi = ProjectHolder.Instance.TheClient;
			pi.AddProjectItem(this);
			pi.AddProtoBufSerialization(this, MakeModel());
			pi.AddDataContractLz4Serialization(this, new List<Type>() { typeof(CueManagerMemento) });
			pi.RegisterItemSerializationSchemeCallback(this, GetMementoSerializationSchemeFromVersion);

			// Each of the three helper items is added and registered the same way: protobuf model
			// plus a version-to-scheme callback.
			m_changesSnapshotProjectItem = new ChangesSnapshotProjectItem(m_projectSaveChangesFilter);
			pi.AddProjectItem(m_changesSnapshotProjectItem);
			pi.AddProtoBufSerialization(m_changesSnapshotProjectItem, m_changesSnapshotProjectItem.MakeModel());
			pi.RegisterItemSerializationSchemeCallback(m_changesSnapshotProjectItem, m_changesSnapshotProjectItem.GetMementoSerializationSchemeFromVersion);

			m_projectSnapshotProjectItem = new ProjectSnapshotProjectItem();
			pi.AddProjectItem(m_projectSnapshotProjectItem);
			pi.AddProtoBufSerialization(m_projectSnapshotProjectItem, m_projectSnapshotProjectItem.MakeModel());
			pi.RegisterItemSerializationSchemeCallback(m_projectSnapshotProjectItem, m_projectSnapshotProjectItem.GetMementoSerializationSchemeFromVersion);

			m_cuesParentProjectItem = new CuesParentProjectItem();
			pi.AddProjectItem(m_cuesParentProjectItem);
			pi.AddProtoBufSerialization(m_cuesParentProjectItem, m_cuesParentProjectItem.MakeModel());
			// Individual cues are indexed children of this parent item; they default to ProtoBuf2
			// and use the CueProjectItem model.
			pi.SetIndexedItemDefaultSerializationScheme(m_cuesParentProjectItem, MementoSerializationScheme.ProtoBuf2);
			pi.RegisterItemSerializationSchemeCallback(m_cuesParentProjectItem, m_cuesParentProjectItem.GetMementoSerializationSchemeFromVersion);
			pi.AddIndexedItemProtoBufSerialization(m_cuesParentProjectItem, CueProjectItem.MakeModel());

			CreateFrontPanelFunctions();
            InhibitDisplay(); // Explicitly allow for NewCueList()
			// Builds the initial cue list; the argument is passed as false.
			NewCueList(false);

            // Snapshot upgrade and downgrade notifications are forwarded to the generic snapshot
            // storage start/end handlers.
            Snapshot.SnapshotUpgradeStart += SnapshotStorageGenericStorage.UpgradeStarts;
            Snapshot.SnapshotUpgradeComplete += SnapshotStorageGenericStorage.UpgradeEnds;
            Snapshot.SnapshotDowngradeStart += SnapshotStorageGenericStorage.DowngradeStarts;
            Snapshot.SnapshotDowngradeComplete += SnapshotStorageGenericStorage.DowngradeEnds;

			((PRIRORA.AssignerLib.FunctionViewer.FunctionViewerControl)PRIRORA.Utils.Prirora.Console.LargeFormat.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate).ValueChanged += CurrentFrameRateValueChanged;
			m_currentFrameRate = PRIRORA.Utils.Prirora.Console.LargeFormat.SettingsViewer.SystemSettingsViewer.TheSettingsViewer.CurrentReceivedTimecodeFrameRate.GetFrameRate();

            // The preview system exists only when the cue automation options enable preview.
            if (Options.Options.CueAutomationSupportsPreview)
                InitialisePreviewSystem();
			
            AllowDisplay(false); // we're inhibited here from the InhibitDisplay() above.

			// Runs after displays are allowed again, so everything is redrawn once the setup above
			// is complete.
			UpdateAllDisplays();
            SnapshotManager.Instance.UserInput += UserInput;

			((PRIRORA.ProjectLib.Server)ProjectHolder.Instance.TheServer).Callbacks.AddCallback(CallbackOpType.ProjectNewLoading, this);
			((PRIRORA.ProjectLib.Server)ProjectHolder.Instance.TheServer).Callbacks.AddCallback(CallbackOpType.ProjectLoaded, this);
			((PRIRORA.ProjectLib.Server)ProjectHolder.Instance.TheServer).Callbacks.AddCallback(CallbackOpType.ProjectAppSpecificSection, this);
			((PRIRORA.ProjectLib.Server)ProjectHolder.Instance.TheServer).Callbacks.AddCallback(CallbackOpType.ProjectCleared, this);
			((PRIRORA.ProjectLib.Server)ProjectHolder.Instance.TheServer).Callbacks.AddCallback(CallbackOpType.ProjectNewClearing, this);
			((PRIRORA.ProjectLib.Server)ProjectHolder.Instance.TheServer).Callbacks.AddCallback(CallbackOpType.ProjectLoadFailed, this);
			
			s_theCueManager = this;
        }

		public static CueManager TheCueManager => s_theCueManager;

		public static bool CueManagerInitialised => s_theCueManager != null;

		internal CueFireStats CueFireStats { get; set; }

		private int CurrentCueIndex
		{
			// Reads under the read lock so the index is not seen half-way through a setter.
			get
			{
				using (m_cueListLock.Read(nameof(CurrentCueIndex)))
				{
					return m_currentCueIndex;
				}
			}
			// NeedToSave is set before validation, so it is set even when the value is rejected. A
			// valid value in PendingChangesFromPress mode first clears the old cue's edit group
			// enable (only if the old index is in range) and drops back to AllPendingChanges. The
			// index then moves, and the filter combiner's secondary filter becomes the new cue's
			// scene filter, so change detection follows the new cue. Example: with 3 cues, setting
			// 3 logs "invalid value 3 when the list has 3 Cues" and leaves the index unchanged.
			// The display request runs after the lock is released, for valid and invalid values
			// alike.
			set
			{
				NeedToSave = true;
				using (m_cueListLock.Write(nameof(CurrentCueIndex)))
				{
					if (value < m_cueList.Count && value >= 0)
					{
						if (m_currentGroupEditMode == GroupEditMode.PendingChangesFromPress)
						{
							if (m_currentCueIndex < m_cueList.Count && m_currentCueIndex >= 0)
								SetCurrentCueEditGroupEnable(false);
							CurrentGroupEditMode = GroupEditMode.AllPendingChanges;
						}
						m_currentCueIndex = value;
						m_currentCueFilterCombiner.SetSecondaryFilter(m_cueList[m_currentCueIndex].Scene.Filter);
					}
					else
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, "CurrentCueIndex: Attempt to set the current index to an invalid value {0} when the list has {1} Cues", value, m_cueList.Count);
					}
				}
				RequestUpdateDisplays(new[] { ItemsToUpdate.CurrentCue, ItemsToUpdate.GroupEdit, ItemsToUpdate.SelectedCueText });
			}
		}

		/// <summary>
		/// Requires the list to hold the current index; with an empty list, indexing throws the
		/// list's out-of-range exception.
		/// </summary>
		public int CurrentCueId
		{
			get
			{
				using (m_cueListLock.Read(nameof(CurrentCueId)))
				{
					return m_cueList[m_currentCueIndex].UniqueId;
				}
			}
		}

		/// <summary>
		/// Returns the cue object itself from the list under the read lock; the lock covers only
		/// the lookup, not later use of the cue.
		/// </summary>
		public Cue CurrentCue
		{
			get
			{
				using (m_cueListLock.Read(nameof(CurrentCue)))
				{
					return m_cueList[m_currentCueIndex];
				}
			}
		}

		/// <summary>
		/// Only signals the background thread; the check itself runs there, at most once per
		/// second.
		/// </summary>
		private void TriggerCheckForPendingChanges()
		{
			m_waitForChanges.Set();
		}

		/// <summary>
		/// True only for an existing snapshot with at least one memento.
		/// </summary>
		private bool CurrentCueHasPendingChanges => m_currentChangesSnap != null && m_currentChangesSnap.NumMementos > 0;

		private Snapshot GetPendingChangesSnapshot()
		{
			return m_currentChangesSnap;
		}

		/// <summary>
		/// Builds a fresh snapshot through the snapshot manager with the current cue's combined
		/// filter, and stores null rather than an empty snapshot.
		/// </summary>
		private void StorePendingChangesToChangesSnapshot()
		{
			var changeSnap = new Snapshot();
			SnapshotManager.Instance.StoreChangesSnapshot(changeSnap, m_currentCueFilterCombiner);

			m_currentChangesSnap = changeSnap.NumMementos > 0 ? changeSnap : null;
		}

		/// <summary>
		/// Returns at once when the check thread was never created. Otherwise it raises that thread
		/// to Highest so a running store can finish sooner, then polls m_autoStoring every 10 ms
		/// for up to 1000 ms and logs on timeout. The finally block restores the original priority
		/// on both the normal and the timeout return. Example: a store ending 35 ms in returns
		/// after about four polls.
		/// </summary>
		private void WaitForAutoStore()
		{
			ThreadPriority? originalPriority = null;
		
			try
			{
				if (m_checkForChangesThread == null)
					return;

				originalPriority = m_checkForChangesThread.Priority;
				m_checkForChangesThread.Priority = ThreadPriority.Highest;
				var startTime = Environment.TickCount;
				while (m_autoStoring)
				{
					if (Environment.TickCount - startTime > WaitForAutoStoreTimeoutMs)
					{
						s_trace.TraceEvent(TraceEventType.Error, 0, "WaitForAutoStore: Timed out waiting for Auto Store to complete.");
						return;
					}
					Thread.Sleep(10);
				}
			}
			finally
			{
				if (originalPriority != null)
					m_checkForChangesThread.Priority = originalPriority.Value;
			}
		}
		
		/// <summary>
		/// Runs on the check thread; both branches end by refreshing the "current cue has changes"
		/// display.
		/// </summary>
		private void CheckForPendingChanges()
        {
	        s_trace.TraceEvent(TraceEventType.Information, 0, "Checking for changes");

			// Auto store applies only when it is on and the current cue is unlocked; a locked cue
			// falls through to change capture.
			if (AutoStore && IsCueUnLocked(CurrentCue))
			{
				if (!Firing() && !m_previousFireCancelled)
				{
					// Cleared before storing, because changes written into the cue are no longer
					// pending.
					m_currentChangesSnap = null;
					if (SnapshotManager.Instance.PendingChanges(m_currentCueFilterCombiner))
					{
						m_autoStoring = true;
						// Firing is tested again after m_autoStoring is raised, so a fire that
						// starts between the two tests skips the store; m_autoStoring is lowered
						// either way.
						if (!Firing() && !m_previousFireCancelled)
						{
							long before = Environment.TickCount;
							StoreChangesToCurrentCue();
							long after = Environment.TickCount;
							s_trace.TraceEvent(TraceEventType.Information, 0, "Store changes to current Cue took {0}ms", after - before);
						}
						m_autoStoring = false;
					}
				}
			}
			else
			{
				// Existing changes are captured again without asking the snapshot manager first;
				// this also turns a change set that has since emptied back into null.
				if (CurrentCueHasPendingChanges)
				{
					StorePendingChangesToChangesSnapshot();
				}
				else if (SnapshotManager.Instance.PendingChanges(m_currentCueFilterCombiner))
				{
					long before = Environment.TickCount;
					StorePendingChangesToChangesSnapshot();
					long after = Environment.TickCount;
					s_trace.TraceEvent(TraceEventType.Information, 0, "Store changes to changes snap took {0}ms", after - before);
				}
				else
					m_currentChangesSnap = null;
				
				// Tracks changes since the group edit press only in PendingChangesFromPress mode
				// with group edit enabled for the current cue; any other state clears the flag.
				if (GroupEditEnabledForCurrentCue() && m_currentGroupEditMode == GroupEditMode.PendingChangesFromPress)
				{
					if (m_currentChangesSnap != null)
					{
						var beforeSnap = m_changesAtGroupEditPressed;
						Snapshot currentChangesFromPress;
						// Without a press snapshot the flag keeps its previous value. The clone
						// keeps Subtract from altering m_currentChangesSnap.
						if (beforeSnap != null)
						{
							currentChangesFromPress = (Snapshot) m_currentChangesSnap.Clone();
							currentChangesFromPress.Subtract(beforeSnap, null);
							m_changesFromPress = currentChangesFromPress.NumMementos > 0;
						}
					}
					else
						m_changesFromPress = false;
				}
				else
					m_changesFromPress = false;
			}

			UpdateSelectedDisplays(new HashSet<ItemsToUpdate> { ItemsToUpdate.CurrentCueHasChanges });
        }
		
		/// <summary>
		/// Registers with ThreadManager and loops until the application shuts down. A pass that
		/// finds the manager firing, loading or clearing, after a cancelled fire, or exiting
		/// preview sets the event again, so the check is retried on the next pass rather than lost.
		/// Each pass ends with a 1000 ms sleep, so checks run at most about once a second and
		/// triggers during the sleep merge into one. The longest check so far is logged each time a
		/// new maximum is reached.
		/// </summary>
		private void AutomationCheckForChangesThread()
        {
			ThreadManager.Add();
			var longestStoreTicks = TimeSpan.Zero.Ticks;
	        try
	        {
		        while (!LifetimeManagement.ApplicationIsShuttingDown)
		        {
			        m_waitForChanges.WaitOne();
			        if (!Firing() && !m_projectLoadingOrClearing && !m_previousFireCancelled && !m_isExitingPreview)
			        {
				        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Check for changes starts...");
				        var beforeStoreChangesStamp = System.Diagnostics.Stopwatch.GetTimestamp();
				        CheckForPendingChanges();
				        var afterStoreChangesStamp = System.Diagnostics.Stopwatch.GetTimestamp();
				        s_trace.TraceEvent(TraceEventType.Verbose, 0, "Check for changes took {0}ms", StopwatchHelperFunctions.TimestampTicksToMilliseconds(afterStoreChangesStamp - beforeStoreChangesStamp));
				        var storeChangeTicks = afterStoreChangesStamp - beforeStoreChangesStamp;
				        if (storeChangeTicks > longestStoreTicks)
				        {
					        longestStoreTicks = storeChangeTicks;
					        s_trace.TraceEvent(TraceEventType.Information, 0, "New longest check/store changes took {0}ms", StopwatchHelperFunctions.TimestampTicksToMilliseconds(afterStoreChangesStamp - beforeStoreChangesStamp));
				        }
			        }
			        else
			        {
				        m_waitForChanges.Set();
			        }

			        Thread.Sleep(WaitForAutoStoreTimeoutMs);
		        }
	        }
	        catch (Exception ex)
	        {
		        s_trace.TraceEvent(TraceEventType.Error, 0, "AutomationCheckForChangesThread exits with error: {0}", ex);
		        if (ProcessUtil.UnhandledExceptionsTerminateProcess)
					throw;
	        }
        }
    }
}
