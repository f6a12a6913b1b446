namespace GraphicsAssigner
{
    using Options;
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.UIConfig;
    using Utils;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen;

    public class ConnectionEditor
    {
        #region - private varables -

        private static readonly SeverityTraceSource ms_trace = new SeverityTraceSource(@"LayerSelectionBlock", true);

        private static readonly InverseTileBitmapDisplayValueEventArgs s_notInhibitedEventArgs =
            new InverseTileBitmapDisplayValueEventArgs(true);

        private static readonly InverseTileBitmapDisplayValueEventArgs s_inhibitedEventArgs =
            new InverseTileBitmapDisplayValueEventArgs(false);

        /// <summary>
        /// Is the block inhibited
        /// </summary>
        private bool zzm_inhibited;

        /// <summary>
        /// The tile ID
        /// </summary>
        private readonly int zzm_tileId;

        /// <summary>
        /// The Session Manager
        /// </summary>
        private readonly DeviceServerLayout zzm_sessionManager;

        /// <summary>
        /// The tile header upscroll Assigner function
        /// </summary>
        private readonly TreeNodeSite zzm_tileHeader_StartFunction;

        /// <summary>
        /// The output layer selection block layer control Assigner function
        /// </summary>
        private readonly ReadonlyLedAssignerFunction zzm_layerColorFunction;

        /// <summary>
        /// The output layer selection block advance layer Assigner function
        /// </summary>
        private readonly EventTriggerSwitchAssignerFunction zzm_advanceLayerFunction;

        /// <summary>
        /// The output layer selection block select previous layer Assigner function
        /// </summary>
        private readonly EventTriggerSwitchAssignerFunction zzm_retardLayerFunction;

        /// <summary>
        /// The curent layer
        /// </summary>
        private LayerMetadata zzm_currentLayer;

        /// <summary>
        /// The current layer selection layer
        /// </summary>
        private LayerMetadata zzm_currentLayerSelectionLayer;

        /// <summary>
        /// The layer bank selection scope
        /// </summary>
        private readonly DockingPaneScope zzm_scope;

        /// <summary>
        /// The buttons on the layer control CCB
        /// </summary>
        private readonly AssemblyInfo[] zzm_potentialLayerButtons;

        /// <summary>
        /// The output operator select layer function
        /// </summary>
        private readonly TeltanexEditor zzm_layerSelectFunction;

        /// <summary>
        /// The current layer selection bank
        /// </summary>
        private BankMetadata zzm_currentLayerSelectionBank;

        /// <summary>
        /// The layer colour selector layout block
        /// </summary>
        private readonly ContextSettings zzm_layerColorSelectorLayoutBlock;

        /// <summary>
        /// The tile properties block
        /// </summary>
        private readonly ActivityFactory zzm_tilePropertiesBlock;

        #endregion

        #region - private variables -

        /// <summary>
        /// The names block
        /// </summary>
        public readonly OutlineProvider namesInstance;

        /// <summary>
        /// The layer bank selection Assigner control
        /// </summary>
        private readonly AutoEventAssignerControl zzm_layerBankSelectionCtrl;

        /// <summary>
        /// The current layer bank Assigner value
        /// </summary>
        private LayerBankEventArgs zzm_currentLayerBankArgs;

        #endregion - private variables -

        /// <summary>
        /// Initializes a new instance of the <see cref="ConnectionEditor"/> class.
        /// </summary>
        /// <param name="sessionManager">The session manager.</param>
        /// <param name="tileId">The tile identifier.</param>
        public ConnectionEditor(DeviceServerLayout sessionManager, int tileId)
        {
            this.zzm_sessionManager = sessionManager;
            this.zzm_tileId = tileId;

            int? bayRegular = ConsoleHardwareConfiguration.ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
            // Without a bay regular every function stays null, so the other members must not be
            // called on this instance.
            if (!bayRegular.HasValue)
            {
                ms_trace.TraceEvent(TraceEventType.Information, 0, @"LayerSelectionBlock: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", tileId);
                return;
            }

            // Create next layer function
            this.zzm_advanceLayerFunction = new EventTriggerSwitchAssignerFunction(
                @"NextLayer",
                AssignerRegularity.Rail,
                bayRegular.Value,
                0,
                new string[] { "Next" },
                new Action(this.SelectNextLayer),
                LedStatus.On,
                LedStatus.Off,
                null);

            // Create previous layer function
            this.zzm_retardLayerFunction = new EventTriggerSwitchAssignerFunction(
                @"PrevLayer",
                AssignerRegularity.Rail,
                bayRegular.Value,
                0,
                new string[] { "Prev" },
                new Action(this.SelectPreviousLayer),
                LedStatus.On,
                LedStatus.Off,
                null);

            // Create layer and bank selection block
            SwapMetaData swapMetaData = sessionManager.ClearCommand(tileId);
            // The names block is created before the scope and the buttons, and swapMetaData is
            // passed by reference.
            this.namesInstance = new OutlineProvider(
                this,
                bayRegular.Value,
                ref swapMetaData);

            // Create scope
            this.zzm_scope = new DockingPaneScope(
                @"BankToScreen",
                bayRegular.Value,
                AssignerRegularity.Rail,
                0,
                false,
                false,
                LedColourType.WHITE);
            this.zzm_scope.AddLegend("Screen");
            // Pressing the scope sends the current layer and bank to the screen.
            this.zzm_scope.rootVersion += new DirectoryInvokerServerLayout(this.OnMainPageSelected);

            // Create object select block
            this.zzm_layerColorSelectorLayoutBlock = new ContextSettings(bayRegular.Value, this.zzm_sessionManager);

            this.zzm_tilePropertiesBlock = new ActivityFactory(
                bayRegular.Value,
                tileId,
                this.zzm_scope);

            // Create layer tile header function
            this.zzm_tileHeader_StartFunction = new TreeNodeSite(bayRegular.Value);

            // Create layer colour layer control Assigner function
            this.zzm_layerColorFunction = new ReadonlyLedAssignerFunction(
                 @"LayerColor",
                AssignerRegularity.Rail,
                bayRegular.Value,
                 0,
                 LedStatus.Off,
                 null);

            // Create layer selection layer control
            this.zzm_potentialLayerButtons =
                AssignerRegularityHelper.AllRegulars(AssignerRegularity.Swabbie34)
                    .Select(b => new AssemblyInfo(this, bayRegular.Value, b)).ToArray();

            // Create bank select view read write.
            this.zzm_layerSelectFunction = new TeltanexEditor(bayRegular.Value);

            // Create layer bank selection Assigner control, addend script to trigger update
            this.zzm_layerBankSelectionCtrl = new AutoEventAssignerControl(@"LayerSelectionCtrl", AssignerRegularity.Rail, bayRegular.Value, 0);
            // Values shown on the selection control are fed back through ProcessCue.
            this.zzm_layerBankSelectionCtrl.DisplayChanged += new EventHandler<ValueEventArgs>(this.OnLayerBankSelectionBlockDisplayChanged);

            var layerBankSelectionBlockRegister = new FormContext(bayRegular.Value);

            // Initialise block
            this.ClearFile();
        }

        /// <summary>
        /// Gets the tile identifier.
        /// </summary>
        /// <value>
        /// The tile identifier.
        /// </value>
        public int QuoteAddin
        {
            get
            {
                return this.zzm_tileId;
            }
        }

        /// <summary>
        /// Checks the given bank against the current layer in the names block.
        /// </summary>
        /// <param name="bank">The bank.</param>
        /// <returns></returns>
        public bool ProcessTextFile(int bank)
        {
            // This needs a current layer to be set.
            return this.namesInstance.InsertSymbol(this.zzm_currentLayer.LayerId, bank);
        }

        /// <summary>
        /// Stores the selected layer bank and copies the current layer to the given bank.
        /// </summary>
        /// <param name="bank">The bank.</param>
        public void DeployAspect(int bank)
        {
            // The existing selection is stored before copying, and this needs a selection layer
            // and bank to be set. The bank argument is only used for the copy.
            this.FormatDialog(this.zzm_currentLayerSelectionLayer.LayerId, this.zzm_currentLayerSelectionBank.BankRegular);
            this.namesInstance.CopyEmulator(this.zzm_currentLayer.LayerId, bank);
            this.zzm_sessionManager.DisableMemory();
        }

        /// <summary>
        /// Updates the names block and the session.
        /// </summary>
        public void DisposeWindow()
        {
            this.namesInstance.GenerateDockingPane();
            this.zzm_sessionManager.DisableMemory();
        }

        /// <summary>
        /// Attaches the names block node.
        /// </summary>
        public void RemoveResource()
        {
            this.namesInstance.AttachNode();
        }

        /// <summary>
        /// Stores the bank of a layer from an external call.
        /// </summary>
        /// <param name="layerId">The layer identifier.</param>
        /// <param name="bank">The bank.</param>
        public void FormatDialog(string layerId, int bank)
        {
            // Nothing is stored before a selection layer exists, or when the selection layer is
            // temporary.
            if (this.zzm_currentLayerSelectionLayer == null) { return; }

            if (this.zzm_currentLayerSelectionLayer.LayerType != LayerType.Temporary)
            {
                 this.namesInstance.CheckMenuItem(layerId, bank);

                this.zzm_sessionManager.DisableMemory();
                ms_trace.TraceEvent(TraceEventType.Information, 0, @"Storing Layer:{0}, bank;{1}", layerId, bank);
            }
        }

        /// <summary>
        /// Called when [tile sends properties TileScope].
        /// </summary>
        /// <param name="eventargs">The eventargs.</param>
        /// <param name="create">if set to <c>true</c> [create].</param>
        /// <returns></returns>
        private bool OnMainPageSelected(DockingPaneScope eventargs, bool create)
        {
            if (this.zzm_currentLayerSelectionLayer != null)
            {
                int calledBankIndex;

                if (this.zzm_currentLayerSelectionBank == null || this.zzm_currentLayerSelectionBank.BankRegular < 1)
                {
                    ms_trace.TraceEvent(TraceEventType.Information, 0, @"BankToScreen: m_calledBank is null or < 1");
                    calledBankIndex = 0;
                }
                else
                {
                    // The bank regular is mapped to its index in the Swabbie34 range and scaled by
                    // 12, the same position formula UnregisterImages uses; for example an index of
                    // 2 gives a bank index of 24. A missing bank or a regular below 1 falls back
                    // to position 0.
                    calledBankIndex = AssignerRegularityHelper.ToIndex(AssignerRegularity.Swabbie34, this.zzm_currentLayerSelectionBank.BankRegular) * 12;
                }

                ms_trace.TraceEvent(TraceEventType.Information, 0, @"BankToScreen: calling layer:{0} bank index: {1}", this.zzm_currentLayerSelectionLayer.LayerId, calledBankIndex);
                this.zzm_sessionManager.AllocateTreeNode(new LayerPositionValueEventArgs(this.zzm_currentLayerSelectionLayer.LayerId, calledBankIndex));
            }
            else
            {
                ms_trace.TraceEvent(TraceEventType.Information, 0, @"BankToScreen: m_calledLayer is null");
            }

            this.zzm_sessionManager.UncheckDirectory(this.zzm_tileId);

            return true;
        }

        /// <summary>
        /// Stops sending the selection to the device.
        /// </summary>
        internal void GenerateOutline()
        {
            this.zzm_scope.AddDevice = false;
        }

        /// <summary>
        /// Nexts the layer using the layer tile layer control Assigner function.
        /// </summary>
        private void SelectNextLayer()
        {
            this.ChangeLayersByOffset(1);
        }

        /// <summary>
        /// Selects the previous layer using the layer tile layer control Assigner function.
        /// </summary>
        private void SelectPreviousLayer()
        {
            this.ChangeLayersByOffset(-1);
        }

        /// <summary>
        /// Indexes the of layer header list index.
        /// </summary>
        /// <param name="layers">The layers.</param>
        /// <returns></returns>
        private int IndexOfLayer(List<LayerMetadata> layers)
        {
            // Returns -1 if not present.
            for (int i = 0; i < layers.Count; ++i)
            {
                // Matching is by reference, not by LayerId, so a freshly fetched list holding
                // equal but different objects gives -1.
                if (ReferenceEquals(this.zzm_currentLayer, layers[i]))
                {
                    return i;
                }
            }

            return -1;
        }

        /// <summary>
        /// Forces the layer.
        /// </summary>
        /// <param name="layerId">Id of the layer.</param>
        internal void TestClient(string layerId)
        {
            List<LayerMetadata> layers = this.zzm_sessionManager.QuoteRegistry(this.zzm_tileId);
            if (layers.Count == 0)
            {
                // Nothing to do with no layers
                return;
            }

            // Only layers not marked GenerateDockingPane can be forced; a matching id on a flagged
            // layer is logged as not found.
            List<LayerMetadata> nonTempLayers = layers.Where(l => !l.GenerateDockingPane).ToList();
            for (int i = 0; i < nonTempLayers.Count; ++i)
            {
                LayerMetadata l = nonTempLayers[i];

                if (l.LayerId == layerId)
                {
                    this.zzm_currentLayer = l;

                    LayerCueEventArgs layerIdsList = this.CreateLayerStack(nonTempLayers, i);
                    this.LoadLayerInfo(layerIdsList);

                    this.RefreshLayerInfo();
                    return;
                }
            }

            ms_trace.TraceEvent(TraceEventType.Information, 0, @"Unable to change to requested layer: {0}", layerId);
        }

        /// <summary>
        /// Changes the layers by offset.
        /// </summary>
        /// <param name="offset">The offset.</param>
        private void ChangeLayersByOffset(int offset)
        {
            List<LayerMetadata> layers = this.zzm_sessionManager.QuoteRegistry(this.zzm_tileId);
            if (layers.Count == 0)
            {
                // Nothing to do with no layers
                return;
            }

            List<LayerMetadata> nonTempLayers = layers.Where(l => !l.GenerateDockingPane).ToList();
            // When every layer is marked GenerateDockingPane the first layer is shown, and the
            // offset is ignored.
            if (nonTempLayers.Count == 0)
            {
                zzm_currentLayer = layers[0];
                LayerCueEventArgs layerCueEventArgs = this.CreateLayerStack(layers, 0);

                this.LoadLayerInfo(layerCueEventArgs);
            }
            else
            {
                int index = this.IndexOfLayer(nonTempLayers);

                // The new index is bounded between 0 and the last index, so stepping does not
                // wrap. When the current layer is not in the list, IndexOfLayer gives -1, so Next
                // lands on index 0.
                int i = Utils.ControlStreamServerLayout.EnablePane(
                    index + offset,
                    0,
                    nonTempLayers.Count - 1);

                this.zzm_currentLayer = nonTempLayers[i];

                LayerCueEventArgs layerIdsList = this.CreateLayerStack(nonTempLayers, i);

                ms_trace.TraceEvent(TraceEventType.Information, 0,
                    "ChangeLayerByOffset: changing to layer index {0}, name {1}",
                    i,
                    this.zzm_currentLayer.LayerName);

                this.LoadLayerInfo(layerIdsList);
            }

            this.RefreshLayerInfo();
        }

        /// <summary>
        /// Selects the current layer and bank of the tile.
        /// </summary>
        internal void ClearFile()
        {
            List<LayerMetadata> layers = this.zzm_sessionManager.QuoteRegistry(this.zzm_tileId);
            if (layers.Count == 0)
            {
                // Nothing to do with no layers
                return;
            }

            // prevBank is used to decide later whether the tile needs a refresh
            BankMetadata prevBank = this.zzm_currentLayerSelectionBank;

            List<LayerMetadata> nonTempLayers = layers.Where(l => !l.GenerateDockingPane).ToList();
            if (nonTempLayers.Count == 0)
            {
                zzm_currentLayer = layers[0];
                LayerCueEventArgs layerCueEventArgs = this.CreateLayerStack(layers, 0);

                this.LoadLayerInfo(layerCueEventArgs);
            }
            else
            {
                int index = this.IndexOfLayer(nonTempLayers);
                // When the current layer is missing from the non-temporary list, or is itself
                // marked GenerateDockingPane, prefer the first layer flagged DisableWindow.
                if (index == -1 || zzm_currentLayer.GenerateDockingPane)
                {
                    for (int i = 0; i < nonTempLayers.Count; i++)
                    {
                        if (nonTempLayers[i].DisableWindow)
                        {
                            index = i;
                            zzm_currentLayer = nonTempLayers[i];
                            break;
                        }
                    }
                }
                // Falls back to the first layer not marked GenerateDockingPane. Since
                // nonTempLayers was already filtered on that flag, this picks index 0 whenever the
                // list is non-empty.
                if (index == -1)
                {
                    for (int i = 0; i < nonTempLayers.Count; i++)
                    {
                        if (!nonTempLayers[i].GenerateDockingPane)
                        {
                            index = i;
                            zzm_currentLayer = nonTempLayers[i];
                            break;
                        }
                    }
                }
                LayerCueEventArgs layerCueEventArgs = this.CreateLayerStack(nonTempLayers, index);

                this.LoadLayerInfo(layerCueEventArgs);
            }

            bool found = false;
            // Loop over all layers
            foreach (LayerMetadata l in layers)
            {
                List<BankMetadata> layerBankList = l.Banks;

                foreach (BankMetadata layerBank in layerBankList.Where(l2 => l2.BankOnTile))
                {
                    found = true;

                    // A temporary layer's bank may only displace the previous selection when the
                    // previous selection layer is also temporary; a non-temporary layer always
                    // may. This reads zzm_currentLayerSelectionLayer, so it must be set whenever
                    // zzm_currentLayerSelectionBank is non-null.
                    bool force = l.LayerType != LayerType.Temporary || (this.zzm_currentLayerSelectionLayer != null && this.zzm_currentLayerSelectionLayer.LayerType == LayerType.Temporary);

                    // Unmark previously selected bank as selected unless it's the same bank or current layer is a temporary and previous layer is not.
                    if ((this.zzm_currentLayerSelectionBank != null) && (layerBank != this.zzm_currentLayerSelectionBank) )
                    {
                        if (force){
                            this.zzm_currentLayerSelectionBank.BankOnTile = false;
                        }
                    }

                    this.zzm_currentLayerSelectionLayer = l;
                    this.zzm_currentLayerSelectionBank = layerBank;

                    // Only the first bank flagged BankOnTile within each layer is taken, but the
                    // outer loop keeps going, so the last layer holding a flagged bank ends up as
                    // the selection.
                    break; // Break after the first selected bank has been found
                }
            }

            // If no bank selected by default select first bank of selected layer
            if (!found)
            {
                this.zzm_currentLayerSelectionLayer = this.zzm_currentLayer;
                // Reached when no layer has a flagged bank; this needs zzm_currentLayer set above
                // and its Banks list non-empty, otherwise indexing 0 throws.
                this.zzm_currentLayerSelectionBank = this.zzm_currentLayer.Banks[0];
                //Set default bank to first
                this.zzm_currentLayerSelectionBank.BankOnTile = true;
            }

            // Clear out of date selections.
            // Empty all layer selected banks except the current one, then paint the CCBs.
            foreach (BankMetadata b in layers.SelectMany(layer => layer.Banks.Where(b2 => b2.BankOnTile)).ToList().Where(
                bank => bank != this.zzm_currentLayerSelectionBank))
            {
                // Just reset the bank state, we will paint it later.
                b.BankOnTile = false;
            }

            this.namesInstance.DisableWindow(true);  // Hide the main banks

            this.RefreshLayerInfo(); // Display the selected Layer on top red line

            // Paint button colours and layer and bank selection images.
            this.UnregisterImages();

            // Refresh the tile if necessary
            if (this.zzm_currentLayerSelectionBank != prevBank)
            {
                this.zzm_sessionManager.DisableMemory();
            }
        }

        /// <summary>
        /// Loads the layer information.
        /// </summary>
        /// <param name="layerCueEventArgs">Ids of the layers.</param>
        private void LoadLayerInfo(LayerCueEventArgs layerCueEventArgs)
        {
            if ((this.zzm_currentLayer == null) || (layerCueEventArgs == null))
            {
                return;
            }

            // Next and Previous are only enabled when the cue holds at least two layer names, so a
            // single layer cannot be stepped.
            if (layerCueEventArgs.LayerNames.Count < 2)
            {
                this.zzm_advanceLayerFunction.SetValidity(false);
                this.zzm_retardLayerFunction.SetValidity(false);
            }
            else
            {
                this.zzm_advanceLayerFunction.SetValidity(true);
                this.zzm_retardLayerFunction.SetValidity(true);
            }

            this.zzm_layerColorFunction.SendToDisplays(new LedValueEventArgs(LedStatus.On, this.zzm_currentLayer.LayerColour, LedColourType.WHITE));
            this.zzm_tileHeader_StartFunction.SendToDisplays(layerCueEventArgs);
        }

        /// <summary>
        /// Refreshes the layer information.
        /// </summary>
        private void RefreshLayerInfo()
        {
            if (this.zzm_currentLayer == null)
            {
                return;
            }

            foreach (BankMetadata bank in this.zzm_currentLayer.Banks)
            {
                // Each bank's regular must fall within the Swabbie34 range, because its index
                // selects one of the buttons created for that range.
                AssemblyInfo layerButton = this.zzm_potentialLayerButtons[
                    AssignerRegularityHelper.ToIndex(AssignerRegularity.Swabbie34, bank.BankRegular)];

                bool isTempLayer = this.zzm_currentLayer.LayerType == LayerType.Temporary;

                // If the bank is the selected bank
                if (bank == this.zzm_currentLayerSelectionBank)
                {
                    // And is not inhibited
                    if ((bank.DisconnectAspect == false) || isTempLayer)
                    {
                        // Show it with the selected layer name.
                        layerButton.SortReference(bank.BankColour, bank.BankName, isTempLayer);
                        layerButton.CleanAddin(true);
                    }
                    else
                    {

                        // Clear the button, 
                        layerButton.ExitActivator(false);

                        layerButton.CleanAddin(false);
                    }
                }
                else
                {
                    // This is not the selected bank
                    // If it is inhibited clear the screen
                    if (bank.DisconnectAspect)
                    {
                        layerButton.ExitActivator(isTempLayer);
                    }
                    else
                    {
                        // Show it with the selected layer name.
                        layerButton.SortReference(bank.BankColour, bank.BankName, isTempLayer);
                    }
                    layerButton.CleanAddin(false);
                }
            }
        }

        /// <summary>
        /// Registers the images.
        /// </summary>
        private void UnregisterImages()
        {
            if (this.zzm_currentLayerSelectionLayer == null || this.zzm_currentLayerSelectionBank == null)
            {
                return;
            }

            // The position is the Swabbie34 index times 12, matching OnMainPageSelected.
            LayerPositionValueEventArgs args = new LayerPositionValueEventArgs(
                this.zzm_currentLayerSelectionLayer.LayerId,
                AssignerRegularityHelper.ToIndex(AssignerRegularity.Swabbie34, this.zzm_currentLayerSelectionBank.BankRegular) * 12);

            this.zzm_layerSelectFunction.SendToDisplays(args);

            // The selection is only sent to the session while AddDevice is set; GenerateOutline
            // clears it.
            if (this.zzm_scope.AddDevice)
            {
                this.zzm_sessionManager.AllocateTreeNode(args);
            }
        }

        /// <summary>
        /// Sends the given bank of the current layer to the layer bank selection control.
        /// </summary>
        /// <param name="bank">The bank.</param>
        internal void CloseWindow(int bank)
        {
            this.CloseWindow(this.zzm_currentLayer.LayerId, bank);
        }

        /// <summary>
        /// Sends the given layer and bank to the layer bank selection control.
        /// </summary>
        /// <param name="currentLayerId">The current layer identifier.</param>
        /// <param name="currentBankId">The current bank identifier.</param>
        internal void CloseWindow(string currentLayerId, int currentBankId)
        {
            LayerBankEventArgs data = new LayerBankEventArgs(currentLayerId, currentBankId);
            this.zzm_layerBankSelectionCtrl.Send(data);
        }

        /// <summary>
        /// Called when [layer bank selection block display CCB changed].
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="eventArgValue">Value of the event argument.</param>
        private void OnLayerBankSelectionBlockDisplayChanged(object sender, ValueEventArgs eventArgValue)
        {
            LayerBankEventArgs layerBankEventArgs = eventArgValue as LayerBankEventArgs;
            if (layerBankEventArgs != null)
            {
                this.ProcessCue(layerBankEventArgs);
            }

            // Stored even when the cast fails, so a value of another type clears the args FreeLine
            // would replay.
            this.zzm_currentLayerBankArgs = layerBankEventArgs;
        }

        /// <summary>
        /// Called when [layer bank selected].
        /// </summary>
        public void FreeLine()
        {
            LayerBankEventArgs layerBankEventArgs = this.zzm_currentLayerBankArgs;
            if (layerBankEventArgs != null)
            {
                this.ProcessCue(layerBankEventArgs);
            }
        }

        /// <summary>
        /// Processes the cue.
        /// </summary>
        /// <param name="layerNameBankId">The layer Name and Bank details as a string.</param>
        private void ProcessCue(LayerBankEventArgs layerNameBankId)
        {
            ms_trace.TraceEvent(TraceEventType.Verbose, 0, "m_layerBankSelectionCtrl_DisplayChanged {0} {1}", layerNameBankId.LayerId, layerNameBankId.BankIndex);

            // A bank the names block rejects forces CleanAddin off, so the bank is then stored
            // through FormatDialog.
            if (!this.namesInstance.InsertSymbol(layerNameBankId.LayerId, layerNameBankId.BankIndex))
            {
                this.namesInstance.CleanAddin = false;
            }

            if (!this.namesInstance.CleanAddin)
            {
                this.FormatDialog(layerNameBankId.LayerId, layerNameBankId.BankIndex);
            }
            // The layer is changed before the bank is called, because InsertEditor looks up the
            // bank in the current layer.
            this.TestClient(layerNameBankId.LayerId);
            this.InsertEditor(layerNameBankId.BankIndex);

        }

        /// <summary>
        /// Selects the given bank of the current layer.
        /// </summary>
        /// <param name="syncBank"></param>
        internal void InsertEditor(int syncBank)
        {
            if (this.zzm_currentLayer == null) { return; }

            ms_trace.TraceEvent(TraceEventType.Information, 0, "CallBank {0}", syncBank);

            // Inhibited banks are skipped, so calling one leaves the selection unchanged and sends
            // nothing.
            List<BankMetadata> layerBank = this.zzm_currentLayer.Banks.Where(b => b.BankRegular == syncBank && !b.DisconnectAspect).ToList();
            if (layerBank.Count != 0) // banks found
            {
                // Set scope to selected bank
                layerBank[0].BankOnTile = true;
                // The new bank is flagged before the old one is cleared, and reselecting the same
                // bank leaves it set. Both layer and bank are then moved to the current
                // layer.
                if (this.zzm_currentLayerSelectionBank != null && this.zzm_currentLayerSelectionBank != layerBank[0])
                {
                    this.zzm_currentLayerSelectionBank.BankOnTile = false;
                }
                this.zzm_currentLayerSelectionBank = layerBank[0];
                this.zzm_currentLayerSelectionLayer = this.zzm_currentLayer;
                this.RefreshLayerInfo();
                this.UnregisterImages();
                this.zzm_sessionManager.DisableMemory();
            }
        }


        /// <summary>
        /// Gets the Concierge item for this CCB, which consist of the layers and the currently displayed bank.
        /// </summary>
        /// <param name="layers">The layers.</param>
        /// <param name="cuedLayerIndex">Index of the cued layer.</param>
        /// <returns></returns>
        private LayerCueEventArgs CreateLayerStack(List<LayerMetadata> layers, int cuedLayerIndex)
        {
            if (layers == null)
            {
                ms_trace.TraceEvent(TraceEventType.Error, 0, "null layer list");
                return new LayerCueEventArgs(new List<string>(), 0);
            }
            if (cuedLayerIndex < 0 || cuedLayerIndex >= layers.Count)
            {
                ms_trace.TraceEvent(TraceEventType.Error, 0, "CreateCueArgs() invalid cuedLayerIndex {0}, size of layers list {1}", cuedLayerIndex,
                               layers.Count);
                return new LayerCueEventArgs(new List<string>(), 0);
            }

            // This check cannot be reached with an empty list, since the range check above already
            // rejects every index when Count is 0.
            if (layers.Count == 0)
            {
                return new LayerCueEventArgs(new List<string>(), 0);
            }

            // If every layer is flagged, only a temporary first layer is named; otherwise an empty
            // cue is sent.
            if (layers.All(layer => layer.GenerateDockingPane))
            {
                if (layers[0].LayerType == LayerType.Temporary)
                {
                    return new LayerCueEventArgs(new List<string> { layers[0].LayerName }, 0);
                }

                return new LayerCueEventArgs(new List<string>(), 0);
            }

            List<string> names = new List<string>();
            int index;
            // With three or more layers a window of three names is built, clamped at either end
            // rather than wrapped. For example with 5 layers and cued index 4 the names are layers
            // 2, 3 and 4, and the cued position is 2.
            if (layers.Count >= 3)
            {
                if (cuedLayerIndex == 0)
                {
                    // Use sequential layers if we can without wrapping around.
                    names.Add(layers[0].LayerName);
                    names.Add(layers[1].LayerName);
                    names.Add(layers[2].LayerName);
                    index = 0;
                }
                else if (cuedLayerIndex == layers.Count - 1)
                {
                    // Use sequential layers if we can without wrapping around.
                    names.Add(layers[layers.Count - 3].LayerName);
                    names.Add(layers[layers.Count - 2].LayerName);
                    names.Add(layers[layers.Count - 1].LayerName);
                    index = 2;
                }
                else
                {
                    // Use the cued layer in the middle, with its neighbours either side.
                    names.Add(layers[cuedLayerIndex - 1].LayerName);
                    names.Add(layers[cuedLayerIndex].LayerName);
                    names.Add(layers[cuedLayerIndex + 1].LayerName);
                    index = 1;
                }
            }
            else if (layers.Count == 2)
            {
                // Just return both our layers
                names.Add(layers[0].LayerName);
                names.Add(layers[1].LayerName);
                index = (cuedLayerIndex == 0) ? 0 : 1;
            }
            else
            {
                // Just return one our layer
                names.Add(layers[0].LayerName);
                index = 0;
            }

            return new LayerCueEventArgs(names, index);
        }

        /// <summary>
        /// Initialis resources on the tile.
        /// </summary>
        public void NavigateStream()
        {
            this.zzm_scope.RemoveOutline(true);
        }

        /// <summary>
        /// Sets the inhibited.
        /// </summary>
        /// <param name="inhibit">if set to <c>true</c> [to inhibit].</param>
        public void UnregisterAspect(bool inhibit)
        {
            // Repeated calls with the same value send nothing.
            if (this.zzm_inhibited == inhibit)
            {
                return;
            }

            this.zzm_inhibited = inhibit;
            // Inhibited sends the args built with true, and not inhibited sends those built with
            // false.
            this.zzm_tileHeader_StartFunction.SendToDisplays(
                this.zzm_inhibited ? s_notInhibitedEventArgs : s_inhibitedEventArgs); // send inhibit message to layer upscroll AF
        }

        /// <summary>
        /// Disables the window.
        /// </summary>
        /// <param name="disabled">if set to <c>true</c> [disabled].</param>
        public void NavigateMethod(bool disabled)
        {
            foreach (AssemblyInfo tile in this.zzm_potentialLayerButtons)
            {
                tile.DisableWindow(disabled);
            }
        }
    }
}
