/*
 * Maps display pages of IO-device control groups onto matrix input-bank function groups, following
 * feedback about the selected matrix, start input and start layer. The constructor collects up to
 * eight control groups for each of twelve pages, resolves one matrix object per matrix number,
 * starts a background assign thread and listens on MatrixBankToScreen. OnMatrixBankChanged checks
 * and stores the selection, and QueueUpdate snapshots it under stateLock and signals the thread.
 * The thread walks the pages with one layer per page and gives each page's groups consecutive
 * inputs from the same start input.
 */
namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using System;
    using System.Diagnostics;
    using System.Threading;
    using PRIRORA.Severity;
    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using Utils;
    using AssignerGroups;
    using PRIRORA.UtilsLib;

    public class NodeSiteRegistryTree
    {
        public const int urlList = 8; // Max inputs per display page

        // Constants used to identify the commands in the GroupAssigner command dictionary...
        private const int FirstCommand = 1;
        /// <summary>
        /// Pages are numbered 1 to 12 in the constructor and stored at index page minus 1 in
        /// pageControlGroups.
        /// </summary>
        private const int PageCount = 12; // Max pages in universe
        public static readonly SeverityTraceSource childUrl = new ("MatrixCrosspointInputBankGroupAssigner", true);
        /// <summary>
        /// Size of the IsMatrixInputBank range, inclusive; for example, a minimum of 1 and a
        /// maximum of 4 gives 4 matrices.
        /// </summary>
        private static readonly int matrixCount = AssignerRegularityHelper.Max(AssignerRegularity.IsMatrixInputBank) - AssignerRegularityHelper.Min(AssignerRegularity.IsMatrixInputBank) + 1;

        // 8 control groups per page...
        private readonly List<List<ControlGroupId>> pageControlGroups;
        /// <summary>
        /// Used as the device name of every input-bank function group the thread assigns.
        /// </summary>
        private readonly string matrixDeviceName;
        /// <summary>
        /// These three are written by OnMatrixBankChanged and copied into pendingState by
        /// QueueUpdate.
        /// </summary>
        private int startLayer;
        private int startInput;
        private int matrixNumber;
        private OutlineListRegistryTree pendingState;

        /// <summary>
        /// Index i holds the object found for the name Matrix{i+1}, or null when the lookup or the
        /// cast fails.
        /// </summary>
        private readonly PaneDesignerRegistryTree[] matrices;

        private readonly object stateLock = new ();
        private readonly AutoResetEvent stateChanged = new (false);

        public NodeSiteRegistryTree(string deviceName, string matrixDeviceName)
        {
            pageControlGroups = new List<List<ControlGroupId>>();
            // A missing control group is traced and skipped, so a page can hold fewer than eight
            // ids, and later groups move up and take lower input offsets.
            for (var page = 1; page <= PageCount; page++)
            {
                // For each output page assigner...
                var managerList = new List<ControlGroupId>();
                for (var index = 1; index <= 8; index++)
                {
                    var output = Singleton<MenuService>.Instance.SelectDirectoryAndTestStream(new ControlGroupId(deviceName, AssignerRegularity.IsIoDevice, page, index));
                    if (output is not null)
                    {
                        managerList.Add(output.DisconnectDialog);
                    }
                    else
                    {
                        childUrl.TraceEvent(TraceEventType.Error,
                                                  0,
                                                  "Control group {0} {1} {2} {3} not found",
                                                  deviceName,
                                                  AssignerRegularity.IsIoDevice,
                                                  page,
                                                  index);
                    }
                }

                // Added even when empty, so index page minus 1 always matches its page.
                pageControlGroups.Add(managerList);
            }

            this.matrixDeviceName = matrixDeviceName;
            matrices = new PaneDesignerRegistryTree[matrixCount];
            for (var i = 0; i < matrixCount; i++)
            {
                var matrixNumber = i + 1;
                // The as cast yields null both when nothing is found and when the result is
                // another type, and both cases are traced the same way.
                matrices[i] = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream($"Matrix{matrixNumber}") as PaneDesignerRegistryTree;
                if (matrices[i] is null)
                {
                    childUrl.TraceEvent(TraceEventType.Error,
                                              0,
                                              $"Matrix layer {matrixNumber} not found.");
                }
            }

            // The thread blocks until the first matrix bank feedback calls QueueUpdate.
            var thread = new Thread(AssignThread)
                             {
                                 IsBackground = true,
                                 Name = string.Format($"{deviceName} Assign Thread")
                             };
            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            var matrixBankListener = new AutoEventAssignerControl(deviceName + ".MatrixBankToScreenListener", AssignerRegularity.IsPriority, 0, 0);
            matrixBankListener.DisplayChanged += OnMatrixBankChanged;
            // The listener is assigned by function name at the control point, and its feedback
            // drives every reassignment.
            Assigner.TheAssigner.AssignByName(matrixBankListener, @"MatrixBankToScreen", AssignerRegularity.ButtonFunction, 0, 0, AssignerFunctionLocation.ControlPoint);
        }

        // Feedback from object model for selected matrix, start input and start layer
        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            if (e is not MatrixBankValueEventArgs output)
            {
                return;
            }

            // Rejecting numbers outside 1 to matrixCount keeps matrixNumber - 1 a valid index when
            // QueueUpdate reads matrices.
            if (output.MatrixNum < 1 || output.MatrixNum > matrixCount)
            {
                childUrl.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", output.MatrixNum);
                return;
            }

            matrixNumber = output.MatrixNum;
            startInput = output.StartInputNum;
            startLayer = output.StartLayerIndex;
            QueueUpdate();
        }

        /// <summary>
        /// Refreshes the assignments of all the control groups.
        /// </summary>
        private void QueueUpdate()
        {
            // Update the queue and notify the thread to do stuff...
            lock (stateLock)
            {
                // The entry can be null for a matrix that was not found, and the thread then skips
                // the pass.
                pendingState.matrix = matrices[matrixNumber - 1];
                pendingState.startLayer = startLayer;
                pendingState.startInput = startInput;
            }

            stateChanged.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();

            OutlineListRegistryTree savedState = default;

            while (stateChanged.WaitOne())
            {
                try
                {
                    // Get the next state...
                    lock (stateLock)
                    {
                        // Copied under the lock so a pass uses one matrix, layer and input
                        // together.
                        savedState.CopyFrom(pendingState);
                    }

                    // Without a matrix, this pass changes no assignment.
                    if (savedState.matrix is null)
                    {
                        continue;
                    }

                    // Update the feedbacks of each assigner object...
                    var matrixNum = savedState.matrix.MatrixNum;
                    // The layer rises by one per page at the end of the loop, so page p uses
                    // startLayer + p - 1; for example, a start layer of 3 gives 3 for page 1 and
                    // 14 for page 12.
                    var layer = savedState.startLayer;

                    for (var i = 1; i <= PageCount; i++)
                    {
                        var ioBankNum = i - 1;
                        var managerList = pageControlGroups[ioBankNum];

                        // A page is assigned only when the matrix reports the layer through
                        // PublishDockingPane with a regularity that is not Inactive. Otherwise,
                        // every group on the page goes to AllocateToolboxAndTestStream.
                        if (savedState.matrix.PublishDockingPane(layer, out _, out var regularity) && regularity != AssignerRegularity.Inactive)
                        {
                            for (var j = 0; j < managerList.Count; j++)
                            {
                                var control = managerList[j];
                                // Every page uses the same input numbers, and only the layer
                                // differs. For example, startInput 9 gives inputs 9 to 16; with
                                // NumInputs 12, inputs 13 to 16 go to
                                // AllocateToolboxAndTestStream.
                                var inputNum = savedState.startInput + j;
                                if (inputNum <= savedState.matrix.NumInputs)
                                {
                                    // The id uses the matrix's own MatrixNum and the input number;
                                    // the regularity reported for the layer only gates this
                                    // branch.
                                    var managerGroup = new FunctionGroupId(matrixDeviceName,
                                                                            AssignerRegularity.IsMatrixInputBank,
                                                                            matrixNum,
                                                                            inputNum);
                                    Singleton<MenuService>.Instance.NavigateDomainAndTestStream(control, managerGroup);
                                }
                                else
                                {
                                    Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(control);
                                }
                            }
                        }
                        else
                        {
                            for (var j = 0; j < managerList.Count; j++)
                            {
                                Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(managerList[j]);
                            }
                        }

                        layer++;
                    }
                }
                catch (Exception e)
                {
                    // Exceptions are only traced, so the thread keeps waiting for the next update.
                    childUrl.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Value snapshot shared through stateLock between QueueUpdate and the assign thread.
        /// </summary>
        private struct OutlineListRegistryTree
        {
            /// <summary>
            /// The Matrix assigner to use
            /// </summary>
            public PaneDesignerRegistryTree matrix;

            /// <summary>
            /// The 1-Based layer, incrementing per IO Bank
            /// </summary>
            public int startLayer;

            /// <summary>
            /// The 1-Based input start index and then +7 inputs
            /// </summary>
            public int startInput;

            /// <summary>
            /// Copies the values of another state into this one
            /// </summary>
            public void CopyFrom(OutlineListRegistryTree other)
            {
                matrix = other.matrix;
                startLayer = other.startLayer;
                startInput = other.startInput;
            }
        }
    }
}
