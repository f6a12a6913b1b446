/*
 * Runs the layer and bank selection panel for one tile's bay. Next/Prev switches move a cued layer
 * through the tile's non-empty layers, and a window of up to three layer names plus the layer
 * colour is shown. The panel tracks which layer and bank are actually called to the tile and
 * pushes that assignment to the tile, and to the screen while BankToScreen is selected. Layer and
 * bank picks arrive through an auto event control and run through HandleLayerBankValueChanged,
 * then ChangeCueingLayerTo, then CallBank. Every refresh re-reads the layer library for the tile
 * id returned by the swap manager, and swap state is handed to SwapSelectionBlock.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.UtilsLib.Ranges;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib.Swap;
using GraphicsAssigner;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// Holds two separate selections. m_currentLayer is the cued layer that drives the cue display
    /// and the bank buttons. m_calledLayer with m_calledBank is what is assigned to the tile. The
    /// two can differ after Next/Prev until a bank is called.
    /// </summary>
    public class LayerSelectionBlock
    {
        private static readonly SeverityTraceSource T = new SeverityTraceSource("LayerSelectionBlock");
        private static readonly InverseTileBitmapDisplayValueEventArgs InverseBitmapDisplay = new InverseTileBitmapDisplayValueEventArgs(true);
        private static readonly InverseTileBitmapDisplayValueEventArgs NormalPresentationLcdDisplay = new InverseTileBitmapDisplayValueEventArgs(false);
        /// <summary>
        /// Last inversion state sent, so InvertLcdDisplay only sends when the value changes.
        /// </summary>
        private bool _invertLcdDisplay;
        private readonly int m_bayRegular;
        private readonly int m_screenNum;
        private readonly int m_tileId;
        private readonly LayerManager m_layerManager;
        private readonly LayerCueFunction m_layerCueFunction;
        private readonly ReadonlyLedAssignerFunction m_layerColorAssigner;
        private readonly EventTriggerSwitchAssignerFunction m_nextLayerSwitchAssigner;
        private readonly EventTriggerSwitchAssignerFunction m_prevLayerSwitchAssigner;
        /// <summary>
        /// Cued layer; null until the first successful refresh, and members that read its LayerId
        /// assume it is set.
        /// </summary>
        private LayerMetadata m_currentLayer;
        /// <summary>
        /// Layer owning m_calledBank; StoreOriginalLayer checks this layer's type, not the type of
        /// the layer id it is given.
        /// </summary>
        private LayerMetadata m_calledLayer;
        private readonly SelectionFunction m_bankToScreenSelectFunction;
        private readonly GraphicsAssigner.BankControl[] m_bankControls;
        private readonly AssignBankToTileFunction m_assignBankToTileFunction;
        /// <summary>
        /// The one bank that UpdateFromLayerLibrary leaves with BankOnTile set; CallBank moves that
        /// flag when it changes the bank.
        /// </summary>
        private BankMetadata m_calledBank;
        public readonly Swap.SwapSelectionBlock m_swapBlock;
        private readonly AutoEventAssignerControl m_layerBankSelectionCtrl;
        /// <summary>
        /// Last value seen on the selection control; set to null when a value of another type
        /// arrives, so Reapply then does nothing.
        /// </summary>
        private LayerBankEventArgs m_lastLayerBankEvent;
        private readonly SelectedLayerBankFunction m_selectedLayerBankFunc;

        public LayerSelectionBlock(LayerManager layerManager, int tileId)
        {
            m_layerManager = layerManager;
            m_tileId = tileId;
            // Without a bay regular the constructor logs and stops, so no assigner functions, bank
            // controls or swap block are created for the tile.
            int? bayRegular = ConsoleHardwareConfigStore.GetBayRegularFromTileId(tileId);
            if (!bayRegular.HasValue)
            {
                T.TraceEvent(TraceEventType.Error, 0, "LayerSelectionBlock: Cannot create for tile with ID 0x{0:x4} as cannot find bay regular!", tileId);
                return;
            }
            m_bayRegular = bayRegular.Value;
            m_screenNum = ConsoleHardwareConfigStore.GetScreenGroupFromTileBayAsInt(m_bayRegular);

            // Both switches start with validity set by SendCurrentLayerUpdatesToDisplay, which
            // enables them only when at least two layer names are cued.
            m_nextLayerSwitchAssigner = new EventTriggerSwitchAssignerFunction(
                "NextLayer", AssignerRegularity.PerBay, m_bayRegular, 0, new[] { "Next" }, NextLayer,
                LedStatus.On, LedStatus.Off, null, LedColourType.NotSet);
            m_prevLayerSwitchAssigner = new EventTriggerSwitchAssignerFunction("PrevLayer", AssignerRegularity.PerBay,
                m_bayRegular, 0, new[] { "Prev" }, PrevLayer, LedStatus.On, LedStatus.Off, null, LedColourType.NotSet);

            var swappedLayerMetaData = layerManager.GetSwappedLayerMetaData(tileId);
            // The swap block receives this instance and the tile's swapped-layer metadata by
            // reference before any selection function exists.
            m_swapBlock = new Swap.SwapSelectionBlock(this, m_bayRegular, ref swappedLayerMetaData);

            m_bankToScreenSelectFunction = new SelectionFunction("BankToScreen", m_bayRegular, AssignerRegularity.PerBay,
                0, false, false, LedColourType.NotSet, null);
            m_bankToScreenSelectFunction.AddLegend("Screen");
            m_bankToScreenSelectFunction.OnSelect += OnBankToScreenSelect;

            new ActualTileBankToScreenFunction(m_bayRegular, m_layerManager);

            new PathSelectToScreenSelectFunction(m_bayRegular, tileId, m_bankToScreenSelectFunction);

            m_layerCueFunction = new LayerCueFunction(m_bayRegular);

            m_layerColorAssigner = new ReadonlyLedAssignerFunction("LayerColor", AssignerRegularity.PerBay, m_bayRegular, 0, LedStatus.Off, null, LedColourType.NotSet);

            // One BankControl per PerBank regular, in the order of AllRegulars; UpdateBanks finds
            // a bank's control with ToIndex of its BankRegular, so the two orders must agree.
            m_bankControls =
                AssignerRegularityHelper.AllRegulars(
                    AssignerRegularity.PerBank)
                    .Select(i => new GraphicsAssigner.BankControl(this, m_bayRegular, i)).ToArray();

            m_assignBankToTileFunction = new AssignBankToTileFunction(m_bayRegular);

            m_selectedLayerBankFunc = new SelectedLayerBankFunction("SelectedLayerBankFunc", AssignerRegularity.PerBay, m_bayRegular, 0);

            // the layer selection assign control
            m_layerBankSelectionCtrl = new AutoEventAssignerControl("LayerSelectionCtrl", AssignerRegularity.PerBay, m_bayRegular, 0);

            m_layerBankSelectionCtrl.DisplayChanged += OnLayerBankSelectionDisplayChanged;

            // Values sent with SetCuedLayerIndex go out through this control; values arriving on
            // it are handled by OnLayerBankSelectionDisplayChanged, subscribed just above.
            Assigner.TheAssigner.Assign(m_layerBankSelectionCtrl, m_selectedLayerBankFunc);

            // First reconciliation of cued, called and on-tile state, run after every function
            // above exists because it drives all of them.
            UpdateFromLayerLibrary(true);
        }

        public int ScreenNum => m_screenNum;

        public int TileId => m_tileId;

        public bool IsTheCurrentlySwappedBank(int bankRegular)
        {
            // Reads m_currentLayer.LayerId, so this needs a cued layer.
            return m_swapBlock.IsTheCurrentlySwappedBank(m_currentLayer.LayerId, bankRegular);
        }

        public void AssignSwapBankReleased()
        {
            m_swapBlock.AssignSwapBankReleased();
        }

        /// <summary>
        /// Does nothing with no called layer, or when the called layer is Temporary; otherwise
        /// records the given layer and bank as the swap block's original and cleans the layer
        /// group.
        /// </summary>
        public void StoreOriginalLayer(string layerId, int bankRegular)
        {
            if (m_calledLayer == null)
            {
                return;
            }
            if (m_calledLayer.LayerType != LayerType.Temporary)
            {
                m_swapBlock.StoreOriginalLayer(layerId, bankRegular);
                m_layerManager.CleanGroup();
                T.TraceEvent(TraceEventType.Information, 0, "Storing Layer:{0}, bank;{1}", layerId, bankRegular);
            }
        }

        /// <summary>
        /// Toggles swap on a bank. Pressing the bank that is already swapped clears the swap
        /// button. Any other bank first stores the current called layer and bank as the original,
        /// then assigns the swap to the cued layer. CleanGroup runs in both branches.
        /// </summary>
        internal void SetSwappedLayerBankSelection(int bankRegular)
        {
            if (IsTheCurrentlySwappedBank(bankRegular))
            {
                m_swapBlock.ClearSwapButton();
            }
            else
            {
                if (m_calledLayer != null && m_calledBank != null)
                {
                    StoreOriginalLayer(m_calledLayer.LayerId, m_calledBank.BankRegular);
                }
                m_swapBlock.AssignSwapBank(m_currentLayer.LayerId, bankRegular);
            }
            m_layerManager.CleanGroup();
        }

        private void OnBankToScreenSelect(SelectionFunction sender, bool selected)
        {
            if (m_calledLayer != null)
            {
                int index;
                if (m_calledBank == null || m_calledBank.BankRegular < 1)
                {
                    T.TraceEvent(TraceEventType.Information, 0, "BankToScreen: m_calledBank is null or < 1");
                    index = 0;
                }
                else
                {
                    // Bank offsets are twelve entries per bank index; for example a bank whose
                    // ToIndex is 2 gives 24. A null called bank or a regular below 1 uses 0.
                    index = AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, m_calledBank.BankRegular) * 12;
                }
                T.TraceEvent(TraceEventType.Information, 0, "BankToScreen: calling layer:{0} bank index: {1}", m_calledLayer.LayerId, index);
                m_layerManager.AssignBankToScreen(m_bayRegular, new LayerPositionValueEventArgs(m_calledLayer.LayerId, index));
            }
            else
            {
                T.TraceEvent(TraceEventType.Information, 0, "BankToScreen: m_calledLayer is null");
            }
            // Runs whether the function was selected or deselected, and also when no layer has
            // been called.
            m_layerManager.TileCalledToScreen(m_screenNum, m_tileId); // Always re-show the tile last called to screen.
        }

        internal void DeselectBankToScreenFunction()
        {
            m_bankToScreenSelectFunction.Selected = false;
        }

        private void NextLayer()
        {
            ChangeCuedLayerByOffset(1);
        }

        private void PrevLayer()
        {
            ChangeCuedLayerByOffset(-1);
        }

        private int GetLayerIndex(List<LayerMetadata> layers)
        {
            return layers.IndexOf(m_currentLayer);
        }

        internal void ChangeCueingLayerTo(string layer)
        {
            // Uses the swapped tile's library, so a swapped tile cues the swapped layers.
            int swappedTileId = SwapManager.Instance.GetSwappedTileId(m_tileId);
            List<LayerMetadata> layers = m_layerManager.UpdateLayerLibrary(swappedTileId);
            if (layers.Count == 0)
            {
                return;
            }
            // Empty layers are dropped, and the match index i belongs to this filtered list, so
            // the cue window is built from the same list.
            var selectableLayers = layers.Where(l => !l.IsEmpty).ToList();
            for (int i = 0; i < selectableLayers.Count; i++)
            {
                LayerMetadata layerMetadata = selectableLayers[i];
                if (layerMetadata.LayerId == layer)
                {
                    m_currentLayer = layerMetadata;
                    var createCueArgs = CreateCueArgs(selectableLayers, i);
                    SendCurrentLayerUpdatesToDisplay(createCueArgs);
                    UpdateBanks();
                    return;
                }
            }
            // Reached when the id is missing or names an empty layer; the cued layer and the
            // displays stay unchanged.
            T.TraceEvent(TraceEventType.Information, 0, "Unable to change to requested layer: {0}", layer);
        }

        private void ChangeCuedLayerByOffset(int offset)
        {
            int swappedTileId = SwapManager.Instance.GetSwappedTileId(m_tileId);
            List<LayerMetadata> allLayers = m_layerManager.UpdateLayerLibrary(swappedTileId);
            if (allLayers.Count == 0)
            {
                return;
            }
            var selectableLayers = allLayers.Where(l => !l.IsEmpty).ToList();
            LayerCueEventArgs layerCueEventArgs;
            if (selectableLayers.Count == 0)
            {
                // With every layer empty, the first layer is cued and the window comes from the
                // full list. CreateCueArgs then shows only that name when it is Temporary,
                // otherwise no names.
                m_currentLayer = allLayers[0];
                layerCueEventArgs = CreateCueArgs(allLayers, 0);
            }
            else
            {
                // GetLayerIndex gives -1 when the cued layer is not selectable, so Next then asks
                // for index 0 and Prev asks for -2 before wrapping.
                int index = RangeHelper.Wrap(GetLayerIndex(selectableLayers) + offset, 0, selectableLayers.Count - 1);
                m_currentLayer = selectableLayers[index];
                layerCueEventArgs = CreateCueArgs(selectableLayers, index);
                T.TraceEvent(TraceEventType.Information, 0, "ChangeCuedLayerByOffset: changing to layer index {0}, name {1}", index, m_currentLayer.LayerName);
            }
            SendCurrentLayerUpdatesToDisplay(layerCueEventArgs);
            UpdateBanks();
        }

        internal void UpdateFromLayerLibrary(bool releaseBankToScreenSelect = true)
        {
            int swappedTileId = SwapManager.Instance.GetSwappedTileId(m_tileId);
            List<LayerMetadata> allLayers = m_layerManager.UpdateLayerLibrary(swappedTileId);
            if (allLayers.Count == 0)
            {
                return;
            }
            // Kept so the library is cleaned and memory saved only when this refresh changes the
            // called bank.
            BankMetadata originalBank = m_calledBank;
            var selectableLayers = allLayers.Where(l => !l.IsEmpty).ToList();
            LayerCueEventArgs layerCueEventArgs;
            if (selectableLayers.Count == 0)
            {
                m_currentLayer = allLayers[0];
                layerCueEventArgs = CreateCueArgs(allLayers, 0);
            }
            else
            {
                // The cued layer is kept when it is still selectable. Otherwise the first layer
                // flagged LayerOnTile is taken, and failing that the first selectable layer.
                int index = GetLayerIndex(selectableLayers);
                if (index == -1 || m_currentLayer.IsEmpty)
                {
                    for (int i = 0; i < selectableLayers.Count; i++) {
                        if (selectableLayers[i].LayerOnTile) {
                            index = i;
                            m_currentLayer = selectableLayers[i];
                            break; 
                        }
                    }
                }
                if (index == -1) {
                    // Every entry in selectableLayers is non-empty, so this loop takes index 0.
                    for (int i = 0; i < selectableLayers.Count; i++) { 
                        if (!selectableLayers[i].IsEmpty) { 
                            index = i;
                            m_currentLayer = selectableLayers[i];
                            break;
                        }
                    }
                }
                layerCueEventArgs = CreateCueArgs(selectableLayers, index);
            }
            SendCurrentLayerUpdatesToDisplay(layerCueEventArgs);

            bool found = false;
            // The break only leaves the inner loop. Each layer contributes its first on-tile bank,
            // and a later layer overwrites an earlier one, so the last layer in list order that
            // holds an on-tile bank becomes the called layer.
            foreach (LayerMetadata allLayer in allLayers)
            {
                // Set current layer and bank
                foreach (BankMetadata bank in allLayer.Banks.Where(bank => bank.BankOnTile))
                {
                    found = true;
                    // True unless a non-temporary called layer is moving to a temporary one. Only
                    // then, and when releasing is allowed and a different bank was found, is the
                    // old called bank's on-tile flag cleared here.
                    bool newBankInNewLayerAndOldLayerWasNotClean = allLayer.LayerType != LayerType.Temporary || m_calledLayer.LayerType == LayerType.Temporary;
                    if (m_calledBank != null && bank != m_calledBank && newBankInNewLayerAndOldLayerWasNotClean && releaseBankToScreenSelect)
                    {
                        m_calledBank.BankOnTile = false;
                    }
                    m_calledLayer = allLayer;
                    m_calledBank = bank;
                    break;
                }
            }

            // If we haven't found a bank on the tile, just use the first bank of the current layer:
            if (!found)
            {
                // Falls back to the cued layer's first bank and marks it on tile, so the layer
                // must have at least one bank.
                m_calledLayer = m_currentLayer;
                m_calledBank = m_currentLayer.Banks[0];
                m_calledBank.BankOnTile = true;
            }

            // Clear the tile assignment of every other bank of each layer
            foreach (BankMetadata bank in allLayers.SelectMany(layer => layer.Banks.Where(b => b.BankOnTile)).ToList().Where(bank => bank != m_calledBank))
            {
                // The candidates are collected with ToList before any flag is cleared. Afterwards
                // m_calledBank is the only bank in the library still flagged BankOnTile.
                bank.BankOnTile = false;
            }

            // Clear out swapped layer information
            m_swapBlock.SetSwapButtonState(true);
            // Bank buttons are refreshed before the tile assignment is sent, both from the state
            // settled above.
            UpdateBanks();
            UpdateToCurrentLayer();
            // Compares object references, so reloading a library that yields new metadata objects
            // for the same bank also saves.
            if (m_calledBank != originalBank)
            {
                m_layerManager.CleanGroup();
                m_layerManager.SaveMemory();
            }
        }

        /// <summary>
        /// Skips everything when nothing is cued or no window was built.
        /// </summary>
        private void SendCurrentLayerUpdatesToDisplay(LayerCueEventArgs layerCueEventArgs)
        {
            if (m_currentLayer == null || layerCueEventArgs == null)
            {
                return;
            }
            // The window holds at most three names and holds one only for a single selectable
            // layer or an all-empty library. Next/Prev are disabled there because there is nothing
            // to step to.
            if (layerCueEventArgs.LayerNames.Count < 2)
            {
                m_nextLayerSwitchAssigner.SetValidity(false);
                m_prevLayerSwitchAssigner.SetValidity(false);
            }
            else
            {
                m_nextLayerSwitchAssigner.SetValidity(true);
                m_prevLayerSwitchAssigner.SetValidity(true);
            }
            m_layerColorAssigner.SendToDisplays(LedValueEventArgs.Create(LedStatus.On, m_currentLayer.LayerColour, LedColourType.NotSet));
            m_layerCueFunction.SendToDisplays(layerCueEventArgs);
        }

        /// <summary>
        /// Redraws buttons only for the cued layer's banks. When the called bank belongs to another
        /// layer, no button in this layer is shown as called.
        /// </summary>
        private void UpdateBanks()
        {
            if (m_currentLayer == null)
            {
                return;
            }
            foreach (BankMetadata bank in m_currentLayer.Banks)
            {
                GraphicsAssigner.BankControl bankControl = m_bankControls[AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, bank.BankRegular)];
                // Temporary layers count as clean. A clean layer's called bank is shown with its
                // name and colour even when empty.
                bool isClean = m_currentLayer.LayerType == LayerType.Temporary;
                if (bank == m_calledBank)
                {
                    if (!bank.IsEmpty || isClean)
                    {
                        bankControl.SetBank(bank.BankColour, bank.BankName, isClean);
                        bankControl.SetCalled(true);
                        continue;
                    }
                    // An empty called bank in a non-clean layer shows as empty and not called.
                    bankControl.SetEmpty();
                    bankControl.SetCalled(false);
                    continue;
                }
                if (bank.IsEmpty)
                {
                    bankControl.SetEmpty();
                }
                else
                {
                    bankControl.SetBank(bank.BankColour, bank.BankName, isClean);
                }
                bankControl.SetCalled(false);
            }
        }

        /// <summary>
        /// Sends the called layer and bank offset to the tile. The screen gets the same value only
        /// while BankToScreen is selected, so deselecting it freezes what the screen shows.
        /// </summary>
        private void UpdateToCurrentLayer()
        {
            if (m_calledLayer == null || m_calledBank == null)
            {
                return;
            }
            // Same twelve-per-bank offset as OnBankToScreenSelect, but without the fallback for
            // regulars below 1.
            var createLookupTable = new LayerPositionValueEventArgs(m_calledLayer.LayerId, AssignerRegularityHelper.ToIndex(AssignerRegularity.PerBank, m_calledBank.BankRegular) * 12);
            m_assignBankToTileFunction.SendToDisplays(createLookupTable);
            if (m_bankToScreenSelectFunction.Selected) // If BankToScreen is selected, send changes to the display
            {
                m_layerManager.AssignBankToScreen(m_bayRegular, createLookupTable);
            }
        }

        /// <summary>
        /// The offset travels as the bank index of the event, and it uses the cued layer's id, so a
        /// layer must be cued.
        /// </summary>
        internal void SetCuedLayerIndex(int offset)
        {
            SetCuedLayerIndex(m_currentLayer.LayerId, offset);
        }

        internal void SetCuedLayerIndex(string layerId, int offset)
        {
            var newValue = new LayerBankEventArgs(layerId, offset);
            m_layerBankSelectionCtrl.Send(newValue);
        }

        private void OnLayerBankSelectionDisplayChanged(object sender, ValueEventArgs e)
        {
            // Values of other types are ignored here but still clear m_lastLayerBankEvent below.
            var argsPtr = e as LayerBankEventArgs;
            if (argsPtr != null)
            {
                HandleLayerBankValueChanged(argsPtr);
            }
            m_lastLayerBankEvent = argsPtr;
        }

        /// <summary>
        /// Replays the last received layer and bank pick through the same path as a live change.
        /// </summary>
        public void ReapplyLastLayerBankSelectionCtrlValue()
        {
            var lastEvt = m_lastLayerBankEvent;
            if (lastEvt != null)
            {
                HandleLayerBankValueChanged(lastEvt);
            }
        }

        /// <summary>
        /// Order matters. Swap mode is dropped when the pick is not the swapped bank. The original
        /// is stored only outside swap mode, and that must happen before CallBank replaces the
        /// called layer. The layer is then cued, because CallBank looks the bank up in the cued
        /// layer. If the layer id is not found, the bank is called in whatever layer was already
        /// cued.
        /// </summary>
        private void HandleLayerBankValueChanged(LayerBankEventArgs e)
        {
            T.TraceEvent(TraceEventType.Verbose, 0, "m_layerBankSelectionCtrl_DisplayChanged {0} {1}", e.LayerId, e.BankIndex);
            if (!m_swapBlock.IsTheCurrentlySwappedBank(e.LayerId, e.BankIndex))
            {
                m_swapBlock.InSwapMode = false;
            }
            if (!m_swapBlock.InSwapMode) StoreOriginalLayer(e.LayerId, e.BankIndex);
            ChangeCueingLayerTo(e.LayerId);
            CallBank(e.BankIndex);
        }

        /// <summary>
        /// Takes the first non-empty bank of the cued layer with the given regular. When there is
        /// none, nothing changes and nothing is saved.
        /// </summary>
        internal void CallBank(int bankRegular)
        {
            if (m_currentLayer == null)
            {
                return;
            }
            T.TraceEvent(TraceEventType.Information, 0, "CallBank {0}", bankRegular);
            BankMetadata newBank = m_currentLayer.Banks.FirstOrDefault(bank => bank.BankRegular == bankRegular && !bank.IsEmpty);
            if (newBank != null) // Tell LEDs to light up
            {
                newBank.BankOnTile = true;
                // The flag moves from the old called bank to the new one, keeping a single on-tile
                // bank. The old bank may belong to a different layer.
                if (m_calledBank != null && m_calledBank != newBank)
                {
                    m_calledBank.BankOnTile = false;
                }
                m_calledBank = newBank;
                m_calledLayer = m_currentLayer;
                UpdateBanks();
                UpdateToCurrentLayer();
                m_layerManager.CleanGroup();
                m_layerManager.SaveMemory();
            }
        }

        /// <summary>
        /// Builds a window of up to three consecutive names and the cued layer's slot in it. With
        /// five layers: index 0 gives names 0,1,2 and slot 0; index 4 gives names 2,3,4 and slot 2;
        /// index 2 gives names 1,2,3 and slot 1. An out-of-range index yields an empty window,
        /// which disables Next/Prev.
        /// </summary>
        private LayerCueEventArgs CreateCueArgs(List<LayerMetadata> layers, int cuedLayerIndex)
        {
            if (layers == null)
            {
                T.TraceEvent(TraceEventType.Error, 0, "null layer list");
                return new LayerCueEventArgs(new List<string>(), 0);
            }
            if (cuedLayerIndex < 0 || cuedLayerIndex >= layers.Count)
            {
                T.TraceEvent(TraceEventType.Error, 0, "CreateCueArgs() invalid cuedLayerIndex {0}, size of layers list {1}", cuedLayerIndex, layers.Count);
                return new LayerCueEventArgs(new List<string>(), 0);
            }
            if (layers.Count == 0)
            {
                return new LayerCueEventArgs(new List<string>(), 0);
            }
            // An all-empty list shows only the first name when that layer is Temporary, otherwise
            // no names, with slot 0 either way.
            if (layers.All(l => l.IsEmpty))
            {
                if (layers[0].LayerType == LayerType.Temporary)
                {
                    return new LayerCueEventArgs(new List<string> { layers[0].LayerName }, 0);
                }
                return new LayerCueEventArgs(new List<string>(), 0);
            }
            var layerArray = new List<string>();
            int listPosition; // 0 = layer on topmost tile, 1 = layer on middle tile, 2 = layer on bottom tile
            if (layers.Count >= 3)
            {
                if (cuedLayerIndex == 0)
                {
                    layerArray.Add(layers[0].LayerName);
                    layerArray.Add(layers[1].LayerName);
                    layerArray.Add(layers[2].LayerName);
                    listPosition = 0;
                }
                else if (cuedLayerIndex == layers.Count - 1)
                {
                    layerArray.Add(layers[layers.Count - 3].LayerName);
                    layerArray.Add(layers[layers.Count - 2].LayerName);
                    layerArray.Add(layers[layers.Count - 1].LayerName);
                    listPosition = 2;
                }
                else
                {
                    layerArray.Add(layers[cuedLayerIndex - 1].LayerName);
                    layerArray.Add(layers[cuedLayerIndex].LayerName);
                    layerArray.Add(layers[cuedLayerIndex + 1].LayerName);
                    listPosition = 1;
                }
            }
            else if (layers.Count == 2)
            {
                layerArray.Add(layers[0].LayerName);
                layerArray.Add(layers[1].LayerName);
                // With two layers the window is fixed and only the slot follows the cued index.
                listPosition = cuedLayerIndex == 0 ? 0 : 1;
            }
            else
            {
                layerArray.Add(layers[0].LayerName);
                listPosition = 0;
            }
            return new LayerCueEventArgs(layerArray, listPosition);
        }

        public void ForceBankToScreenStateTrue()
        {
            // Goes through the function's input path rather than setting Selected directly as
            // DeselectBankToScreenFunction does.
            m_bankToScreenSelectFunction.InputSelect(true);
        }

        public void InvertLcdDisplay(bool invertLcdDisplay)
        {
            if (_invertLcdDisplay == invertLcdDisplay)
            {
                return;
            }
            _invertLcdDisplay = invertLcdDisplay;
            // The two shared argument instances are reused for every send.
            m_layerCueFunction.SendToDisplays(_invertLcdDisplay ? InverseBitmapDisplay : NormalPresentationLcdDisplay);
        }

        /// <summary>
        /// Unlike InvertLcdDisplay, this keeps no cached state and forwards the value to every bank
        /// control on each call.
        /// </summary>
        public void InvertBankLcdDisplays(bool shouldInvert)
        {
            foreach (var bankControl in m_bankControls)
            {
                bankControl.SetInvertLcdDisplay(shouldInvert);
            }
        }
    }
}
