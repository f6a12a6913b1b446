/*
 * Loads a 12 by 8 grid of control groups and a list of matrix layers, then keeps that grid
 * assigned to matrix crosspoint function groups from a background thread. A listener bound to
 * "MatrixBankToScreen" receives a matrix number, start input and start layer index, stores them
 * and calls RequestAssignment. RequestAssignment writes a pending request under requestLock and
 * signals an AutoResetEvent. The worker thread wakes, copies the request under the same lock and
 * walks the banks, giving each bank one layer. Each tile is either mapped to a FiberCrosspoint
 * function group or hidden.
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
    public class BookmarkInfo
    {
        /// <summary>
        /// Static, so every instance logs through the one trace source.
        /// </summary>
        public static readonly SeverityTraceSource userDataAvailable =
           new SeverityTraceSource("MatrixCrosspointInputBankGroupAssigner", true);

        public const int childHandler = 8;
        private const int FirstIndex = 1;
        private const int BankCount = 12;

        /// <summary>
        /// Inclusive count of FiberCrosspoint values from Min to Max; it sizes matrices and bounds
        /// the matrix numbers that OnMatrixBankChanged accepts.
        /// </summary>
        private static readonly int MatrixCount = AssignerRegularityHelper.Max(AssignerRegularity.FiberCrosspoint) - AssignerRegularityHelper.Min(AssignerRegularity.FiberCrosspoint) + 1;
        private readonly List<List<ControlGroupId>> bankControlGroups;
        /// <summary>
        /// Indexed by matrix number minus one; an entry stays null when its lookup in the
        /// constructor fails.
        /// </summary>
        private readonly MenuEventArgs[] matrices = new MenuEventArgs[MatrixCount];
        private readonly object requestLock = new object();
        private readonly string systemName;
        private readonly AutoResetEvent requestEvent = new AutoResetEvent(false);
        private int startLayerIndex;
        private int startInputNum;
        private int matrixNum;
        /// <summary>
        /// Shared with the worker thread and touched only inside requestLock; the latest write
        /// replaces any request the thread has not yet taken.
        /// </summary>
        private AssignmentRequest pendingRequest;

        public BookmarkInfo(string name, string systemName)
        {
            bankControlGroups = new List<List<ControlGroupId>>();
            for (int bank = 1; bank <= 12; ++bank)
            {
                List<ControlGroupId> controlGroups = new List<ControlGroupId>();

                for (int position = 1; position <= 8; ++position)
                {
                    var controlGroup=
                        PRIRORA.UtilsLib.Singleton<AssignerGroups.ToolbarStack>.Instance.ProcessQueue(new ControlGroupId(name,
                           AssignerRegularity.MatrixBank, bank, position));
                    // A missing group is logged and stored as the default id, so list index k
                    // still matches position k + 1; the worker skips those entries.
                    if (controlGroup!=null)
                    {
                        controlGroups.Add(controlGroup.CloseConfig);
                    }
                    else
                    {
                        userDataAvailable.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", name,
                           AssignerRegularity.MatrixBank, bank, position);
                        controlGroups.Add(default(ControlGroupId));
                    }
                }

                bankControlGroups.Add(controlGroups);
            }
            this.systemName = systemName;

            for (int index = 0; index < MatrixCount; ++index)
            {
                var matrix = index + 1;
                // Matrix layers are looked up by name, so index 0 asks for "Matrix1"; the as cast
                // yields null when the object is not a MenuEventArgs.
                matrices[index] = PRIRORA.UtilsLib.Singleton<ActivatorLoader>.Instance.FreeEmulator("Matrix" + matrix) as MenuEventArgs;
                if (matrices[index] == null) userDataAvailable.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + matrix + " not found.");
            }

            // As a background thread it does not keep the process alive; it is passed to
            // DisconnectServer before it starts.
            System.Threading.Thread thread = new Thread(AssignThread) { IsBackground = true, Name = string.Format(name + " Assign Thread") };
            Utils.ControlProviderPaneSite.DisconnectServer(thread);
            thread.Start();

            // The listener is wired after the worker is running, so the first change already has a
            // consumer.
            var listener = new AutoEventAssignerControl(name + ".MatrixBankToScreenListener", AssignerRegularity.Numeric, 0, 0);
            listener.DisplayChanged += OnMatrixBankChanged;
            Assigner.TheAssigner.AssignByName(listener, "MatrixBankToScreen", AssignerRegularity.Switch, 0, 0, AssignerFunctionLocation.OutputA);

        }

        private void OnMatrixBankChanged(object sender, ValueEventArgs e)
        {
            MatrixBankValueEventArgs matrixBank = e as MatrixBankValueEventArgs;
            if (matrixBank == null) return;

            // This range check keeps matrixNum - 1 a valid index into matrices when
            // RequestAssignment runs.
            if (matrixBank.MatrixNum < 1 || matrixBank.MatrixNum > MatrixCount)
            {
                userDataAvailable.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matrixBank.MatrixNum);
                return;
            }

            matrixNum = matrixBank.MatrixNum;
            startInputNum = matrixBank.StartInputNum;
            startLayerIndex = matrixBank.StartLayerIndex;
            RequestAssignment();
        }

        private void RequestAssignment()
        {
            lock (requestLock)
            {
                // Matrix may be null if that layer was not found; the worker then skips the
                // request.
                pendingRequest.Matrix = matrices[matrixNum - 1];
                pendingRequest.StartLayerIndex = startLayerIndex;
                pendingRequest.StartInputNum = startInputNum;
            }
            // Several Set calls before the thread wakes lead to a single pass, which uses whatever
            // request was written last.
            requestEvent.Set();
        }

        private void AssignThread()
        {
            Utils.ControlProviderPaneSite.DisconnectServer();
            AssignmentRequest request = new AssignmentRequest();
            // WaitOne without a timeout only returns true, so this loop runs for the life of the
            // thread.
            while (requestEvent.WaitOne())
            {
                try
                {
                    // Copying under the lock keeps the matrix, layer and input fields from one
                    // request together.
                    lock (requestLock) request.CopyFrom(pendingRequest);
                    if (request.Matrix == null) continue;

                    int matrix = request.Matrix.MatrixNum;
                    int layerIndex = request.StartLayerIndex;
                    int numInputs;
                    for (var bank = 1; bank <= 12; ++bank)
                    {
                        var bankIndex = bank - 1;
                        List<ControlGroupId> controlGroups = bankControlGroups[bankIndex];
                        AssignerRegularity layerRegularity;
                        // A bank is filled only when HideMemory succeeds for its layer and reports
                        // a regularity other than None; otherwise all of its tiles are hidden.
                        if (request.Matrix.HideMemory(layerIndex, out numInputs, out layerRegularity) && layerRegularity != AssignerRegularity.None)
                        {
                            for (int outputCounter = 0; outputCounter < 8; outputCounter++)
                            {
                                // Every bank holds 8 entries; a tile whose control group was not
                                // found is skipped.
                                ControlGroupId outputCG = controlGroups[outputCounter];
                                if (Equals(outputCG, default(ControlGroupId))) continue;
                                // With StartInputNum 5 and NumInputs 10, counters 0 to 7 give
                                // inputs 5 to 12; inputs 5 to 10 are copied and the tiles for 11
                                // and 12 are hidden.
                                int outputNum = request.StartInputNum + outputCounter;
                                if (outputNum <= request.Matrix.NumInputs)
                                {
                                    FunctionGroupId outputFunctionGroupId =
                                        new FunctionGroupId(systemName, AssignerRegularity.FiberCrosspoint, matrix, outputNum);
                                    PRIRORA.UtilsLib.Singleton<AssignerGroups.ToolbarStack>.Instance.CopyCommand(outputCG, outputFunctionGroupId);
                                }
                                else
                                {
                                    PRIRORA.UtilsLib.Singleton<AssignerGroups.ToolbarStack>.Instance.HideSelection(outputCG);
                                }
                            }
                        }
                        else
                        {
                            for (int outputCounter = 0; outputCounter < 8; outputCounter++)
                            {
                                ControlGroupId outputCG = controlGroups[outputCounter];
                                if (Equals(outputCG, default(ControlGroupId))) continue;
                                PRIRORA.UtilsLib.Singleton<AssignerGroups.ToolbarStack>.Instance.HideSelection(outputCG);
                            }
                        }
                        // Each bank uses the next layer, so StartLayerIndex 3 covers layers 3 to
                        // 14 across the 12 banks.
                        layerIndex += 1;
                    }
                }
                catch (Exception ex)
                {
                    // The exception is logged and the loop waits again, so one failed pass does
                    // not stop the thread.
                    userDataAvailable.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        /// <summary>
        /// Because this is a value type, the worker's copy is its own and later writes to
        /// pendingRequest do not affect a pass already under way.
        /// </summary>
        private struct AssignmentRequest
        {
            public MenuEventArgs Matrix;
            public int StartLayerIndex;
            public int StartInputNum;

            public void CopyFrom(AssignmentRequest other)
            {
                Matrix = other.Matrix;
                StartLayerIndex = other.StartLayerIndex;
                StartInputNum = other.StartInputNum;
            }
        }
    }
}
