/*
 * Keeps a grid of 12 banks by 8 channels of control groups in step with the matrix bank on screen,
 * giving each channel a function group for its input on the current matrix. A bank-change event
 * stores the matrix, start layer and start input. QueueUpdate then copies them into pendingState
 * under stateLock and signals a background thread. That thread walks banks 1 to 12, one layer per
 * bank, and checks each layer through UpdateServer. For each control group that was found, it
 * sends a function group built from the matrix number and input to DeleteCommand, or calls
 * JoinAction when the layer or input is not available.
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
    public class ServerCollection
    {
        /// <summary>
        /// Always builds 12 lists of 8 ids each. These are the fixed counts the worker loops over.
        /// </summary>
        public ServerCollection(String prefix, String functionGroupName)
        {
            bankControlGroups = new List<List<ControlGroupId>>();
            for (var bank = 1; bank <= 12; bank++)
            {
                var bankGroups = new List<ControlGroupId>();
                for (var channel = 1; channel <= 8; channel++)
                {
                    // A missing control group is logged and its slot holds a default id, which the
                    // assign loop skips, so every bank keeps 8 entries in channel order.
                    var controlGroup = Singleton<PackageQueue>.Instance.OpenVector(new ControlGroupId(prefix, (AssignerRegularity) 1, bank, channel));
                    if (controlGroup != null)
                    {
                        bankGroups.Add(controlGroup.ShowDevice);
                    }
                    else
                    {
                        uriHandle.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", prefix, (AssignerRegularity) 1, bank, channel);
                        bankGroups.Add(default(ControlGroupId));
                    }

                }
                bankControlGroups.Add(bankGroups);
            }
            this.functionGroupName = functionGroupName;
            // Layers are looked up by the names Matrix1 to MatrixN. A missing one, or one that is
            // not a DriveFactory, stays null, and every pass while that matrix is current does
            // nothing.
            for (var i = 0; i < NumMatrices; i++)
            {
                var matrixNumber = i + 1;
                matrices[i] = Singleton<CommandManager>.Instance.FindConnection("Matrix" + matrixNumber) as DriveFactory;
                if (matrices[i] == null)
                    uriHandle.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNumber + " not found.");
            }
            // As a background thread it does not hold the process open. It waits until the first
            // bank event is queued.
            var thread = new Thread(AssignThreadProc) {IsBackground = true, Name = string.Format(prefix + " Assign Thread")};
            var assignThread = thread;
            Utils.CommandTableAspectToken.ExitXmlFile(assignThread);
            assignThread.Start();
            var listener = new AutoEventAssignerControl(prefix + ".MatrixBankToScreenListener", (AssignerRegularity) 22, 0, 0);
            listener.DisplayChanged += OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(listener, "MatrixBankToScreen", AssignerRegularity.FromDisplay, 0, 0, AssignerFunctionLocation.AssignerEvents);
        }

        public static readonly SeverityTraceSource uriHandle = new SeverityTraceSource("MatrixCrosspointInputBankGroupAssigner", true);

        public const int queryID = 8;
        private const int FirstBank = 1;
        private const int NumBanks = 12;
        private static readonly int NumMatrices = AssignerRegularityHelper.Max((AssignerRegularity) 40) - AssignerRegularityHelper.Min((AssignerRegularity) 40) + 1;
        private readonly DriveFactory[] matrices = new DriveFactory[NumMatrices];
        private readonly object stateLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        private readonly List<List<ControlGroupId>> bankControlGroups;
        private readonly String functionGroupName;
        private int startLayerIndex;
        private int startInputNum;
        /// <summary>
        /// Stays 0 until a valid bank event arrives. QueueUpdate is only reached from that handler,
        /// so matrixNum - 1 is in range whenever it runs.
        /// </summary>
        private int matrixNum;
        private AssignState pendingState;
      
        /// <summary>
        /// Matrix numbers outside 1 to NumMatrices are logged and dropped, so matrixNum - 1 stays a
        /// valid index into matrices.
        /// </summary>
        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            var matrix = e as MatrixBankValueEventArgs;
            if (matrix == null) return;
            if (matrix.MatrixNum < 1 || matrix.MatrixNum > NumMatrices)
            {
                uriHandle.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrix.MatrixNum);
                return;
            }
            matrixNum = matrix.MatrixNum;
            startInputNum = matrix.StartInputNum;
            startLayerIndex = matrix.StartLayerIndex;
            QueueUpdate();
        }

        /// <summary>
        /// The handler sets the fields outside the lock, and they are copied into pendingState
        /// inside it. Several Set calls made before the worker wakes lead to a single pass on the
        /// latest values.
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
            // The constructor made the same call with this thread object before starting it. Here
            // the thread makes it on itself.
            Utils.CommandTableAspectToken.ExitXmlFile();
            var state = new AssignState();
            while (updateEvent.WaitOne())
            {
                try
                {
                    lock (stateLock)
                        state.CopyFrom(pendingState);
                    // With no matrix the pass does nothing, so the control groups keep whatever
                    // they were last given.
                    if (state.Matrix == null)
                        continue;
                    // The id is built from the matrix's own MatrixNum and the input, not from the
                    // layer values. So channel k of every bank with a usable layer gets the same
                    // function group.
                    var matrixNumber = state.Matrix.MatrixNum;
                    var updatedLayerIndex = state.StartLayerIndex;
                    for (var bank = 1; bank <= 12; bank++)
                    {
                        var bankIndex = bank - 1;
                        var bankGroups = bankControlGroups[bankIndex];

                        int layerInput;
                        AssignerRegularity layerRegularity;
                        // Here UpdateServer only decides whether the bank is used, and its out
                        // values are ignored. A false result or a None regularity sends every
                        // found channel of the bank to JoinAction.
                        if (state.Matrix.UpdateServer(updatedLayerIndex, out layerInput, out layerRegularity) && layerRegularity != AssignerRegularity.None)
                        {
                            for (var channelIndex = 0; channelIndex < 8; channelIndex++)
                            {
                                var controlGroup = bankGroups[channelIndex];
                                if (EqualityComparer<ControlGroupId>.Default.Equals(controlGroup, default(ControlGroupId)))
                                    continue;
                                // With StartInputNum 17 and NumInputs 20, channels 0 to 3 get
                                // inputs 17 to 20, and channels 4 to 7 go to JoinAction.
                                var inputNum = state.StartInputNum + channelIndex;

                                if (inputNum <= state.Matrix.NumInputs)
                                {
                                    var functionGroupId = new FunctionGroupId(functionGroupName, (AssignerRegularity) 40, matrixNumber, inputNum);

                                    Singleton<PackageQueue>.Instance.DeleteCommand(controlGroup, functionGroupId);
                                }
                                else
                                    Singleton<PackageQueue>.Instance.JoinAction(controlGroup);
                            }
                        }
                        else
                        {
                            for (var channelIndex = 0; channelIndex < 8; channelIndex++)
                            {
                                var controlGroup = bankGroups[channelIndex];
                                if (EqualityComparer<ControlGroupId>.Default.Equals(controlGroup, default(ControlGroupId)))
                                    continue;
                                Singleton<PackageQueue>.Instance.JoinAction(controlGroup);
                            }
                        }
                        // Advances per bank even when the bank went to JoinAction, so bank n
                        // always checks layer StartLayerIndex + n - 1.
                        updatedLayerIndex++;
                    }
                }
                catch (Exception exception)
                {
                    // Only the message is logged, and the loop waits for the next signal.
                    uriHandle.TraceEvent(TraceEventType.Error, 0, exception.Message);
                }
            }
        }

        /// <summary>
        /// Copied field by field from pendingState under stateLock. The worker thus uses a
        /// consistent snapshot while the handler goes on writing the live fields.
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
    }
}
