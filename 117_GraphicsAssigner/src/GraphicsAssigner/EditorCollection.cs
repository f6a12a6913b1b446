namespace GraphicsAssigner
{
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

    /// <summary>
    /// Class to control the Layer source during transitions
    /// </summary>
    public class EditorCollection
    {
        /// <summary>
        /// The <see cref="SeverityTraceSource"/>.
        /// </summary>
        public static readonly SeverityTraceSource activeManager = new SeverityTraceSource(
            "MatrixCrosspointBankGroupAssigner", true);

        /// <summary>
        /// The number of matrices
        /// </summary>
        private static readonly int numMatrices = AssignerRegularityHelper.Max(AssignerRegularity.MatrixOutputBank) - AssignerRegularityHelper.Min(AssignerRegularity.MatrixOutputBank) + 1;

        /// <summary>
        /// The deactivated function group
        /// </summary>
        private static readonly FunctionGroupId inactiveFunctionGroup = new FunctionGroupId("InactiveCrosspointFunctions", AssignerRegularity.Bank, 0, 0);

        /// <summary>
        /// The number of layers per layer bank.
        /// </summary>
        private const int NumBins = 12;

        /// <summary>
        /// The control groups by bin and destination.
        /// First index is bin, second is destination.
        /// </summary>
        private readonly List<List<ControlGroupId>> binGroups;

        /// <summary>
        /// The exclusion group name.
        /// </summary>
        private readonly string exclusionGroups;

        /// <summary>
        /// Sync object so that only 1 event can be processed at a time.
        /// </summary>
        private readonly object syncLock = new object();

        /// <summary>
        /// Allows display symmetry between InputLayers and Bins.
        /// </summary>
        private readonly EditorList selector;

        /// <summary>
        /// Current layer bank.
        /// </summary>
        private int startLayerIndex;

        /// <summary>
        /// Current layer bank first input number.
        /// </summary>
        private int startInputNum;

        /// <summary>
        /// Event to signal the background thread that it needs to run.
        /// </summary>
        private readonly AutoResetEvent assignEvent = new AutoResetEvent(false);

        /// <summary>
        /// The layers per output, indexed zero
        /// </summary>
        private readonly StubContext[] matrixLayers = new StubContext[numMatrices];

        /// <summary>
        /// The current matrix selected - used for screen output selection.
        /// </summary>
        private int currentMatrixNum;

        /// <summary>
        /// List of current output sources.
        /// </summary>
        private readonly AssignerRegularity[] outputRegularities = new AssignerRegularity[numMatrices];
        private readonly int[] outputRegulars = new int[numMatrices];
        private readonly int[] inputNums = new int[numMatrices];

        /// <summary>
        /// Data for handling the new selection.
        /// </summary>
        private LayerSwitchData pendingData;

        /// <summary>
        /// List of assigners for local taking to the current matrix
        /// </summary>
        private readonly EventAssignerControl[] crosspointControls = new EventAssignerControl[numMatrices];

        /// <summary>
        /// Constructor.
        /// </summary>
        /// <param name="configFunction"></param>
        /// <param name="exclusionGroups"></param>
        public EditorCollection(string configFunction, string exclusionGroups)
        {
            // Lookup groups
            this.binGroups = new List<List<ControlGroupId>>();
            for (int bin = 1; bin <= NumBins; bin++)
            {
                List<ControlGroupId> binList = new List<ControlGroupId>();
                // Each bin has eight destination buttons. A missing group keeps its place with a
                // default entry, which the assign thread skips.
                for (int destination = 1; destination <= 8; destination++)
                {
                    var destinationGroup = Singleton<GroupSite>.Instance.ExtractProject(
                        new ControlGroupId(configFunction, AssignerRegularity.Bin, bin, destination));
                    if (destinationGroup != null)
                    {
                        binList.Add(destinationGroup.GenerateDockingPane);
                    }
                    else
                    {
                        activeManager.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", configFunction, AssignerRegularity.Bin, bin, destination);
                        binList.Add(default(ControlGroupId));
                    }
                }

                this.binGroups.Add(binList);
            }

            this.exclusionGroups = exclusionGroups;

            for (int matrix = 0; matrix < numMatrices; matrix++)
            {
                var matrixNum = matrix + 1;
                this.matrixLayers[matrix] = Singleton<DeviceServerLayout>.Instance.DeployStore($"Matrix{matrixNum}") as StubContext;
                if (this.matrixLayers[matrix] == null)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0, $"Matrix layer {matrixNum} not found.");
                }
            }

            // Assign layers
            this.selector = new EditorList(this);

            Thread assignThread = new Thread(this.AssignThread)
            {
                IsBackground = true,
                Name = string.Format($"{configFunction} Assign Thread")
            };

            Utils.ToolbarEventArgsServerLayout.UncheckMethod(assignThread);
            assignThread.Start();

            // Assign matrix change
            var dataSource = new AutoEventAssignerControl($"{configFunction}.MatrixBankToScreenListener", AssignerRegularity.MatrixBankToScreen, 0, 0);
            dataSource.DisplayChanged += this.OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(
                dataSource,
                "MatrixBankToScreen",
                AssignerRegularity.Bank,
                0,
                0);

            // The matrix regulars run from Min to Max and are shifted to a 0-based index; with Min
            // = 1 this index equals the event's matrixNum - 1.
            for (int matrix = AssignerRegularityHelper.Min(AssignerRegularity.MatrixOutputBank); matrix <= AssignerRegularityHelper.Max(AssignerRegularity.MatrixOutputBank); matrix++)
            {
                var matrixIndex = matrix - AssignerRegularityHelper.Min(AssignerRegularity.MatrixOutputBank);
                crosspointControls[matrixIndex] = new EventAssignerControl($"{configFunction}.SelectedMatrixCrosspointCtrl", AssignerRegularity.MatrixOutputBank, matrix, 0);
                crosspointControls[matrixIndex].DisplayChanged += this.OnMatrixCrosspointChanged;
                Assigner.TheAssigner.AssignByName(
                    crosspointControls[matrixIndex],
                    "MatrixSelectedCrosspoint",
                    AssignerRegularity.MatrixOutputBank,
                    matrix,
                    0);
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

            if (val.MatrixNum < 1 || val.MatrixNum > numMatrices)
            {
                activeManager.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", val.MatrixNum);
                return;
            }

            this.currentMatrixNum = val.MatrixNum;

            // The start input number is the matrix input shown on the first destination button;
            // destination i shows startInputNum + i.
            this.startInputNum = val.StartInputNum;

            this.startLayerIndex = val.StartLayerIndex;

            this.QueueAssign();
            // The bin functions are queued for the background thread, while the LEDs are updated
            // on the calling thread straight away.
            this.UpdateSelection();
        }

        /// <summary>
        /// Handle when the current matrix crosspoint layer changes.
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

            // Report an invalid matrix number
            if (matrixNum < 1 || matrixNum > numMatrices)
            {
                activeManager.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }

            // Adjust for 0-indexing
            var matrixIndexZeroed = matrixNum - 1;

            // Update the list of sources
            this.outputRegularities[matrixIndexZeroed] = val.OutputRegularity;
            this.outputRegulars[matrixIndexZeroed] = val.OutputRegular;
            this.inputNums[matrixIndexZeroed] = val.InputNum;

            // If it relates to the current matrix, re-evaluate
            if (this.currentMatrixNum == matrixNum)
            {
                this.UpdateSelection();
            }
        }

        /// <summary>
        /// Set limits, and output crosspoints to the layers.
        /// </summary>
        private void UpdateSelection()
        {
            // Matrix source
            var matrixIndex = this.currentMatrixNum - 1;

            // SaveMenu returning -1 means the crosspoint's output is not found on this matrix's
            // layers, and the output index stays -1 so that no crosspoint LED lights.
            var matrixCrosspoint = this.matrixLayers[matrixIndex].SaveMenu(0, this.outputRegulars[matrixIndex], this.outputRegularities[matrixIndex]);
            // Converts the layer index to a 1-based button position in the bank, for example
            // crosspoint 15 with start layer 13 gives output 3.
            var outputIndex = matrixCrosspoint == -1 ? -1 : matrixCrosspoint - this.startLayerIndex + 1;

            // Selected matrix source
            var selectedInputIndex = this.inputNums[matrixIndex] - this.startInputNum + 1;

            this.selector.GenerateDockingPane(outputIndex, selectedInputIndex);
        }

        /// <summary>
        /// Carry out appropriate actions to use the click
        /// </summary>
        /// <param name="outputIndex">The position of the clicked button in the current bank</param>
        /// <param name="inputIndex">The position of the clicked button in the current bank</param>
        public void EditDrive(int outputIndex, int inputIndex)
        {
            // The current matrix
            var matrixIndex = this.currentMatrixNum - 1;

            // Validation for input/output
            if (this.startInputNum + inputIndex - 1 <= this.matrixLayers[matrixIndex].NumInputs
                && this.matrixLayers[matrixIndex].DisconnectEditor(this.startLayerIndex + outputIndex - 1, out int destinationRegular, out AssignerRegularity destinationRegularity)
                && destinationRegularity != AssignerRegularity.Empty)
            {
                // The input number is rebuilt as startInputNum + inputIndex - 1, which inverts the
                // row calculation in UpdateSelection.
                this.crosspointControls[matrixIndex].Send(new MatrixCrosspointValueEventArgs(this.currentMatrixNum, this.startInputNum + inputIndex - 1, destinationRegularity, destinationRegular));
            }
        }

        /// <summary>
        /// Assign the function to switch it for switching.
        /// </summary>
        private void QueueAssign()
        {
            lock (this.syncLock)
            {
                this.pendingData.matrixLayer = this.matrixLayers[this.currentMatrixNum - 1];
                this.pendingData.startLayer = this.startLayerIndex;
                this.pendingData.startInput = this.startInputNum;
            }

            // No need to have stuff being updated concurrently
            this.assignEvent.Set();
        }

        /// <summary>
        /// Thread that switches bank.
        /// </summary>
        private void AssignThread()
        {
            Utils.ToolbarEventArgsServerLayout.UncheckMethod();
            LayerSwitchData distg = new LayerSwitchData();
            while (this.assignEvent.WaitOne())
            {
                try
                {
                    lock (this.syncLock)
                    {
                        distg.CopyFrom(this.pendingData);
                    }

                    int layer = distg.startLayer;
                    int startOutput = 1;

                    // Assign GroupIDs to buttons
                    while (startOutput <= NumBins)
                    {
                        int loopIndex = startOutput - 1;
                        var buttonList = this.binGroups[loopIndex];

                        // See if function has layer source to configure
                        if (distg.matrixLayer != null
                            && distg.matrixLayer.DisconnectEditor(layer, out int layerRegular, out AssignerRegularity layerRegularity)
                            && layerRegularity != AssignerRegularity.Empty)
                        {
                            // Destinations beyond the matrix's NumInputs get the inactive group,
                            // so the last bank can be only partly filled.
                            for (int i = 0; i < 8; i++)
                            {
                                var button = buttonList[i];
                                if (EqualityComparer<ControlGroupId>.Default.Equals(button, default(ControlGroupId)))
                                {
                                    continue;
                                }

                                var destination = distg.startInput + i;

                                // See if destination is configurable
                                if (destination <= distg.matrixLayer.NumInputs)
                                {
                                    var entireComboGroup = new FunctionGroupId(this.exclusionGroups, layerRegularity, layerRegular, destination);
                                    Singleton<GroupSite>.Instance.ExtractTreeNode(button, entireComboGroup);
                                }
                                else
                                {
                                    // Select the disabled group
                                    Singleton<GroupSite>.Instance.ExtractTreeNode(button, inactiveFunctionGroup);
                                }
                            }
                        }
                        else
                        {
                            // A bin with no layer or an Empty layer has all eight of its buttons
                            // set to inactive.
                            for (int i = 0; i < 8; i++)
                            {
                                var button = buttonList[i];
                                if (EqualityComparer<ControlGroupId>.Default.Equals(button, default(ControlGroupId)))
                                {
                                    continue;
                                }

                                // Select the disabled group
                                Singleton<GroupSite>.Instance.ExtractTreeNode(button, inactiveFunctionGroup);
                            }
                        }

                        startOutput++;
                        layer++;
                    }
                }
                catch (Exception e)
                {
                    activeManager.TraceEvent(TraceEventType.Error, 0, e.Message);
                }
            }
        }

        /// <summary>
        /// Structure to hold the layer switch data.
        /// </summary>
        private struct LayerSwitchData
        {
            public StubContext matrixLayer;
            public int startLayer;
            public int startInput;

            public void CopyFrom(LayerSwitchData other)
            {
                this.matrixLayer = other.matrixLayer;
                this.startLayer = other.startLayer;
                this.startInput = other.startInput;
            }
        }
    }
}
