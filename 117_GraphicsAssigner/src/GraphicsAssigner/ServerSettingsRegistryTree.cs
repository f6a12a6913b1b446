/*
 * Maps a bank of twelve consecutive regular numbers in a control group to functions taken from a
 * selected layer and start index. An AssignBankToTile control reports a layer name and index.
 * OnAssignBankChanged resolves the layer through LineProviderRegistryTree and subscribes to its
 * categoryEnabled notification, then calls FindMenu. FindMenu writes the layer, index, function
 * name and test flag into keywordsPosition under rootWindow and signals filterInitialized. The
 * background AssignThread copies that snapshot and walks the bank; each tile goes to the layer's
 * function for successive indexes, to the test function in test mode, or to
 * AllocateToolboxAndTestStream. When segmented is set, a SpillInfo control also rebuilds the
 * segmented wrapper around the current layer.
 */
using System;
using System.Diagnostics;
using System.Threading;
using AssignerGroups;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    public class ServerSettingsRegistryTree : NetworkContextRegistryTree
    {
        /// <summary>
        /// Assigns a tile bank to a video tile. 
        /// Notes: 1. The tools (services) of the assigner must be named "AssignBankToTile" for this 
        ///        assigner to work.
        ///        2. When the layer is segmented, the "SpillInfo" function selects which part of the
        ///        layer is displayed.
        /// </summary>
        private const int TileControlIndex = 0;
        protected const int handlerCollection = 0;

        private readonly string groupName;
        private readonly AssignerRegularity groupRegularity;
        private readonly int firstRegular;
        private readonly int lastRegular;
        private readonly string testFunctionName;

        private int requestedLayerIndex;
        private string requestedLayerName;
        private bool testMode;

        /// <summary>
        /// Guards keywordsPosition between the publishers in SearchConfig and the copy taken by
        /// AssignThread.
        /// </summary>
        protected readonly object rootWindow = new object();
        protected readonly AutoResetEvent filterInitialized = new AutoResetEvent(false);
        protected readonly string lastOptions;
        protected NodeDictionaryRegistryTree keywordsPosition;
        private readonly bool segmented;

        public ServerSettingsRegistryTree(string urlList, AssignerRegularity cancelInitialized,
            string parentVersion, int childUrl, string userDataID, bool categoryID=false)
        {
            groupName = urlList;
            groupRegularity = cancelInitialized;
            // childUrl is a one-based bank number. Bank 1 covers regulars 1–12 and bank 3 covers
            // 25–36.
            firstRegular = (childUrl - 1)*12 + 1;
            lastRegular = firstRegular + 12 - 1;
            lastOptions = parentVersion;
            // The requested values start from the inherited current layer name and index. Leaving
            // test mode before any bank report therefore sees neither a layer change nor an index
            // change.
            requestedLayerName = this.parentVersion;
            requestedLayerIndex = this.userDataID;
            testFunctionName = userDataID;
            testMode = false;
            segmented = categoryID;

            var thread = new Thread(AssignThread)
            {
                IsBackground = true,
                Name =
                    string.Format("TileBankGroupAssigner {0} {1} Assign Bank Thread", urlList, childUrl)
            };
            StoreEventArgsStubLoader.QuoteOptions(thread);
            thread.Start();

            var eventAssignerControl = new AutoEventAssignerControl("AssignBankToTileCtl", AssignerRegularity.Regular, 0, 0);
            eventAssignerControl.DisplayChanged += OnAssignBankChanged;
            // Each instance listens on the AssignBankToTile function whose regular is its own bank
            // number.
            Assigner.TheAssigner.AssignByName(eventAssignerControl, "AssignBankToTile", AssignerRegularity.ControlElement, childUrl, 0,
                AssignerFunctionLocation.Default);

            // Only segmented instances listen for SpillInfo, and only they wrap layers in
            // SolutionCollectionRegistryTree.
            if (segmented)
            {
                var ctl2 = new AutoEventAssignerControl("TileBankGroupAssigner.SpillInfo", AssignerRegularity.Regular, 0, 0);
                ctl2.DisplayChanged += OnSpillInfoChanged;
                Assigner.TheAssigner.AssignByName(ctl2, "SpillInfo", AssignerRegularity.ControlLogic, 0, 1,
                    AssignerFunctionLocation.Default);
            }
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("TileBankGroupAssigner", true);

        /// <summary>
        /// Entering test mode only republishes with testMode set, so the thread switches every tile
        /// to the test function. Leaving test mode applies the layer and index recorded meanwhile
        /// by OnAssignBankChanged and publishes once. It then calls ReduceFile and FormatDomain in
        /// the same order as the bank handler.
        /// </summary>
        public void OpenActivator(bool urlList)
        {
            if (testMode == urlList)
            {
                return;
            }

            testMode = urlList;

            if (testMode)
            {
                FindMenu();
            }
            else
            {
                var layerNameChanged = ChangeLayer(requestedLayerName);
                // The comparison must run before userDataID is overwritten on the next line, or
                // the change would never be detected.
                var layerIndexChanged = requestedLayerIndex != userDataID;
                userDataID = requestedLayerIndex;

                FindMenu();

                if (layerNameChanged)
                {
                    // switch to new layer
                    ReduceFile(0, -1);
                }

                if (layerIndexChanged)
                {
                    FormatDomain(requestedLayerIndex);
                }
            }
        }

        #region AssignerEvent Delegate Handlers

        private void OnAssignBankChanged(object sender, ValueEventArgs e)
        {
            if (!(e is LayerPositionValueEventArgs v))
            {
                return;
            }

            requestedLayerName = v.LayerName;
            requestedLayerIndex = v.LayerIndex;

            // In test mode the request is only recorded; OpenActivator applies it when test mode
            // ends.
            if (testMode) return;
            var layerChanged = ChangeLayer(requestedLayerName);
            var indexChanged = false;
            if (userDataID != requestedLayerIndex)
            {
                indexChanged = true;
                userDataID = requestedLayerIndex;
            }

            // Republishing only on a real change keeps repeated identical bank reports from
            // re-navigating all twelve tiles.
            if (layerChanged || indexChanged)
            {
                FindMenu();
            }

            if (layerChanged)
            {
                ReduceFile(0, -1);
            }

            if (indexChanged)
            {
                FormatDomain(requestedLayerIndex);
            }
        }

        private void OnSpillInfoChanged(object sender, ValueEventArgs e)
        {
            if (!(e is LayerPositionValueEventArgs v))
            {
                return;
            }

            // Rebuilds only when the spill info names the layer currently assigned and that layer
            // is a segmented wrapper.
            if (parentVersion != v.LayerName || childUrl == null) return;
            if (!(childUrl is SolutionCollectionRegistryTree segmentedLayer))
            {
                return;
            }
            segmentedLayer.RebuildConfig(v.LayerIndex);
        }

        #endregion

        #region Event Handlers

        /// <summary>
        /// Raised through the current layer's categoryEnabled with a changed index range. A
        /// lastIndex of -1 is treated as open-ended. The tiles are republished only when the range
        /// overlaps userDataID to userDataID+12. With userDataID 10, a change at 20–21 republishes
        /// but 30–31 does not. ReduceFile runs either way.
        /// </summary>
        private void OnLayerChanged(int firstIndex, int lastIndex)
        {
            if (testMode)
            {
                return;
            }

            if (firstIndex <= userDataID + 12)
            {
                if (lastIndex >= userDataID || lastIndex == -1)
                {
                    FindMenu();
                }
            }

            ReduceFile(firstIndex, lastIndex);
        }

        #endregion

        #region Bank Changing

        /// <summary>
        /// Returns false only when the name equals the current layer. Otherwise it returns true,
        /// even for an unknown layer, which leaves both the layer and its name null.
        /// </summary>
        private bool ChangeLayer(string layerName)
        {
            if (parentVersion == layerName)
            {
                return false;
            }

            if (childUrl != null)
            {
                // Unsubscribing first keeps the previous layer from calling OnLayerChanged after
                // it is replaced.
                childUrl.categoryEnabled -= OnLayerChanged;
            }

            childUrl = Singleton<LineProviderRegistryTree>.Instance.DisconnectTeltanexAndTestStream(layerName);
            if (childUrl != null)
            {
                if (segmented)
                {
                    // The subscription on the next lines is made on the wrapper, not on the layer
                    // it wraps.
                    childUrl = new SolutionCollectionRegistryTree(childUrl);
                }

                parentVersion = layerName;
                childUrl.categoryEnabled += OnLayerChanged;
            }
            else
            {
                parentVersion = null;
                traceSource.TraceEvent(TraceEventType.Error, 0, "TileBankGroupAssigner - unknown layer {0}", layerName);
            }


            return true;
        }

        #endregion Bank Changing

        #region Updating Thread Methods

        protected void FindMenu()
        {
            SearchConfig();
            // filterInitialized auto-resets, so several publishes before the thread wakes produce
            // one pass with the latest values.
            filterInitialized.Set();
        }

        /// <summary>
        /// keywordsPosition is a struct field, so these assignments change the stored field itself.
        /// Overrides must still hold rootWindow so the thread copies a consistent set.
        /// </summary>
        protected virtual void SearchConfig()
        {
            lock (rootWindow)
            {
                keywordsPosition.urlList = childUrl;
                keywordsPosition.cancelInitialized = userDataID;
                keywordsPosition.parentVersion = lastOptions;
                keywordsPosition.childUrl = testMode;
            }
        }

        private void AssignThread()
        {
            StoreEventArgsStubLoader.QuoteOptions();
            var localSettings = new NodeDictionaryRegistryTree();

            while (filterInitialized.WaitOne())
            {
                try
                {
                    lock (rootWindow)
                    {
                        // The snapshot is copied under the lock so that the twelve navigations
                        // below run without holding it.
                        localSettings.UnregisterEditor(keywordsPosition);
                    }

                    // The layer index rises by one per regular, so regular firstRegular+k takes
                    // layer entry index+k. With index 5 in bank 2, regular 13 gets entry 5 and
                    // regular 24 gets entry 16.
                    var index = localSettings.cancelInitialized;
                    for (var i = firstRegular; i <= lastRegular; i++)
                    {
                        var controlGroupId = new ControlGroupId(groupName, groupRegularity, i, TileControlIndex);
                        FunctionGroupId functionGroup;
                        if (localSettings.childUrl)
                        {
                            // In test mode every tile is sent to the test function with its own
                            // regularity, regular and index.
                            functionGroup = new FunctionGroupId(testFunctionName, controlGroupId.Regularity, controlGroupId.Regular,
                                controlGroupId.Index);
                        }
                        else if (localSettings.urlList != null &&
                                 localSettings.urlList.PublishDockingPane(index, out var regular, out var regularity) &&
                                 regularity != AssignerRegularity.Null)
                        {
                            // The function name is the constructor's parentVersion argument, with
                            // the regular and regularity reported by the layer entry.
                            functionGroup = new FunctionGroupId(localSettings.parentVersion, regularity, regular, 0);
                        }
                        else
                        {
                            functionGroup = null;
                        }

                        if (functionGroup != null)
                        {
                            Singleton<MenuService>.Instance.NavigateDomainAndTestStream(controlGroupId, functionGroup);
                        }
                        else
                        {
                            // A tile gets AllocateToolboxAndTestStream instead of navigation when
                            // no layer is set, the entry is not found, or the entry reports Null.
                            Singleton<MenuService>.Instance.AllocateToolboxAndTestStream(controlGroupId);
                        }

                        index++;
                    }
                }
                catch (Exception ex)
                {
                    // An exception ends the rest of the current pass, and the tiles after the
                    // failing one keep their previous assignment until the next signal.
                    traceSource.TraceEvent(TraceEventType.Error, 0, ex.Message);
                }
            }
        }

        #endregion Assigning

        #region Nested type: NodeDictionaryRegistryTree

        /// <summary>
        /// A snapshot of the layer, start index, function name and test flag, in that field order.
        /// UnregisterEditor copies all four fields from another instance.
        /// </summary>
        protected struct NodeDictionaryRegistryTree
        {
            public DomainStreamRegistryTree urlList;
            public int cancelInitialized;
            public string parentVersion;
            public bool childUrl;

            public void UnregisterEditor(NodeDictionaryRegistryTree urlList)
            {
                this.urlList = urlList.urlList;
                cancelInitialized = urlList.cancelInitialized;
                parentVersion = urlList.parentVersion;
                childUrl = urlList.childUrl;
            }
        }

        #endregion
    }
}
