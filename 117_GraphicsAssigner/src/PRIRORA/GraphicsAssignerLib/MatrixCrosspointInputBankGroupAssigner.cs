using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Individual MatrixCrosspointGroup assigners each have their own private copy of the layer and
    /// function (routing to receive or send). That is okay for Matrices that might have a single setting.
    /// For a Matrix send, with a different input per channel, it is more memory and CPU efficient to have
    /// a copy per channel of your interest. It also avoid the need to raise a changed event per channel
    /// on the MatrixSignalManager when the layer changes.
    /// This class handles a group of 8 MatrixCrosspointGroups, to be assigned to 8 on-screen display features,
    /// each of small MatrixCrosspoint assigners for a given group of 8 bank settings.
    /// </summary>
    public class MatrixCrosspointInputBankGroupAssigner
    {
        public static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MatrixCrosspointInputBankGroupAssigner");
        /// <summary>
        /// Number of matrices as the inclusive span of the BankedMatrixInput regulars; a range of 1
        /// to 4 gives 4. This sizes m_matrixLayers and bounds the matrix num accepted from the UI.
        /// </summary>
        private static readonly int s_numMatrices = AssignerRegularityHelper.Max(AssignerRegularity.PerMatrix) - AssignerRegularityHelper.Min(AssignerRegularity.PerMatrix) + 1;
        public const int MATRIX_INPUT_BANK_SIZE = 8;

        //Keep per-Matrix configuration separate from buffer for unified onward assignment
        private readonly MatrixLayer[] m_matrixLayers = new MatrixLayer[s_numMatrices];
        private const int FirstControlRegular = 1;
        private const int NumControlRegulars = 12;

        //Cache of 8 control group ids per control regular, 96 in all.
        private readonly List<List<ControlGroupId>> m_controlGroupIds;
        private readonly string m_functionGroupName;


        //Inter-thread communications from the Listener to the Assign thread
        private int m_startLayerIndex;
        private int m_startInputNum;
        private int m_matrixNum;
        private UpdateInfo m_updateInfo;
        //Mutex Sync object is: m_updateLock
        //AutoResetEvent sync object is: m_updateAvailable
        private readonly object m_updateLock = new object();
        private readonly AutoResetEvent m_updateAvailable = new AutoResetEvent(false);


        //Force client to specify control and function groups, but let them share it
        //with front and back widgets.
        public MatrixCrosspointInputBankGroupAssigner(string ctrlGroupName, string fnGroupName)
        {
            // Outer list is indexed by control regular minus one and inner list by channel minus
            // one. A control group that is not found holds a null id, so every inner list keeps
            // 8 entries and the assign thread skips the missing ones.
            m_controlGroupIds = new List<List<ControlGroupId>>();

            for (int matrix = 1; matrix <= NumControlRegulars; ++matrix)
            {
                List<ControlGroupId> list = new List<ControlGroupId>();
                for (int channel = 1; channel <= MATRIX_INPUT_BANK_SIZE; ++channel)
                {
                    AssignerGroups.ControlGroup ctrlGroup = AssignerGroups.GroupManager.Instance.FindControlGroup(new ControlGroupId(ctrlGroupName, AssignerRegularity.PerStrip, matrix, channel));
                    if (ctrlGroup != null)
                        list.Add(ctrlGroup.Id);
                    else
                    {
                        s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Control group {0} {1} {2} {3} not found", ctrlGroupName, AssignerRegularity.PerStrip, matrix, channel);
                        list.Add(null);
                    }
                }

                m_controlGroupIds.Add(list);
            }
            m_functionGroupName = fnGroupName;

            for (int matrixIndex = 0; matrixIndex < s_numMatrices; matrixIndex++)
            {
                int matrixNum = matrixIndex + 1;
                // Layers are looked up by the name "Matrix" plus the 1-based number. A missing or
                // non-MatrixLayer layer leaves a null slot, which QueueAssign can still pass on
                // and the assign thread then skips.
                m_matrixLayers[matrixIndex] = LayerManager.Instance.GetLayer("Matrix" + matrixNum) as MatrixLayer;
                if (m_matrixLayers[matrixIndex] == null)
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Matrix layer " + matrixNum + " not found.");
            }

            //FYI: ShowSelectedMatrix runs in UI thread
            AutoEventAssignerControl matrixBankEvents = new AutoEventAssignerControl(ctrlGroupName + ".MatrixBankToScreenListener", AssignerRegularity.PerConsole, 0, 0);
            // The handler is attached before the listener is assigned below, so no bank event can
            // arrive unhandled.
            matrixBankEvents.DisplayChanged += ShowSelectedMatrix;


            //Create Assigner thread
            Thread assignThread = new Thread(AssignThread) { IsBackground = true, Name = string.Format(ctrlGroupName + " Assign Thread") };
            ThreadManager.Add(assignThread);
            // The thread starts before any event can be queued; it blocks on m_updateAvailable
            // until the first Set.
            assignThread.Start();


            //IMPORTANT: MatrixBankToScreen matrix num increments per 32 crosspoints to keep all Matrix blocks visible on one page
            //Note: Originally, a separate instance was required per second pass assign, but unless the plan is to support more than four
            //columns at screen 3, this no longer seems to be the case.
            Assigner.TheAssigner.AssignByName(matrixBankEvents, "MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);
        }


        #region UI Event Handlers
        //FYI: ShowSelectedMatrix runs in UI thread
        private void ShowSelectedMatrix(object sender, ValueEventArgs args)
        {
            MatrixBankValueEventArgs bankArgs = args as MatrixBankValueEventArgs;
            if (bankArgs == null) return;  //Ignore combined layer events

            //Restrict to the Mtrix layers we're expecting
            if (bankArgs.MatrixNum < 1 || bankArgs.MatrixNum > s_numMatrices)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Received matrix num {0}", bankArgs.MatrixNum);
                return;
            }
            // These fields are written on the UI thread without the lock and only copied under
            // m_updateLock in QueueAssign, so they are read back on this same thread.
            m_matrixNum = bankArgs.MatrixNum;
            m_startInputNum = bankArgs.StartInputNum;
            m_startLayerIndex = bankArgs.StartLayerIndex;
            QueueAssign();
        }


        private void QueueAssign()
        {
            lock (m_updateLock)
            {
                // MatrixNum was range-checked against 1..s_numMatrices before this call, so the
                // index stays inside the array.
                m_updateInfo.Layer = m_matrixLayers[m_matrixNum - 1];   //Convert matrixNum to layer index
                m_updateInfo.StartLayerIndex = m_startLayerIndex;
                m_updateInfo.StartInputNum = m_startInputNum;
            }
            // Set is outside the lock. Several Sets before the thread wakes collapse into one
            // pass, which only ever reads the latest m_updateInfo, so intermediate selections are
            // dropped.
            m_updateAvailable.Set();
        }
        #endregion

        #region Worker Functions (per matrix layer)
        /// <summary>
        /// Thread that perfoms assigning.
        /// Updates are communicated using AutoResetEvent.
        /// Data is communicated using mutex lock.
        /// </summary>
        private void AssignThread()
        {
            ThreadManager.Add();    //Tell the UIConfig thread manager about this thread
            UpdateInfo configInfo = new UpdateInfo();

            // WaitOne on an AutoResetEvent with no timeout only returns true, so this loop runs
            // for the life of the background thread.
            while (m_updateAvailable.WaitOne())
            {
                try
                {
                    // Copy under the lock so the layer and both start values come from the same
                    // update, then assign outside the lock so the UI thread is not held while
                    // groups are assigned.
                    lock (m_updateLock) configInfo.Copy(m_updateInfo);
                    // A null layer means that matrix's layer was not found at construction;
                    // nothing is assigned, so the controls keep their previous assignment.
                    if (configInfo.Layer == null) continue;

                    int matrixNum = configInfo.Layer.MatrixNum;
                    // Control regular 1..12 maps to consecutive layer indices from
                    // StartLayerIndex. With StartLayerIndex 24, regular 1 reads layer index 24 and
                    // regular 12 reads 35.
                    for (int reg = 1, layerIndex = configInfo.StartLayerIndex; reg <= NumControlRegulars; ++reg, ++layerIndex)
                    {
                        int index = reg - 1; //offset regularity to 0-11
                        List<ControlGroupId> list = m_controlGroupIds[index];

                        // A layer index with no regular, or an Undefined one, clears all 8
                        // channels of that row rather than leaving the previous assignment in
                        // place.
                        if (configInfo.Layer.GetRegular(layerIndex, out _, out AssignerRegularity functionRegularity) && functionRegularity != AssignerRegularity.NotSet)
                        {
                            for (int ch = 0; ch < MATRIX_INPUT_BANK_SIZE; ++ch)
                            {
                                ControlGroupId controlGroupId = list[ch];
                                if (controlGroupId == null) continue;
                                int inputNum = configInfo.StartInputNum + ch;

                                // Channels past the matrix's input count are cleared. With
                                // StartInputNum 33 and NumInputs 36, channels 0..3 get inputs
                                // 33..36 and channels 4..7 get no functions.
                                if (inputNum <= configInfo.Layer.NumInputs)
                                {
                                    FunctionGroupId functionGroupId = new FunctionGroupId(m_functionGroupName, AssignerRegularity.PerMatrix, matrixNum, inputNum);
                                    GroupManager.Instance.Assign(controlGroupId, functionGroupId);
                                }
                                else
                                {
                                    GroupManager.Instance.AssignNoFunctions(controlGroupId);
                                }
                            }
                        }
                        else
                        {
                            for (int ch = 0; ch < MATRIX_INPUT_BANK_SIZE; ++ch)
                            {
                                ControlGroupId controlGroupId = list[ch];
                                if (controlGroupId == null) continue;
                                GroupManager.Instance.AssignNoFunctions(controlGroupId);
                            }
                        }
                    }
                }
                catch (System.Exception ex)
                {
                    // Any failure ends only this pass; the loop keeps waiting for the next update.
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        private struct UpdateInfo
        {
            public MatrixLayer Layer;
            public int StartLayerIndex;
            public int StartInputNum;
            public void Copy(UpdateInfo info)
            {
                this.Layer = info.Layer;
                StartLayerIndex = info.StartLayerIndex;
                StartInputNum = info.StartInputNum;
            }
        }
        #endregion
    }
}
