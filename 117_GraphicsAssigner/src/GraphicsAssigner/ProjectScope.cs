/*
 * Assigns a block of twelve controls, picked by an ordinal, to the entries of a store chosen by
 * AssignBankToTile messages, and does the assignment on a background thread. Handlers record the
 * requested store name and bank index and switch to them unless editor mode is on. They then call
 * SignalUpdate, which captures the state under stateLock and wakes the worker. QuoteAddin toggles
 * editor mode: while it is on, requests are only recorded and the worker maps every control to the
 * editor field; turning it off applies the last request. Store switches and bank moves are
 * reported through the line and nextLock events, and read-only properties expose the current
 * store, its name and the bank index.
 */
using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using AssignerGroups;

namespace GraphicsAssigner
{
    public class ProjectScope
    {
        #region BankToTileGroup SeverityTraceSource

        /// <summary>
        /// Shared by all instances for errors: unknown layers and exceptions caught by the worker.
        /// </summary>
        public static readonly SeverityTraceSource activeManager = new SeverityTraceSource("TileBankGroupAssigner", true);

        #endregion

        #region Private Fields

        private const int DefaultIndex = 0;
        protected const int DefaultBankIndex = 0;
        private readonly string controlGroupName;
        private readonly AssignerRegularity controlType;
        private readonly int firstControlIndex;
        private readonly int lastControlIndex;
        private readonly string editorFieldName;
        private int requestedBankIndex;
        private string requestedStoreName;
        /// <summary>
        /// While true, store requests are only recorded in requestedStoreName and
        /// requestedBankIndex, and store change events are ignored.
        /// </summary>
        private bool editorMode;
        protected readonly string displayModelName;

        #endregion Private Fields

        #region Constructor

        public ProjectScope(
            string groupName,
            AssignerRegularity controlType,
            string displayModelName,
            int ordinal,
            string fieldName,
            bool updateLabel = false)
        {
            controlGroupName = groupName;
            this.controlType = controlType;
            // Each ordinal owns twelve consecutive controls. Example: ordinal 1 gives 1..12,
            // ordinal 2 gives 13..24, ordinal 0 would give -11..0.
            firstControlIndex = (ordinal - 1)*12 + 1;
            lastControlIndex = firstControlIndex + 12 - 1;
            this.displayModelName = displayModelName;

            // Field initializers have already run, so this records a null name and bank index -1
            // as the starting request.
            requestedStoreName = currentStoreName;
            requestedBankIndex = activeBankIndex;
            editorFieldName = fieldName;

            editorMode = false;
            // Decides whether SelectStore wraps stores in ActivatorAttribute; without the wrapper,
            // the cast in OnSpillInfo yields null and the handler does nothing.
            useActivator = updateLabel;

            // start the background thread
            Thread thread = new Thread(AssignThreadProc)
            {
                IsBackground = true,
                Name = string.Format("TileBankGroupAssigner {0} {1} Assign Bank Thread", groupName, ordinal)
            };
            ToolbarEventArgsServerLayout.UncheckMethod(thread);
            thread.Start();

            var bankToTilethread = new AutoEventAssignerControl(
                "AssignBankToTileCtl",
                AssignerRegularity.Controller,
                0, 0);

            bankToTilethread.DisplayChanged += OnAssignBankToTile;
            // Listens on the function whose index equals ordinal, so each instance reacts to its
            // own tile.
            Assigner.TheAssigner.AssignByName(bankToTilethread, "AssignBankToTile", AssignerRegularity.Function, ordinal, 0, AssignerFunctionLocation.Any);

            if (updateLabel)
            {
                var spillInfo = new AutoEventAssignerControl(
                    "TileBankGroupAssigner.SpillInfo",
                    AssignerRegularity.Controller,
                    0, 0);
                spillInfo.DisplayChanged += OnSpillInfo;
                // SpillInfo is always taken from group 1 here, whatever the ordinal.
                Assigner.TheAssigner.AssignByName(spillInfo, "SpillInfo", AssignerRegularity.Group, 0, 1, AssignerFunctionLocation.Any);
            }
        }

        #endregion Constructor

        /// <summary>
        /// The argument is the bank index that has just become active.
        /// </summary>
        public delegate void ImageStack(int bankStartIndex);
        public event ImageStack nextLock;

        public event DiskFactoryServerLayout line;

        /// <summary>
        /// Name of the held store; null before any selection and after a failed deploy.
        /// </summary>
        public string ExitPlugin
        {
            get { return currentStoreName; }
        }

        public TeltanexEventArgs BatchBuildIcon
        {
            get { return currentStore; }
        }

        /// <summary>
        /// Stays -1 until a bank is selected.
        /// </summary>
        public int ChangeGroup
        {
            get { return activeBankIndex; }
        }

        /// <summary>
        /// set this to true to ignore the assigner, so that a custom editor
        /// can run when this is the active bank
        /// </summary>
        public void QuoteAddin(bool different)
        {
            if (editorMode == different)
            {
                return;
            }

            editorMode = different;

            // Entering editor mode only needs a new pass: the worker reads EditorMode from the
            // snapshot and then ignores the store.
            if (editorMode)
            {
                SignalUpdate();
            }
            else
            {
                // Leaving editor mode applies the last recorded request, as OnAssignBankToTile
                // would, except that SignalUpdate runs here even when nothing changed.
                var changed = SelectStore(requestedStoreName);

                bool bankChanged = requestedBankIndex != activeBankIndex;
                activeBankIndex = requestedBankIndex;

                SignalUpdate();

                if (changed)
                {
                    RaiseStoreChanged(0, -1);
                }

                if (bankChanged)
                {
                    nextLock?.Invoke(requestedBankIndex);
                }
            }
        }

        private void OnAssignBankToTile(object sender, ValueEventArgs e)
        {
            var layerValue = e as LayerPositionValueEventArgs;
            if (layerValue == null)
            {
                return;
            }

            // The request is recorded even in editor mode, so QuoteAddin can apply it once editor
            // mode ends.
            requestedStoreName = layerValue.LayerName;
            requestedBankIndex = layerValue.LayerIndex;

            if (!editorMode)
            {
                bool changed = SelectStore(requestedStoreName);
                bool bankChanged = false;
                if (activeBankIndex != requestedBankIndex)
                {
                    bankChanged = true;
                    activeBankIndex = requestedBankIndex;
                }

                if (changed || bankChanged)
                {
                    SignalUpdate();
                }

                // Store switches reach line subscribers as index 0 with bits -1.
                if (changed)
                {
                    RaiseStoreChanged(0, -1);
                }

                if (bankChanged)
                {
                    nextLock?.Invoke(requestedBankIndex);
                }
            }
        }

        private void OnSpillInfo(object sender, ValueEventArgs e)
        {
            var layerValue = e as LayerPositionValueEventArgs;
            if (layerValue == null)
            {
                return;
            }

            if (currentStoreName == layerValue.LayerName &&
                currentStore != null)
            {
                var vwc = currentStore as ActivatorAttribute;
                vwc?.DisableActivator(layerValue.LayerIndex);
            }
        }

        /// <summary>
        /// Copying the delegate first means a subscriber removed between the null check and the
        /// call cannot cause a null invocation.
        /// </summary>
        private void RaiseStoreChanged(int storeIndex, int contextUpdateBits)
        {
            DiskFactoryServerLayout handler = line;
            handler?.Invoke(storeIndex, contextUpdateBits);
        }

        /// <summary>
        /// Returns before forwarding in editor mode, so line subscribers see no store changes then.
        /// Example: activeBankIndex 12 gives a limit of 24; updateBits 20 with activeBankLayer 12
        /// signals and updateBits 30 does not, but both are forwarded.
        /// </summary>
        private void OnStoreChanged(int updateBits, int activeBankLayer)
        {
            if (editorMode)
            {
                return;
            }

            if (updateBits <= activeBankIndex + 12)
            {
                // changes on the leading layer must be sent
                if (activeBankLayer >= activeBankIndex || activeBankLayer == -1)
                {
                    SignalUpdate();
                }
            }
            RaiseStoreChanged(updateBits, activeBankLayer);
        }

        /// <summary>
        /// Returns true for any new name, even when the deploy fails; the name is then cleared, so
        /// repeating the same unknown name retries and logs again. A null request while no store is
        /// held returns false.
        /// </summary>
        private bool SelectStore(string storeName)
        {
            if (currentStoreName == storeName)
            {
                return false;
            }

            if (currentStore != null)
            {
                currentStore.handlerDisposed -= OnStoreChanged;
            }
            currentStore = PRIRORA.UtilsLib.Singleton<DeviceServerLayout>.Instance.DeployStore(storeName);
            if (currentStore != null)
            {
                if (useActivator)
                {
                    currentStore = new ActivatorAttribute(currentStore);
                }

                currentStoreName = storeName;
                currentStore.handlerDisposed += OnStoreChanged;
            }
            else
            {
                currentStoreName = null;
                activeManager.TraceEvent(TraceEventType.Error, 0, "TileBankGroupAssigner - unknown layer {0}", storeName);
            }
            return true;
        }

        #region ThreadScreenAssignmentState

        /// <summary>
        /// Snapshot the worker reads; it also carries editor mode and the display model name, so
        /// one pass never mixes settings from two updates.
        /// </summary>
        protected struct ScreenAssignmentState
        {
            public TeltanexEventArgs Store;
            public int BankIndex;
            public bool EditorMode;
            public string DisplayModelName;

            public void CopyFrom(ScreenAssignmentState other)
            {
                Store = other.Store;
                BankIndex = other.BankIndex;
                EditorMode = other.EditorMode;
                DisplayModelName = other.DisplayModelName;
            }
        }

        protected readonly object stateLock = new object();
        protected readonly AutoResetEvent stateChanged = new AutoResetEvent(false);

        protected int activeBankIndex = -1; // -1: no screen is selected
        protected TeltanexEventArgs currentStore;
        private readonly bool useActivator;
        protected ScreenAssignmentState pendingState;
        private string currentStoreName;

        /// <summary>
        /// Virtual so derived types can capture more under the same lock; an override that skips
        /// the base call leaves these four fields stale.
        /// </summary>
        protected virtual void CaptureState()
        {
            lock (stateLock)
            {
                pendingState.Store = currentStore;
                pendingState.BankIndex = activeBankIndex;
                pendingState.EditorMode = editorMode;
                pendingState.DisplayModelName = displayModelName;
            }
        }

        #endregion ThreadScreenAssignmentState

        protected void SignalUpdate()
        {
            CaptureState();
            stateChanged.Set();
        }

        #region ThreadEntryPoint

        /// <summary>
        /// creates Assigner for controls that this ScreenAssigner could,
        /// possibly, assign stores to.
        /// </summary>
        private void AssignThreadProc()
        {
            ToolbarEventArgsServerLayout.UncheckMethod();

            var state = new ScreenAssignmentState();
            // Blocks with no timeout; AutoResetEvent collapses repeated signals into one pass over
            // the newest snapshot.
            while (stateChanged.WaitOne())
            {
                try
                {
                    lock (stateLock)
                    {
                        state.CopyFrom(pendingState);
                    }
                    int currentIndex = state.BankIndex;
                    // Controls and store entries advance together. Example: controls 13..24 with
                    // BankIndex 36 read entries 36..47.
                    for (int controlIndex = firstControlIndex;
                        controlIndex <= lastControlIndex; ++controlIndex, ++currentIndex)
                    {
                        var controlId = new ControlGroupId(controlGroupName, controlType, controlIndex);

                        FunctionGroupId fallbackId;

                        // Editor mode maps each control to the editor field using the control's
                        // own regularity, Regular and Index, and ignores the store.
                        if (state.EditorMode)
                        {
                            // bank editor mode
                            fallbackId = new FunctionGroupId(editorFieldName,
                                controlId.Regularity, controlId.Regular, controlId.Index);
                        }
                        else if (state.Store != null)
                        {
                            // trigger found function
                            int index;
                            AssignerRegularity regularity;
                            if (state.Store.DisconnectEditor(currentIndex, out index, out regularity) &&
                                regularity != AssignerRegularity.UnDefined)
                            {
                                // Functions are built from the DisplayModelName captured in the
                                // snapshot, not read from the field.
                                fallbackId = new FunctionGroupId(state.DisplayModelName, regularity, index);
                            }
                            else
                            {
                                fallbackId = null;
                            }
                        }
                        else
                        {
                            fallbackId = null;
                        }

                        // There is no default fallback here, so a control with no usable store
                        // entry is cleared.
                        if (fallbackId != null)
                        {
                            // trigger the found function
                            PRIRORA.UtilsLib.Singleton<GroupSite>.Instance.ExtractTreeNode(controlId, fallbackId);
                        }
                        else
                        {
                            // clear the control
                            PRIRORA.UtilsLib.Singleton<GroupSite>.Instance.AttachMenuItem(controlId);
                        }
                    }
                }
                catch (Exception exc)
                {
                    // Only the message is logged; the remaining controls of this pass are skipped
                    // until the next signal.
                    activeManager.TraceEvent(TraceEventType.Error, 0, exc.Message);
                }
            }
        }

        #endregion ThreadEntryPoint
    }
}
