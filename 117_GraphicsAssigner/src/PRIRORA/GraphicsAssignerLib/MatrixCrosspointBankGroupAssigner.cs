/*
 * Assigns a grid of per-strip crosspoint control groups to function groups of the matrix bank
 * shown on screen, and keeps track of each matrix's selected crosspoint so that the selection
 * block can highlight it. A MatrixBankToScreen message stores the matrix number, start input and
 * start layer index. TriggerAssign then copies them under m_assignLock and wakes the background
 * thread, which reassigns every row from that copy. MatrixSelectedCrosspoint messages update
 * per-matrix selection arrays and refresh the GUI for the matrix on screen. Selector presses are
 * mapped back to an input and an output and sent on that matrix's control.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    public class MatrixCrosspointBankGroupAssigner
    {
        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MatrixCrosspointBankGroupAssigner");
        /// <summary>
        /// The number of matrices is the size of the PerMatrix regular range; for example, a range
        /// of 1 to 4 gives 4 matrices, and all per-matrix arrays below use this length.
        /// </summary>
        private static readonly int s_numMatrices = AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix) - AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix) + 1;
        private const int FirstRow = 1;
        private const int NumRows = 12;

        /// <summary>
        /// Console-wide group with regular 0 and formal index 0, assigned to crosspoint controls
        /// that have no output row or no input to show.
        /// </summary>
        private static readonly FunctionGroupId s_inactiveCrosspointFunctions = new FunctionGroupId("InactiveCrosspointFunctions", AssignerRegularity.PerConsole, 0, 0);
        /// <summary>
        /// The outer list has one entry per row, at row number minus 1; each inner list holds the
        /// control groups found for that row with formal indices 1 to 8. Missing groups are left
        /// out, so an inner list can have fewer than eight entries.
        /// </summary>
        private readonly List<List<ControlGroupId>> m_ctrlGroups;
        private readonly string m_fnGroupName;
        /// <summary>
        /// The bank on screen, set only by MatrixBankToScreenDisplayChanged; m_matrixNum is 1-based
        /// and stays 0 until the first valid bank message arrives.
        /// </summary>
        private int m_startLayerIndex;
        private int m_startInputNum;
        private int m_matrixNum;


        /// <summary>
        /// Snapshot handed from the event side to the assign thread, so that the thread works on
        /// one consistent set of values after it releases the lock.
        /// </summary>
        private struct MatrixAssignData
        {
            public MatrixLayer Layer;
            public int StartLayerIndex;
            public int StartInputNum;
            public void CopyFrom(MatrixAssignData other)
            {
                this.Layer = other.Layer;
                StartLayerIndex = other.StartLayerIndex;
                StartInputNum = other.StartInputNum;
            }
        }


        /// <summary>
        /// Written by TriggerAssign and read by DoAssignThread, both only while holding
        /// m_assignLock.
        /// </summary>
        private MatrixAssignData m_pendingAssign;
        private readonly MatrixCrosspointSelectionBlock m_selectionBlock;

        /// <summary>
        /// One layer per matrix, at matrix number minus 1, found by name at construction; an entry
        /// is null when no MatrixLayer has that name.
        /// </summary>
        private readonly MatrixLayer[] m_matrixLayers = new MatrixLayer[s_numMatrices];
        private readonly object m_assignLock = new object();
        /// <summary>
        /// Several Set calls made before the thread wakes collapse into one pass, and that pass
        /// uses the latest pending data.
        /// </summary>
        private readonly AutoResetEvent m_assignEvent = new AutoResetEvent(false);
        /// <summary>
        /// Last selected crosspoint per matrix, at matrix number minus 1; these values are kept for
        /// matrices not on screen so that they can be shown when their bank arrives.
        /// </summary>
        private readonly PRIRORA.NetworkTypes.AssignerRegularity[] m_selectedOutputRegularity = new PRIRORA.NetworkTypes.AssignerRegularity[s_numMatrices];
        private readonly int[] m_selectedOutputRegular = new int[s_numMatrices];
        private readonly int[] m_selectedInputNum = new int[s_numMatrices];
        private readonly PRIRORA.AssignerLib.EventAssignerControl[] m_selectedCrosspointCtrls = new PRIRORA.AssignerLib.EventAssignerControl[s_numMatrices];

        public MatrixCrosspointBankGroupAssigner(string ctrlGroupName, string fnGroupName)
        {
            m_ctrlGroups = new List<List<ControlGroupId>>();

            // Row i uses PerStrip regular i, and the inner loop uses formal indices 1 to 8 as the
            // crosspoint columns.
            for (int i = 1; i <= NumRows; i++)
            {
                var lists = new List<ControlGroupId>();

                for (int j = 1; j <= 8; j++)
                {
                    ControlGroup ctrl = Singleton<GroupManager>.Instance.FindControlGroup(new ControlGroupId(ctrlGroupName, AssignerRegularity.PerStrip, i, j));

                    if (ctrl != null)
                    {
                        lists.Add(ctrl.Id);
                    }
                    else
                    {
                        s_trace.TraceEvent(TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", ctrlGroupName, AssignerRegularity.PerStrip, i, j);
                    }
                }

                m_ctrlGroups.Add(lists);
            }

            m_fnGroupName = fnGroupName;

            for (int k = 0; k < s_numMatrices; k++)
            {
                int layerNum = k + 1;
                // Layers are named "Matrix1" up to "Matrix" plus s_numMatrices; the cast gives
                // null if the layer is not a MatrixLayer.
                m_matrixLayers[k] = Singleton<LayerManager>.Instance.GetLayer("Matrix" + layerNum) as MatrixLayer;

                if (m_matrixLayers[k] == null)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, "Matrix layer " + layerNum + " not found.");
                }
            }

            m_selectionBlock = new MatrixCrosspointSelectionBlock(this);

            // Background thread, so it does not keep the process alive; it loops in DoAssignThread
            // for the life of the object.
            Thread thread = new Thread(DoAssignThread)
            {
                IsBackground = true,
                Name = String.Format(ctrlGroupName + " Assign Thread")
            };

            ThreadManager.Add(thread);
            thread.Start();

            var assignToScreenCtrl = new AutoEventAssignerControl(ctrlGroupName + ".MatrixBankToScreenListener", AssignerRegularity.PerConsole);
            assignToScreenCtrl.DisplayChanged += MatrixBankToScreenDisplayChanged;

            Assigner.TheAssigner.AssignByName(assignToScreenCtrl, "MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            for (int i = AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix); i <= AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix); i++)
            {
                // Converts the PerMatrix regular into a zero-based slot; for example, with a
                // minimum of 1, regular 3 goes to slot 2.
                int matNum = i - AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix);
                m_selectedCrosspointCtrls[matNum] = new PRIRORA.AssignerLib.EventAssignerControl(ctrlGroupName + ".SelectedMatrixCrosspointCtrl", AssignerRegularity.PerMatrix, i, index: 0);
                m_selectedCrosspointCtrls[matNum].DisplayChanged += SelectedCrosspointDisplayChanged;

                Assigner.TheAssigner.AssignByName(m_selectedCrosspointCtrls[matNum], "MatrixSelectedCrosspoint", AssignerRegularity.PerMatrix, i, 0, AssignerFunctionLocation.Here);
            }
        }

        private void MatrixBankToScreenDisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            var grid = e as MatrixBankValueEventArgs;

            if (grid == null)
            {
                return;
            }
            // Rejects out-of-range numbers before the stored value is used as an array index in
            // TriggerAssign and UpdateSelectedCrosspointOnGui.
            if (grid.MatrixNum < 1 || grid.MatrixNum > s_numMatrices)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", grid.MatrixNum);
                return;
            }

            // These fields are written without the lock; TriggerAssign then copies them into
            // m_pendingAssign under the lock.
            m_matrixNum = grid.MatrixNum;
            m_startInputNum = grid.StartInputNum;
            m_startLayerIndex = grid.StartLayerIndex;

            TriggerAssign();
            UpdateSelectedCrosspointOnGui();
        }

        private void SelectedCrosspointDisplayChanged(object sender, PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            var crosspnt = e as MatrixCrosspointValueEventArgs;

            if (crosspnt == null)
            {
                return;
            }

            int matNum = crosspnt.MatrixNum;
            if (matNum < 1 || matNum > s_numMatrices)
            {
                s_trace.TraceEvent(TraceEventType.Error, 0, "Received matrix num {0}", matNum);
                return;
            }

            int index = matNum - 1;
            m_selectedOutputRegularity[index] = crosspnt.OutputRegularity;
            m_selectedOutputRegular[index] = crosspnt.OutputRegular;
            m_selectedInputNum[index] = (int)crosspnt.InputNum;

            // Only the matrix on screen is redrawn; selections for other matrices are stored and
            // shown when MatrixBankToScreen brings them on screen.
            if (m_matrixNum == matNum)
            {
                UpdateSelectedCrosspointOnGui();
            }
        }

        private void UpdateSelectedCrosspointOnGui()
        {
            int index = m_matrixNum - 1;
            if (m_matrixLayers[index] == null)
            {
                return;
            }
            // Finds the layer index of the selected output, where -1 means not found. For example,
            // an output at layer index 26 with a start index of 24 gives row 3, and input 10 with
            // a start input of 9 gives column 2.
            int regular = m_matrixLayers[index].IndexOfRegular(0, m_selectedOutputRegular[index], m_selectedOutputRegularity[index]);
            int selectorRegular = regular == -1 ? -1 : regular - m_startLayerIndex + 1;
            int selectorIndex = (int)m_selectedInputNum[index] - m_startInputNum + 1;
            m_selectionBlock.SetSelectedCrosspointOnGui(selectorRegular, selectorIndex);
        }

        /// <summary>
        /// Inverse of UpdateSelectedCrosspointOnGui: row 3 with start index 24 reads layer index
        /// 26, and column 2 with start input 9 gives input 10.
        /// </summary>
        public void ProcessPressFromCrosspointSelector(int selectorRegular, int selectorIndex)
        {
            int index = m_matrixNum - 1;
            AssignerRegularity localreg; 
            int localReg;
            // The press is sent only once a matrix bank is set, for an input the matrix has and a
            // row that maps to a valid output.
            if (index >= 0 && m_startInputNum + selectorIndex - 1 <= m_matrixLayers[index].NumInputs && // Restricts LogicEngine limit
                m_matrixLayers[index].GetRegular(m_startLayerIndex + selectorRegular - 1, out localReg, out localreg) && localreg != AssignerRegularity.NotSet)
            {
                // The output regularity and regular come from the layer entry for the pressed row,
                // not from the stored selection.
                m_selectedCrosspointCtrls[index].Send(new PRIRORA.NetworkTypes.MatrixCrosspointValueEventArgs(
                    m_matrixNum, // matrixNum
                    m_startInputNum + selectorIndex - 1, // inputNum
                    localreg, // outputAssignerRegularity
                    localReg)); // outputRegular
            }
        }

        /// <summary>
        /// Requires m_matrixNum to be from 1 to s_numMatrices, because it indexes m_matrixLayers;
        /// the only caller runs after that check.
        /// </summary>
        private void TriggerAssign()
        {
            lock (m_assignLock)
            {
                m_pendingAssign.Layer = m_matrixLayers[m_matrixNum - 1];
                m_pendingAssign.StartLayerIndex = m_startLayerIndex;
                m_pendingAssign.StartInputNum = m_startInputNum;
            }

            m_assignEvent.Set();
        }

        private void DoAssignThread()     // Perform Matrix Assignment
        {
            ThreadManager.Add();
            MatrixAssignData localData = default(MatrixAssignData);
            // The loop never exits; each wake reassigns all rows from the most recent snapshot.
            while (m_assignEvent.WaitOne())
            {
                try
                {
                    lock (m_assignLock)
                    {
                        localData.CopyFrom(m_pendingAssign);
                    }

                    // The layer index moves on by one per row, so row 1 uses StartLayerIndex and
                    // row 12 uses StartLayerIndex + 11.
                    int layerIndex = localData.StartLayerIndex;

                    for (int i = 1; i <= NumRows; i++)
                    {
                        int index = i - 1;
                        List<ControlGroupId> ctrlgroups = m_ctrlGroups[index];

                        AssignerRegularity localRegularity;
                        int localRegular;

                        // A row without an output in the layer, or with no layer at all, has all
                        // of its crosspoints set inactive.
                        if (localData.Layer != null && localData.Layer.GetRegular(layerIndex, out localRegular, out localRegularity) && localRegularity != AssignerRegularity.NotSet)
                        {
                            
                            for (int j = 0; j < ctrlgroups.Count; j++)
                            {
                                ControlGroupId ctrl = ctrlgroups[j];
                                // The input number is the start input plus the column position;
                                // for example, a start of 9 at position 7 gives input 16, which
                                // also becomes the function group's formal index.
                                int inptnum = localData.StartInputNum + j;

                                if (inptnum <= localData.Layer.NumInputs) // restricts max. size to fit into 8x8 array of crosspoints
                                {
                                    var fnGroupId = new FunctionGroupId(m_fnGroupName, localRegularity, localRegular, inptnum);
                                    Singleton<GroupManager>.Instance.Assign(ctrl, fnGroupId);
                                }
                                else
                                {
                                    Singleton<GroupManager>.Instance.Assign(ctrl, s_inactiveCrosspointFunctions);
                                }
                            }
                        }
                        else
                        {
                            for (int k = 0; k < ctrlgroups.Count; k++)
                            {
                                ControlGroupId ctrl = ctrlgroups[k];
                                Singleton<GroupManager>.Instance.Assign(ctrl, s_inactiveCrosspointFunctions);
                            }
                        }

                        layerIndex++;
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged; the loop keeps running, so later triggers still
                    // assign.
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }
}
