/*
 * Manages layer and bank selection for one console tile, whose ID is passed to the constructor.
 * The constructor resolves the tile's bay regular and builds its assigner functions, then calls
 * TestMethod to choose the starting layer and bank. Next/Prev commands, layer-bank events from the
 * selection control and the BankToScreen command feed SetLayerByOffset, SearchConfig, ExtractQueue
 * and HandleBankToScreenCommand. These change two pairs of shared state: m_currentLayer is the
 * layer cued on the selection display, and m_calledLayer/m_calledBank is the layer and bank placed
 * on the tile. UpdateColourAssigner, UpdateLayerAssigners and UpdateLayerPosition then push that
 * state to the displays and the group wrapper.
 */
using System;
using System.Diagnostics;
using System.Linq;
using System.Collections.Generic;

using PRIRORA.AssignerLib;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ConsoleHardwareConfiguration;

namespace GraphicsAssigner
{
    public class BookmarkEventArgsRegistryTree
    {
        #region Constants
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("LayerSelectionBlock", true);
        /// <summary>
        /// Two cached argument objects, one per inversion state, so FindMenu never allocates when
        /// it toggles the screen.
        /// </summary>
        private static readonly InverseTileBitmapDisplayValueEventArgs InverseOnArgs = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs InverseOffArgs = new InverseTileBitmapDisplayValueEventArgs(false);
        #endregion

        #region Fields
        /// <summary>
        /// Last inversion state sent to the screen, so FindMenu can skip sends that would change
        /// nothing.
        /// </summary>
        private bool m_screenInverted;
        private readonly int m_identity;
        private readonly LineProviderRegistryTree m_assignerGroupWrapper;
        private readonly ComponentTableRegistryTree m_screenAssignerFunction;
        private readonly ReadonlyLedAssignerFunction m_bankColourSwitchAssignerFunction;
        private readonly EventTriggerSwitchAssignerFunction m_nextLayerSwitchAssignerFunction;
        private readonly EventTriggerSwitchAssignerFunction m_prevLayerSwitchAssignerFunction;
        /// <summary>
        /// Layer cued on the layer selection display; it can differ from m_calledLayer until a bank
        /// of it is called.
        /// </summary>
        private LayerMetadata m_currentLayer;
        /// <summary>
        /// Layer that owns m_calledBank, the bank currently placed on the tile. SplitStub does
        /// nothing while this is null.
        /// </summary>
        private LayerMetadata m_calledLayer;
        private readonly CommandStreamRegistryTree m_outputLayerAssignerFunction;
        /// <summary>
        /// One show/hide function per SmartTile regular. UpdateLayerAssigners finds the one for a
        /// bank by the bank's SmartTile index.
        /// </summary>
        private readonly ViewOptionsRegistryTree[] m_layerShowHideAssignerFunction;
        private readonly PackageAttributeRegistryTree m_configNumAssignerFunction;
        private BankMetadata m_calledBank;
        public readonly CommandProviderRegistryTree keywordsPosition;
        private readonly AutoEventAssignerControl m_layerSelectionControl;
        /// <summary>
        /// Last event received from the selection control. ExitIcon replays it, and a display
        /// change of any other type stores null here.
        /// </summary>
        private LayerBankEventArgs m_currentLayerBankEventArgs;
        #endregion

        #region Constructor
        /// <summary>
        /// Wires every assigner function for the tile and then runs TestMethod(true) to pick and
        /// show the starting layer and bank.
        /// </summary>
        public BookmarkEventArgsRegistryTree(LineProviderRegistryTree assignerGroupWrapper, int identity)
        {
            m_assignerGroupWrapper = assignerGroupWrapper;
            m_identity = identity;

            // Get tile side
            int? bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(identity);
            // Without a bay regular the constructor returns before building anything, so every
            // assigner field stays null for this instance.
            if (!bayRegular.HasValue)
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    @"LayerSelectionBlock: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", identity);
                return;
            }

            //Handle commands for setting layers
            m_nextLayerSwitchAssignerFunction = new EventTriggerSwitchAssignerFunction("NextLayer", AssignerRegularity.Server, bayRegular.Value, 0, new string[]
            {
                "Next"
            }, HandleNextLayerCommand, iconType: LedStatus.Green, iconFlashType: LedStatus.GreenFlashing);

            // Next and Prev differ only in name, legend and handler. Both start disabled or
            // enabled by UpdateColourAssigner according to how many layer names are shown.
            m_prevLayerSwitchAssignerFunction = new EventTriggerSwitchAssignerFunction("PrevLayer", AssignerRegularity.Server, bayRegular.Value, 0, new string[]
            {
                "Prev"
            }, HandlePrevLayerCommand, iconType: LedStatus.Green, iconFlashType: LedStatus.GreenFlashing);

            // The swap metadata comes from the wrapper for this tile and is passed by reference,
            // so the new CommandProviderRegistryTree can update the caller's copy.
            SwapMetaData swapMetaData = assignerGroupWrapper.EnableFormAndTestStream(identity);
            keywordsPosition = new CommandProviderRegistryTree(this, bayRegular.Value, ref swapMetaData);

            m_outputLayerAssignerFunction = new CommandStreamRegistryTree("BankToScreen", bayRegular.Value, AssignerRegularity.Server);
            m_outputLayerAssignerFunction.AddLegend("Screen");
            // Subscribing here routes each BankToScreen command to HandleBankToScreenCommand,
            // which reports it as handled.
            m_outputLayerAssignerFunction.previousSyncObject += HandleBankToScreenCommand;

            // These instances are not stored by this class. They are built with the bay regular,
            // and the second one also gets the BankToScreen function.
            new PaneInfoRegistryTree(bayRegular.Value, m_assignerGroupWrapper);

            new LineFactoryRegistryTree(bayRegular.Value, identity, m_outputLayerAssignerFunction);

            //Thresholds
            m_screenAssignerFunction = new ComponentTableRegistryTree(bayRegular.Value);
            m_bankColourSwitchAssignerFunction = new ReadonlyLedAssignerFunction("LayerColor", AssignerRegularity.Server, bayRegular.Value, 0, LedStatus.GreenFlashing);

            //Create one show/hide function per bank
            m_layerShowHideAssignerFunction = AssignerRegularityHelper.AllRegulars(AssignerRegularity.SmartTile).
                Select(item => new ViewOptionsRegistryTree(this, bayRegular.Value, item)).ToArray();
            m_configNumAssignerFunction = new PackageAttributeRegistryTree(bayRegular.Value);

            m_layerSelectionControl = new AutoEventAssignerControl("LayerSelectionCtrl", PRIRORA.NetworkTypes.AssignerRegularity.Server, bayRegular.Value, 0);
            // Display changes on the selection control arrive as layer-bank events and drive
            // ProcessLayerBankEvent.
            m_layerSelectionControl.DisplayChanged += M_layerBankSelectionCtrl_DisplayChanged;

            new FunctionQueueRegistryTree(bayRegular.Value);

            //Show the default layer and bank on boot
            TestMethod(true);
        }
        #endregion

        #region Public Methods
        /// <summary>
        /// Returns the tile ID given to the constructor.
        /// </summary>
        public int CopyBookmark
        {
            get { return m_identity; }
        }

        /// <summary>
        /// True when the command provider reports the given bank of the cued layer (m_currentLayer)
        /// as matching. Throws if no layer has been cued yet.
        /// </summary>
        public bool AttachConfig(int bankIndex)
        {
            return keywordsPosition.CheckMenuItem(m_currentLayer.LayerId, bankIndex);
        }

        public void ListMemory()
        {
            keywordsPosition.ResolveDockingPane();
        }

        /// <summary>
        /// Stores the given layer and bank through the command provider and asks the wrapper to
        /// regenerate. It is skipped when no layer is called or when the called layer is a BUTTON
        /// layer.
        /// </summary>
        public void SplitStub(string layerId, int bank)
        {
            if (m_calledLayer == null)
            {
                return;
            }

            if (m_calledLayer.LayerType != LayerType.BUTTON)
            {
                keywordsPosition.HideMethod(layerId, bank);
                m_assignerGroupWrapper.GenerateDomainAndTestStream();
                Trace.TraceEvent(TraceEventType.Information, 0, "Storing Layer:{0}, bank;{1}", layerId, bank);
            }
        }

        /// <summary>
        /// When the bank matches, the dialog is disconnected. Otherwise the currently called layer
        /// and bank are stored first, and the cued layer's bank is then disposed. Either way the
        /// wrapper regenerates afterwards.
        /// </summary>
        internal void DeleteToolbox(int bankIndex)
        {
            if (AttachConfig(bankIndex))
            {
                keywordsPosition.DisconnectDialog();
            }
            else
            {
                SplitStub(m_calledLayer.LayerId, m_calledBank.BankRegular);
                keywordsPosition.DisposeDirectory(m_currentLayer.LayerId, bankIndex);
            }

            m_assignerGroupWrapper.GenerateDomainAndTestStream();
        }

        public void ResolveDirectory()
        {
            m_outputLayerAssignerFunction.ListCommandAndTestStream(true);
        }

        /// <summary>
        /// Sends the inversion state only when it differs from the last one sent. Repeated calls
        /// with the same value produce no traffic.
        /// </summary>
        public void FindMenu(bool inverted)
        {
            if (m_screenInverted == inverted)
            {
                return;
            }

            m_screenInverted = inverted;
            m_screenAssignerFunction.SendToDisplays(m_screenInverted ? InverseOnArgs : InverseOffArgs);
        }

        /// <summary>
        /// Forwards the flag to every per-bank show/hide function.
        /// </summary>
        public void DetachDrive(bool value)
        {
            foreach (ViewOptionsRegistryTree item in m_layerShowHideAssignerFunction)
            {
                item.SortForm(value);
            }
        }
        #endregion

        #region Private Methods
        /// <summary>
        /// Sends the called layer and its bank offset to the wrapper, then splits the menu for this
        /// tile. It always returns true, so the command counts as handled even when no layer is
        /// called.
        /// </summary>
        private bool HandleBankToScreenCommand(CommandStreamRegistryTree functionBlock, bool forceHandle)
        {
            if (m_calledLayer != null)
            {
                int layerPosition;
                // A missing bank, or a bank regular below 1, falls back to offset 0 rather than
                // failing.
                if (m_calledBank == null || m_calledBank.BankRegular < 1)
                {
                    Trace.TraceEvent(TraceEventType.Information, 0,
                        "BankToScreen: m_calledBank is null or < 1");
                    layerPosition = 0;
                }
                else
                {
                    // The offset is twelve times the bank's SmartTile index. For example, a bank
                    // at index 2 gives offset 24.
                    layerPosition = AssignerRegularityHelper.ToIndex(AssignerRegularity.SmartTile, m_calledBank.BankRegular) * 12;
                }

                Trace.TraceEvent(TraceEventType.Information, 0,
                    "BankToScreen: calling layer:{0} bank index: {1}", m_calledLayer.LayerId, layerPosition);

                m_assignerGroupWrapper.OrderSolutionAndTestStream(new LayerPositionValueEventArgs(m_calledLayer.LayerId, layerPosition));
            }
            else
            {
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "BankToScreen: m_calledLayer is null");
            }

            m_assignerGroupWrapper.SplitMenuItemAndTestStream(m_identity);
            return true;
        }
        /// <summary>
        /// Clears the flag that UpdateLayerPosition checks. After this call, layer position changes
        /// are no longer forwarded to the wrapper.
        /// </summary>
        internal void PublishDockingPane()
        {
            m_outputLayerAssignerFunction.nodeHeaderAndchildUrl = false;
        }
        private void HandleNextLayerCommand()
        {
            SetLayerByOffset(1);
        }

        /// <summary>
        /// Moves the cued layer by offset among the non-empty layers of the tile's current config.
        /// If the current layer is not in that list, IndexOf gives -1, so Next (+1) starts from
        /// index 0. The shifted index is passed to ConnectWindow with 0 and Count-1 as bounds.
        /// </summary>
        private void SetLayerByOffset(int offset)
        {
            int configTable = Singleton<FileDictionaryRegistryTree>.Instance.DeleteBitmapAndTestStream(m_identity);
            var currentConfig = m_assignerGroupWrapper.FormatResourceAndTestStream(configTable);

            // With no layers in the config there is nothing to cue, so all state is left
            // unchanged.
            if (currentConfig.Count == 0)
            {
                return;
            }
            List<LayerMetadata> layers = currentConfig.Where(r => !r.IsEmpty).ToList();

            LayerCueEventArgs cueArgs;
            // When every layer is empty, the first layer is cued so that the display still gets a
            // consistent state.
            if (layers.Count == 0)
            {
                m_currentLayer = currentConfig[0];
                cueArgs = CreateCueArgs(currentConfig, 0);
            }
            else
            {
                //Getting index of current selected layer
                int layerInd = GetLayerIndex(layers);
                int newLayerInd = Utils.ToolbarSiteStubLoader.ConnectWindow(layerInd + offset, 0, layers.Count - 1);
                m_currentLayer = layers[newLayerInd];
                cueArgs = CreateCueArgs(layers, newLayerInd);
                Trace.TraceEvent(TraceEventType.Information, 0,
                    "ChangeLayerByOffset: changing to layer index {0}, name {1}", newLayerInd, m_currentLayer.LayerName);
            }

            // The colour and cue displays must be updated before the per-bank assigners, because
            // both read the new m_currentLayer.
            UpdateColourAssigner(cueArgs);
            UpdateLayerAssigners();
        }

        private void HandlePrevLayerCommand()
        {
            SetLayerByOffset(-1);
        }
        /// <summary>
        /// Relies on reference equality via IndexOf. It returns -1 when m_currentLayer is null or
        /// is not in the list.
        /// </summary>
        private int GetLayerIndex(List<LayerMetadata> currentConfig)
        {
            return currentConfig.IndexOf(m_currentLayer);
        }
        /// <summary>
        /// Cues the non-empty layer whose ID matches and refreshes the displays. Empty layers
        /// cannot be selected this way, and a missing ID is only traced.
        /// </summary>
        internal void SearchConfig(string layerId)
        {
            int configTable = Singleton<FileDictionaryRegistryTree>.Instance.DeleteBitmapAndTestStream(m_identity);
            List<LayerMetadata> currentConfig = m_assignerGroupWrapper.FormatResourceAndTestStream(configTable);

            if (currentConfig.Count == 0)
            {
                return;
            }

            List<LayerMetadata> layers = currentConfig.Where(r => !r.IsEmpty).ToList();

            for (int i = 0; i < layers.Count; i++)
            {
                if (layers[i].LayerId == layerId)
                {
                    m_currentLayer = layers[i];
                    var cueArgs = CreateCueArgs(layers, i);
                    UpdateColourAssigner(cueArgs);
                    UpdateLayerAssigners();
                    return;
                }
            }

            Trace.TraceEvent(TraceEventType.Information, 0,
                              "Unable to change to requested layer: {0}", layerId);
        }
        /// <summary>
        /// Re-derives the cued layer and the called bank from the current config, and notifies the
        /// wrapper only if the called bank changed. updateOptions controls whether a previously
        /// called bank that no longer matches has its on-tile flag cleared in the loop below.
        /// </summary>
        internal void TestMethod(bool updateOptions = true)
        {
            //Getting current config
            int configTable = Singleton<FileDictionaryRegistryTree>.Instance.DeleteBitmapAndTestStream(m_identity);
            List<LayerMetadata> currentConfig = m_assignerGroupWrapper.FormatResourceAndTestStream(configTable);

            if (currentConfig.Count == 0)
            {
                return;
            }

            // 1. if we have a current layer we may need to switch layer
            //  a. if it's not available or empty, use the first one that is on the tile
            //  b. otherwise use the first one that is not empty
            // 2. set the called bank to the one that is on the tile

            var previousBank = m_calledBank;

            //Possible layers are that are available
            List<LayerMetadata> availableLayers = currentConfig.Where(r => !r.IsEmpty).ToList();

            LayerCueEventArgs cueArgs;
            // When every layer is empty, the first layer is cued, the same fallback that
            // SetLayerByOffset uses.
            if (availableLayers.Count == 0)
            {
                m_currentLayer = currentConfig[0];
                cueArgs = CreateCueArgs(currentConfig, 0);
            }
            else
            {
                //check whether we already have a current layer
                int layerInd = GetLayerIndex(availableLayers);
                //1.
                //Current layer is missing or empty, keep checking for a different one
                if (layerInd == -1 || m_currentLayer.IsEmpty)
                {
                    for (int i = 0; i < availableLayers.Count; i++)
                    {
                        //Layer is on a tile.
                        if (availableLayers[i].LayerOnTile)
                        {
                            layerInd = i;
                            m_currentLayer = availableLayers[i];
                            break;
                        }
                    }
                }

                // Every entry in availableLayers is already non-empty, so if no layer is on the
                // tile this selects index 0.
                if (layerInd == -1)
                {
                    for (int i = 0; i < availableLayers.Count; i++)
                    {
                        //Layer does not have a name (empty layer)
                        if (!availableLayers[i].IsEmpty)
                        {
                            layerInd = i;
                            m_currentLayer = availableLayers[i];
                            break;
                        }
                    }
                }

                cueArgs = CreateCueArgs(availableLayers, layerInd);
            }

            UpdateColourAssigner(cueArgs);

            //2
            bool foundOne = false;
            var allLayers = currentConfig;

            //Go through the layers and see if there are any banks that are On Tile
            foreach (LayerMetadata layer in allLayers)
            {
                // Only the first on-tile bank of each layer is taken, because the inner loop
                // breaks after it. The outer loop keeps going, so the last layer that has an
                // on-tile bank decides m_calledLayer and m_calledBank.
                var bankOnTile = layer.Banks.Where(bank => bank.BankOnTile);
                foreach (BankMetadata bank in bankOnTile)
                {
                    foundOne = true;

                    // True when this layer is not a BUTTON layer, or when the previously called
                    // layer is a BUTTON layer.
                    var layerIsButton = layer.LayerType != LayerType.BUTTON || (m_calledLayer != null && m_calledLayer.LayerType == LayerType.BUTTON);

                    //If there are banks that are on tile but we don't match the one on the tile then unset them - we
                    //then specify a new called bank below
                    if (m_calledBank != null && bank != m_calledBank)
                    {
                        if (layerIsButton)
                        {
                            if (updateOptions)
                            {
                                m_calledBank.BankOnTile = false;
                            }
                        }
                    }

                    m_calledLayer = layer;
                    m_calledBank = bank;
                    break;
                }
            }

            //else the called bank is the first bank of the current layer
            if (!foundOne)
            {
                m_calledLayer = m_currentLayer;
                m_calledBank = m_currentLayer.Banks[0];
                m_calledBank.BankOnTile = true;
            }

            // Clears the on-tile flag on every bank except the called one, so at most one bank
            // stays on the tile.
            var banksForCurrentLayer = allLayers.SelectMany(r => r.Banks.Where(s => s.BankOnTile)).ToList();
            //Set all other bank on tiles to false
            foreach (var bank in banksForCurrentLayer.Where(r => r != m_calledBank))
            {
                bank.BankOnTile = false;
            }

            keywordsPosition.SortForm(true);

            UpdateLayerAssigners();

            //Update Layer Filter
            UpdateLayerPosition();

            // A reference comparison. Regeneration and the menu change happen only when a
            // different bank object is now called.
            if (m_calledBank != previousBank)
            {
                m_assignerGroupWrapper.GenerateDomainAndTestStream();
                m_assignerGroupWrapper.ChangeMenuAndTestStream();
            }
        }
        /// <summary>
        /// Enables Next/Prev only when the cue shows at least two names. For example, a config with
        /// one non-empty layer disables both. It then sends the cued layer's colour and the cue
        /// list.
        /// </summary>
        private void UpdateColourAssigner(LayerCueEventArgs args)
        {
            if (m_currentLayer == null || args == null)
            {
                return;
            }

            if (args.LayerNames.Count < 2)
            {
                m_nextLayerSwitchAssignerFunction.SetValidity(false);
                m_prevLayerSwitchAssignerFunction.SetValidity(false);
            }
            else
            {
                m_nextLayerSwitchAssignerFunction.SetValidity(true);
                m_prevLayerSwitchAssignerFunction.SetValidity(true);
            }

            m_bankColourSwitchAssignerFunction.SendToDisplays(
                new LedValueEventArgs(LedStatus.Green, m_currentLayer.LayerColour));
            m_screenAssignerFunction.SendToDisplays(args);
        }
        /// <summary>
        /// Refreshes the show/hide function of each bank in the cued layer. The called bank's image
        /// is rebuilt as active when the bank is non-empty or the layer is in BUTTON mode. Every
        /// other bank is rebuilt as inactive.
        /// </summary>
        private void UpdateLayerAssigners()
        {
            if (m_currentLayer == null)
            {
                return;
            }

            foreach (var bank in m_currentLayer.Banks)
            {

                var currentLayer = m_layerShowHideAssignerFunction[AssignerRegularityHelper.ToIndex(AssignerRegularity.SmartTile, bank.BankRegular)];
                bool buttonMode = (m_currentLayer.LayerType == LayerType.BUTTON);

                //if bank is the called bank
                if (bank == m_calledBank)
                {
                    //If the bank isnt empty or we are in a button mode
                    if (!bank.IsEmpty || buttonMode)
                    {
                        currentLayer.QuoteSymbol(bank.BankColour, bank.BankName, buttonMode);
                        currentLayer.RebuildImage(true);
                    }
                    else
                    {
                        // An empty called bank outside button mode is cleared rather than
                        // labelled.
                        currentLayer.LoadWindow();
                        currentLayer.RebuildImage(false);
                    }
                }

                else
                {

                    if (bank.IsEmpty)
                    {
                        currentLayer.LoadWindow();
                    }
                    else
                    {
                        currentLayer.QuoteSymbol(bank.BankColour, bank.BankName, buttonMode);
                    }

                    currentLayer.RebuildImage(false);
                }
            }
        }
        /// <summary>
        /// Sends the called layer and its bank offset (SmartTile index × 12) to the config display.
        /// The same event goes to the wrapper only while the BankToScreen flag is still set.
        /// </summary>
        private void UpdateLayerPosition()
        {
            if (m_calledLayer == null || m_calledBank == null)
            {
                return;
            }

            var layerBankEvent = new LayerPositionValueEventArgs(m_calledLayer.LayerId,
                AssignerRegularityHelper.ToIndex(AssignerRegularity.SmartTile, m_calledBank.BankRegular) * 12);
            m_configNumAssignerFunction.SendToDisplays(layerBankEvent);

            if (m_outputLayerAssignerFunction.nodeHeaderAndchildUrl)
            {
                //Need to update cell values
                m_assignerGroupWrapper.OrderSolutionAndTestStream(layerBankEvent);
            }
        }
        /// <summary>
        /// Uses the cued layer's ID, so a layer must already be cued.
        /// </summary>
        internal void FreeAddin(int bankIndex)
        {
            FreeAddin(m_currentLayer.LayerId, bankIndex);
        }
        /// <summary>
        /// Sends a layer-bank event through the selection control. When it comes back as a display
        /// change, it is handled by ProcessLayerBankEvent.
        /// </summary>
        internal void FreeAddin(string layerId, int bankIndex)
        {
            var layerBankEvent = new LayerBankEventArgs(layerId, bankIndex);
            m_layerSelectionControl.Send(layerBankEvent);
        }
        /// <summary>
        /// Events of any other type are ignored, but they still overwrite the stored event with
        /// null.
        /// </summary>
        private void M_layerBankSelectionCtrl_DisplayChanged(object sender, ValueEventArgs e)
        {
            var valueEventArgs = e as LayerBankEventArgs;
            if (valueEventArgs != null)
            {
                ProcessLayerBankEvent(valueEventArgs);
            }
            m_currentLayerBankEventArgs = valueEventArgs;
        }

        /// <summary>
        /// Replays the last layer-bank event. Reading the field into a local keeps the null check
        /// and the use on the same object.
        /// </summary>
        public void ExitIcon()
        {
            var currentLayerBankEventArgs = m_currentLayerBankEventArgs;
            if (currentLayerBankEventArgs != null)
            {
                ProcessLayerBankEvent(currentLayerBankEventArgs);
            }
        }

        /// <summary>
        /// A bank the command provider does not match forces RebuildImage off. In that case the
        /// event's layer and bank are stored before switching. SearchConfig must run before
        /// ExtractQueue, because ExtractQueue looks up the bank in the newly cued layer.
        /// </summary>
        private void ProcessLayerBankEvent(LayerBankEventArgs layerBankEvent)
        {

            Trace.TraceEvent(TraceEventType.Verbose, 0,
                "m_layerBankSelectionCtrl_DisplayChanged {0} {1}",
                layerBankEvent.LayerId, layerBankEvent.BankIndex);

            if (!keywordsPosition.CheckMenuItem(layerBankEvent.LayerId, layerBankEvent.BankIndex))
            {
                keywordsPosition.RebuildImage = false;
            }

            if (!keywordsPosition.RebuildImage)
            {
                SplitStub(layerBankEvent.LayerId, layerBankEvent.BankIndex);
            }

            SearchConfig(layerBankEvent.LayerId);
            ExtractQueue(layerBankEvent.BankIndex);
        }
        /// <summary>
        /// Calls the first non-empty bank of the cued layer whose regular equals the given index,
        /// then marks it on tile and clears the previous one. If no such bank exists, nothing
        /// changes.
        /// </summary>
        internal void ExtractQueue(int layerBankEventBankIndex)
        {
            if (m_currentLayer == null)
            {
                return;
            }
            Trace.TraceEvent(TraceEventType.Information,
                0, "CallBank {0}", layerBankEventBankIndex);
            var currentBank = m_currentLayer.Banks.FirstOrDefault(r => r.BankRegular == layerBankEventBankIndex && !r.IsEmpty);
            if (currentBank != null)
            {
                //register bank to tile
                currentBank.BankOnTile = true;

                // The old called bank is cleared only if it is a different object. Calling the
                // same bank again keeps its flag set.
                if (m_calledBank != null && m_calledBank != currentBank)
                {
                    m_calledBank.BankOnTile = false;
                }

                m_calledBank = currentBank;
                m_calledLayer = m_currentLayer;

                UpdateLayerAssigners();

                //Update Thresholds
                UpdateLayerPosition();

                m_assignerGroupWrapper.GenerateDomainAndTestStream();
                m_assignerGroupWrapper.ChangeMenuAndTestStream();
            }
        }
        /// <summary>
        /// This function determines the layer names to display on the layer selection (at most three)
        /// and which of them is cued.
        /// 
        /// If there are three or more layers, the cued layer will be in the middle, else if on the start of the list - first
        /// name will be the cued one, if at the end - last name will be the cued one.
        /// </summary>
        /// <param name="layers">The current layer list</param>
        /// <param name="newLayerSelectedInd">The new layer index</param>
        /// <returns></returns>
        private LayerCueEventArgs CreateCueArgs(List<LayerMetadata> layers, int newLayerSelectedInd)
        {
            // The null, index-out-of-range and all-empty cases all return an empty name list with
            // cue 0. The one exception is an all-empty list whose first layer is a BUTTON layer:
            // it shows that layer's name.
            if (layers == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "null layer list");
                return new LayerCueEventArgs(new List<string> { }, 0);
            }

            if (newLayerSelectedInd < 0 || newLayerSelectedInd >= layers.Count)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "CreateCueArgs() invalid cuedLayerIndex {0}, size of layers list {1}",
                                      newLayerSelectedInd, layers.Count);
                return new LayerCueEventArgs(new List<string> { }, 0);
            }

            if (layers.Count == 0)
            {
                return new LayerCueEventArgs(new List<string> { }, 0);
            }

            if (layers.All(r => r.IsEmpty))
            {
                if (layers[0].LayerType != LayerType.BUTTON)
                {
                    return new LayerCueEventArgs(new List<string>(), 0);
                }
                else
                {
                    return new LayerCueEventArgs(new List<string> { layers[0].LayerName }, 0);
                }
            }

            var layerNames = new List<string>();
            int cueIndex;
            // With five layers, index 0 gives names 0,1,2 with cue 0, index 4 gives names 2,3,4
            // with cue 2, and index 2 gives names 1,2,3 with cue 1.
            if (layers.Count >= 3)
            {
                if (newLayerSelectedInd == 0)
                {
                    layerNames.Add(layers[0].LayerName);
                    layerNames.Add(layers[1].LayerName);
                    layerNames.Add(layers[2].LayerName);
                    cueIndex = 0;
                }
                else if (newLayerSelectedInd == layers.Count - 1)
                {
                    layerNames.Add(layers[layers.Count - 3].LayerName);
                    layerNames.Add(layers[layers.Count - 2].LayerName);
                    layerNames.Add(layers[layers.Count - 1].LayerName);
                    cueIndex = 2;
                }
                else
                {
                    layerNames.Add(layers[newLayerSelectedInd - 1].LayerName);
                    layerNames.Add(layers[newLayerSelectedInd].LayerName);
                    layerNames.Add(layers[newLayerSelectedInd + 1].LayerName);
                    cueIndex = 1;
                }
            }
            else if (layers.Count == 2)
            {
                layerNames.Add(layers[0].LayerName);
                layerNames.Add(layers[1].LayerName);

                // With two layers both names are shown, and the cue follows the selected index.
                cueIndex = newLayerSelectedInd == 0 ? 0 : 1;
            }

            else
            {
                // Only a single layer remains here, so it is shown and cued.
                layerNames.Add(layers[0].LayerName);
                cueIndex = 0;
            }
            return new LayerCueEventArgs(layerNames, cueIndex);
        }
        #endregion
    }
}
