/*
 * Drives a grid of 12 banks by 8 channels of control groups from the matrix bank on screen, and
 * mirrors the selected crosspoint on a SymbolDesigner display. A bank-change event sets the
 * current matrix, start layer and start input, queues a snapshot for a background thread and
 * redraws the display. The thread walks banks 1 to 12, one layer per bank. It gives each channel
 * either a function group for that layer and its input or InactiveCrosspointFunctions.
 * Selected-crosspoint events only record per-matrix state and redraw. SaveDialog works the other
 * way, turning a display row and column into a crosspoint event sent through the current matrix's
 * control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class QueueList
    {

        /// <summary>
        /// Opens control groups for every bank and channels 1 to 8. A group that is not found is
        /// logged and not added, so a bank's list can hold fewer than 8 ids.
        /// </summary>
        public QueueList(String prefix, String functionGroupName)

        { 
            bankControlGroups = new List<List<ControlGroupId>>();
            for (var bank = 1; bank <= NumBanks; bank++)
            {
                var bankGroups = new List<ControlGroupId>();
                for (var channel = 1; channel <= 8; channel++)
                {
                    var cg = Singleton<PackageQueue>.Instance.OpenVector(new ControlGroupId(prefix, (AssignerRegularity) 1, bank, channel));
                    if (cg != null)
                    {
                        bankGroups.Add(cg.ShowDevice);
                    }
                    else
                    {
                        sessionCache.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", prefix, (AssignerRegularity) 1, bank, channel);
                    }
                }
                bankControlGroups.Add(bankGroups);
            }
            this.functionGroupName = functionGroupName;
            for (var i = 0; i < NumMatrices; i++)
            {
                var matrixNumber = i + 1;
                matrices[i] = Singleton<CommandManager>.Instance.FindConnection("Matrix" + matrixNumber) as DriveFactory;
                if (matrices[i] == null)
                    sessionCache.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNumber + " not found.");
            }

            // The display receives this instance. It is created before the listeners are attached,
            // so it already exists when the first event reaches UpdateDisplay.
            display = new SymbolDesigner(this);

            var thread = new Thread(AssignThreadProc) {IsBackground = true, Name = string.Format(prefix + " Assign Thread")};
            var assignThread = thread;
            Utils.CommandTableAspectToken.ExitXmlFile(assignThread);
            assignThread.Start();
            var listener = new AutoEventAssignerControl(prefix + ".MatrixBankToScreenListener", (AssignerRegularity) 22, 0, 0);
            listener.DisplayChanged += OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(listener, "MatrixBankToScreen", AssignerRegularity.FromDisplay, 0, 0, AssignerFunctionLocation.AssignerEvents);

            // One crosspoint control for each regular from Min to Max, stored at regular minus
            // Min, giving slots 0 to NumMatrices - 1. SaveDialog sends through the slot at
            // matrixNum - 1.
            for (var regular = AssignerRegularityHelper.Min((AssignerRegularity)40); regular <= AssignerRegularityHelper.Max((AssignerRegularity)40); regular++)
            {
                var index = regular - AssignerRegularityHelper.Min((AssignerRegularity)40);
                crosspointControls[index] = new EventAssignerControl(prefix + ".SelectedMatrixCrosspointCtrl", (AssignerRegularity)40, regular, 0);
                crosspointControls[index].DisplayChanged += OnSelectedCrosspointChanged;
                Assigner.TheAssigner.AssignByName(crosspointControls[index], "MatrixSelectedCrosspoint", (AssignerRegularity)40, regular, 0, AssignerFunctionLocation.AssignerEvents);
            }
        }

        public static readonly SeverityTraceSource sessionCache = new SeverityTraceSource("MatrixCrosspointBankGroupAssigner", true);

        /// <summary>
        /// Snapshot of the matrix, start layer and start input, handed from QueueUpdate to the
        /// worker under stateLock. No input choice is carried, because each channel derives its own
        /// input from StartInputNum.
        /// </summary>
        private struct AssignState
        {
            public DriveFactory Matrix;
            public int StartLayerIndex;
            public int StartInputNum;

            public void CopyFrom(AssignState other)
            {
                Matrix = other.Matrix;
                StartLayerIndex = other.StartLayerIndex;
                StartInputNum = other.StartInputNum;
            }
        }

        private const int FirstBank = 1;
        private const int NumBanks = 12;
        private static readonly int NumMatrices = AssignerRegularityHelper.Max((AssignerRegularity)40) - AssignerRegularityHelper.Min((AssignerRegularity)40) + 1;
        /// <summary>
        /// Sent to every channel whose bank has no usable layer, and to channels whose input lies
        /// past the matrix's NumInputs.
        /// </summary>
        private static readonly FunctionGroupId InactiveCrosspointFunctions = new FunctionGroupId("InactiveCrosspointFunctions", (AssignerRegularity)3, 0, 0);
        private readonly DriveFactory[] matrices = new DriveFactory[NumMatrices];
        private readonly object stateLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        private readonly List<List<ControlGroupId>> bankControlGroups;
        private readonly String functionGroupName;
        private int startLayerIndex;
        private int startInputNum;
        /// <summary>
        /// Stays 0 until the first valid bank event. SaveDialog checks for this, and a crosspoint
        /// event can never match it because its MatrixNum is at least 1.
        /// </summary>
        private int matrixNum;
        private AssignState pendingState;
        private readonly SymbolDesigner display;
        /// <summary>
        /// These three arrays keep the last selected crosspoint per matrix, at index MatrixNum - 1,
        /// so the display can be redrawn for whichever matrix is brought on screen later.
        /// </summary>
        private readonly AssignerRegularity[] outputRegularities = new AssignerRegularity[NumMatrices];
        private readonly int[] outputRegulars = new int[NumMatrices];
        private readonly int[] inputNums = new int[NumMatrices];
        private readonly EventAssignerControl[] crosspointControls = new EventAssignerControl[NumMatrices];

        /// <summary>
        /// Matrix numbers outside 1 to NumMatrices are logged and dropped so that matrixNum - 1
        /// stays a valid index. A valid change both queues a reassignment and redraws from the
        /// crosspoint stored for the new matrix.
        /// </summary>
        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            var matrix = e as MatrixBankValueEventArgs;
            if (matrix == null) return;
            if (matrix.MatrixNum < 1 || matrix.MatrixNum > NumMatrices)
            {
                sessionCache.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrix.MatrixNum);
                return;
            }
            matrixNum = matrix.MatrixNum;
            startInputNum = matrix.StartInputNum;
            startLayerIndex = matrix.StartLayerIndex;
            QueueUpdate();
            UpdateDisplay();
        }

        private void OnSelectedCrosspointChanged(object sender, ValueEventArgs e)
        {
            var crosspoint = e as MatrixCrosspointValueEventArgs;
            if (crosspoint == null) return;

            var multiItemNum = crosspoint.MatrixNum;
            if (multiItemNum < 1 || multiItemNum > NumMatrices)
            {
                sessionCache.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", multiItemNum);
                return;
            }
            var index = multiItemNum - 1;
            outputRegularities[index] = crosspoint.OutputRegularity;
            outputRegulars[index] = crosspoint.OutputRegular;
            inputNums[index] = crosspoint.InputNum;
            // Only the matrix on screen is redrawn. No reassignment is queued, because channel
            // assignments depend only on the bank fields, not on the selected crosspoint.
            if (matrixNum == multiItemNum)
                UpdateDisplay();
        }

        private void UpdateDisplay()
        {
            var index = matrixNum - 1;
            // A matrix layer that was not found at construction has nothing to draw.
            if (matrices[index] == null)
                return;
            // ReplaceDeployment gives the layer index of the selected output, or -1. A result of
            // -1 is passed to the display as row -1.
            var seamlessIndex = matrices[index].ReplaceDeployment(0, outputRegulars[index], outputRegularities[index]);
            // Row and column are 1-based relative to the bank. Layer 7 with startLayerIndex 5
            // gives row 3, and input 10 with startInputNum 9 gives column 2. A column outside 1 to
            // 8 is passed on unchanged.
            var multiRow = seamlessIndex == -1 ? -1 : seamlessIndex - startLayerIndex + 1;
            var multiColumn = inputNums[index] - startInputNum + 1;
            display.ShowDevice(multiRow, multiColumn);
        }

      
        /// <summary>
        /// Inverse of UpdateDisplay: row 3 and column 2, with startLayerIndex 5 and startInputNum
        /// 9, pick layer 7 and input 10. Nothing is sent when no bank has arrived yet (index -1) or
        /// when the input is past NumInputs. Nothing is sent either when UpdateServer fails for the
        /// layer or reports None.
        /// </summary>
        public void SaveDialog(int row, int column)
        {
            var index = matrixNum - 1;
            AssignerRegularity output;
            int input;
            if (index < 0 || startInputNum + column - 1 > matrices[index].NumInputs || !matrices[index].UpdateServer(startLayerIndex + row - 1, out input, out output) || output == AssignerRegularity.None)
                return;
            // The event carries the current matrix number, the chosen input and the two values
            // UpdateServer returned for the layer. It goes out through the crosspoint control of
            // the current matrix.
            crosspointControls[index].Send(new MatrixCrosspointValueEventArgs(matrixNum, startInputNum + column - 1, output, input));
        }

        /// <summary>
        /// Writes pendingState only inside the lock and signals outside it. Signals that pile up
        /// before the worker wakes become one pass over the latest values.
        /// </summary>
        private void QueueUpdate()
        {
            lock (stateLock)
            {
                pendingState.Matrix = matrices[matrixNum - 1];
                pendingState.StartLayerIndex = startLayerIndex;
                pendingState.StartInputNum = startInputNum;
            }
            updateEvent.Set();
        }

        private void AssignThreadProc()
        {
            // The same call the constructor made with this thread object, now made on the thread
            // itself before it starts waiting.
            Utils.CommandTableAspectToken.ExitXmlFile();
            var state = new AssignState();
            while (updateEvent.WaitOne())
            {
                try
                {
                    lock (stateLock)
                        state.CopyFrom(pendingState);
                    // Bank n takes layer StartLayerIndex + n - 1.
                    var updatedLayerIndex = state.StartLayerIndex;

                    for (var bank = 1; bank <= NumBanks; bank++)
                    {
                        var bankIndex = bank - 1;
                        var bankGroups = bankControlGroups[bankIndex];

                        int layerInput;
                        AssignerRegularity layerRegularity;
                        // A bank gets real function groups only if there is a matrix and
                        // UpdateServer succeeds for the layer with a regularity other than None.
                        // Otherwise all 8 channels get InactiveCrosspointFunctions.
                        if (state.Matrix != null && state.Matrix.UpdateServer(updatedLayerIndex, out layerInput, out layerRegularity) && layerRegularity != AssignerRegularity.None)
                        {
                            for (var channelIndex = 0; channelIndex < 8; channelIndex++)
                            {
                                FunctionGroupId functionGroupId;
                                var controlGroup = bankGroups[channelIndex];
                                // Channel k of a bank is input StartInputNum + k. With
                                // StartInputNum 9 and NumInputs 12, channels 0 to 3 get inputs 9
                                // to 12 and channels 4 to 7 go inactive.
                                var inputNum = state.StartInputNum + channelIndex;
                                if (inputNum <= state.Matrix.NumInputs)
                                {
                                    // The id combines this layer's regularity and number from
                                    // UpdateServer with the input, so the same input gives a
                                    // different function group on each bank.
                                    functionGroupId = new FunctionGroupId(functionGroupName, layerRegularity, layerInput, inputNum);

                                    Singleton<PackageQueue>.Instance.DeleteCommand(controlGroup, functionGroupId);
                                }
                                else
                                    Singleton<PackageQueue>.Instance.DeleteCommand(controlGroup, InactiveCrosspointFunctions);
                            }
                        }
                        else
                        {
                            for (var channelIndex = 0; channelIndex < 8; channelIndex++)
                            {
                                var controlGroup = bankGroups[channelIndex];
                                Singleton<PackageQueue>.Instance.DeleteCommand(controlGroup, InactiveCrosspointFunctions);
                            }
                        }
                        // Advances for inactive banks too, so a bank's position always maps to the
                        // same layer offset.
                        updatedLayerIndex++;
                    }

                }
                catch (Exception exception)
                {
                    // Only the message is logged, and the loop returns to waiting for the next
                    // signal.
                    sessionCache.TraceEvent(TraceEventType.Error, 0, exception.Message);
                }
            }
        }
    }
}
