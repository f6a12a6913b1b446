/*
 * Keeps the controls from firstIndex through lastIndex bound to the functions of one layer,
 * starting at a bank position that an assigner control reports. When a screen number is given, the
 * constructor wires DisplayChanged handlers that receive bank and layer changes. SelectLayer
 * resolves the layer, and if the layer does not exist yet it waits for it through a layer-added
 * watch; changes to the layer's data can also trigger a refresh. Every trigger goes through
 * RequestAssign, which stores the layer and bank start under stateLock and signals a background
 * thread. That thread copies the stored state and walks the control range, giving each control the
 * layer's function, the default function, or hiding it.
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
    public class ConditionFactory
    {
        public static readonly SeverityTraceSource childHandler = new SeverityTraceSource("GuiBankGroupAssigner", true);
        private readonly string groupName;
        private readonly AssignerRegularity controlRegularity;
        private readonly string functionGroupName;
        private readonly FunctionGroupId defaultFunction;
        private readonly int firstIndex;
        private readonly int lastIndex;
        private string currentLayerName;
        /// <summary>
        /// Layer position that maps to firstIndex; it is -1 until the first bank event, so any real
        /// first position counts as a change.
        /// </summary>
        private int bankStartIndex = -1;
        /// <summary>
        /// Name of a requested layer that FreeEmulator could not supply yet; it is non-null only
        /// while OnLayersAdded is waiting for that layer.
        /// </summary>
        private string pendingLayerName;
        private FileEventArgs layerData;
        /// <summary>
        /// Latest requested state; RequestAssign writes it and the worker reads it, both under
        /// stateLock.
        /// </summary>
        private BankState pendingState;

        private readonly object stateLock = new object();
        /// <summary>
        /// Auto-reset, so several RequestAssign calls made before the worker wakes collapse into
        /// one pass that uses the latest pendingState.
        /// </summary>
        private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);
        private static readonly int controlSubIndex = 0;
        private static readonly int functionSubIndex = 0;

        public ConditionFactory(string name, AssignerRegularity regularity, int first, int last,
            string functionGroup, int screenNumber, FunctionGroupId defaultFunction = null)
        {
            this.groupName = name;
            this.controlRegularity = regularity;
            this.firstIndex = first;
            this.lastIndex = last;
            this.functionGroupName = functionGroup;
            this.defaultFunction = defaultFunction;

            // The thread starts in the constructor and simply waits on stateChanged until the
            // first request arrives.
            Thread thread = new Thread(AssignBankThread);
            thread.IsBackground = true;
            thread.Name = string.Format("GuiBankGroupAssigner {0} Assign Bank Thread", name);
            ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();

            // Without a positive screen number no controls are registered here, so bank and layer
            // events never reach this instance.
            if (screenNumber > 0)
            {
                AutoEventAssignerControl control
                = new AutoEventAssignerControl("GUIBankGroupAssigner.AssignToScreen", AssignerRegularity.LayerName,
                0, 0);
                control.DisplayChanged += OnAssignBankChanged;

                Assigner.TheAssigner.AssignByName(control, "AssignBankToScreen", AssignerRegularity.Properties, 0,
                    screenNumber, AssignerFunctionLocation.Output);

                AutoEventAssignerControl spillAssigner
                    = new AutoEventAssignerControl("GUIBankGroupAssigner.SpillInfo", AssignerRegularity.LayerName, 0, 0);
                spillAssigner.DisplayChanged += OnSpillInfoChanged;

                Assigner.TheAssigner.AssignByName(spillAssigner, "SpillInfo", AssignerRegularity.Properties, 0,
                    screenNumber, AssignerFunctionLocation.Output);
            }
        }
        /// <summary>
        /// Passes the spill position to the wrapped layer only when the event names the currently
        /// selected layer; events for other layers are dropped.
        /// </summary>
        private void OnSpillInfoChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPositionValue = e as LayerPositionValueEventArgs;
            if (layerPositionValue != null
                && currentLayerName == layerPositionValue.LayerName
                && layerData != null)
            {
                AssistantSerializer glassPaneImage = layerData as AssistantSerializer;
                if (glassPaneImage != null)
                {
                    glassPaneImage.IncreaseServer(layerPositionValue.LayerIndex);
                }
            }
        }
        /// <summary>
        /// Selects the reported layer, records the bank start, and requests a pass if either
        /// changed. A null result from SelectLayer means the layer is still pending, so no pass
        /// runs yet.
        /// </summary>
        private void OnAssignBankChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPositionValue = e as LayerPositionValueEventArgs;
            if (layerPositionValue == null)
            {
                return;
            }
            bool? flag = SelectLayer(layerPositionValue.LayerName);
            bool flag2 = false;
            // The new position is stored even while the layer is pending, so the pass that
            // OnLayersAdded later triggers uses it.
            if (bankStartIndex != layerPositionValue.LayerIndex)
            {
                flag2 = true;
                bankStartIndex = layerPositionValue.LayerIndex;
            }
            if (flag != null)
            {
                if (flag2 || flag.Value)
                {
                    RequestAssign();
                }
            }
        }
        /// <summary>
        /// The watch stays on only while the pending layer is absent from the added names. Example:
        /// with "A" pending, adding {"B"} keeps watching, while adding {"A","B"} stops watching and
        /// assigns.
        /// </summary>
        private void OnLayersAdded(List<string> layerNames)
        {
            if (pendingLayerName != null)
            {
                if (layerNames.Contains(pendingLayerName))
                {
                    this.StopWatchingForLayers();
                    bool? showDockingPane = SelectLayer(pendingLayerName);
                    if (showDockingPane != null && showDockingPane.Value)
                    {
                        this.RequestAssign();
                        return;
                    }
                }
            }
            else
            {
                // Nothing is pending, so the subscription is no longer needed and is removed.
                this.StopWatchingForLayers();
            }
        }

        /// <summary>
        /// Requests a pass only when the changed range overlaps the bank, which spans
        /// bankStartIndex to bankStartIndex + (lastIndex - firstIndex); an endIndex of -1 means the
        /// range is open-ended. Example: firstIndex 1, lastIndex 8 and bankStartIndex 16 cover
        /// 16..23, so 20..30 and 5..-1 trigger a pass and 0..10 does not.
        /// </summary>
        private void OnLayerDataChanged(int startIndex, int endIndex)
        {
            if (startIndex <= bankStartIndex + (lastIndex - firstIndex))
            {
                if (endIndex >= bankStartIndex || endIndex == -1)
                {
                    RequestAssign();
                }
            }
        }

        private void WatchForLayers()
        {
            // Subscribes only when this flag bit is set; StopWatchingForLayers tests the same bit,
            // so adds and removes stay paired.
            if ((ActivatorLoader.Flags & StubManager.nameHandle) != 0)
            {
                ActivatorLoader.pathInitialized += this.OnLayersAdded;
            }
        }
        private void StopWatchingForLayers()
        {
            if ((ActivatorLoader.Flags & StubManager.nameHandle) != 0)
            {
                ActivatorLoader.pathInitialized -= this.OnLayersAdded;
            }
        }
        /// <summary>
        /// Returns false when the layer is already selected and nothing is pending, null when the
        /// layer cannot be found yet (the name is kept and watched for), and true after switching.
        /// The old handler is detached first, so after a failed lookup layerData is null.
        /// </summary>
        private bool? SelectLayer(string layerName)
        {
            if (currentLayerName == layerName && pendingLayerName == null)
            {
                return false;
            }
            if (layerData != null)
            {
                this.layerData.previousUserData -= new DatabaseContext(this.OnLayerDataChanged);
            }
            this.layerData = Singleton<ActivatorLoader>.Instance.FreeEmulator(layerName);
            if (this.layerData == null)
            {
                this.pendingLayerName = layerName;
                this.WatchForLayers();
                return null;
            }
            this.pendingLayerName = null;
            // The wrapper is created before subscribing, so OnLayerDataChanged hears the wrapper's
            // events and the later unsubscribe targets the same object.
            this.layerData = new AssistantSerializer(this.layerData);
            this.currentLayerName = layerName;
            this.layerData.previousUserData += new DatabaseContext(this.OnLayerDataChanged);
            return true;
        }
        private void RequestAssign()
        {
            lock (this.stateLock)
            {
                this.pendingState.layer = this.layerData;
                this.pendingState.bankStartIndex = this.bankStartIndex;
            }
            this.stateChanged.Set();
        }
        private void AssignBankThread()
        {
            ControlProviderPaneSite.DisconnectServer();
            BankState bankState = new BankState
            {
            };
            // WaitOne without a timeout returns only when signalled, so this loop makes one pass
            // per signal for the life of the thread.
            while (this.stateChanged.WaitOne())
            {
                try
                {
                    lock (this.stateLock)
                    {
                        // The state is copied into a local, so the pass runs outside the lock and
                        // new requests can update pendingState meanwhile.
                        bankState.CopyFrom(this.pendingState);
                    }
                    // num is the layer position for control num2, and the two advance together.
                    // Example: firstIndex 1, lastIndex 4 and bank start 8 map controls 1..4 to
                    // positions 8..11.
                    int num = bankState.bankStartIndex;
                    int num2 = firstIndex;
                    while (num2 <= lastIndex)
                    {
                        ControlGroupId require = new ControlGroupId(groupName, controlRegularity, num2, controlSubIndex);
                        int networkStart;
                        AssignerRegularity propertyType;
                        FunctionGroupId id;
                        // A function is copied only when a layer is selected, HideMemory finds an
                        // entry at this position, and its type is not FunctionNotFound. Otherwise
                        // the default function is used, or the control is hidden when there is no
                        // default.
                        if (bankState.layer != null
                            && bankState.layer.HideMemory(num, out networkStart, out propertyType)
                            && propertyType != AssignerRegularity.FunctionNotFound)
                        {
                            id = new FunctionGroupId(functionGroupName, propertyType, networkStart, functionSubIndex);
                            Singleton<ToolbarStack>.Instance.CopyCommand(require, id);
                        }
                        else if (defaultFunction != null)
                        {
                            Singleton<ToolbarStack>.Instance.CopyCommand(require, defaultFunction);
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
                    // Only the message is traced; the rest of this pass is skipped and the thread
                    // waits for the next request.
                    childHandler.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }
        /// <summary>
        /// Snapshot of the two values the worker needs, copied field by field.
        /// </summary>
        private struct BankState
        {
            public FileEventArgs layer;
            public int bankStartIndex;
            public void CopyFrom(BankState other)
            {
                this.layer = other.layer;
                this.bankStartIndex = other.bankStartIndex;
            }
        }
    }
}
