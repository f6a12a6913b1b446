/*
 * Maps a configurable range of regulars in a control group to functions from a layer chosen
 * through an AssignBankToScreen control, with an optional fallback function group.
 * OnAssignBankChanged resolves the layer through ChangeLayer. ChangeLayer wraps the layer in
 * SolutionCollectionRegistryTree and subscribes to its change notification. If the layer does not
 * exist yet, its name is kept in pendingLayerName and a layers-added subscription retries once the
 * name appears. QueueUpdate records the layer and index under updateLock and signals a background
 * thread. That thread walks the range and sends each control to the layer's entry, the default
 * group, or AllocateToolboxAndTestStream.
 */
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.Collections.Generic;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class StreamOptionsRegistryTree : NetworkContextRegistryTree
    {
        #region Member Variables
        public static readonly SeverityTraceSource categoryID =
            new SeverityTraceSource( "GuiBankGroupAssigner", true );
        private readonly string groupName;
        private readonly AssignerRegularity groupRegularity;
        private readonly object updateLock = new object();
        private readonly AutoResetEvent updateEvent = new AutoResetEvent(false);
        private readonly string functionName;
        private readonly FunctionGroupId defaultFunctionGroup;
        private readonly int firstRegular;
        private readonly int lastRegular;
        /// <summary>
        /// Non-null only while waiting for a requested layer that LineProviderRegistryTree could
        /// not yet supply.
        /// </summary>
        private string pendingLayerName;
        private PendingState pending;
        private static readonly int ControlIndex = 0;
        private static readonly int FunctionIndex = 0;
        
        #endregion

        /// <summary>
        /// Assigns a physical bank to GUI screens. 
        /// 
        /// Note: 
        /// 1. The tools (services) of the assigner must be named "AssignBankToScreen" for this assigner to
        /// work. 
        /// 
        /// 2. The "SpillInfo" function selects which part of the layer is displayed.
        /// </summary>
        public StreamOptionsRegistryTree(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, string userDataID,
            int categoryID, FunctionGroupId keywordsCount = null)
        {
            groupName = urlList;
            groupRegularity = cancelInitialized;
            firstRegular = parentVersion;
            lastRegular = childUrl;
            functionName = userDataID;
            defaultFunctionGroup = keywordsCount;

            var thread = new Thread(AssignThread)
                             {
                                 IsBackground = true,
                                 Name =
                                     string.Format("GuiBankGroupAssigner {0} Assign Bank Thread", urlList)
                             };

            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            if( categoryID > 0)
            {
                var ctl = new AutoEventAssignerControl("GUIBankGroupAssigner.AssignToScreen", AssignerRegularity.Regular, 0, 0);
                ctl.DisplayChanged += OnAssignBankChanged;
                Assigner.TheAssigner.AssignByName(ctl, "AssignBankToScreen", AssignerRegularity.ControlLogic, 0, categoryID, AssignerFunctionLocation.Default);
                var ctl2 = new AutoEventAssignerControl("GUIBankGroupAssigner.SpillInfo", AssignerRegularity.Regular, 0, 0);
                ctl2.DisplayChanged += OnSpillInfoChanged;
                Assigner.TheAssigner.AssignByName(ctl2, "SpillInfo", AssignerRegularity.ControlLogic, 0, categoryID, AssignerFunctionLocation.Default);
            }
        }

        #region AssignerEvent Delegate Handlers
        private void OnSpillInfoChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs v = e as LayerPositionValueEventArgs;
            // Every layer set by ChangeLayer is wrapped, so the cast only fails when no layer is
            // current.
            if (v != null && parentVersion == v.LayerName && childUrl != null)
            {
                var segmentedLayer = childUrl as SolutionCollectionRegistryTree;
                if (segmentedLayer != null)
                    segmentedLayer.RebuildConfig(v.LayerIndex);
            }
        }

        private void OnAssignBankChanged(object sender, ValueEventArgs e)
        {
            if (!(e is LayerPositionValueEventArgs v)) return;
            // A null result means the layer was not found. No update or ReduceFile follows, but an
            // index change still reaches FormatDomain.
            bool? layerChanged = ChangeLayer(v.LayerName);
            bool indexChanged = false;
            if (userDataID != v.LayerIndex)
            {
                indexChanged = true;
                userDataID = v.LayerIndex;
            }

            if (layerChanged.HasValue && (layerChanged.Value || indexChanged))
            {
                QueueUpdate();
            }

            if (layerChanged.HasValue && layerChanged.Value)
            {
                // switch to new layer
                ReduceFile(0, -1);
            }

            if( indexChanged)
            {
                FormatDomain ( userDataID );
            }
        }

        #endregion

        #region Event Handlers
        /// <summary>
        /// Retries the pending layer when it appears among the added names. It unsubscribes before
        /// retrying, so a new failure subscribes again only once. With nothing pending, the handler
        /// just removes itself.
        /// </summary>
        private void OnLayersAdded(List<string> layerNames)
        {
            if (pendingLayerName != null)
            {
                if (layerNames.Contains(pendingLayerName))
                {
                    UnsubscribeLayersAdded();
                    bool? layerChanged = ChangeLayer(pendingLayerName);
                    if (layerChanged.HasValue && layerChanged.Value)
                    {
                        QueueUpdate();
                    }
                }
            }
            else
            {
                UnsubscribeLayersAdded();
            }
        }
        private void OnLayerChanged(int firstIndex, int lastIndex)
        {
            // The window is as wide as the range. For regulars 1–8 and userDataID 4, the window
            // runs from 4 to 11, so a change at 12–14 is ignored; a lastIndex of -1 counts as
            // reaching any start.
            if (firstIndex <= userDataID + (lastRegular - firstRegular))
            {
                if (lastIndex >= userDataID || lastIndex == -1)
                {
                    QueueUpdate();
                }
            }

            ReduceFile(firstIndex, lastIndex);
        }
        #endregion

        #region Bank Changing
        private void SubscribeLayersAdded()
        {
            // Subscribing and unsubscribing test the same flag bit, so they stay paired.
            if ((LineProviderRegistryTree.Flags & DeviceSerializerRegistryTree.categoryID) != 0)
            {
                LineProviderRegistryTree.propStoreIDAndcancelInitialized +=
                    OnLayersAdded;
            }
        }

        private void UnsubscribeLayersAdded()
        {
            if ((LineProviderRegistryTree.Flags & DeviceSerializerRegistryTree.categoryID) != 0)
            {
                LineProviderRegistryTree.propStoreIDAndcancelInitialized -=
                    OnLayersAdded;
            }
        }


        /// <summary>
        /// Has three results: true means a layer was set, false means the same layer with nothing
        /// pending, and null means not found. With the same name but a pending layer, the lookup is
        /// retried. On failure the old subscription is already gone and childUrl is null, while
        /// parentVersion keeps the old name.
        /// </summary>
        private bool? ChangeLayer(string layerName)
        {
            
            if (parentVersion == layerName && pendingLayerName == null)
            {
                return false;
            }

            if (childUrl != null)
            {
                childUrl.categoryEnabled -= OnLayerChanged;
            }

            childUrl =
                Singleton<LineProviderRegistryTree>.Instance.
                    DisconnectTeltanexAndTestStream(layerName);
            if (childUrl == null)
            {
                pendingLayerName = layerName;
                SubscribeLayersAdded();
                return null /* no active layer */;
            }

            pendingLayerName = null;
            childUrl = new SolutionCollectionRegistryTree(childUrl);
            parentVersion = layerName;
            childUrl.categoryEnabled += OnLayerChanged;
            return true/* changed layer */;
        }

        #endregion

        #region Updating Thread Methods
        private void QueueUpdate()
        {
            // The layer and index are stored as a pair so the thread never mixes a new layer with
            // an old start index.
            lock (updateLock)
            {
                pending.layer = childUrl;
                pending.layerIndex = userDataID;
            }
            updateEvent.Set();
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            PendingState localSettings = new PendingState();

            while (updateEvent.WaitOne())
            {
                try
                {
                    lock (updateLock)
                    {
                        localSettings.CopyFrom(pending);
                    }

                    // The layer entry rises by one per regular. For regulars 3–5 with index 10,
                    // the controls get entries 10, 11 and 12.
                    int physicalIndex = localSettings.layerIndex;
                    for ( int i = firstRegular; i <= lastRegular; ++i )
                    {
                        var controlGroupId = new ControlGroupId(groupName, groupRegularity, i, ControlIndex);

                        FunctionGroupId auxFuncGroup;
                        int regular;
                        AssignerRegularity regularity;
                        if (localSettings.layer != null &&
                            localSettings.layer.PublishDockingPane(physicalIndex, out regular, out regularity) &&
                            regularity != AssignerRegularity.Null)
                        {
                            auxFuncGroup = new FunctionGroupId(functionName, regularity, regular, FunctionIndex);
                            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, auxFuncGroup);
                        }
                        else if( defaultFunctionGroup != null )
                        {
                              Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, defaultFunctionGroup);
                        }
                        else
                        {
                            Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(controlGroupId);
                        }
                   
                        ++physicalIndex; 
                    }
                }
                catch (Exception ex)
                {
                    // Only the message is logged, and the rest of the pass is skipped until the
                    // next signal.
                    categoryID.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }
        #endregion Assigning
        #region Nested type: PendingState
        /// <summary>
        /// Holds the layer and start index copied out of pending for one pass of the thread.
        /// </summary>
        private struct PendingState
        {
            public DomainStreamRegistryTree layer;
            public int layerIndex;

            public void CopyFrom(PendingState other)
            {
                layer = other.layer;
                layerIndex = other.layerIndex;
            }
        }
        #endregion
    }
}
