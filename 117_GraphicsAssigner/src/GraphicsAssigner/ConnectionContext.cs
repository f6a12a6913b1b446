/*
 * Keeps one row of up to 12 control groups pointed at function groups that follow the matrix bank
 * on screen and an input for it. The input is either fixed at construction or taken from the
 * selected crosspoint. Bank-change and selected-crosspoint events come in through assigner
 * controls and update plain fields. QueueUpdate then copies those fields under stateLock into
 * pendingState and signals updateEvent. A background thread started in the constructor wakes on
 * that signal, takes a copy of the snapshot and walks the control groups in order, one layer per
 * group. For each group it hands a layer-specific function group, or the inactive one, to
 * PackageQueue.DeleteCommand.
 */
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
    public class ConnectionContext
    {
        /// <summary>
        /// Opens the control groups for banks 1 to 12 under prefix. A group that is not found is
        /// logged and left out, so the list can hold fewer than 12 ids, still in bank order.
        /// </summary>
        public ConnectionContext(String prefix, String functionGroupName, int? inputNum, FunctionGroupId inactiveFunctionGroup)
        {

            controlGroups = new List<ControlGroupId>();
            for (var i = 1; i <= NumBanks; i++)
            {
                var cg = Singleton<PackageQueue>.Instance.OpenVector(new ControlGroupId(prefix, (AssignerRegularity)1, i, 0));
                if (cg == null)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} not found", prefix, (AssignerRegularity)1, i);
                }
                else
                {
                    controlGroups.Add(cg.ShowDevice);
                }
            }
            this.functionGroupName = functionGroupName;
            fixedInputNum = inputNum;
            this.inactiveFunctionGroup = inactiveFunctionGroup;
            for (var i = 0; i < NumMatrices; i++)
            {
                var matrixNumber = i + 1;
                // Layers are looked up by the names Matrix1 to MatrixN. One that is missing or is
                // not a DriveFactory stays null, and passes for that matrix then send the inactive
                // function group to every control group.
                matrices[i] = Singleton<CommandManager>.Instance.FindConnection("Matrix" + matrixNumber) as DriveFactory;
                if (matrices[i] == null)
                    Trace.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrixNumber + " not found.");
            }

            // As a background thread it does not keep the process alive. It is started before the
            // listeners are hooked up and sits waiting until the first QueueUpdate signal.
            var thread = new Thread(AssignThreadProc) {IsBackground = true, Name = string.Format(prefix + " Assign Thread")};
            var assignThread = thread;
            Utils.CommandTableAspectToken.ExitXmlFile(assignThread);
            assignThread.Start();
            var listener = new AutoEventAssignerControl(prefix + ".MatrixBankToScreenListener", (AssignerRegularity)22, 0, 0);
            listener.DisplayChanged += OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(listener, "MatrixBankToScreen", AssignerRegularity.FromDisplay, 0, 0, AssignerFunctionLocation.AssignerEvents);

            // A fixed input makes QueueUpdate ignore selectedInputs, so no crosspoint controls are
            // created in that case.
            if (fixedInputNum != null) return;
            foreach (var regular in AssignerRegularityHelper.AllRegulars((AssignerRegularity)40))
            {
                // One control per regular of (AssignerRegularity)40, all under the same name. The
                // handler picks the slot from the event's MatrixNum, not from which control fired.
                var crosspointControl = new EventAssignerControl(prefix + ".SelectedMatrixCrosspointCtrl", (AssignerRegularity)40, regular, 0);
                crosspointControl.DisplayChanged += OnSelectedCrosspointChanged;
                Assigner.TheAssigner.AssignByName(crosspointControl, "MatrixSelectedCrosspoint", (AssignerRegularity)40, regular, 0, AssignerFunctionLocation.AssignerEvents);
            }
        }

        /// <summary>
        /// One pass's worth of input for the worker. It is written into pendingState and copied out
        /// of it only under stateLock, so a pass never sees a half-written set of fields.
        /// </summary>
        protected struct AssignState
        {
            public CommandSettings Matrix;
            public int StartLayerIndex;
            public string FunctionGroupName;
            public int? InputNum;

            public void CopyFrom(AssignState other)
            {
                Matrix = other.Matrix;
                StartLayerIndex = other.StartLayerIndex;
                FunctionGroupName = other.FunctionGroupName;
                InputNum = other.InputNum;
            }
        }

        private const int FirstBank = 1;
        private const int NumBanks = 12;
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MatrixOutputBankGroupAssigner", true);
        private static readonly int NumMatrices = AssignerRegularityHelper.NumRegulars((AssignerRegularity)40);
        private readonly List<ControlGroupId> controlGroups;
        private readonly string functionGroupName;
        private readonly FunctionGroupId inactiveFunctionGroup;
        private int startLayerIndex;
        private AssignState pendingState;
        private readonly int? fixedInputNum;
        /// <summary>
        /// Starts at 1, so a crosspoint change that arrives before any bank event still resolves to
        /// matrix 1.
        /// </summary>
        private int matrixNum = 1;
        /// <summary>
        /// Per matrix, at index MatrixNum - 1, the input of the selected crosspoint, or null when
        /// none is selected.
        /// </summary>
        private readonly int?[] selectedInputs = Enumerable.Repeat((int?)null, NumMatrices).ToArray();
        private readonly object stateLock = new object();
        /// <summary>
        /// An AutoResetEvent. Several Set calls made before the worker waits again wake it only
        /// once, and that pass reads only the latest pendingState, so rapid changes coalesce.
        /// </summary>
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        private readonly CommandSettings[] matrices = new CommandSettings[NumMatrices];
      
        /// <summary>
        /// Matrix numbers outside 1 to NumMatrices are logged and dropped, so matrixNum - 1 stays a
        /// valid index into matrices and selectedInputs. The fields are written outside the lock,
        /// and QueueUpdate publishes them.
        /// </summary>
        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            var matrix = e as MatrixBankValueEventArgs;
            if (matrix == null) return;
            if (matrix.MatrixNum < 1 || matrix.MatrixNum > NumMatrices)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrix.MatrixNum);
                return;
            }
            matrixNum = matrix.MatrixNum;
            startLayerIndex = matrix.StartLayerIndex;
            QueueUpdate();
        }

        private void OnSelectedCrosspointChanged(object sender, ValueEventArgs e)
        {
            var crosspoint = e as MatrixCrosspointValueEventArgs;
            if (crosspoint == null) return;

            var multiItemNum = crosspoint.MatrixNum;
            if (multiItemNum < 1 || multiItemNum > NumMatrices)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", multiItemNum);
                return;
            }
            var index = multiItemNum - 1;
            // An OutputRegularity of 0 clears the selection to null. When this matrix is the
            // current one, the worker then sends the inactive function group.
            selectedInputs[index] = crosspoint.OutputRegularity == 0 ? null : (int?)crosspoint.InputNum;
            QueueUpdate();

        }

        protected virtual void QueueUpdate()
        {
            lock (stateLock)
            {
                var index = matrixNum - 1;
                pendingState.Matrix = matrices[index];
                pendingState.StartLayerIndex = startLayerIndex;
                pendingState.FunctionGroupName = functionGroupName;
                // A fixed input wins over the selection. For example, with no fixed input,
                // matrixNum 2 and selectedInputs[1] = 7, InputNum becomes 7.
                pendingState.InputNum = fixedInputNum ?? selectedInputs[index];
            }
            updateEvent.Set();
        }

        private void AssignThreadProc()
        {
            // The constructor passed this thread object to the same method before starting it, and
            // the thread now makes the call again with no argument as its first step.
            Utils.CommandTableAspectToken.ExitXmlFile();
            var state = new AssignState();
            // WaitOne has no timeout, so this loop runs once per coalesced batch of updates and
            // never ends on its own.
            while (updateEvent.WaitOne())
            {
                try
                {
                    lock (stateLock)
                        state.CopyFrom(pendingState);

                    // Each control group takes the next layer. With StartLayerIndex 5 and all 12
                    // groups found, the groups get layers 5 through 16.
                    var updatedLayerIndex = state.StartLayerIndex;

                    foreach (var cgId in controlGroups)
                    {
                        int bankPropertyIndex;
                        AssignerRegularity bankRegularity;
                        FunctionGroupId fnId;
                        // The layer's own function group is used only when there is a matrix,
                        // UpdateServer succeeds for the layer with a regularity other than None,
                        // and an input is known. Any other case sends inactiveFunctionGroup.
                        if (state.Matrix != null && state.Matrix.UpdateServer(updatedLayerIndex, out bankPropertyIndex, out bankRegularity) && bankRegularity != AssignerRegularity.None && state.InputNum != null)
                        {
                            // The regularity and property index come from UpdateServer for this
                            // layer, and the chosen input completes the id.
                            fnId = new FunctionGroupId(state.FunctionGroupName, bankRegularity, bankPropertyIndex, (int)state.InputNum);

                            Singleton<PackageQueue>.Instance.DeleteCommand(cgId, fnId);
                        }
                        else
                        {
                            Singleton<PackageQueue>.Instance.DeleteCommand(cgId, inactiveFunctionGroup);
                        }
                        // The layer advances even when the inactive group was sent, so a group's
                        // place in the list always maps to StartLayerIndex plus that place.
                        updatedLayerIndex++;
                    }

                }
                catch (Exception exception)
                {
                    // An exception ends only the current pass. Its message is logged and the
                    // thread goes back to waiting for the next signal.
                    Trace.TraceEvent(TraceEventType.Error, 0, exception.Message);
                }
            }
        }
    }
}
