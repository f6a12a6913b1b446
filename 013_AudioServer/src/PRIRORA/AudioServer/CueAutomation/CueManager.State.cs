using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using PRIRORA.Severity;

namespace PRIRORA.AudioServer.CueAutomation
{
    /// <summary>
    /// The cue manager's state: the fields its pieces use and no piece declares. CueManager.cs names
    /// the cue list, its lock, the current cue index, the edit group enables and the trace otherwise
    /// than the other pieces; those names stand for the same state.
    /// </summary>
    public partial class CueManager
    {
        #region traces

        private readonly SeverityTraceSource managerList = new SeverityTraceSource(nameof(CueManager));
        private readonly SeverityTraceSource dataCache = new SeverityTraceSource(nameof(CueManager) + "(info)", SourceLevels.Information);
        private readonly SeverityTraceSource versionEnabled = new SeverityTraceSource(nameof(CueManager) + ".Preview", SourceLevels.Information);
        private readonly SeverityTraceSource firstOptions = new SeverityTraceSource(nameof(CueManager) + ".Project(info)", SourceLevels.Information);
        private readonly SeverityTraceSource childLine = new SeverityTraceSource(nameof(CueManager) + ".Project", SourceLevels.Warning);
        private readonly SeverityTraceSource cancelDisposed = new SeverityTraceSource("SetFilters");
        private SeverityTraceSource _trace => managerList;
        private SeverityTraceSource _snapshotFireTrace => dataCache;
        private SeverityTraceSource _fireStatsTrace => dataCache;

        #endregion

        #region locks and signals

        private readonly ReaderWriterLockSlim childFilter = new ReaderWriterLockSlim(LockRecursionPolicy.SupportsRecursion);
        private ReaderWriterLockSlim _listOperationsLock => childFilter;
        private readonly object nextValues = new object();
        private readonly object nodeID = new object();
        private readonly object lineID = new object();
        private readonly object urlPosition = new object();
        private readonly object versionToken = new object();
        private readonly AutoResetEvent activeContainer = new AutoResetEvent(false);
        private readonly AutoResetEvent managerToken = new AutoResetEvent(false);
        private readonly AutoResetEvent childUserData = new AutoResetEvent(false);
        private readonly AutoResetEvent lockToken = new AutoResetEvent(false);
        private Thread containerAvailable;
        private Thread rootSession;
        private Action activeId;
        private EventHandler currentCategory;

        #endregion

        #region cue list

        private List<Cue> nextPropStore = new List<Cue>();
        private List<Cue> _cues { get => nextPropStore; set => nextPropStore = value; }
        private int currentCueIndex;

        /// <summary>
        /// The current cue's index. The pending changes combiner follows the new current cue's scene filter, as 068's
        /// CurrentCueIndex does, so the change check has a filter from the first cue list on.
        /// </summary>
        private int Uncheck
        {
            get => currentCueIndex;
            set
            {
                currentCueIndex = value;
                if (value >= 0 && value < nextPropStore.Count)
                    childAddress.SetSecondaryFilter(nextPropStore[value].EditSymbol.Filter);
            }
        }
        private int CleanServer;
        private int _currentCueIndex { get => Uncheck; set => Uncheck = value; }
        private int _currentLockLessCue;
        private int nodeList;
        private int generatorCount;
        private int userDataEnabled;
        private int firstWindow;
        private int sessionHandle;
        private int rootFont;
        private int parentKeywords;
        private int activeAddress;
        private int nameCache;
        private int currentUserData;
        private int previousTimer;
        private int _cueIdBeforeNewCue;
        private int _lastCueId;
        private int BuildBookmark;
        private Scene addressHeader;
        private Snapshot _pendingChangesFromPress;
        private Snapshot sessionID;
        private List<CueValueEventArgs> keywordsMap = new List<CueValueEventArgs>();
        private List<bool> childLog = new List<bool>();
        private List<bool> windowHeader = new List<bool>(System.Linq.Enumerable.Repeat(false, CueGroupId.MaxGroupId + 1));
        private List<bool> _groupEditEnabled => windowHeader;
        private HashSet<ItemsToUpdate> timerHandle = new HashSet<ItemsToUpdate>();
        private Snapshot firstCancel;
        private Snapshot uriLength;
        private Snapshot nextOptions;
        private Snapshot uriCache;
        private bool versionSet;
        private bool[] idHandle = new bool[9];
        private readonly HashSet<ItemsToUpdate> childQuery = new HashSet<ItemsToUpdate>();
        private readonly HashSet<ItemsToUpdate> messageCount = new HashSet<ItemsToUpdate>();
        private Snapshot firstManager;
        private Snapshot _trackingSuspendedByNewCue;
        private PerSceneFilter pathCollection;
        // The first fire's filter, which every cue fire merges the changes through (068's copy: m_projectFirstFireFilter).
        private GlobalFilter _recallPan => colorLength;
        private CrossfadeFilter _currentCueCrossfadeFilter => outputInstance;
        private global::AudioServer.ResourceSettings childData;
        private global::AudioServer.ResourceSettings _cueDataChanged;
        private global::AudioServer.ContextLoader nameList;
        private ToolboxEventArgs propStoreCount;
        private CueFireStats CueFireStats;
        private CFrameRate uri;
        private global::AudioServer.PreviewProjectSnapshotProjectItem outputSet;
        private global::AudioServer.ChangesSnapshotProjectItem handlerPosition;
        private global::AudioServer.FormOptions FilterSummary;
        private global::AudioServer.ActionSettings Notes;
        private ProjectItemMemento reasonLength;
        private ProjectItemMemento rootVersion;

        #endregion

        #region modes and bypasses

        private CueManagerMode SaveGroup { get => WorkAutomationState; set => WorkAutomationState = value; }
        private CueManagerMode _sceneEditMode;
        private AutomationSceneRecallMode _mode;
        private MergeType _mergeType;
        private GroupEditMode _groupEditMode;
        private CueLockMode _cueLockMode;
        private GroupEditMode lineInstance;
        private bool _deployRenumber;
        private bool _editingEnabled;
        private bool _editGroupsEnabled;
        private bool _editingAllCues;
        private bool _editingAll;
        private bool _sendAutoChanges;
        private bool _ignoreTriggerTimes;
        private bool _previewModeEnabled;
        private bool _autoIncrement;
        private bool _currentCueEnables;
        private bool _autoSelectOnCueListCellClick;
        private bool _inFire;
        private bool _movingCues;
        private bool _renumberingCues;
        private bool SkipBypass;
        private bool GoBypass;
        private bool CrossfadeBypass;
        private bool TransitionBypass;
        private bool SceneIdBypass;
        private bool AllocateForm;
        private bool filterList;
        private bool valuesHeader;
        private bool previousFilter;
        private bool[] pathToken = new bool[9];
        private bool[] _floatingExpression = new bool[9];
        private bool[] fontLength;
        private bool[] variableInitialized;

        #endregion

        #region flags and times

        private bool colorHeader;
        private bool dataPosition;
        private bool filterSet;
        private bool generatorInstance;
        private bool lockCache;
        private bool logSet;
        private bool nameHeader;
        private bool namesPosition;
        private bool nextSession;
        private bool nextVariable;
        private bool outputCache;
        private bool parentCancel;
        private bool parentUri;
        private bool queryAvailable;
        private bool reasonHandle;
        private bool rootCategory;
        private bool url;
        private bool userDataSet;
        private bool valuesEnabled;
        private long lastVersion;
        private ulong activeCategory;
        private long previousVariable;
        private int nextGenerator;
        private double wrapperHandle;
        private string timerCollection;

        #endregion

        #region filters

        private PerSceneFilter addressHandle;
        private PerSceneFilter childVersion;
        private PerSceneFilter previousSyncObject;
        private CrossfadeFilter colorList;
        private CrossfadeFilter outputInstance = new CrossfadeFilter();
        private ISnapshotFilter nextColor;
        private ISnapshotFilter floatingSkew;
        private FilterCombiner childAddress;
        private FilterCombiner idSet;
        private FilterCombiner variableList;
        private GlobalFilter colorLength;
        private GlobalFilter lineEnabled;
        private GlobalFilter parentSession;
        private Assembly nodeAvailable;
        private Assembly parentTimer;
        private Assembly handlerList;
        private Assembly propStoreMap;

        #endregion

        #region functions and command level

        private CmdLevel activeNode;
        private readonly List<AssignerFunction> nextFont = new List<AssignerFunction>();
        private EventTriggerSwitchAssignerFunction captionDisposed;
        private EventTriggerSwitchAssignerFunction parentSyncObject;
        private EventTriggerSwitchAssignerFunction rootWindow;
        private EventTriggerSwitchAssignerFunction addressCollection;
        private EventTriggerSwitchAssignerFunction rootManager;
        private EventTriggerSwitchAssignerFunction lastName;
        private EventTriggerSwitchAssignerFunction windowEnabled;
        private EventTriggerSwitchAssignerFunction lastPropStore;
        private EventTriggerSwitchAssignerFunction nextManager;
        private EventTriggerSwitchAssignerFunction logLength;
        private EventTriggerSwitchAssignerFunction rootPath;
        private EventTriggerSwitchAssignerFunction valuesCount;
        private EventTriggerSwitchAssignerFunction lockHandle;
        private EventTriggerSwitchAssignerFunction parentId;
        private LedEventTriggerSwitchAssignerFunction firstPropStore;
        private LedEventTriggerSwitchAssignerFunction valuesHandle;
        private LedEventTriggerSwitchAssignerFunction userDataMap;
        private EventSwitchAssignerFunction queryCache;
        private ReadonlyBoolAssignerFunction activeMessage;
        private ReadonlyLedAssignerFunction valuesInstance;
        private ReadonlyStringListAssignerFunction nextLine;
        private StringDisplayAssignerFunction propStoreEnabled;
        private EventEnumAssignerFunction<CueManagerMode> fontMap;
        private EventEnumAssignerFunction<AutomationSceneRecallMode> generatorMap;
        private PerSceneFilterDisplayAssignerFunction activeManager;
        private PerSceneFilterDisplayAssignerFunction idToken;
        private CrossfadeFilterDisplayAssignerFunction parentLock;
        private CrossfadeFilterDisplayAssignerFunction rootMessage;
        private InputActionsAssignerFunction fontToken;
        private OutputActionsAssignerFunction propStore;
        private global::AudioServer.FormInfo currentLine;
        private global::AudioServer.PluginAttribute firstFont;
        private global::AudioServer.IconFactory previousId;
        private global::AudioServer.AssemblyLayout nextCaption;

        #endregion
    }
}
