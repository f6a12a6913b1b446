using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// This class is designed for virtually-shared Matrix control groups. It permits any Matrix to be connected to an on-screen control,
    /// with clean transitions when switching Matrices.
    /// The main properties required:
    /// 1) An Assigner.SendChanged per Matrix (so source component changes are visible to the system).
    /// 2) A Listener, to listen to background changes in source component. Lets us assign to h/w controls!
    /// 3) A Listener, to listen to Matrix bank changes (UI event, requires AutoEventAssignerControl).
    /// 4) Requires a means of signalling between 2) and wherever we save the current Layer route.
    /// Having both 1) & 2) prevents loopback (since the source layer index is not updated from component changes in response to UI changes).
    /// 5) Requires a UI instance per Matrix bank group.
    /// This allows a per-fader shows of which Matrix the fader refers too, even though the Matrix routing might be shared across screens.
    /// </summary>
    public class MatrixOutputBankGroupAssigner
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("MatrixOutputBankGroupAssigner");
        private static readonly int s_numMatrices = AssignerRegularityHelper.NumRegulars(AssignerRegularity.PerMatrix);
        private const int DefaultMatrixNum = 1;
        private const int NumControls = 12;

        //Cache of 12 control group ids to assign to.
        private readonly List<ControlGroupId> m_controlGroupIds;
        private readonly string m_functionGroupName;

        //Function group assigned to a control when no Matrix function applies
        private readonly FunctionGroupId m_emptyFunctionGroupId;


        //Keep per-Matrix configuration separate from buffer for unified onward assignment
        private readonly IAssignerLayer[] m_matrixLayers = new IAssignerLayer[s_numMatrices];

        //Inter-thread communications from the Listener to the Assign thread
        //UI selected matrix number
        private int m_matrixNum = DefaultMatrixNum;
        private int m_startLayerIndex;
        private readonly int?[] m_fnGroupIndices = Enumerable.Repeat<int?>(null, s_numMatrices).ToArray();

        private readonly object m_updateLock = new object();
        private UpdateInfo m_updateInfo;
        private readonly int? m_fnGroupIndex;
        private readonly AutoResetEvent m_updateAvailable = new AutoResetEvent(false);


        /// <summary>
        /// fnGroupIndex, when given, fixes the input index for every matrix and no crosspoint
        /// listeners are installed; when null, the index follows each matrix's selected crosspoint.
        /// </summary>
        public MatrixOutputBankGroupAssigner(string ctrlGroupName, string fnGroupName, int? fnGroupIndex, FunctionGroupId emptyFnGroupId)
        {
            m_controlGroupIds = new List<ControlGroupId>();

            // Uses channel 0 of each control regular. Groups that are not found are skipped, so
            // fewer than 12 controls may be assigned and later controls shift onto earlier layer
            // indices.
            for (int matrix = 1; matrix <= NumControls; ++matrix)
            {
                AssignerGroups.ControlGroup ctrlGroup = GroupManager.Instance.FindControlGroup(new ControlGroupId(ctrlGroupName, AssignerRegularity.PerStrip, matrix, 0));
                if (ctrlGroup == null) s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Control group {0} {1} {2} not found", ctrlGroupName, AssignerRegularity.PerStrip, matrix);
                else m_controlGroupIds.Add(ctrlGroup.Id);
            }
            m_functionGroupName = fnGroupName;
            m_fnGroupIndex = fnGroupIndex;
            m_emptyFunctionGroupId = emptyFnGroupId;

            for (int matrixIndex = 0; matrixIndex < s_numMatrices; matrixIndex++)
            {
                int matrixNum = matrixIndex + 1;
                m_matrixLayers[matrixIndex] = LayerManager.Instance.GetLayer("Matrix" + matrixNum) as MatrixLayer;
                if (m_matrixLayers[matrixIndex] == null) s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Matrix layer " + matrixNum + " not found.");
            }


            //Launch Assign thread
            Thread assignThread = new Thread(AssignThread) { IsBackground = true, Name = string.Format(ctrlGroupName + " Assign Thread") };
            ThreadManager.Add(assignThread);
            assignThread.Start();


            //Setup UI shortcut
            AutoEventAssignerControl matrixBankEvents = new AutoEventAssignerControl(ctrlGroupName + ".MatrixBankToScreenListener", AssignerRegularity.PerConsole, 0, 0);
            matrixBankEvents.DisplayChanged += ShowSelectedMatrix;
            Assigner.TheAssigner.AssignByName(matrixBankEvents, "MatrixBankToScreen", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.AudioServer);

            //If function group index not set, install listeners
            if (!m_fnGroupIndex.HasValue)
            {
                //Setup closed loop from Source Component back to UI indirect
                //Use this to cache the current layer route of each Matrix
                foreach (int bankNum in AssignerRegularityHelper.AllRegulars(AssignerRegularity.PerMatrix))
                {
                    EventAssignerControl matrixEvents = new EventAssignerControl(ctrlGroupName + ".SelectedMatrixCrosspointCtrl", AssignerRegularity.PerMatrix, bankNum, 0);
                    matrixEvents.DisplayChanged += ReceivedChanged;
                    Assigner.TheAssigner.AssignByName(matrixEvents, "MatrixSelectedCrosspoint", AssignerRegularity.PerMatrix, bankNum, 0, AssignerFunctionLocation.AudioServer);
                }
            }
        }


        #region UI Event Handlers
        //FYI: ShowSelectedMatrix runs in UI thread
        private void ShowSelectedMatrix(object sender, ValueEventArgs args)
        {
            MatrixBankValueEventArgs bankArgs = args as MatrixBankValueEventArgs;
            if (bankArgs == null) return;  //Ignore combined layer events

            //Recieve UI selected matrix number
            if (bankArgs.MatrixNum < 1 || bankArgs.MatrixNum > s_numMatrices)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Received matrix num {0}", bankArgs.MatrixNum);
                return;
            }
            // Unlike the input assigner, m_matrixNum starts at DefaultMatrixNum, so a crosspoint
            // change arriving before any UI bank event still indexes a valid layer.
            lock (m_updateLock)
            {
                m_matrixNum = bankArgs.MatrixNum;
                m_startLayerIndex = bankArgs.StartLayerIndex;
            }
            Assign();
        }

        //FYI: ReceivedChanged runs in CmdInterpThread
        private void ReceivedChanged(object sender, ValueEventArgs args)
        {
            //Recieve back route from element underneath the button (or combined layer, when it is only receiver)
            MatrixCrosspointValueEventArgs crosspointArgs = args as MatrixCrosspointValueEventArgs;
            if (crosspointArgs == null) return;  //Need this to know our bank number

            // This runs on a different thread from ShowSelectedMatrix. Both call Assign, which
            // reads the shared fields under m_updateLock.
            int matrixNum = crosspointArgs.MatrixNum;
            if (matrixNum < 1 || matrixNum > s_numMatrices)
            {
                s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Received matrix num {0}", matrixNum);
                return;
            }

            //Cache per Matrix index, to a deep Assign
            //Getting Null means the layer route is not set (undefined)
            int matrixIndex = matrixNum - 1;
            // An Undefined output regularity stores null, and that matrix's controls are then
            // given the empty function group until a defined crosspoint arrives.
            m_fnGroupIndices[matrixIndex] = (crosspointArgs.OutputRegularity == AssignerRegularity.NotSet) ? null : (int?)crosspointArgs.InputNum;
            // This reassigns even when the changed matrix is not the one shown; the pass then
            // rewrites the current selection with identical values.
            Assign();
        }


        protected virtual void Assign()
        {
            lock (m_updateLock)
            {
                int index = m_matrixNum - 1; //Convert UI matrix num to direct Layer array

                //get the UI selected Matrix bank Layer to install
                m_updateInfo.Layer = m_matrixLayers[index];
                m_updateInfo.StartLayerIndex = m_startLayerIndex;

                //If function group index provided, use that unconditionally
                //Else use the last group index from the Matrix the UI is selecting (currently set)
                m_updateInfo.FnGroupName = m_functionGroupName;
                // The cached index is taken from the UI-selected matrix, not from the matrix that
                // raised the change.
                m_updateInfo.FnGroupIndex = m_fnGroupIndex.HasValue ? m_fnGroupIndex : m_fnGroupIndices[index];
            }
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
            UpdateInfo insertInfo = new UpdateInfo();

            while (m_updateAvailable.WaitOne())
            {
                try
                {
                    lock (m_updateLock) insertInfo.Copy(m_updateInfo);
                    int layerIndex = insertInfo.StartLayerIndex;

                    //Assign a group per control on this assigner, limited by Matrix dimensions
                    foreach (ControlGroupId controlGroupId in m_controlGroupIds)
                    {
                        // Every condition must hold to get a real function group: a layer present,
                        // a defined regular at this index, and a known input index. Otherwise the
                        // control receives m_emptyFunctionGroupId instead of no functions.
                        if (insertInfo.Layer != null && insertInfo.Layer.GetRegular(layerIndex, out int index, out AssignerRegularity bankedMatrixOutputRegularity) && bankedMatrixOutputRegularity != AssignerRegularity.NotSet && insertInfo.FnGroupIndex.HasValue)
                        {
                            // The function group's regular and index come from the layer entry,
                            // and the last part is the selected input index. With layer entry
                            // (BankedMatrixOutput, 3) and input 5, the id is (name,
                            // BankedMatrixOutput, 3, 5).
                            FunctionGroupId functionGroupId = new FunctionGroupId(insertInfo.FnGroupName, bankedMatrixOutputRegularity, index, insertInfo.FnGroupIndex.Value);
                            GroupManager.Instance.Assign(controlGroupId, functionGroupId);
                        }
                        else
                        {
                            GroupManager.Instance.Assign(controlGroupId, this.m_emptyFunctionGroupId);
                        }
                        // The index advances for empty controls too, so each control stays tied to
                        // a fixed offset from StartLayerIndex.
                        layerIndex++;
                    }
                }
                catch (System.Exception ex)
                {
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        protected struct UpdateInfo
        {
            public IAssignerLayer Layer;
            public int StartLayerIndex;
            public string FnGroupName;
            public int? FnGroupIndex;
            public void Copy(UpdateInfo info)
            {
                this.Layer = info.Layer;
                StartLayerIndex = info.StartLayerIndex;
                FnGroupName = info.FnGroupName;
                FnGroupIndex = info.FnGroupIndex;
            }
        }
        #endregion
    }
}
