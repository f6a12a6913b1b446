using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.AssignerGroups;
using PRIRORA.AssignerLib;
using GraphicsAssigner;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// GuiBankGroupAssigner assigns control groups of a control surface screen to function groups
    /// based on the layer and bank shown on that screen.
    ///
    /// When a layer is assigned to the screen (or the layer changes), each control group with a regular
    /// in the given range is assigned to the function group of the layer's entry for the current bank.
    /// Control groups with no entry get the blank function group, or no functions.
    ///
    /// There is one instance of this class for each control surface screen which can display the bank grp type function group.
    /// </summary>
    public class GuiBankGroupAssigner : BankGroupAssigner
    {
        private readonly string[] m_functionGroupNames;
        private readonly int m_channelView;


        private readonly string[] m_controlGroupNames;
        private readonly AssignerRegularity m_controlGroupRegularity;
        private readonly FunctionGroupId m_blankFunctionGroupId;

        private readonly int m_controlGroupMinRegular;
        private readonly int m_controlGroupMaxRegular;

        /// <summary>
        ///  Structure of data used to control the GuiBankGroupAssigner thread
        /// </summary>
        private struct AssignBankData
        {
            public IAssignerLayer Layer;
            public int LayerIndex;
            public void CopyFrom(AssignBankData other)
            {
                this.Layer = other.Layer;
                LayerIndex = other.LayerIndex;
            }
        }
        /// <summary>
        /// m_assignLock guards m_pendingAssign between the event threads that trigger an assign and
        /// the assign thread that reads it.
        /// </summary>
        private readonly object m_assignLock = new object();
        /// <summary>
        /// An AutoResetEvent merges several triggers sent before the thread wakes into one pass
        /// that uses the latest pending data.
        /// </summary>
        private readonly AutoResetEvent m_assignEvent = new AutoResetEvent(false);
        private AssignBankData m_pendingAssign;

        private string m_pendingLayerName;

        public GuiBankGroupAssigner(string controlGroupName, AssignerRegularity controlGroupRegularity,
                                            int controlGroupMinRegular, int controlGroupMaxRegular,
                                            string functionGroupName, int channelViewNumber, FunctionGroupId blankFunctionGroupId = null)
            : this(new[] { controlGroupName }, controlGroupRegularity, controlGroupMinRegular, controlGroupMaxRegular,
                   new[] { functionGroupName }, channelViewNumber, blankFunctionGroupId)
        { }

        /// <summary>
        /// Constructs an instance of GuiBankGroupAssigner based on control group names, function group names, and channel view number.
        /// Each control group name is assigned to the function group name at the same position, using the layer assigned
        /// to the screen to determine the function group to assign.
        /// </summary>
        /// <param name="controlGroupNames">Names of the control groups</param>
        /// <param name="controlGroupRegularity"></param>
        /// <param name="controlGroupMinRegular"></param>
        /// <param name="controlGroupMaxRegular"></param>
        /// <param name="functionGroupNames">Names of the function groups</param>
        /// <param name="channelViewNumber"></param>
        /// <param name="blankFunctionGroupId">Optional function instance to be assigned to control groups when current bank number has not control</param>
        public GuiBankGroupAssigner(string[] controlGroupNames, AssignerRegularity controlGroupRegularity, int controlGroupMinRegular, int controlGroupMaxRegular,
                                    string[] functionGroupNames, int channelViewNumber, FunctionGroupId blankFunctionGroupId = null)
        {
            PriroraAssert.Assert(channelViewNumber > 0, "GuiBankGroupAssigner given invalid channelViewNumber");
            PriroraAssert.Assert(controlGroupNames.Length.Equals(functionGroupNames.Length),
                             "Control and Function group array lengths must match");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(controlGroupNames,
                                 (gn =>
                                  !string.
                                       IsNullOrWhiteSpace(gn))),
                "Cannot have null or blank Control group name");
            PriroraAssert.Assert(
                PriroraAssert.ForAll(functionGroupNames,
                                 (s =>
                                  !string.
                                       IsNullOrWhiteSpace(s))),
                "Cannot have null or blank Function group name");

            m_controlGroupNames = controlGroupNames;
            m_functionGroupNames = functionGroupNames;
            m_channelView = channelViewNumber;

            m_controlGroupRegularity = controlGroupRegularity;

            m_controlGroupMinRegular = controlGroupMinRegular;
            m_controlGroupMaxRegular = controlGroupMaxRegular;
            m_blankFunctionGroupId = blankFunctionGroupId;

            Subscribe();
        }

        private static readonly SeverityTraceSource s_trace =
            new SeverityTraceSource("GuiBankGroupAssigner");

        private static readonly int s_controlFormalIndex = 0;

        private static readonly int s_functionFormalIndex = 0;

        /// <summary>
        /// Starts the assign thread and subscribes to the AssignBankToScreen and SpillInfo events for this channel view.
        /// </summary>
        private void Subscribe()
        {
            // It is a background thread so it does not keep the process alive at shutdown.
            Thread assignThread = new Thread(DoAssignBankThread)
                                      {IsBackground = true, Name = "GuiBankGroupAssigner Assign Bank Thread for '" + m_controlGroupNames.AsString(false, false, " ") + "'" };

            ThreadManager.Add(assignThread);
            assignThread.Start();

            var assignToScreenCtrl = new AutoEventAssignerControl("GUIBankGroupAssigner.AssignToScreen", AssignerRegularity.PerConsole);
            assignToScreenCtrl.DisplayChanged += AssignToScreenDisplayChanged;

            Assigner.TheAssigner.AssignByName(assignToScreenCtrl, "AssignBankToScreen", AssignerRegularity.PerConsole, 0, m_channelView, AssignerFunctionLocation.Here);

            var spillInfo = new AutoEventAssignerControl("GUIBankGroupAssigner.SpillInfo", AssignerRegularity.PerConsole);
            spillInfo.DisplayChanged += SpillInfoDisplayChanged;

            Assigner.TheAssigner.AssignByName(spillInfo, "SpillInfo", AssignerRegularity.PerConsole, 0, m_channelView, AssignerFunctionLocation.Here);
        }

        private void SpillInfoDisplayChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs recLypos = e as LayerPositionValueEventArgs;
            if (recLypos != null && m_layerName == recLypos.LayerName && m_layer != null)
            {
                var spillable = m_layer as SpillingLayer;
                if (spillable != null)
                {
                    spillable.Spill(recLypos.LayerIndex);
                }
            }
        }

        private void AssignToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("assignToScreenCtrl_DisplayChanged: Called for channelView {0} with {1}", m_channelView, e));
            var recLypos = e as LayerPositionValueEventArgs;
            if (recLypos == null) { return; }
            // ChangeLayer returns null while the layer is not yet known; in that case no assign or
            // layer event is fired, but the bank index is still stored.
            bool? dirty = ChangeLayer(recLypos.LayerName);
            bool needsBankChangedEvent = false;
            if (m_layerIndex != recLypos.LayerIndex)
            {
                needsBankChangedEvent = true;
                m_layerIndex = recLypos.LayerIndex;
            }
            // Reassign when the bank moved or the layer changed, but not while the layer is
            // pending.
            if (dirty != null && (needsBankChangedEvent || (bool)dirty))
            {
                TriggerAssign();
            }
            if (dirty != null && (bool)dirty)
            {
                FireLayerChangedEvent(0, -1);
            }
            if (needsBankChangedEvent)
            {
                FireBankChangedEvent(m_layerIndex);
            }
        }

        private void TileLayerReceived(List<string> layerNames)
        {
            // A null pending name means nothing is waiting for tile layers, so the subscription is
            // simply dropped.
            if (m_pendingLayerName != null)
            {
                if (layerNames.Contains(m_pendingLayerName))
                {
                    // Unsubscribe before ChangeLayer, which subscribes again if the layer is still
                    // missing.
                    UnsubscribeFromTileLayers();
                    bool? dirty = ChangeLayer(m_pendingLayerName);
                    if (dirty == true)
                    {
                        TriggerAssign();
                    }
                }
            }
            else
            {
                UnsubscribeFromTileLayers();
            }
        }

        private void LayerChangedHandler(int startIndex, int endIndex)
        {
            // Reassign only if the changed range overlaps the shown bank, which starts at
            // m_layerIndex and spans one entry per control regular. For example, with regulars 1
            // to 12 and m_layerIndex 24, a change from 30 to 40 triggers one; an endIndex of -1
            // means open-ended.
            if (startIndex <= m_layerIndex + (m_controlGroupMaxRegular - m_controlGroupMinRegular + 1))
            {
                if (endIndex >= m_layerIndex || endIndex == -1)
                {
                    TriggerAssign();
                }
            }
            // Listeners are told of every layer change, even when it falls outside the shown bank.
            FireLayerChangedEvent(startIndex, endIndex);
        }

        private void SubscribeToTileLayers()
        {
            // Tile layer events only exist when the layer manager was built with the tile layers
            // control; otherwise a pending layer is never resolved.
            if ((LayerManager.Flags & LayerManagerFlags.CreateTileLayersControl) != 0)
            {
                LayerManager.OnTileLayerReceived += TileLayerReceived;
            }
        }

        private void UnsubscribeFromTileLayers()
        {
            if ((LayerManager.Flags & LayerManagerFlags.CreateTileLayersControl) != 0)
            {
                LayerManager.OnTileLayerReceived -= TileLayerReceived;
            }
        }

        /// <summary>
        /// Unhooks from the current layer and gets the layer with the given name from the PathLockLayerManager.
        /// If the layer is not found yet, the name is kept and the layer is looked up again when tile layers are received.
        /// Otherwise hooks to the new layer's LayerChanged event.
        /// </summary>
        /// <param name="layerName">The new layer name to subscribe to</param>
        /// <returns>True if the new layer was set, false if the layer name is already the current layer,
        ///          null if the new layer is not found.</returns>
        private bool? ChangeLayer(string layerName)
        {
            // A pending name forces a fresh lookup even when it equals m_layerName.
            if (m_layerName == layerName && m_pendingLayerName == null)
            {
                return false;
            }

            if (m_layer != null)
            {
                // The old layer is unhooked and disposed before it is replaced, even when the new
                // lookup fails.
                m_layer.OnLayerChanged -= LayerChangedHandler;
                (m_layer as IDisposable)?.Dispose();
            }

            m_layer = Singleton<PathLockLayerManager>.Instance.GetPathLockedLayer(layerName);
            if (m_layer == null)
            {
                m_pendingLayerName = layerName;
                SubscribeToTileLayers();
                return null;
            }

            m_pendingLayerName = null;

            // The found layer is wrapped so that spill info can be applied to it.
            m_layer = new SpillingLayer(m_layer);
            m_layerName = layerName;
            m_layer.OnLayerChanged += LayerChangedHandler;
            return true;
        }

        private void TriggerAssign()
        {
            lock (m_assignLock)
            {
                // The layer and index are copied together under the lock so the assign thread
                // never sees one without the other.
                m_pendingAssign.Layer = m_layer;
                m_pendingAssign.LayerIndex = m_layerIndex;
            }

            m_assignEvent.Set();
        }

        //The DoAssignBankThread assigns the control and function groups when it is told to, according to:
        // * the last layer
        // * the last layer index
        //It always assigns the full range of control group regulars stored at construction time,
        //so that the assignment is kept off the thread that triggers it.
        private void DoAssignBankThread()
        {
            ThreadManager.Add();
            AssignBankData local;
            local = default(AssignBankData);
            while (m_assignEvent.WaitOne())
            {
                try
                {
                    lock (m_assignLock)
                    {
                        // The data is copied under the lock and the groups are assigned outside
                        // it, so triggers are not blocked by the slow work.
                        local.CopyFrom(m_pendingAssign);
                    }
                    for (int i = 0; i < m_controlGroupNames.Length; i++)
                    {
                        // Each control group name starts from the same bank index; regulars from
                        // min to max map to consecutive layer entries. For example, min 1, max 12
                        // and index 24 use entries 24 to 35.
                        int layerIndex = local.LayerIndex;
                        for (int controlBankNum = m_controlGroupMinRegular; controlBankNum <= m_controlGroupMaxRegular; controlBankNum++)
                        {
                            var controlGrp=new ControlGroupId(m_controlGroupNames[i], m_controlGroupRegularity, controlBankNum, s_controlFormalIndex);
                            int localRegular;
                            AssignerRegularity localRegularity;

                            if (local.Layer!=null && local.Layer.GetRegular(layerIndex, out localRegular, out localRegularity) && localRegularity!=AssignerRegularity.NotSet)
                            {
                                var fNGroupId = new FunctionGroupId(m_functionGroupNames[i], localRegularity, localRegular, s_functionFormalIndex);
                                s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("DoAssignBankThread (channelView {0}) assigning CtrlGrp \"{1}\" to FnGrp \"{2}\"", m_channelView, controlGrp, fNGroupId));
                                Singleton<GroupManager>.Instance.Assign(controlGrp, fNGroupId);
                            }
                            else
                            {
                                s_trace.TraceEvent(TraceEventType.Information, 0, string.Format("DoAssignBankThread (channelView {0}) assigning CtrlGrp \"{1}\" to Blank function group", m_channelView, controlGrp));
                                // Without a blank function group the control group is left with no
                                // functions.
                                if (m_blankFunctionGroupId != null)
                                {
                                    Singleton<GroupManager>.Instance.Assign(controlGrp, m_blankFunctionGroupId);
                                }
                                else
                                {
                                    Singleton<GroupManager>.Instance.AssignNoFunctions(controlGrp);
                                }
                            }
                            layerIndex++;
                        }
                    }
                }
                catch (Exception ex)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
    }

}
