/*
 * Assigns a bank of twelve controls, whose numbers follow from the bank argument, to the functions
 * of a layer. It follows layer and bank-position events from an assigner control registered in the
 * constructor. OnAssignBankChanged always records the requested layer and position but applies
 * them only while unlocked; CleanTeltanex toggles the lock, and unlocking applies whatever arrived
 * in the meantime. Each applied change calls ShowDockingPane, which copies the current state into
 * activeOptions under handlerSet and signals a background thread. That thread maps each control to
 * the locked group or to the layer's function at its position, and hides it otherwise; layer
 * changes and bank moves are also passed on through the lastCategory and dataMap events.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;

namespace GraphicsAssigner
{

    public class StoreSerializer
    {
        public static readonly SeverityTraceSource idInstance = new SeverityTraceSource("TileBankGroupAssigner", true);
        private const int defaultIndex = 0;

        /// <summary>
        /// Signature of dataMap handlers, which receive the new bank start position.
        /// </summary>
        public delegate void TemplateLayout(int bankStartIndex);
        protected const int sessionPosition = 0;
        private readonly string groupName;
        private readonly AssignerRegularity controlRegularity;
        private readonly int firstControlIndex;
        private readonly int lastControlIndex;
        /// <summary>
        /// Last position reported by the bank event; it is kept even while locked, so unlocking can
        /// apply it.
        /// </summary>
        private int pendingBankIndex;
        /// <summary>
        /// Last layer name reported; it is also kept while locked, and null before the first event.
        /// </summary>
        private string pendingLayerName;

        /// <summary>
        /// While true, the worker assigns the locked group, and bank, layer and data events are
        /// recorded but not applied.
        /// </summary>
        private bool isLocked;
        protected readonly string idMap;
        private TemplateLayout bankChanged;
        private DatabaseContext layerDataChanged;
        private string currentLayerName;
        /// <summary>
        /// Data of the selected layer, wrapped in AssistantSerializer only when trackSpill is set;
        /// null when no layer is selected or the lookup failed.
        /// </summary>
        protected FileEventArgs syncObjectCount;
        /// <summary>
        /// State handed to the worker; DisableBookmark writes it and the worker copies it, both
        /// while holding handlerSet.
        /// </summary>
        protected AssistantStream activeOptions;
        /// <summary>
        /// Layer position of the bank's first control; -1 until the first applied bank event.
        /// </summary>
        protected int parentWindow = -1;

        protected readonly object handlerSet = new object();
        /// <summary>
        /// Auto-reset, so several ShowDockingPane calls before the worker wakes lead to one pass
        /// over the latest activeOptions.
        /// </summary>
        protected readonly AutoResetEvent idInitialized = new AutoResetEvent(false);
        private readonly string lockedGroupName;
        private readonly bool trackSpill;

        public StoreSerializer(string name, AssignerRegularity regularity, string layerGroup, int bank, string lockedGroup,
            bool followSpill = false)
        {
            this.groupName = name;
            this.controlRegularity = regularity;
            // Each bank holds twelve controls. Example: bank 1 covers controls 1 through 12 and
            // bank 3 covers 25 through 36.
            this.firstControlIndex = (bank - 1)*12 + 1;
            lastControlIndex = this.firstControlIndex + 12 - 1;
            this.idMap = layerGroup;
            // These are still the initial null and -1, so the first event with a layer name counts
            // as a layer change, and any position other than -1 counts as a move.
            pendingLayerName = currentLayerName;
            pendingBankIndex = parentWindow;
            lockedGroupName = lockedGroup;
            isLocked = false;
            trackSpill = followSpill;

            Thread thread = new Thread(AssignBankThread);
            thread.IsBackground = true;
            thread.Name = string.Format("TileBankGroupAssigner {0} {1} Assign Bank Thread", name, bank);
            ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();

            AutoEventAssignerControl control
                = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.LayerName,
                0, 0);
            control.DisplayChanged += OnAssignBankChanged;

            Assigner.TheAssigner.AssignByName(control, "AssignBankToTile", AssignerRegularity.Banks, bank, 0, AssignerFunctionLocation.Output);


            // Spill events are followed only on request; in that case SelectLayer also wraps the
            // layer data so OnSpillInfoChanged can pass positions to it.
            if (trackSpill)
            {
                AutoEventAssignerControl spillAssigner
                = new AutoEventAssignerControl("TileBankGroupAssigner.SpillInfo", AssignerRegularity.LayerName, 0, 0);
                spillAssigner.DisplayChanged += OnSpillInfoChanged;

                Assigner.TheAssigner.AssignByName(spillAssigner, "SpillInfo", AssignerRegularity.Properties, 0, 1, AssignerFunctionLocation.Output);
            }
        }
        /// <summary>
        /// Add and remove retry a compare-exchange until the handler list is replaced with no other
        /// thread changing it in between. This keeps concurrent subscriptions from being lost
        /// without taking a lock.
        /// </summary>
        public event TemplateLayout dataMap
        {
            add
            {
                TemplateLayout current = bankChanged;
                for (; ; )
                {
                    TemplateLayout newValue = (TemplateLayout)Delegate.Combine(current, value);
                    TemplateLayout earlier = current;
                    // CompareExchange stores newValue only if the field still holds current, and
                    // returns the field's prior value. Any other result means another thread
                    // changed it first, so the combine is redone on that value.
                    current = Interlocked.CompareExchange(ref bankChanged, newValue, current);
                    if (ReferenceEquals(current, earlier))
                    {
                        break;
                    }
                }
            }
            remove
            {
                TemplateLayout current = bankChanged;
                for (; ; )
                {
                    TemplateLayout newValue = (TemplateLayout)Delegate.Remove(current, value);
                    TemplateLayout earlier = current;
                    current = Interlocked.CompareExchange(ref bankChanged, newValue, current);
                    if (ReferenceEquals(current, earlier))
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Uses the same lock-free subscription as dataMap; subscribers receive the data-change
        /// ranges passed on by RaiseLayerDataChanged.
        /// </summary>
        public event DatabaseContext lastCategory
        {
            add
            {
                DatabaseContext current = layerDataChanged;
                for (; ; )
                {
                    DatabaseContext newValue = (DatabaseContext)Delegate.Combine(current, value);
                    DatabaseContext earlier = current;
                    current = Interlocked.CompareExchange(ref layerDataChanged, newValue, current);
                    if (ReferenceEquals(current, earlier))
                    {
                        break;
                    }
                }
            }
            remove
            {
                DatabaseContext current = layerDataChanged;
                for (; ; )
                {
                    DatabaseContext newValue = (DatabaseContext)Delegate.Remove(current, value);
                    DatabaseContext earlier = current;
                    current = Interlocked.CompareExchange(ref layerDataChanged, newValue, current);
                    if (ReferenceEquals(current, earlier))
                    {
                        break;
                    }
                }
            }
        }
        /// <summary>
        /// Name of the selected layer; null before the first selection or after a failed lookup.
        /// </summary>
        public string FreeNode
        {
            get
            {
                return currentLayerName;
            }
        }
        public FileEventArgs FormatIcon
        {
            get
            {
                return syncObjectCount;
            }
        }
        /// <summary>
        /// Current bank start position; -1 before any applied bank event.
        /// </summary>
        public int ChangeNetwork
        {
            get
            {
                return parentWindow;
            }
        }
        /// <summary>
        /// Does nothing when the state is unchanged. Locking only pushes the new flag to the
        /// worker, which then gives every control its locked-group function. Unlocking applies the
        /// layer and position recorded while locked and always pushes state, because the worker
        /// must leave the locked mapping even when nothing else changed. It then sends subscribers
        /// a whole-range change (0, -1) for a new layer and a dataMap call for a new bank position.
        /// </summary>
        public void CleanTeltanex(bool locked)
        {
            if (isLocked == locked)
            {
                return;
            }
            isLocked = locked;
            if (isLocked)
            {
                ShowDockingPane();
                return;
            }
            bool flag = SelectLayer(pendingLayerName);
            bool flag2 = (pendingBankIndex != parentWindow);
            parentWindow = pendingBankIndex;
            ShowDockingPane();
            if (flag)
            {
                RaiseLayerDataChanged(0, -1);
            }
            if (flag2)
            {
                TemplateLayout valuesChanged = bankChanged;
                if (valuesChanged != null)
                {
                    valuesChanged(pendingBankIndex);
                }
            }
        }

        /// <summary>
        /// The reported layer and position are stored before the lock check, so CleanTeltanex can
        /// apply them later. While unlocked they apply at once, the worker is signalled only if
        /// something changed, and subscribers are told as in CleanTeltanex.
        /// </summary>
        private void OnAssignBankChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPositionValue = e as LayerPositionValueEventArgs;
            if (layerPositionValue == null)
            {
                return;
            }
            pendingLayerName = layerPositionValue.LayerName;
            pendingBankIndex = layerPositionValue.LayerIndex;
            if (isLocked)
            {
                return;
            }
            bool flag = SelectLayer(pendingLayerName);
            bool flag2 = false;
            if (parentWindow != pendingBankIndex)
            {
                flag2 = true;
                parentWindow = pendingBankIndex;
            }
            if (flag || flag2)
            {
                ShowDockingPane();
            }
            if (flag)
            {
                RaiseLayerDataChanged(0, -1);
            }
            if (flag2)
            {
                TemplateLayout valuesChanged = bankChanged;
                if (valuesChanged != null)
                {
                    valuesChanged(pendingBankIndex);
                }
            }
        }
        /// <summary>
        /// Passed on only for the currently selected layer, and only when its data is wrapped,
        /// which happens when trackSpill is set.
        /// </summary>
        private void OnSpillInfoChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPositionValue = e as LayerPositionValueEventArgs;
            if (layerPositionValue == null)
            {
                return;
            }
            if (currentLayerName == layerPositionValue.LayerName
                && syncObjectCount != null)
            {
                AssistantSerializer glassPaneImage = syncObjectCount as AssistantSerializer;

                if (glassPaneImage != null)
                {
                    glassPaneImage.IncreaseServer(layerPositionValue.LayerIndex);
                }
            }
        }

        /// <summary>
        /// The delegate is copied to a local before the null test, so a concurrent remove cannot
        /// empty it between the test and the call.
        /// </summary>
        private void RaiseLayerDataChanged(int startIndex, int endIndex)
        {
            DatabaseContext fontChanged = layerDataChanged;
            if (fontChanged != null)
            {
                fontChanged(startIndex, endIndex);
            }
        }

        /// <summary>
        /// Ignored entirely while locked, including the pass to subscribers. Otherwise a pass runs
        /// when startIndex is at most parentWindow + 12 and endIndex is at least parentWindow or
        /// -1, and the range goes to lastCategory in every case. Example: with parentWindow 24,
        /// 30..40 and 10..-1 trigger a pass, while 40..50 is only passed on.
        /// </summary>
        private void OnLayerDataChanged(int startIndex, int endIndex)
        {
            if (isLocked)
            {
                return;
            }
            if (startIndex <= parentWindow + 12)
            {
                if (endIndex >= parentWindow || endIndex == -1)
                {
                    ShowDockingPane();
                }
            }
            RaiseLayerDataChanged(startIndex, endIndex);
        }
        /// <summary>
        /// Returns false only when the name matches the current layer. It returns true even when
        /// the lookup fails; no layer is then attached, currentLayerName becomes null and an error
        /// is traced, so callers still report a layer change.
        /// </summary>
        private bool SelectLayer(string layerName)
        {
            if (currentLayerName == layerName)
            {
                return false;
            }
            if (syncObjectCount != null)
            {
                syncObjectCount.previousUserData -= OnLayerDataChanged;
            }
            syncObjectCount = Singleton<ActivatorLoader>.Instance.FreeEmulator(layerName);
            if (syncObjectCount != null)
            {
                if (trackSpill)
                {
                    syncObjectCount = new AssistantSerializer(syncObjectCount);
                }
                currentLayerName = layerName;
                syncObjectCount.previousUserData += OnLayerDataChanged;
            }
            else
            {
                currentLayerName = null;
                idInstance.TraceEvent(TraceEventType.Error, 0, "TileBankGroupAssigner - unknown layer {0}", layerName);
            }
            return true;
        }
        /// <summary>
        /// Writes all four fields of activeOptions together under handlerSet, so the worker never
        /// copies a mix of old and new values. Monitor.Enter with the ref flag releases the lock
        /// only if it was actually taken.
        /// </summary>
        protected virtual void DisableBookmark()
        {
            bool flag = false;
            try
            {
                Monitor.Enter(this.handlerSet, ref flag);
                this.activeOptions.childHandler = syncObjectCount;
                this.activeOptions.sessionPosition = parentWindow;
                this.activeOptions.idInstance = idMap;
                this.activeOptions.userDataAvailable = isLocked;
            }
            finally
            {
                if (flag)
                {
                    Monitor.Exit(this.handlerSet);
                }
            }
        }
        /// <summary>
        /// The state is stored before the event is set, so the woken worker reads the new values.
        /// </summary>
        protected void ShowDockingPane()
        {
            this.DisableBookmark();
            this.idInitialized.Set();
        }

        private void AssignBankThread()
        {
            ControlProviderPaneSite.DisconnectServer();

            // This local is refilled from activeOptions each pass, so the loop runs without
            // holding handlerSet.
            AssistantStream assistantStream = new AssistantStream
            {
            };
            while (this.idInitialized.WaitOne())
            {
                try
                {
                    bool flag = false;
                    try
                    {
                        Monitor.Enter(this.handlerSet, ref flag);
                        assistantStream.OrderDisk(this.activeOptions);
                    }
                    finally
                    {
                        if (flag)
                        {
                            Monitor.Exit(this.handlerSet);
                        }
                    }
                    // num is the layer position for control num2, and the two advance together.
                    // Example: parentWindow 24 with bank 3 maps controls 25..36 to positions
                    // 24..35.
                    int num = assistantStream.sessionPosition;
                    int num2 = firstControlIndex;
                    while (num2 <= lastControlIndex)
                    {
                        ControlGroupId require = new ControlGroupId(groupName, controlRegularity, num2, 0);
                        FunctionGroupId id;
                        if (assistantStream.userDataAvailable)
                        {
                            // While locked, each control gets a function in lockedGroupName with
                            // the control's own regularity and indices, and the layer is ignored.
                            id = new FunctionGroupId(lockedGroupName, require.Regularity, require.Regular, require.Index);
                        }
                        else
                        {
                            int networkStart;
                            AssignerRegularity propertyType;
                            if (assistantStream.childHandler != null 
                                && assistantStream.childHandler.HideMemory(num, out networkStart, out propertyType)
                                && propertyType != AssignerRegularity.FunctionNotFound)
                            {
                                id = new FunctionGroupId(assistantStream.idInstance, propertyType, networkStart, 0);
                            }
                            else
                            {
                                // There is no fallback function here, so a position the layer
                                // cannot resolve hides the control.
                                id = null;
                            }
                        }
                        if (id != null)
                        {
                            Singleton<ToolbarStack>.Instance.CopyCommand(require, id);
                        }
                        else
                        {
                            Singleton<ToolbarStack>.Instance.HideSelection(require);
                        }
                        num2++;
                        num++;
                    }
                }
                catch (Exception e)
                {
                    // Only the message is logged; the rest of this pass is skipped and the thread
                    // waits for the next signal.
                    idInstance.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Snapshot type for the worker; OrderDisk copies all four fields from another instance.
        /// </summary>
        protected struct AssistantStream
        {
            public FileEventArgs childHandler;
            public int sessionPosition;
            public string idInstance;
            public bool userDataAvailable;
            public void OrderDisk(AssistantStream other)
            {
                this.childHandler = other.childHandler;
                this.sessionPosition = other.sessionPosition;
                this.idInstance = other.idInstance;
                this.userDataAvailable = other.userDataAvailable;
            }
        }
    }
}
