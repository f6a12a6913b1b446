/*
 * Tracks which layer is being browsed (selectedLayer) and which layer and bank are currently
 * called onto the tile (calledLayer, calledBank) for one instance. It drives the layer cue, colour
 * LED, bank buttons and position displays from that state. Layer lists come from
 * commandManager.ProcessCondition(instanceIndex) and are filtered to layers whose ExitXmlFile is
 * false. Next/Prev and ViewCondition move selectedLayer, while ConnectPlugin and DeployIcon move
 * the called bank and keep its BankOnTile flag set. Bank requests from JoinSymbol either go
 * straight to SelectLayerBank or pass through layerBankSelectionCtrl, depending on updateMode.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

using Limits = USBTiles.TemplateInfoAspectToken;

using CollectionQueue = ConnectivityDiscovery.FileCollection;
using List = System.Collections.Generic.List<PRIRORA.GraphicsAssignerLib.LayerMetadata>;
using PluginGlobal = ConnectivityDiscovery.AssistantScope;
using Redraw = PRIRORA.AssignerLib.EventTriggerSwitchAssignerFunction;
using Display = PRIRORA.AssignerLib.ReadonlyLedAssignerFunction;

namespace GraphicsAssigner
{
    public class PathOptions
    {
        /// <summary>
        /// Holds the last inverse state sent to layerCue, so FreeDevice sends only when the state
        /// changes.
        /// </summary>
        private bool inverseDisplay;
        /// <summary>
        /// Raw constructor index, passed to commandManager calls; assignerIndex, derived from it,
        /// addresses every assigner function built here.
        /// </summary>
        private readonly int instanceIndex;
        private readonly int assignerIndex;
        private readonly CommandManager commandManager;
        private readonly ActivityOptions layerCue;
        private readonly Display layerColourLed;
        private readonly Redraw nextLayerSwitch;
        private readonly Redraw prevLayerSwitch;
        /// <summary>
        /// selectedLayer is the layer shown in the cue and whose banks fill the buttons;
        /// calledLayer and calledBank are what is actually on the tile, and they can differ from
        /// it.
        /// </summary>
        private LayerMetadata selectedLayer;
        private LayerMetadata calledLayer;
        private readonly MethodSettings bankToScreen;
        private readonly MenuItemHelper[] bankButtons;
        private readonly DialogResolver positionDisplay;
        /// <summary>
        /// Static, so all instances share one screen position display; the first constructor
        /// creates it and later ones reuse it.
        /// </summary>
        private static BuilderDesigner screenPosition;
        private BankMetadata calledBank;
        private readonly File layerFile;
        private readonly MemoryService memoryHandler;
        public readonly ResourceInvoker currentCaption;
        /// <summary>
        /// Decides routing in JoinSymbol and OnLayerBankSelectionChanged; SetUpdateMode sets it at
        /// construction and again whenever the plugin scope reports a change.
        /// </summary>
        private CollectionQueue updateMode;
        private readonly AutoEventAssignerControl layerBankSelectionCtrl;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("LayerSelectionBlock", true);
        /// <summary>
        /// Both argument objects are built once and reused on every FreeDevice call.
        /// </summary>
        private static readonly InverseLcdBitmapDisplayValueEventArgs inverseArgs = new InverseLcdBitmapDisplayValueEventArgs(true);
        private static readonly InverseLcdBitmapDisplayValueEventArgs normalArgs = new InverseLcdBitmapDisplayValueEventArgs(false);

        public PathOptions(CommandManager commandManager, int index)
        {
            this.commandManager = commandManager;
            instanceIndex = index;
            // assignerIndex is ReplaceWindow(index) plus one, and it is shared by all functions,
            // buttons and displays created below.
            assignerIndex = Limits.ReplaceWindow(index) + 1;

            nextLayerSwitch = new Redraw("NextLayer", AssignerRegularity.Public, assignerIndex, 0, new[] { "Next" }, NextLayer);
            prevLayerSwitch =new Redraw("PrevLayer", AssignerRegularity.Public, assignerIndex, 0, new[] { "Prev" }, PrevLayer);

            // swapData is passed by reference to ResourceInvoker, so it may be changed during
            // construction.
            SwapMetaData swapData = commandManager.ToggleAction(index);
            currentCaption = new ResourceInvoker(this, assignerIndex, ref swapData);
            
            bankToScreen = new MethodSettings("BankToScreen", assignerIndex, AssignerRegularity.Public, 0, false, false, LedColourType.Steady);
            bankToScreen.AddLegend("Screen");
            // Invoked through outputInitialized; OnBankToScreen always returns true.
            bankToScreen.outputInitialized += OnBankToScreen;
            
            layerFile = new File(assignerIndex, this.commandManager);
            
            memoryHandler = new MemoryService(assignerIndex, index, bankToScreen);
            
            layerCue = new ActivityOptions(assignerIndex);
            layerColourLed = new Display("LayerColor", AssignerRegularity.Public, assignerIndex, 0, LedStatus.Off);

            // One button per value in the Private regularity range, numbered from 1; for a range
            // of 1 to 12 this gives 12 buttons, and UpdateBankButtons indexes them as
            // bankButtons[BankNumber - 1].
            int count = AssignerRegularityHelper.Max(AssignerRegularity.Private) - AssignerRegularityHelper.Min(AssignerRegularity.Private) + 1;
            bankButtons = new MenuItemHelper[count];
            for(int i=0; i < count; i++)
                bankButtons[i] = new MenuItemHelper(this, assignerIndex, i+1);

            positionDisplay = new DialogResolver(assignerIndex);

            if (screenPosition == null)
                screenPosition = new BuilderDesigner(1);

            layerBankSelectionCtrl = new AutoEventAssignerControl("LayerSelectionCtrl", AssignerRegularity.Public, assignerIndex, 0);
            layerBankSelectionCtrl.DisplayChanged += OnLayerBankSelectionChanged;
            // Wires the LayerSelectionCtrl control on the left to the LayerBankSetting function on
            // the right for this assignerIndex.
            Assigner.TheAssigner.AssignByName("LayerSelectionCtrl", AssignerRegularity.Public, assignerIndex, 0, AssignerControlLocation.Left, "LayerBankSetting", AssignerRegularity.Public, assignerIndex, 0, AssignerFunctionLocation.Right);

            // Takes the current mode now, then registers SetUpdateMode so that later changes reach
            // this instance.
            SetUpdateMode(Singleton<PluginGlobal>.Instance.UpdateBitmap);
            Singleton<PluginGlobal>.Instance.InsertForm(new ConnectivityDiscovery.NodeQueue.PluginAttribute(SetUpdateMode));

            // Runs last, after every display and button exists, because the refresh sends to all
            // of them.
            DeployIcon();
        }

        public int DeployBuilder => instanceIndex;
        public bool UpdateServer(int bankNumber)
        {
            // Reads selectedLayer.LayerId, so a layer must already have been selected by
            // DeployIcon or a layer change.
            return currentCaption.ExtractTextFile(selectedLayer.LayerId, bankNumber);
        }

        public void EnableControl(int bankNumber)
        {
            // The current call is stored before the new one is toggled. UncheckEmulator returns
            // early when nothing has been called yet, and nothing is stored in that case.
            if (calledLayer != null && calledBank != null)
                UncheckEmulator(calledLayer.LayerId, calledBank.BankNumber);
            // Toggles the bank within the selected layer rather than the called one, then
            // JoinGroup follows the change.
            currentCaption.ToggleDevice(selectedLayer.LayerId, bankNumber);
            commandManager.JoinGroup();
        }

        public void CleanStub()
        {
            currentCaption.ShowDevice();
            commandManager.JoinGroup();
        }

        public void ReplaceDeployment()
        {
            currentCaption.QuoteStub();
        }

        /// <summary>
        /// Stores only when the called layer is not Temporary; the stored pair is the one passed
        /// in, which need not match calledLayer and calledBank.
        /// </summary>
        public void UncheckEmulator(string layerId, int bankNumber)
        {
            if (calledLayer == null)
                return;

            if (calledLayer.LayerType != LayerType.Temporary)
            {
                currentCaption.SelectIcon(layerId, bankNumber);
                commandManager.JoinGroup();
                trace.TraceEvent(TraceEventType.Information, 0, "Storing Layer:{0}, bank;{1}", layerId, bankNumber);
            }
        }

        private void SetUpdateMode(CollectionQueue mode)
        {
            updateMode = mode;
        }

        /// <summary>
        /// Sends the called layer and its bank offset to the shared screen display. Bank numbers
        /// start at 1 and each bank spans 12 positions, so bank 3 gives (3 - 1) * 12 = 24; a
        /// missing bank or a number below 1 gives 0. FindTemplate runs even when nothing is called.
        /// </summary>
        private bool OnBankToScreen(MethodSettings sender, bool value)
        {
            if (calledLayer != null)
            {
                int bankIndex;
                if (calledBank == null || calledBank.BankNumber < 1)
                {
                    trace.TraceEvent(TraceEventType.Information, 0, "BankToScreen: m_calledBank is null or < 1");
                    bankIndex = 0;
                }
                else
                    bankIndex = (calledBank.BankNumber - 1)*12;
                trace.TraceEvent(TraceEventType.Information, 0, "BankToScreen: calling layer:{0} bank index: {1}", calledLayer.LayerId, bankIndex);

                screenPosition.SendToDisplays(new LayerPositionValueEventArgs(calledLayer.LayerId, bankIndex));
            }
            else
                trace.TraceEvent(TraceEventType.Information, 0, "BankToScreen: m_calledLayer is null");

            commandManager.FindTemplate(instanceIndex);
            return true;
        }

        internal void PrintWindow()
        {
            // With ReduceStore false, SendLayerPosition stops copying positions to the shared
            // screenPosition display.
            bankToScreen.ReduceStore = false;
        }

        private void NextLayer()
        {
            ChangeLayerByOffset(1);
        }

        private void PrevLayer()
        {
            ChangeLayerByOffset(-1);
        }

        /// <summary>
        /// Compares references, not ids; returns -1 when the selected layer is not in the list,
        /// including when selectedLayer is null.
        /// </summary>
        private int IndexOfSelectedLayer(List layers)
        {
            for (int i = 0; i < layers.Count; i++)
            {
                if (selectedLayer == layers[i])
                    return i;
            }
            return -1;
        }

        /// <summary>
        /// Selects the cueable layer whose id matches and refreshes the cue and buttons. If no
        /// layer matches, only a trace is written and selectedLayer stays as it was.
        /// </summary>
        internal void ViewCondition(string layerId)
        {
            List layers = commandManager.ProcessCondition(instanceIndex);

            if (layers.Count == 0) 
                return;

            List cueLayers = layers.Where(IsCueableForSelection).ToList();

            for (int i = 0; i < cueLayers.Count; i++)
            {
                LayerMetadata layer = cueLayers[i];
                if (layer.LayerId == layerId)
                {
                    selectedLayer = layer;
                    LayerCueEventArgs cueArgs = CreateCueArgs(cueLayers, i);
                    SendLayerCue(cueArgs);
                    UpdateBankButtons();
                    return;
                }
            }

            trace.TraceEvent(TraceEventType.Information, 0, "Unable to change to requested layer: {0}", layerId);
        }

        private void ChangeLayerByOffset(int step)
        {
            // A new list is fetched on every step, so the index is recomputed against current
            // metadata rather than cached.
            List layers = commandManager.ProcessCondition(instanceIndex);

            if (layers.Count == 0) 
                return;
            List cueLayers = layers.Where(IsCueableForOffset).ToList();

            LayerCueEventArgs cueArgs;
            if (cueLayers.Count == 0)
            {
                //this means there no non-temporary layers. - just use whichever layer
                selectedLayer = layers[0];
                cueArgs = CreateCueArgs(layers, 0);
            }
            else
            {
                // When the selected layer is not among the cue layers, offset is -1, so Next
                // passes 0 and Prev passes -2.
                int offset = IndexOfSelectedLayer(cueLayers);
                // DeployCommand receives offset+step with bounds 0 and cueLayers.Count - 1; its
                // result indexes cueLayers directly.
                int index = Utils.DiskEventArgsAspectToken.DeployCommand(offset+step, 0, cueLayers.Count - 1);
                selectedLayer = cueLayers[index];
                cueArgs = CreateCueArgs(cueLayers, index);
                trace.TraceEvent(TraceEventType.Information, 0, "ChangeLayerByOffset: changing to layer index {0}, name {1}", index, selectedLayer.LayerName);

            }
            SendLayerCue(cueArgs);
            UpdateBankButtons();
        }

        /// <summary>
        /// Refreshes all state from current metadata. It picks a selected layer and sends the cue,
        /// finds the bank flagged on tile as the called bank (or falls back to the first bank of
        /// the selected layer), clears every other on-tile flag, then updates the buttons and
        /// position. JoinGroup runs only if the called bank object changed.
        /// </summary>
        internal void DeployIcon()
        {
            List layers = commandManager.ProcessCondition(instanceIndex);

            if (layers.Count == 0) 
                return;
            // Kept so the end of the method can tell whether the called bank changed.
            BankMetadata previousBank = calledBank;
            List cueLayers = layers.Where(IsCueableForRefresh).ToList();
            
            LayerCueEventArgs cueArgs;
            if (cueLayers.Count == 0)
            {
                //this means there no non-temporary layers. 
                selectedLayer = layers[0];
                cueArgs = CreateCueArgs(layers, 0);
            }
            else
            {
                int index = IndexOfSelectedLayer(cueLayers);

                // When the current selection is not among the cue layers, the first layer with
                // SearchComponent set is chosen instead.
                if (index == -1 || selectedLayer.ExitXmlFile)
                {
                    //a selection layer has been targeted.
                    for (int i = 0; i < cueLayers.Count; i++)
                    {
                        if (cueLayers[i].SearchComponent)
                        {
                            index = i;
                            selectedLayer = cueLayers[i];
                            break;
                        }
                    }
                }
                if (index == -1)
                {
                    //there is no selection layer
                    //we will have to make due with a temporary layer
                    for (int i = 0; i < cueLayers.Count; i++)
                    {
                        if (!cueLayers[i].ExitXmlFile)
                        {
                            index = i;
                            selectedLayer = cueLayers[i];
                            break;
                        }
                    }
                }
                // If index is still -1 here, CreateCueArgs logs an error and returns an empty cue.
                cueArgs = CreateCueArgs(cueLayers, index);
            }
            SendLayerCue(cueArgs);
            
            bool foundBankOnTile = false;
            // Every layer is scanned, and only the first on-tile bank of each layer is taken, so
            // the last layer that has one ends up as calledLayer and calledBank.
            foreach (LayerMetadata layer in layers)
            {
                foreach (BankMetadata bank in layer.Banks.Where(IsBankOnTile))
                {
                    foundBankOnTile = true;
                    // The old called bank loses its flag unless the new layer is Temporary and the
                    // old called layer is not.
                    bool clearPrevious = layer.LayerType != LayerType.Temporary || calledLayer == null || calledLayer.LayerType == LayerType.Temporary;
                    if (calledBank!=null && bank!=calledBank)
                    {
                        if (clearPrevious)
                            calledBank.BankOnTile = false;
                    }
                    calledLayer = layer;
                    calledBank = bank;
                    break;
                }
            }

            // Nothing is flagged on tile, so the first bank of the selected layer becomes called;
            // that layer must have at least one bank.
            if (!foundBankOnTile)
            {
                calledLayer = selectedLayer;
                calledBank = selectedLayer.Banks[0];
                calledBank.BankOnTile = true;
            }

            // The list is built before any flag changes, and every on-tile bank other than
            // calledBank is then cleared, leaving at most one bank on tile across all layers.
            List<BankMetadata> banksOnTile = layers.SelectMany(GetBanksOnTile).ToList();

            foreach (BankMetadata bank in banksOnTile.Where(IsNotCalledBank))
            {
                bank.BankOnTile = false;
            }

            currentCaption.SaveStub(true);

            UpdateBankButtons();
            SendLayerPosition();

            // Reference comparison: rediscovering the same bank object does not trigger JoinGroup.
            if (calledBank != previousBank)
            {
                commandManager.JoinGroup();
            }
        }


        private void SendLayerCue(LayerCueEventArgs cueArgs)
        {
            // Does nothing before any layer is selected, so Next/Prev validity and the LED keep
            // their previous state.
            if (selectedLayer == null || cueArgs == null)
                return;

            // Next and Prev are enabled only when the cue shows at least two names, which happens
            // only when two or more layers pass the filter.
            if (cueArgs.LayerNames.Count < 2)
            {
                nextLayerSwitch.SetValidity(false);
                prevLayerSwitch.SetValidity(false);
            }
            else
            {
                nextLayerSwitch.SetValidity(true);
                prevLayerSwitch.SetValidity(true);
            }

            layerColourLed.SendToDisplays(new LedValueEventArgs(LedStatus.On, selectedLayer.LayerColour));
            layerCue.SendToDisplays(cueArgs);
        }
        
        /// <summary>
        /// Sets each bank button of the selected layer from that bank's state. ClearPlugin(true) is
        /// sent only to the called bank, and only when that bank is not SortPlugin or the layer is
        /// Temporary. A called SortPlugin bank on a non-temporary layer gets ReplaceToolbar(false)
        /// with the highlight off.
        /// </summary>
        private void UpdateBankButtons()
        {
            if (selectedLayer == null)
                return;

            foreach(BankMetadata bank in selectedLayer.Banks)
            {
                // Assumes BankNumber runs from 1 up to the number of buttons created in the
                // constructor.
                MenuItemHelper button = bankButtons[bank.BankNumber - 1];
                bool isTemporary = selectedLayer.LayerType == LayerType.Temporary;

                if (bank == calledBank)
                {
                    if (bank.SortPlugin && !isTemporary)
                    {
                        button.ReplaceToolbar(false);
                        button.ClearPlugin(false);
                    }
                    else
                    {
                        button.SortVector(bank.BankColour, bank.BankName, isTemporary);
                        button.ClearPlugin(true);
                    }
                }
                else
                {
                    if (bank.SortPlugin)
                        button.ReplaceToolbar(isTemporary);
                    else
                        button.SortVector(bank.BankColour, bank.BankName, isTemporary);
                    button.ClearPlugin(false);
                }
            }
        }

        private void SendLayerPosition()
        {
            if (calledLayer == null || calledBank == null)
                return;
            // Uses the same 12-positions-per-bank offset as OnBankToScreen; for bank 1 it is 0.
            LayerPositionValueEventArgs positionArgs = new LayerPositionValueEventArgs(calledLayer.LayerId, (calledBank.BankNumber - 1) * 12);
            positionDisplay.SendToDisplays(positionArgs);
            // The local display always gets the position, but the shared screen display gets it
            // only while ReduceStore is set.
            if (bankToScreen.ReduceStore)
                screenPosition.SendToDisplays(positionArgs);
        }

        internal void JoinSymbol(int bankIndex)
        {
            // Uses the selected layer, so a bank pressed on the buttons refers to the layer being
            // browsed.
            JoinSymbol(selectedLayer.LayerId, bankIndex);
        }

        internal void JoinSymbol(string layerId, int bankIndex)
        {
            LayerBankEventArgs e = new LayerBankEventArgs(layerId, bankIndex);

            // In DoNotUpdate mode the request goes out through the selection control; in every
            // other mode it is applied here at once.
            if (updateMode == CollectionQueue.DoNotUpdate)
                layerBankSelectionCtrl.Send(e);
            else
                SelectLayerBank(e);
        }

        private void OnLayerBankSelectionChanged(object sender, ValueEventArgs args)
        {
            LayerBankEventArgs e = args as LayerBankEventArgs;
            // Events that are not LayerBankEventArgs are ignored, and so is every event in
            // AutoUpdate mode.
            if (e == null || updateMode == CollectionQueue.AutoUpdate)
                return;
            SelectLayerBank(e);
        }

        private void SelectLayerBank(LayerBankEventArgs e)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0, "m_layerBankSelectionCtrl_DisplayChanged {0} {1}", e.LayerId, e.BankIndex);

            // If the requested layer and bank are not the current text file, ClearPlugin is reset,
            // and the current call is then stored before switching.
            if (!currentCaption.ExtractTextFile(e.LayerId, e.BankIndex))
                currentCaption.ClearPlugin = false;

            if (!currentCaption.ClearPlugin)
                UncheckEmulator(e.LayerId, e.BankIndex);

            // The layer must be selected before ConnectPlugin, because that method searches only
            // the selected layer's banks.
            ViewCondition(e.LayerId);
            
            ConnectPlugin(e.BankIndex);
        }

        internal void ConnectPlugin(int bankNumber)
        {
            if (selectedLayer == null)
                return;
            trace.TraceEvent(TraceEventType.Information, 0, "CallBank {0}", bankNumber);

            // Takes the first bank with this number that is not SortPlugin; if there is none,
            // nothing changes and JoinGroup is not called.
            foreach (BankMetadata bank in selectedLayer.Banks.Where(to => to.BankNumber == bankNumber && !to.SortPlugin))
            {
                bank.BankOnTile = true;
                // The old bank's on-tile flag is cleared after the new one is set, so one bank stays
                // on throughout; calling the same bank again leaves it on.
                if (calledBank != null && calledBank != bank) calledBank.BankOnTile = false;
                calledBank = bank;
                calledLayer = selectedLayer;
                UpdateBankButtons();
                SendLayerPosition();
                commandManager.JoinGroup();
                break;
            }
        }

        /// <summary>
        /// Builds a window of up to three layer names and the cued position inside it. With 5
        /// layers, index 0 gives names 0, 1, 2 at position 0; index 4 gives names 2, 3, 4 at
        /// position 2; index 2 gives names 1, 2, 3 at position 1. Two layers give both names; a
        /// single layer gives one.
        /// </summary>
        private LayerCueEventArgs CreateCueArgs(List layers, int cuedLayerIndex)
        {
            if (layers == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "null layer list");
                return new LayerCueEventArgs(new List<string>(), 0);
            }

            if (cuedLayerIndex < 0 || cuedLayerIndex >= layers.Count)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CreateCueArgs() invalid cuedLayerIndex {0}, size of layers list {1}", cuedLayerIndex, layers.Count);
                return new LayerCueEventArgs(new List<string>(), 0);
            }

            List<string> names;
            if (layers.Count == 0)
                return new LayerCueEventArgs(new List<string>(), 0);
            // When every layer is non-cueable, only a single Temporary first layer is named;
            // otherwise the cue is empty.
            if (layers.All(IsNotCueable))
            {
                if (layers[0].LayerType == LayerType.Temporary)
                {
                    names = new List<string>();
                    names.Add(layers[0].LayerName); 
                    return new LayerCueEventArgs(names, 0);
                }
                return new LayerCueEventArgs(new List<string>(), 0);
            }

            List<string> cuedNames = new List<string>();
            int position;
            if (layers.Count >= 3)
            {
                if (cuedLayerIndex == 0)
                {
                    cuedNames.Add(layers[0].LayerName);
                    cuedNames.Add(layers[1].LayerName);
                    cuedNames.Add(layers[2].LayerName);
                    position = 0;
                }
                else if (cuedLayerIndex == layers.Count-1)
                {
                    cuedNames.Add(layers[layers.Count - 3].LayerName);
                    cuedNames.Add(layers[layers.Count - 2].LayerName);
                    cuedNames.Add(layers[layers.Count - 1].LayerName);
                    position = 2;
                }
                else
                {
                    cuedNames.Add(layers[cuedLayerIndex - 1].LayerName);
                    cuedNames.Add(layers[cuedLayerIndex].LayerName);
                    cuedNames.Add(layers[cuedLayerIndex + 1].LayerName);
                    position = 1;
                }
            }
            else if (layers.Count == 2)
            {
                cuedNames.Add(layers[0].LayerName);
                cuedNames.Add(layers[1].LayerName);
                position = cuedLayerIndex == 0 ? 0 : 1;
            }
            else
            {
                cuedNames.Add(layers[0].LayerName);
                position = 0;
            }

            return new LayerCueEventArgs(cuedNames, position);
        }

        public void DeleteToolbox()
        {
            bankToScreen.AttachProject(true);
        }

        /// <summary>
        /// Repeated calls with the same value send nothing.
        /// </summary>
        public void FreeDevice(bool inverse)
        {
            if (inverseDisplay == inverse)
                return;
            inverseDisplay = inverse;
            layerCue.SendToDisplays(inverseDisplay?inverseArgs:normalArgs);
        }

        /// <summary>
        /// Applies the same value to every bank button, whether or not the selected layer has that
        /// bank.
        /// </summary>
        public void CloseEmulator(bool value)
        {
            foreach (MenuItemHelper button in bankButtons)
                button.SaveStub(value);
        }
        
        /// <summary>
        /// The three cueable filters test the same flag; each is used by a different caller:
        /// selection by id, Next/Prev stepping and refresh.
        /// </summary>
        private static bool IsCueableForSelection(LayerMetadata layer)
        {
            return !layer.ExitXmlFile;
        }


        private static bool IsCueableForOffset(LayerMetadata layer)
        {
            return !layer.ExitXmlFile;
        }

        private static bool IsCueableForRefresh(LayerMetadata layer)
        {
            return !layer.ExitXmlFile;
        }

        private static bool IsBankOnTile(BankMetadata bank)
        {
            return bank.BankOnTile;
        }

        /// <summary>
        /// Collects each layer's banks whose BankOnTile is set; DeployIcon flattens these across
        /// all layers.
        /// </summary>
        private static IEnumerable<BankMetadata> GetBanksOnTile(LayerMetadata layer)
        {
            return layer.Banks.Where(IsBankShownOnTile);
        }
        
        /// <summary>
        /// An instance method because it reads calledBank at the moment the filter runs.
        /// </summary>
        private bool IsNotCalledBank(BankMetadata bank)
        {
            return bank != calledBank;
        }

        private static bool IsBankShownOnTile(BankMetadata bank)
        {
            return bank.BankOnTile;
        }

        /// <summary>
        /// The inverse of the cueable filters; CreateCueArgs uses it to detect a list with no
        /// cueable layer.
        /// </summary>
        private static bool IsNotCueable(LayerMetadata layer)
        {
            return layer.ExitXmlFile;
        }
    }
}
