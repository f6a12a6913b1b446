/*
 * Binds twelve per-strip overview control groups to function groups read from a named assigner
 * layer, one bank of twelve layer entries at a time. The constructor starts a background assign
 * thread and then selects the padded or unpadded overview layer for the given bank. SwapLayer and
 * the layer-change callback only store the current layer and start index under m_updateLock and
 * signal m_updateAvailable. The assign thread copies that snapshot and makes the GroupManager
 * assignments. Layer and bank changes are also passed on through FireLayerChangedEvent and
 * FireBankChangedEvent.
 */
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using System;
using System.Threading;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>Assigns groups for overview</summary>
    public class OverviewBankGroupAssigner : BankGroupAssigner
    {
        /// <summary>
        /// Show group</summary>
        public void Show(string preamble)
        {
            // Prints this object's names and pending snapshot, then the base state with two more
            // spaces of indent.
            Console.WriteLine(preamble + "m_controlGroupName: " + m_controlGroupName);
            Console.WriteLine(preamble + "m_functionGroupName: " + m_functionGroupName);
            Console.WriteLine(preamble + "m_updateInfo: " + m_updateInfo.Describe());
            Console.WriteLine(preamble + "BankGroupAssigner:");
            base.Show(preamble + "  ");
        }
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("OverviewBankGroupAssigner");
        /// <summary>
        /// Target for a control whose layer entry is missing or not set, so each pass rebinds every
        /// control, not only those that have a function.
        /// </summary>
        private static readonly FunctionGroupId s_blankFunctionGroupId = new FunctionGroupId("BlankOverviewFunctions", AssignerRegularity.PerConsole, 0, 0);
        private const AssignerRegularity ControlRegularity = AssignerRegularity.PerStrip;
        private static readonly int s_firstControlRegular = 1;
        private static readonly int s_numControls = 12;
        private const int ControlIndex = 0;

        private readonly string m_controlGroupName;
        private readonly string m_functionGroupName;
        /// <summary>
        /// Latest request, written by QueueAssign and read by the assign thread, both only under
        /// m_updateLock.
        /// </summary>
        private UpdateInfo m_updateInfo;
        private readonly object m_updateLock = new object();
        /// <summary>
        /// Auto-reset, so several signals before the thread wakes cause one pass that uses the
        /// newest snapshot.
        /// </summary>
        private readonly AutoResetEvent m_updateAvailable = new AutoResetEvent(false);

        /// <summary>Constructor</summary>
        public OverviewBankGroupAssigner(string controlGroupName, string functionGroupName, int bankNum, bool usePaddedLayer = false)
        {
            this.m_controlGroupName = controlGroupName;
            this.m_functionGroupName = functionGroupName;
            // The event stays signalled until the thread waits on it, so the first request queued
            // by SwapLayer below is not lost.
            Thread assignThread = new Thread(AssignThread);
            assignThread.IsBackground = true;
            assignThread.Name = string.Format("OverviewBankGroupAssigner {0} {1} Assign Bank Thread", controlGroupName, bankNum);
            ThreadManager.Add(assignThread);    //Tell the UIConfig thread manager about this thread
            assignThread.Start();
            // Bank numbers start at 1, so bank 2 selects layer entries 12 to 23.
            SwapLayer(usePaddedLayer ? "Overview" : "OverviewNoPadding", bankNum);
        }

        private IAssignerLayer FindLayer(string layerName)
        {
            if (layerName == null) return null;
            return LayerManager.Instance.GetLayer(layerName);
        }
        private void LayerChanged(int firstIndex, int lastIndex)
        {
            // Reassign only if the changed range reaches the window from m_layerIndex up to
            // m_layerIndex + 12, where a lastIndex of -1 means the change runs to the end. With
            // index 12, a change of 30..40 is skipped, while 5..-1 reassigns.
            if (firstIndex <= m_layerIndex + s_numControls)
            {
                if (lastIndex >= m_layerIndex || lastIndex == -1) QueueAssign();
            }
            // The change is forwarded whether or not this window was reassigned.
            FireLayerChangedEvent(firstIndex, lastIndex);
        }
        /// <summary>
        /// Returns false when the name is unchanged, null when no layer of that name exists, and
        /// true when a new layer has been subscribed.
        /// </summary>
        private bool? SetLayer(string layerName)
        {
            if (m_layerName == layerName) return false;

            // The old layer is unsubscribed and disposed before the lookup, so a failed lookup
            // leaves m_layer null.
            if (m_layer != null)
            {
                m_layer.OnLayerChanged -= LayerChanged;
                (m_layer as IDisposable)?.Dispose();
            }
            m_layer = FindLayer(layerName);
            if (m_layer == null) return null;

            m_layerName = layerName;
            m_layer.OnLayerChanged += LayerChanged;
            return true;
        }

        /// <summary>
        /// Swap layer</summary>
        public void SwapLayer(string newLayerName, int? bankNum = null)
        {
            // Without bankNum the current index is kept; otherwise the index is (bankNum - 1) *
            // 12.
            int newLayerIndex = bankNum == null ? m_layerIndex : (bankNum.Value - 1) * s_numControls;
            if (newLayerName == null) newLayerName = m_layerName;
            // A null result suppresses both the queued assignment and the full-range layer event
            // (0, -1) below, while the bank event depends only on the index change.
            bool? layerSwapped = SetLayer(newLayerName);
            bool layerIndexChanged = false;
            if (newLayerIndex != m_layerIndex)
            {
                layerIndexChanged = true;
                m_layerIndex = newLayerIndex;
            }

            //Flush direct layer and index?
            if (layerSwapped != null && (layerIndexChanged || layerSwapped.Value)) QueueAssign();

            //Flush next stage
            if (layerSwapped != null && layerSwapped.Value) FireLayerChangedEvent(0, -1);
            if (layerIndexChanged) FireBankChangedEvent(m_layerIndex);
        }

        #region Worker Functions
        private void QueueAssign()
        {
            lock (m_updateLock)
            {
                m_updateInfo.Layer = m_layer;
                m_updateInfo.LayerIndex = m_layerIndex;
            }
            m_updateAvailable.Set();
        }

        /// <summary>
        /// Thread that perfoms assigning.
        /// Updates are communicated using AutoResetEvent.
        /// Data is communicated using mutex lock.
        /// </summary>
        private void AssignThread()
        {
            ThreadManager.Add();    //Tell the UIConfig thread manager about this thread

            UpdateInfo info = new UpdateInfo();
            while (m_updateAvailable.WaitOne())
            {
                try
                {
                    // The assign thread works on a copy, so the UI side can queue a new request
                    // while the GroupManager calls run.
                    lock (m_updateLock) info.Copy(m_updateInfo);

                    int layerIndex = info.LayerIndex;
                    // Controls 1 to 12 map to consecutive layer entries: with LayerIndex 12,
                    // control 3 reads entry 14.
                    for (int reg = s_firstControlRegular; reg <= s_numControls; reg++, layerIndex++)
                    {
                        ControlGroupId controlGroupId = new ControlGroupId(m_controlGroupName, ControlRegularity, reg, ControlIndex);
                        if (info.Layer != null && info.Layer.GetRegular(layerIndex, out int index, out AssignerRegularity regularity) && regularity != AssignerRegularity.NotSet)
                        {
                            // Regularity and index come from the layer entry, and the last part of
                            // the function group id is always 0.
                            var functionGroupId = new FunctionGroupId(m_functionGroupName, regularity, index, 0);
                            GroupManager.Instance.Assign(controlGroupId, functionGroupId);
                        }
                        else
                        {
                            GroupManager.Instance.Assign(controlGroupId, s_blankFunctionGroupId);
                        }
                    }
                }
                catch (Exception ex)
                {
                    // The error is traced and the loop goes back to waiting, so one failed pass
                    // does not end the thread.
                    s_trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        private struct UpdateInfo
        {
            public IAssignerLayer Layer;
            public int LayerIndex;
            public void Copy(UpdateInfo info)
            {
                this.Layer = info.Layer;
                LayerIndex = info.LayerIndex;
            }

            public string Describe()
            {
                return "Layer:" + (Layer != null ? Layer.ToString() : "Null") + " LayerIndex:" + LayerIndex.ToString();
            }
        }
        #endregion
    }
}
