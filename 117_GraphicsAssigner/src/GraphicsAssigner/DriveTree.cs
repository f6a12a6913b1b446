/*
 * Maps a range of controls onto the entries of a store chosen by screen-assignment messages, and
 * does the actual assignment on a background thread. The constructor fixes the control range,
 * starts the worker and, when bankId is positive, subscribes to that bank's AssignBankToScreen and
 * SpillInfo groups. The event handlers pick the store and the starting bank index on the caller's
 * thread. SignalUpdate then copies both into pendingState under stateLock and wakes the worker. If
 * a store is not loaded yet, its name is kept as pending and the store-list event selects it
 * later. The worker takes a snapshot of pendingState and reassigns every control in the range.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using AssignerGroups;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class DriveTree
    {
        #region GuiBankToTileGroup SeverityTraceSource

        /// <summary>
        /// Shared by all instances; the worker records the exceptions it catches here.
        /// </summary>
        public static readonly SeverityTraceSource nextPropStore = new SeverityTraceSource("GuiBankGroupAssigner", true);

        #endregion

        #region Private Fields

        private readonly string controlGroupName;
        private readonly AssignerRegularity controlType;
        private readonly string fieldName;
        private readonly FunctionGroupId fallbackId;

        /// <summary>
        /// Inclusive bounds of the control indexes the worker walks; both come straight from the
        /// constructor arguments.
        /// </summary>
        private readonly int firstControlIndex;
        private readonly int lastControlIndex;

        /// <summary>
        /// Name of the store currentStore came from; a failed deploy leaves it unchanged while
        /// currentStore becomes null.
        /// </summary>
        private string currentStoreName;
        /// <summary>
        /// Non-null only while waiting for a store that DeployStore could not yet supply; a
        /// successful deploy in SelectStore clears it.
        /// </summary>
        private string pendingStoreName;
        private TeltanexEventArgs currentStore;

        #endregion Private Fields

        #region Constructor

        public DriveTree(
            string groupName,
            AssignerRegularity controlType,
            int controlId,
            int bankIdOrdinal,
            string fieldName,
            int bankId,
            FunctionGroupId fallbackId = null)
        {
            controlGroupName = groupName;
            this.controlType = controlType;
            firstControlIndex = controlId;
            lastControlIndex = bankIdOrdinal;
            this.fieldName = fieldName;
            this.fallbackId = fallbackId;

            // start the background thread
            var thread = new Thread(AssignThreadProc)
            {
                IsBackground = true,
                Name = string.Format("GuiBankGroupAssigner {0} Assign Bank Thread", groupName)
            };
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            // The worker blocks on stateChanged, so starting it before the subscriptions below is
            // harmless: it does nothing until the first SignalUpdate.
            thread.Start();


            // With bankId zero or negative nothing is subscribed, so none of the handlers here
            // ever runs and the worker stays idle.
            if (bankId > 0)
            {
                AutoEventAssignerControl guiBankAssigner =
                    new AutoEventAssignerControl(
                        "GUIBankGroupAssigner.AssignToScreen",
                        AssignerRegularity.Controller,
                        0, 0);

                guiBankAssigner.DisplayChanged += OnAssignToScreen;
                Assigner.TheAssigner.AssignByName(guiBankAssigner, "AssignBankToScreen", AssignerRegularity.Group, 0, bankId, AssignerFunctionLocation.Any);

                // listen to SpillInfo group assignments
                var vwc = new AutoEventAssignerControl(
                    "GUIBankGroupAssigner.SpillInfo",
                    AssignerRegularity.Controller,
                    0, 0);
                vwc.DisplayChanged += OnSpillInfo;
                Assigner.TheAssigner.AssignByName(vwc, "SpillInfo", AssignerRegularity.Group, 0, bankId, AssignerFunctionLocation.Any);
            }
        }

        #endregion Constructor

        /// <summary>
        /// Acts only when the message names the store currently held; SelectStore always wraps
        /// stores in ActivatorAttribute, so the cast succeeds whenever currentStore is non-null.
        /// </summary>
        private void OnSpillInfo(object sender, ValueEventArgs e)
        {
            var layerValue = e as LayerPositionValueEventArgs;
            if (layerValue != null)
            {
                if ((currentStoreName == layerValue.LayerName) &&
                    currentStore != null)
                {
                    var vwc = currentStore as ActivatorAttribute;
                    vwc?.DisableActivator(layerValue.LayerIndex);
                }
            }
        }

        #region Event Detectors

        private void OnAssignToScreen(object sender, ValueEventArgs e)
        {
            var layerValue = e as LayerPositionValueEventArgs;
            if (layerValue == null)
            {
                return;
            }

            // A null result means the store is still loading; the new layer index is stored
            // anyway, so the later signal from OnStoresLoaded uses it.
            bool? changed = SelectStore(layerValue.LayerName);
            bool layerChanged = false;
            if (activeBankIndex != layerValue.LayerIndex)
            {
                layerChanged = true;
                activeBankIndex = layerValue.LayerIndex;
            }

            // While the store is pending nothing is signalled, even if the index moved. Example:
            // same store already held and index 0 becomes 12, so changed is false, layerChanged is
            // true, and the handler signals.
            if (changed.HasValue)
            {
                if (layerChanged || changed.Value)
                {
                    SignalUpdate();
                }
            }
        }

        /// <summary>
        /// Called with the names of the loaded stores; it keeps listening while the pending name is
        /// absent, and unsubscribes once it is found or nothing is pending.
        /// </summary>
        private void OnStoresLoaded(System.Collections.Generic.List<string> list)
        {
            if (pendingStoreName != null)
            {
                if (!list.Contains(pendingStoreName))
                {
                    // not in the list; nothing to do
                    return;
                }

                StopListeningForStores();
                // SelectStore can still return null here if DeployStore fails, and in that case it
                // subscribes again through ListenForStores.
                bool? changed = SelectStore(pendingStoreName);
                if (changed.HasValue && changed.Value)
                {
                    SignalUpdate();
                }

                return;
            }

            StopListeningForStores();
        }

        /// <summary>
        /// Signals only for changes that can reach the visible window. Example: activeBankIndex 24
        /// gives a limit of 36, so eventCount 30 with activeBankLayer 24 or -1 signals, while
        /// eventCount 40 or activeBankLayer 10 does not.
        /// </summary>
        private void OnStoreChanged(int eventCount, int activeBankLayer)
        {
            if (eventCount <= activeBankIndex + 12)
            {
                // changes on the leading layer must be sent
                if (activeBankLayer >= activeBankIndex || activeBankLayer == -1)
                {
                    SignalUpdate();
                }
            }
        }

        private void ListenForStores()
        {
            // Nothing is subscribed unless the filterInitialized bit is set in Flags; a pending
            // store is then picked up only by a later SelectStore call.
            if ((DeviceServerLayout.Flags & ResourceInfoServerLayout.filterInitialized) != 0)
            {
                DeviceServerLayout.colorCache += OnStoresLoaded;
            }
        }

        private void StopListeningForStores()
        {
            if ((DeviceServerLayout.Flags & ResourceInfoServerLayout.filterInitialized) != 0)
            {
                DeviceServerLayout.colorCache -= OnStoresLoaded;
            }
        }

        private bool? SelectStore(string storeName)
        {
            // Same name with nothing pending means no change; a pending name forces a new deploy
            // attempt even for the same name.
            if (currentStoreName == storeName && pendingStoreName == null)
            {
                // no change; bank didn't switch or reload
                return false;
            }

            if (currentStore != null)
            {
                // Unhook the old store before replacing it, so its change events stop reaching
                // OnStoreChanged.
                currentStore.handlerDisposed -= OnStoreChanged;
            }
            currentStore = PRIRORA.UtilsLib.Singleton<DeviceServerLayout>.Instance.DeployStore(storeName);
            if (currentStore != null)
            {
                // no longer waiting for the store
                pendingStoreName = null;
                // OnSpillInfo casts to this wrapper, and handlerDisposed is subscribed on the
                // wrapper rather than on the raw store.
                currentStore = new ActivatorAttribute(currentStore);
                currentStoreName = storeName;
                currentStore.handlerDisposed += OnStoreChanged;
                return true;
            }
            else
            {
                // store not loaded yet.
                // listen for it in case it opens later.
                pendingStoreName = storeName;
                ListenForStores();
                return null;    // don't trigger
            }
        }

        #endregion Event Detectors

        #region Threads

        /// <summary>
        /// Snapshot handed from the handlers to the worker; copying it under stateLock gives the
        /// worker a consistent store and index pair.
        /// </summary>
        private struct BankAssignmentState
        {
            public TeltanexEventArgs Store;
            public int BankIndex;

            public void CopyFrom(BankAssignmentState other)
            {
                Store = other.Store;
                BankIndex = other.BankIndex;
            }
        }

        private readonly object stateLock = new object();
        /// <summary>
        /// Auto-reset, so several signals that arrive before the worker wakes collapse into one
        /// pass using the latest pendingState.
        /// </summary>
        private readonly AutoResetEvent stateChanged = new AutoResetEvent(false);
        private BankAssignmentState pendingState;


        private void SignalUpdate()
        {
            lock (stateLock)
            {
                pendingState.Store = currentStore;
                pendingState.BankIndex = activeBankIndex;
            }

            stateChanged.Set();
        }

        private int activeBankIndex = -1; // -1: no screen is selected

        private void AssignThreadProc()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            var state = new BankAssignmentState();

            // WaitOne without a timeout only returns true, so the loop lasts as long as the
            // process; as a background thread it does not keep the process alive.
            while (stateChanged.WaitOne())
            {
                try
                {
                    // take a copy of the signaled state
                    lock (stateLock)
                    {
                        state.CopyFrom(pendingState);
                    }

                    int currentIndex = state.BankIndex;
                    // Control indexes and store entries advance together. Example: range 1..12
                    // with BankIndex 24 maps controls 1..12 to entries 24..35; with BankIndex -1
                    // the first entry requested is -1.
                    for (int controlIndex = firstControlIndex;
                        controlIndex <= lastControlIndex; ++controlIndex, ++currentIndex)
                    {
                        var groupId = new ControlGroupId(controlGroupName, controlType, controlIndex, controlSubIndex);

                        int index;
                        AssignerRegularity regularity;
                        // Each control gets one of three outcomes: the store's function, the
                        // constructor fallback, or being cleared.
                        if (state.Store != null &&
                            state.Store.DisconnectEditor(currentIndex, out index, out regularity) &&
                            regularity != AssignerRegularity.UnDefined)
                        {
                            var fallback = new FunctionGroupId(fieldName, regularity, index, functionSubIndex);
                            // normal
                            PRIRORA.UtilsLib.Singleton<GroupSite>.Instance.ExtractTreeNode(groupId, fallback);
                        }
                        else if (fallbackId != null)
                        {
                            // default fallback
                            PRIRORA.UtilsLib.Singleton<GroupSite>.Instance.ExtractTreeNode(groupId, fallbackId);
                        }
                        else
                        {
                            // no fallback, so clear
                            PRIRORA.UtilsLib.Singleton<GroupSite>.Instance.AttachMenuItem(groupId);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Only the message is traced; the controls after the failing one are skipped
                    // for this pass, and the loop waits for the next signal.
                    nextPropStore.TraceEvent(TraceEventType.Error, 0, exc.Message);
                }
            }
        }

        #endregion Threads

        /// <summary>
        /// Sub-index used for every control id and function id the worker builds.
        /// </summary>
        private static readonly int controlSubIndex = 0;
        private static readonly int functionSubIndex = 0;
    }
}
