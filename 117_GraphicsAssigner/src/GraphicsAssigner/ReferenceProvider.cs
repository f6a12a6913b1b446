using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Assigns the keypad control group to the internal keypad, the user keys or the override function group
    /// </summary>
    public class ReferenceProvider
    {
        public ReferenceProvider(ControlGroupId controlGroupId, FunctionGroupId keypadFunctionGroupId, FunctionGroupId overrideFunctionGroupId, FunctionGroupId userKeysFunctionGroupId, ConfigDesigner configDesigner = null)
        {
            this.configDesigner = configDesigner ?? PartitionStream.nextPropStore;

            this.controlGroupId = controlGroupId;
            this.keypadFunctionGroupId = keypadFunctionGroupId;
            this.overrideFunctionGroupId = overrideFunctionGroupId;
            this.userKeysFunctionGroupId = userKeysFunctionGroupId;

            // start new thread to assign the function group, as GetLEDStatus can be slow, and updates will
            // queue up, we will use an AutoResetEvent to ensure we don't waste work updating the value
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = String.Format("TileKeypadGroupAssigner {0} Assign Thread", controlGroupId.Name)
            };
            // The thread is started before any event is hooked, so the first Set from a callback
            // is never lost. An AutoResetEvent stays signalled until a WaitOne consumes it.
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            this.configDesigner.wrapperDisposed += OnConfigChanged;

            // Set callbacks on event-base aspects
            AutoEventAssignerControl assignableControl = new AutoEventAssignerControl(controlGroupId.Name + ".KeyboardVisibleListener", AssignerRegularity.Directory, 0, 0);
            assignableControl.DisplayChanged += OnKeyboardVisibleChanged;
            Assigner.TheAssigner.AssignByName(assignableControl, "Keyboard.Visible", AssignerRegularity.FileId, 0, 0, AssignerFunctionLocation.FunctionGroupAspect);

            // These are set before the listener is attached, so a display change that arrives
            // before any prepare event is ignored rather than taken as valid.
            keypadLockValidity = OutputValidity.Unknown;
            keypadLockedToUserKeys = false;
            AutoEventAssignerControl keypadLockListener = new AutoEventAssignerControl(controlGroupId.Name + ".KeypadLockToUserKeysListener", AssignerRegularity.Directory, 0, 0);
            keypadLockListener.PrepareChanged += OnKeypadLockPrepareChanged;
            keypadLockListener.DisplayChanged += OnKeypadLockChanged;
            Assigner.TheAssigner.AssignByName(keypadLockListener, "KeypadLockMode", AssignerRegularity.Int, 0, 0, AssignerFunctionLocation.ControlGroupAspect);
        }

        public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("TileKeypadGroupAssigner", true);

        private readonly object threadDataLock = new object();
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        private void OnConfigChanged(object sender, EventArgs e)
        {
            TriggerAssign();
        }

        private void OnKeyboardVisibleChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }

            keyboardVisible = ledValueEventArgs.LedStatus == LedStatus.On;
            if (!overrideChecked)
            {
                // only reassign if we're not overriding with our checkbox
                TriggerAssign();
            }
        }

        private void OnKeypadLockPrepareChanged(object sender, PrepareEventArgs e)
        {
            // This runs before the matching display change, and OnKeypadLockChanged uses it to
            // decide whether the LED value can be trusted.
            keypadLockValidity = e.OutputValid;
        }

        private void OnKeypadLockChanged(object sender, ValueEventArgs e)
        {
            LedValueEventArgs ledValueEventArgs = e as LedValueEventArgs;
            if (ledValueEventArgs == null)
            {
                return;
            }

            // The lock state is updated only when the last prepare event reported a valid output.
            // Otherwise the previous value is kept, but a reassignment is still triggered below.
            if (keypadLockValidity == OutputValidity.Valid)
            {
                keypadLockedToUserKeys = ledValueEventArgs.LedStatus == LedStatus.On;
            }

            if (!overrideChecked)
            {
                // only reassign if we're not overriding with our checkbox
                TriggerAssign();
            }
        }

        #region Callbacks
        // This method is a callback from the override checkbox, when clicked
        public void CheckMenuItem(bool checkedValue)
        {
            // A change is signalled only when the value differs, so repeated clicks with the same
            // state do not queue a reassignment.
            if (overrideChecked != checkedValue)
            {
                overrideChecked = checkedValue;
                TriggerAssign();
            }
        }
        #endregion

        /// <summary>
        /// Trigger thread to calculate the new function group and assign it
        /// </summary>
        private void TriggerAssign()
        {
            lock (threadDataLock)
            {
                // Only these snapshot fields cross to the assign thread. The handlers write the
                // plain fields without a lock, so the snapshot is the single hand-off point.
                threadData.overrideChecked = overrideChecked;
                threadData.keyboardVisible = keyboardVisible;
                threadData.keypadLockedToUserKeys = keypadLockedToUserKeys;
                // When the override is checked, the mode is forced to
                // XmlFileResolver.nextPropStore instead of the config state, so the thread's mode
                // test does not decide the outcome while the override branch is taken.
                threadData.keypadMode = overrideChecked ? XmlFileResolver.nextPropStore : configDesigner.EnableState;
            }
            assignEvent.Set();
        }

        /// <summary>
        /// Thread method to compute the function group and assign it to the control group
        /// </summary>
        private void AssignThread() //-V3013
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            ThreadData localData = new ThreadData();
            // Each wake reads only the latest snapshot, so several TriggerAssign calls made while
            // an assignment runs collapse into one pass over the newest values. The loop never
            // exits; the thread is a background thread, so it does not keep the process alive.
            while (assignEvent.WaitOne())
            {
                try
                {
                    lock(threadDataLock)
                    {
                        // Copy under the same lock TriggerAssign writes with, so the four fields
                        // always come from a single call and are never a mix of two.
                        localData.CopyFrom(threadData);
                    }
                    if (localData.overrideChecked)
                    {
                        // checkbox is checked, just assign our override function group
                        Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroupId, overrideFunctionGroupId);
                    }
                    else if (localData.keypadMode == default(XmlFileResolver))
                    {
                        // keypad lock mode is off
                        if (localData.keyboardVisible && !localData.keypadLockedToUserKeys)
                        {
                            // internal keypad is available and user does not want to override it,
                            // so connect to internal
                            Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroupId, keypadFunctionGroupId);
                        }
                        else
                        {
                            // user wants to override, or the keypad is not available, either way
                            // connect to UserKeys
                            Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroupId, userKeysFunctionGroupId);
                        }
                    }
                    else
                    {
                        // Any keypad mode other than the default clears the control group's
                        // assignment instead of picking a function group.
                        Singleton<GroupSite>.Instance.AttachMenuItem(controlGroupId);
                    }
                }
                catch (Exception ex)
                {
                    // Failures are logged and the loop goes on, so one bad assignment does not
                    // stop later updates.
                    nextPropStore.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        #region Aspect id generation inputs

        /// <summary>
        /// Whether the override checkbox is checked
        /// </summary>
        private bool overrideChecked;

        /// <summary>
        /// Whether the keyboard is visible
        /// </summary>
        private bool keyboardVisible;

        /// <summary>
        /// Validity of the keypad lock output
        /// </summary>
        private OutputValidity keypadLockValidity;

        /// <summary>
        /// Whether KeypadLockMode is On
        /// </summary>
        private bool keypadLockedToUserKeys;
        #endregion

        private readonly ConfigDesigner configDesigner;

        #region Data passed to thread

        /// <summary>
        /// A value type holding the assign inputs. The thread copies it into its own local
        /// instance, so it never works on the shared instance outside the lock.
        /// </summary>
        private struct ThreadData
        {
            public bool overrideChecked;
            public bool keyboardVisible;
            public bool keypadLockedToUserKeys;
            public XmlFileResolver keypadMode;

            public void CopyFrom(ThreadData source)
            {
                overrideChecked = source.overrideChecked;
                keyboardVisible = source.keyboardVisible;
                keypadMode = source.keypadMode;
                keypadLockedToUserKeys = source.keypadLockedToUserKeys;
            }
        }

        private ThreadData threadData;
        #endregion

        #region Control Group id management

        /// <summary>
        /// The ControlGroupId that we appear in
        /// </summary>
        private readonly ControlGroupId controlGroupId;

        /// <summary>
        /// The internal keypad function group we assign in the keypad control group
        /// </summary>
        private readonly FunctionGroupId keypadFunctionGroupId;

        /// <summary>
        /// The function group we assign in the keypad control group when the checkbox is checked
        /// </summary>
        private readonly FunctionGroupId overrideFunctionGroupId;

        /// <summary>
        /// The User Keys function group we assign in the keypad control group
        /// </summary>
        private readonly FunctionGroupId userKeysFunctionGroupId;
        #endregion
    }

    /// <summary>
    /// Function scope that assigns an alternate file depending on the queried tile
    ///</summary>
    public class FunctionScope : ProjectScope
    {
        private readonly int tileId;
        private bool useAlternateFile;
        private readonly string alternateFile;

        public FunctionScope(string name, AssignerRegularity regularity, string file, string alternateFile, int number, int tileId,
            string source, bool enabled, QueueSet queries)
            : base(name, regularity, file, number, source, enabled)
        {
            this.alternateFile = alternateFile;
            this.tileId = tileId;

            queries.filterSet += OnQueryChanged;
            queries.idDisposed += OnQueryCleared;
        }

        private void OnQueryCleared()
        {
            useAlternateFile = false;
            DisconnectEditor();
        }

        private void OnQueryChanged(DirectoryDictionary query)
        {
            // A query without PrintStub falls back to the primary file and always disconnects,
            // even if the primary file was already in use.
            if (!query.PrintStub)
            {
                useAlternateFile = false;
                DisconnectEditor();
                return;
            }

            // The alternate file is used when the queried tile is a different one than this
            // scope's tile.
            bool otherTileQueried = tileId != query.QueriedTileId;

            // The editor is disconnected only when the choice of file actually flips, to avoid
            // needless reconnects on repeated queries for the same tile.
            if (useAlternateFile != otherTileQueried)
            {
                useAlternateFile = otherTileQueried;
                DisconnectEditor();
            }
        }

        protected override void CloseFunction()
        {
            base.CloseFunction();
            lock (namesInstance)
            {
                // This runs after the base close so that activeManager ends up with the choice of
                // file made here, not with whatever the base set.
                lastReason.activeManager = useAlternateFile ? alternateFile : idHandle;
            }
        }
    }

    /// <summary>
    /// Assigns a range of control groups to the function group chosen by an automatic listener or by fixed effective values.
    /// </summary>
    public class DeviceQueue
    {
        public static readonly SeverityTraceSource activeManager = new SeverityTraceSource("TileSelectedPathGroupAssigner", true);

        public DeviceQueue(string name, AssignerRegularity regularity, int firstIndex, int lastIndex, string syncName,
            string effectiveName, AssignerRegularity effectiveRegularity, int effectiveIndex, NetworkFunctionId automaticFunctionId,
            FunctionGroupId defaultFunctionGroupId = null)
        {
            // The range is inclusive. For example, firstIndex 2 and lastIndex 5 give 4 control
            // groups with indices 2, 3, 4 and 5.
            int numControlGroups = 1 + lastIndex - firstIndex;
            controlGroups = new List<ServerLayout>(numControlGroups);
            for (int i = firstIndex; i <= lastIndex; i++)
            {
                ControlGroupId controlGroupId = new ControlGroupId(name, regularity, i, 0);
                ServerLayout controlGroup = Singleton<GroupSite>.Instance.ExtractProject(controlGroupId);
                // Construction fails on the first missing group, so a DeviceQueue that exists
                // always has every group in its range.
                if (null == controlGroup)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0, "Cannot find control group {0}", controlGroupId);
                    throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " + controlGroupId);
                }
                controlGroups.Add(controlGroup);
            }

            this.syncName = syncName;

            this.defaultFunctionGroupId = defaultFunctionGroupId;
            this.effectiveName = effectiveName;
            this.effectiveRegularity = effectiveRegularity;
            this.effectiveIndex = effectiveIndex;
            useEffective = false;
            // Before the first automatic event, the current index and regularity keep their
            // defaults, so the assign thread falls back to defaultFunctionGroupId.
            currentName = this.syncName;

            // start new thread to assign the function group, as the lookup can be slow, and updates will
            // queue up, we will use an AutoResetEvent to ensure we don't waste work updating the value
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = String.Format("TileSelectedPathGroupAssigner {0} Assign Thread", name)
            };
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            automaticListener = new AutoEventAssignerControl("Automatic", AssignerRegularity.Directory, 0, 0);
            automaticListener.DisplayChanged += OnAutomaticChanged;
            // The listener is attached only after the thread has started, so an early automatic
            // event is not lost.
            Assigner.TheAssigner.AssignById(automaticListener, automaticFunctionId, automaticFunctionId.Location);
        }

        #region Data passed to thread
        private struct ThreadData
        {
            public AssignerRegularity regularity;
            public int index;
            public string name;

            public void CopyFrom(ThreadData source)
            {
                regularity = source.regularity;
                index = source.index;
                name = source.name;
            }
        }
        #endregion

        #region Control Group id management
        /// <summary>
        /// The control groups that we appear in
        /// </summary>
        private readonly List<ServerLayout> controlGroups;

        private string currentName;

        private AssignerRegularity currentRegularity;

        private int currentIndex;
        #endregion

        private readonly object inputLock = new object();

        /// <summary>
        /// Listener for the automatic function group selection
        /// </summary>
        private readonly AutoEventAssignerControl automaticListener;

        private readonly object threadDataLock = new object();

        /// <summary>
        /// Name of the effective function group
        /// </summary>
        private readonly string effectiveName;

        private readonly AssignerRegularity effectiveRegularity;

        /// <summary>
        /// Function group id to assign when no regularity is selected
        /// </summary>
        private readonly FunctionGroupId defaultFunctionGroupId;

        private readonly int effectiveIndex;

        private readonly string syncName;

        /// <summary>
        /// Values last received from the automatic listener
        /// </summary>
        private int syncIndex = -1;

        private AssignerRegularity syncRegularity;

        private bool useEffective;

        /// <summary>
        /// Triggers assigned change thread to check for updates
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        /// <summary>
        /// Structure used to pass the assignment inputs to the assignment thread
        /// </summary>
        private ThreadData threadData;

        /// <summary>
        /// Switches between the values from the automatic listener and the effective values.
        /// </summary>
        /// <param name="useEffectiveValues">Whether to use the effective values.</param>
        public void UpdateDisk(bool useEffectiveValues)
        {
            // we've switched from SyncValues to/from effective values
            if (useEffective == useEffectiveValues)
            {
                return;
            }

            // Calls that do not change the mode return above, so no reassignment is queued for
            // them.
            useEffective = useEffectiveValues;
            if (useEffective)
            {
                // use effective values
                lock (inputLock)
                {
                    currentIndex = effectiveIndex;
                    currentRegularity = effectiveRegularity;
                    currentName = effectiveName;
                }
                TriggerAssign();
            }
            else
            {
                // user SyncValues
                lock (inputLock)
                {
                    currentIndex = syncIndex;
                    currentRegularity = syncRegularity;
                    currentName = syncName;
                }
                TriggerAssign();
            }
        }

        private void OnAutomaticChanged(object sender, ValueEventArgs e)
        {
            RegularityRegularValueEventArgs preferencesKeyChangedEventArgs = e as RegularityRegularValueEventArgs;
            if (preferencesKeyChangedEventArgs != null)
            {
                // Events that repeat the same regularity and index are dropped, so they never
                // trigger a reassignment.
                bool sourceChanged = (preferencesKeyChangedEventArgs.Regularity != syncRegularity) || (preferencesKeyChangedEventArgs.Regular != syncIndex);
                if (sourceChanged)
                {
                    syncRegularity = preferencesKeyChangedEventArgs.Regularity;
                    syncIndex = preferencesKeyChangedEventArgs.Regular;
                    // While effective values are in use, sync values are still recorded, so
                    // switching back with UpdateDisk(false) restores the latest automatic choice.
                    if (!useEffective)
                    {
                        lock (inputLock)
                        {
                            // currentName is not touched here. In sync mode it stays syncName,
                            // which UpdateDisk sets when switching back.
                            currentRegularity = syncRegularity;
                            currentIndex = syncIndex;
                        }
                        TriggerAssign();
                    }
                }
            }
        }

        /// <summary>
        /// Updates the local variables used in the assignment thread and triggers a reassignment
        /// </summary>
        private void TriggerAssign()
        {
            lock (threadDataLock)
            {
                threadData.regularity = currentRegularity;
                threadData.index = currentIndex;
                threadData.name = currentName;
            }
            assignEvent.Set();
        }

        /// <summary>
        /// The assignment thread method. Runs as a background thread and waits for signaled inputs before reassigning the control groups.
        /// </summary>
        private void AssignThread() //-V3013
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            ThreadData localInfo = new ThreadData();
            while (assignEvent.WaitOne())
            {
                try
                {
                    lock (threadDataLock)
                    {
                        localInfo.CopyFrom(threadData);
                    }

                    FunctionGroupId id = null;
                    // The default regularity means nothing is selected, so defaultFunctionGroupId
                    // is used. That id may be null, and then every group in the range is cleared.
                    if (localInfo.regularity != default(AssignerRegularity))
                    {
                        id = new FunctionGroupId(localInfo.name, localInfo.regularity, localInfo.index, 0);
                    }
                    else
                    {
                        id = defaultFunctionGroupId;
                    }

                    // no function group id - we must clear

                    if (id == null)
                    {
                        foreach (ServerLayout controlGroup in controlGroups)
                        {
                            Singleton<GroupSite>.Instance.AttachMenuItem(controlGroup);
                        }
                    }
                    else
                    {
                        // The function group is looked up once and then attached to every control
                        // group in the range, so all groups share one assignment.
                        PartitionEventArgs functionGroup = Singleton<GroupSite>.Instance.AllocatePlugin(id);

                        if (functionGroup != null)
                        {
                            foreach (ServerLayout controlGroup in controlGroups)
                            {
                                Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroup, functionGroup);
                            }
                        }
                        else
                        {
                            // When the lookup fails, the control groups keep their previous
                            // assignment instead of being cleared.
                            activeManager.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", id);
                        }
                    }
                }
                catch (Exception ex)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }

    /// <summary>
    /// Encapsulates the logic for attaching a graphic
    /// </summary>
    public class OutlineOptions
    {
        public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("TileStaticGroupAssigner", true);

        public OutlineOptions(string name, AssignerRegularity regularity, int number, int index,
                string file, AssignerRegularity fileRegularity, int fileNumber, int fileIndex, string alternateFile,
                AssignerRegularity alternateRegularity, int alternateNumber, int alternateIndex, ConfigDesigner configDesigner = null)
        {
            this.configDesigner = configDesigner ?? PartitionStream.nextPropStore;

            ControlGroupId controlGroupId = new ControlGroupId(name, regularity, number, index);
            controlGroup = Singleton<GroupSite>.Instance.ExtractProject(controlGroupId);
            if (null == controlGroup)
            {
                nextPropStore.TraceEvent(TraceEventType.Error, 0, "TileSelectedPathGroupAssigner: Cannot find control group {0}", controlGroupId);
                throw new ArgumentException("TileSelectedPathGroupAssigner: Cannot find control group " + controlGroupId);
            }

            this.file = file;
            this.fileRegularity = fileRegularity;
            this.fileNumber = fileNumber;
            this.fileIndex = fileIndex;
            this.alternateFile = alternateFile;
            this.alternateRegularity = alternateRegularity;
            this.alternateNumber = alternateNumber;
            this.alternateIndex = alternateIndex;

            // start new thread to assign the function group, as the lookup can be slow, and updates will
            // queue up, we will use an AutoResetEvent to ensure we don't waste work updating the value
            Thread thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name = String.Format("TileStaticGroupAssigner {0} Assign Thread", name)
            };
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            // This is set after the thread has started and before the first TriggerAssign below,
            // so the first assignment uses the default file values.
            useAlternate = false;

            this.configDesigner.wrapperDisposed += OnConfigChanged;

            // The initial signal makes the control group get its function group at construction,
            // without waiting for a config or checkbox event.
            TriggerAssign();
        }

        #region Aspect id generation inputs

        /// <summary>
        /// Whether we use the alternate function group values
        /// </summary>
        private bool useAlternate;
        #endregion

        private readonly object threadDataLock = new object();

        /// <summary>
        /// Triggers thread to assign the corresponding function group
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);
        private OutlineOptions.ThreadData threadData;

        #region Callbacks
        // This method is a callback from the checkbox, when toggled
        public void AttachNode(bool value)
        {
            if (useAlternate != value)
            {
                useAlternate = value;
                TriggerAssign();
            }
        }
        #endregion


        private readonly ConfigDesigner configDesigner;
        #region Frames
        private void OnConfigChanged(object sender, EventArgs e)
        {
            TriggerAssign();
        }
        #endregion

        #region Implementation

        /// <summary>
        /// Assigner logic to determine which function group to appear on
        /// </summary>
        private void TriggerAssign()
        {
            lock (threadDataLock)
            {
                if (useAlternate)
                {
                    threadData.name = alternateFile;
                    threadData.regularity = alternateRegularity;
                    threadData.number = alternateNumber;
                    threadData.index = alternateIndex;
                    // The alternate path forces the mode to XmlFileResolver.nextPropStore, while
                    // the default path follows the config's EnableState.
                    threadData.mode = XmlFileResolver.nextPropStore;
                }
                else
                {
                    threadData.name = file;
                    threadData.regularity = fileRegularity;
                    threadData.number = fileNumber;
                    threadData.index = fileIndex;
                    threadData.mode = configDesigner.EnableState;
                }
            }
            assignEvent.Set();
        }

        /// <summary>
        /// Thread method that assigns the function group to the control group or clears it
        /// </summary>
        private void AssignThread() //-V3013
        {
            ToolbarEventArgsServerLayout.UncheckMethod();
            ThreadData aspectData = new ThreadData();
            while (assignEvent.WaitOne())
            {
                try
                {
                    lock (threadDataLock)
                    {
                        aspectData.CopyFrom(threadData);
                    }

                    // Only the default mode builds and attaches a function group. Any other mode
                    // clears the control group.
                    if (aspectData.mode == default(XmlFileResolver))
                    {
                        FunctionGroupId groupId = new FunctionGroupId(aspectData.name, aspectData.regularity, aspectData.number, aspectData.index);
                        PartitionEventArgs functionGroup = Singleton<GroupSite>.Instance.AllocatePlugin(groupId);
                        if (functionGroup != null)
                        {
                            Singleton<GroupSite>.Instance.ExtractTreeNode(controlGroup, functionGroup);
                        }
                        else
                        {
                            // As in DeviceQueue, a missing function group is only logged and the
                            // control group's earlier assignment is left as it is.
                            nextPropStore.TraceEvent(TraceEventType.Error, 0, "Failed to find FunctionGroup {0}", groupId);
                        }
                    }
                    else
                    {
                        Singleton<GroupSite>.Instance.AttachMenuItem(controlGroup);
                    }
                }
                catch (Exception ex)
                {
                    nextPropStore.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        /// <summary>
        /// Data passed to thread
        /// </summary>
        private struct ThreadData
        {
            public string name;
            public AssignerRegularity regularity;
            public int number;
            public int index;
            public XmlFileResolver mode;
            public void CopyFrom(ThreadData source)
            {
                name = source.name;
                regularity = source.regularity;
                number = source.number;
                index = source.index;
                mode = source.mode;
            }
        }

        #endregion // Implementation

        #region Control group id management

        /// <summary>
        /// The control group that we appear in
        /// </summary>
        private readonly ServerLayout controlGroup;

        /// <summary>
        /// The name of the default function group
        /// </summary>
        private readonly string file;

        /// <summary>
        /// The regularity of the default function group
        /// </summary>
        private readonly AssignerRegularity fileRegularity;

        /// <summary>
        /// The number of the default function group
        /// </summary>
        private readonly int fileNumber;

        /// <summary>
        /// The index of the default function group
        /// </summary>
        private readonly int fileIndex;

        /// <summary>
        /// The name of the alternate function group
        /// </summary>
        private readonly string alternateFile;

        /// <summary>
        /// The regularity of the alternate function group
        /// </summary>
        private readonly AssignerRegularity alternateRegularity;

        /// <summary>
        /// The number of the alternate function group
        /// </summary>
        private readonly int alternateNumber;

        /// <summary>
        /// The index of the alternate function group
        /// </summary>
        private readonly int alternateIndex;
        #endregion
    }

    #region Helper classes

    /// <summary>
    /// Base class containing blank implementations that we cannot support
    /// </summary>
    abstract class ClientService : StubSet
    {
        #region Overrides
        // unused functions
        private ClientService() :
            base(null, null, null, null, null, null)
        { }

        /// <summary>
        /// This returns an empty name for any site, because this base class gives no real support
        /// for references.
        /// </summary>
        protected override string SortReference(AspectSite site)
        {
            return String.Empty;
        }

        protected override void CleanAddin(AspectSite site, EffectsRackSlotIdValueEventArgs e)
        {
        }
        #endregion // Overrides
    }
    #endregion // Helper classes

    public class ConnectionInfo
    {
        /// <summary>
        /// Dictionary containing symbols added and symbols removed per effectsRack
        /// </summary>
        private readonly Dictionary<EffectsRackType, SymbolQueue> queues;

        public ConnectionInfo()
        {
            queues = new Dictionary<EffectsRackType, SymbolQueue>();
            // Every enum value except UnKnown gets a queue up front, so the dictionary lookup in
            // DisconnectAspect cannot fail for a known type.
            foreach (EffectsRackType effectsRackType in Enum.GetValues(typeof(EffectsRackType)))
            {
                if (effectsRackType != EffectsRackType.UnKnown)
                {
                    queues[effectsRackType] = new SymbolQueue();
                }
            }
        }

        /// <summary>
        /// Event that sends addition/removal of symbols
        /// </summary>
        private event EventHandler<ResourceEventArgs> ResourceChanged;

        /// <summary>
        /// The new handler gets every id recorded so far, replayed before it returns. Ids recorded
        /// later reach it through the event, so late subscribers still see the full history. An id
        /// recorded on another thread during the replay may be delivered twice.
        /// </summary>
        public void DeployIcon(EventHandler<ResourceEventArgs> value)
        {
            this.ResourceChanged += value;
            foreach (KeyValuePair<EffectsRackType, SymbolQueue> typeSpecificQueue in this.queues)
            {
                //send added symbols
                foreach (int id in typeSpecificQueue.Value.GetAdded())
                {
                    value(this, new ResourceEventArgs(typeSpecificQueue.Key, AssignerRegularity.RegularAdded, id));
                }

                //send removed symbols
                foreach (int id in typeSpecificQueue.Value.GetRemoved())
                {
                    // Removed ids are replayed with RegularModified, the same regularity Record
                    // stores them under.
                    value(this, new ResourceEventArgs(typeSpecificQueue.Key, AssignerRegularity.RegularModified, id));
                }
            }
        }

        #region events
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("InsertRackObjectBuilder", true);
        #endregion

        #region Event notifications

        /// <summary>
        /// Notifies that an id has been added or removed
        /// </summary>
        /// <param name="effectsRackType"></param>
        /// <param name="regularity"></param>
        /// <param name="id"></param>
        private void OnResourceChanged(EffectsRackType effectsRackType, AssignerRegularity regularity, int id)
        {
            // Copying the delegate first guards against a handler being removed between the null
            // check and the call.
            EventHandler<ResourceEventArgs> handler = this.ResourceChanged;
            if (handler != null)
            {
                handler(this, new ResourceEventArgs(effectsRackType, regularity, id));
            }
        }
        #endregion

        public void DisconnectAspect(EffectsRackType effectsRackType, AssignerRegularity regularity, int id)
        {
            // UnKnown has no queue, so it is skipped to avoid a KeyNotFoundException.
            if (effectsRackType != EffectsRackType.UnKnown)
            {
                // The event is raised only the first time an id is recorded for a given
                // regularity. A duplicate returns false from HashSet.Add and is dropped.
                if (this.queues[effectsRackType].Record(regularity, id))
                {
                    OnResourceChanged(effectsRackType, regularity, id);
                }
            }
        }

        #region classes

        /// <summary>
        /// Event arguments carrying the effects rack type
        /// </summary>
        public class ResourceEventArgs : AssignerRegularityRegularEventArgs
        {

            /// <summary>
            /// The effects rack type.
            /// </summary>
            private readonly EffectsRackType effectsRackType;

            /// <summary>
            /// Initializes a new instance of the <see cref="ResourceEventArgs"/> class.
            /// </summary>
            /// <param name="effectsRackType">
            /// The effectsRackType.
            /// </param>
            /// <param name="regularity">
            /// The regularity.
            /// </param>
            /// <param name="id">
            /// The id.
            /// </param>
            public ResourceEventArgs(EffectsRackType effectsRackType, AssignerRegularity regularity, int id)
                : base(regularity, id)
            {
                this.effectsRackType = effectsRackType;
            }

            #region Public Properties

            /// <summary>
            /// Gets the effects rack type
            /// </summary>
            public EffectsRackType LoadPage
            {
                get { return effectsRackType; }
            }
            #endregion
        }

        /// <summary>
        /// Helper class to queue symbols for insertion or removal
        /// </summary>
        private class SymbolQueue
        {
            private readonly object syncRoot = new object();
            /// <summary>
            /// Added and removed are kept separately and never reconcile. An id can be in both, and
            /// each list only ever grows.
            /// </summary>
            private readonly HashSet<int> added = new HashSet<int>();
            private readonly HashSet<int> removed = new HashSet<int>();

            /// <summary>
            /// returns symbols added
            /// </summary>
            public int[] GetAdded()
            {
                // The array is built under the lock, so callers can iterate it while other threads
                // keep recording.
                int[] result;
                lock (syncRoot)
                {
                    result = added.ToArray();
                }
                return result;
            }

            /// <summary>
            /// returns symbols removed
            /// </summary>
            public int[] GetRemoved()
            {
                int[] result;
                lock (syncRoot)
                {
                    result = removed.ToArray();
                }
                return result;
            }

            public bool Record(AssignerRegularity regularity, int id)
            {
                lock (syncRoot)
                {
                    if (regularity == AssignerRegularity.RegularAdded)
                    {
                        return added.Add(id);
                    }
                    if (regularity == AssignerRegularity.RegularModified)
                    {
                        return removed.Add(id);
                    }
                    // Any regularity other than added or modified is logged and reported as not
                    // recorded, so no event follows.
                    ConnectionInfo.trace.TraceEvent(TraceEventType.Error, 0, "RackObjectsProcessed.FirstCall called with unsupported Regularity {0}", regularity);
                }
                return false;
            }
        }
        #endregion
    }
}
