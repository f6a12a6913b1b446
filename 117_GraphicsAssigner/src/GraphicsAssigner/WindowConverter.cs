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
    /// Class to control the Layer source during transitions
    /// </summary>
    public class WindowConverter
    {
        /// <summary>
        /// The <see cref="SeverityTraceSource"/>.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource(
            "MatrixOutputBankGroupAssigner", true);

        /// <summary>
        /// The number of matrices
        /// </summary>
        private static readonly int numMatrices =
            AssignerRegularityHelper.NumRegulars(AssignerRegularity.MatrixOutputBank);

        /// <summary>
        /// The number of bins.
        /// </summary>
        private const int NumBins = 12;

        /// <summary>
        /// The bin control groups.
        /// </summary>
        private readonly List<ControlGroupId> binGroups;

        /// <summary>
        /// The exclusion group name.
        /// </summary>
        private readonly string exclusionGroups;

        /// <summary>
        /// FunctionGroupIDs for clearing sources on a transition.
        /// </summary>
        private readonly FunctionGroupId deselectFunctionGroup;

        /// <summary>
        /// Sync object so that only 1 event can be processed at a time.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Current Bank number
        /// </summary>
        private int currentMatrixNum = 1;

        /// <summary>
        /// Current start output index
        /// </summary>
        private int startOutputIndex;

        /// <summary>
        /// Data for handling the new selection.
        /// </summary>
        private ProcessHelper pendingData;

        /// <summary>
        /// The layers per matrix.
        /// </summary>
        private readonly TeltanexEventArgs[] matrixLayers = new TeltanexEventArgs[numMatrices];

        /// <summary>
        /// List of current output sources.
        /// </summary>
        private readonly int?[] matrixSources = Enumerable.Repeat<int?>(null, numMatrices).ToArray();

        /// <summary>
        /// Event to signal the background thread that it needs to run.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        /// <summary>
        /// A matrix input num to use instead of the one received.
        /// </summary>
        private readonly int? fixedMatrixInputNum;

        /// <summary>
        /// Builds one bin control group per bin, reads one layer object per matrix, starts the
        /// assign thread and then registers for bank and crosspoint changes. When
        /// fixedMatrixInputNum is set, crosspoint selections are never listened to and every bin
        /// uses that fixed input number.
        /// </summary>
        public WindowConverter(string configFunction, string exclusionGroups, int? fixedMatrixInputNum, FunctionGroupId functionGroupsForDeselect)
        {
            this.binGroups = new List<ControlGroupId>();
            for (int bin = 1; bin <= NumBins; bin++)
            {
                // A bin with no control group is only traced and skipped, so binGroups can hold
                // fewer than NumBins entries and the assign loop then covers only the bins that
                // were found.
                var bin1 = Singleton<GroupSite>.Instance.ExtractProject(new ControlGroupId(configFunction, AssignerRegularity.Bin, bin, 0));
                if (bin1 == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} not found", configFunction, AssignerRegularity.Bin, bin);
                }
                else
                {
                    this.binGroups.Add(bin1.GenerateDockingPane);
                }
            }

            this.exclusionGroups = exclusionGroups;
            this.fixedMatrixInputNum = fixedMatrixInputNum;
            this.deselectFunctionGroup = functionGroupsForDeselect;

            for (int matrix = 0; matrix < numMatrices; matrix++)
            {
                var matrixNum = matrix + 1;
                // A matrix whose layer is missing or is not a StubContext is stored as null; the
                // assign thread treats a null layer as nothing to assign and deselects every bin.
                this.matrixLayers[matrix] = Singleton<DeviceServerLayout>.Instance.DeployStore($"Matrix{matrixNum}") as StubContext;
                if (this.matrixLayers[matrix] == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, $"Matrix layer {matrixNum} not found.");
                }
            }

            // The thread is started before the listeners are registered, so that a change event
            // arriving during registration already has a running consumer.
            Thread assignThread = new Thread(this.AssignThread)
            {
                IsBackground = true,
                Name = string.Format($"{configFunction} Assign Thread")
            };

            Utils.ToolbarEventArgsServerLayout.UncheckMethod(assignThread);
            assignThread.Start();

            // Register for matrix bank changes
            var dataSource = new AutoEventAssignerControl($"{configFunction}.MatrixBankToScreenListener", AssignerRegularity.MatrixBankToScreen, 0, 0);
            dataSource.DisplayChanged += this.OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(
                dataSource,
                "MatrixBankToScreen",
                AssignerRegularity.Bank,
                0,
                0);

            // With a fixed input number the stored crosspoint sources are never read, so
            // crosspoint listeners would serve no purpose.
            if (this.fixedMatrixInputNum == null)
            {
                foreach (var matrix in AssignerRegularityHelper.AllRegulars(AssignerRegularity.MatrixOutputBank))
                {
                    EventAssignerControl assignNewLayer = new EventAssignerControl($"{configFunction}.SelectedMatrixCrosspointCtrl", AssignerRegularity.MatrixOutputBank, matrix, 0);
                    assignNewLayer.DisplayChanged += this.OnMatrixCrosspointChanged;
                    Assigner.TheAssigner.AssignByName(
                        assignNewLayer,
                        "MatrixSelectedCrosspoint",
                        AssignerRegularity.MatrixOutputBank,
                        matrix,
                        0);
                }
            }
        }

        /// <summary>
        /// Handle when the Screen Layer bank changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The new Bank object.
        /// </param>
        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            if (!(e is MatrixBankValueEventArgs val))
            {
                return;
            }

            // Matrix numbers are 1-based; anything outside 1..numMatrices is rejected before it
            // can be used as currentMatrixNum - 1 to index the arrays.
            if (val.MatrixNum < 1 || val.MatrixNum > numMatrices)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", val.MatrixNum);
                return;
            }

            this.currentMatrixNum = val.MatrixNum;

            // The start layer index becomes the layer read for the first bin; each later bin reads
            // the next layer, so a start of 13 covers layers 13 to 24 across 12 bins.
            this.startOutputIndex = val.StartLayerIndex;

            this.AttachNode();
        }

        /// <summary>
        /// Handle when a layer source changes.
        /// </summary>
        /// <param name="sender">
        /// The sender.
        /// </param>
        /// <param name="e">
        /// The new crosspoint.
        /// </param>
        private void OnMatrixCrosspointChanged(object sender, ValueEventArgs e)
        {
            if (!(e is MatrixCrosspointValueEventArgs val))
            {
                return;
            }

            var matrixNum = val.MatrixNum;

            if (matrixNum < 1 || matrixNum > numMatrices)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }

            var matrixIndexZeroed = matrixNum - 1;
            // An Empty output regularity clears the source to null, which makes the assign thread
            // deselect every bin on that matrix.
            this.matrixSources[matrixIndexZeroed] = val.OutputRegularity == AssignerRegularity.Empty
                                                  ? (int?)null
                                                  : val.InputNum;

            // The bins are reassigned on any matrix's crosspoint change, not only the matrix on
            // screen; AttachNode always picks the current matrix's source.
            this.AttachNode();
        }

        /// <summary>
        /// Assign the function to prepare it for switching
        /// </summary>
        protected virtual void AttachNode()
        {
            int matrixNum;

            // The snapshot is written under the lock so the assign thread never copies a
            // half-updated ProcessHelper.
            lock (this.syncLock)
            {
                matrixNum = this.currentMatrixNum - 1;
                this.pendingData.nextPropStore = this.matrixLayers[matrixNum];
                this.pendingData.syncObjectCache = this.startOutputIndex;
                this.pendingData.activeManager = this.exclusionGroups;
                // The fixed input number takes precedence over the source received for the matrix.
                this.pendingData.wrapperDisposed = this.fixedMatrixInputNum ?? this.matrixSources[matrixNum];
            }

            // No need to have stuff being updated concurrently
            this.assignEvent.Set();
        }

        /// <summary>
        /// Thread that switches bins.
        /// </summary>
        private void AssignThread()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            ProcessHelper distg = new ProcessHelper();
            // WaitOne with no timeout returns true on every signal, so this loop runs until the
            // background thread ends with the process.
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.syncLock)
                    {
                        // The pending data is copied under the lock and the bins are then assigned
                        // outside it, so a new event is not blocked while the GroupSite calls run.
                        distg.PrintStub(pendingData);
                    }

                    var bankNum = distg.syncObjectCache;
                    foreach (var binIndex in this.binGroups)
                    {
                        // Get data from the layers
                        if (distg.nextPropStore != null
                            && distg.nextPropStore.DisconnectEditor(bankNum, out int chosenInput, out AssignerRegularity chosenType)
                            && chosenType != AssignerRegularity.Empty
                            && distg.wrapperDisposed != null)
                        {
                            // The function group is made from the exclusion groups, the layer's
                            // type and index, and the matrix input number.
                            var setNewSource = new FunctionGroupId(distg.activeManager, chosenType, chosenInput, distg.wrapperDisposed.Value);
                            Singleton<GroupSite>.Instance.ExtractTreeNode(binIndex, setNewSource);
                        }
                        else
                        {
                            // Get rid of anything left over on bin screens making a mess
                            Singleton<GroupSite>.Instance.ExtractTreeNode(binIndex, deselectFunctionGroup);
                        }

                        // No need to lock
                        bankNum++;
                    }
                }
                catch (Exception e)
                {
                    // Any exception is traced and the loop waits for the next signal, so a single
                    // failed pass does not stop the thread.
                    traceSource.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Structure to hold the bank switch data.
        /// </summary>
        protected struct ProcessHelper
        {
            public TeltanexEventArgs nextPropStore;
            public int syncObjectCache;
            public string activeManager;
            public int? wrapperDisposed;

            /// <summary>
            /// Copies the fields one at a time from the snapshot handed in; it takes the struct by
            /// value, so the caller's copy is not changed.
            /// </summary>
            public void PrintStub(ProcessHelper nextPropStore)
            {
                this.nextPropStore = nextPropStore.nextPropStore;
                this.syncObjectCache = nextPropStore.syncObjectCache;
                this.activeManager = nextPropStore.activeManager;
                this.wrapperDisposed = nextPropStore.wrapperDisposed;
            }
        }
    }
}
