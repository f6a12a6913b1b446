/*
 * Edits the layers and banks of one tile for a given layer type, keeping the selected tile, layer
 * and bank plus a list of layer metadata loaded from the graphics library. Nested assigner classes
 * act as named channels: their inputs (colours, names, selections, tile id, drag, drop and delete
 * requests) call private methods here, which update the cached metadata and forward changes to the
 * library. The internal callback methods push library-side changes to display channels only when
 * they match the current view. FormatQueue is the central refresh. The constructor must create
 * every channel before its first FormatQueue call, because that call writes to them.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.GenericFunctionLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public partial class DeploymentEditorRegistryTree
    {
        /// <summary>
        /// Bank selection controls, one per ThirtyFour regular. FormatQueue sets
        /// nodeHeaderAndchildUrl true for the selected bank and false for the other banks of the
        /// selected layer.
        /// </summary>
        private readonly BankSelectControl[] _bankControlAssigners;
        /// <summary>
        /// Publishes which bank control is selected. It is built only after _bankControlAssigners
        /// is filled, because its constructor subscribes to every control in the array.
        /// </summary>
        private readonly SelectionChannelAssigner _selectedBankChannelAssigner;
        /// <summary>
        /// Kept in a field, unlike the other button assigners, because FormatQueue calls its
        /// UpdateState after every refresh.
        /// </summary>
        private readonly BankToScreenAssigner _bankToScreenAssigner;

        /// <summary>
        /// Order matters here. The field initializer for _regularsCountAssigner has already run.
        /// Per-layer and per-bank assigners are created before the selection channels that
        /// subscribe to them. Every channel exists before the final FormatQueue writes to them.
        /// </summary>
        public DeploymentEditorRegistryTree(string prefix, LayerType layerType, LineProviderRegistryTree graphicsLibrary)
        {
            _prefix = prefix;
            _graphicsLibrary = graphicsLibrary;
            // Receives channel names; FormatQueue fills it from one library call for Sys and from
            // another for User.
            _channelNamesAssigner = new RegistrySerializerRegistryTree(prefix + "ChannelTileIDsAndNames");
            _ledChannelIdAssigner = new TileIdAssigner(this);
            // The arrays are indexed through AssignerRegularityHelper.ToIndex for the Four
            // regularity; the loop below puts one assigner of each kind into every slot.
            var numLayers = AssignerRegularityHelper.NumRegulars(AssignerRegularity.Four);
            _layerColourAssigner = new LayerColourAssigner[numLayers];
            _layerNameAsigner = new LayerNameAssigner[numLayers];
            _layerEmptyAssigner = new LayerEmptyAssigner[numLayers];
            _layerControlAssgners = new LayerSelectControl[numLayers];
            foreach (var l in AssignerRegularityHelper.AllRegulars(AssignerRegularity.Four))
            {
                var idx = AssignerRegularityHelper.ToIndex(AssignerRegularity.Four, l);
                _layerColourAssigner[idx] = new LayerColourAssigner(this, l);
                _layerNameAsigner[idx] = new LayerNameAssigner(this, l);
                _layerEmptyAssigner[idx] = new LayerEmptyAssigner(this, l);
                _layerControlAssgners[idx] = new LayerSelectControl(this, l);
            }
            // Must follow the loop: the SelectionChannelAssigner constructor attaches a handler to
            // each element of _layerControlAssgners, so a null slot there would throw.
            _selectedLayerChannelAssigner = new SelectionChannelAssigner(prefix + "SelectedLayer", AssignerRegularity.Single, 0, 0, _layerControlAssgners);

            // Holds the layer type for this prefix and routes later changes to SetLayerType. At
            // the end of the constructor its current value, not the layerType argument, decides
            // the type used.
            var layerTypeChannelAssigner = new AddinDesignerRegistryTree(this, _prefix + "LayerType", layerType);
            // Two switches on the same LayerType channel: this one lights On for Sys and the next
            // for User. Neither object is stored in a field.
            new EnumToSwitch<LayerType>(_prefix + "LayerType", AssignerRegularity.Single, 0, 0, _prefix + "SelectSystemLayerType", new[] { "Sys", "System Layers" }, new List<LayerType> { LayerType.Sys }, new Dictionary<LayerType, LedValueEventArgs> { { LayerType.Sys, LedValueEventArgs.On } });
            new EnumToSwitch<LayerType>(_prefix + "LayerType", AssignerRegularity.Single, 0, 0, _prefix + "SelectUserLayerType", new[] { "User", "User Layers" }, new List<LayerType> { LayerType.User }, new Dictionary<LayerType, LedValueEventArgs> { { LayerType.User, LedValueEventArgs.On } });

            // Same per-regular pattern as for layers, using the ThirtyFour regularity for banks.
            var numBanks = AssignerRegularityHelper.NumRegulars(AssignerRegularity.ThirtyFour);
            _bankColorAssigner = new BankColourAssigner[numBanks];
            _bankNameAssigner = new BankNameAssigner[numBanks];
            _bankOnTileAssigner = new BankEmptyAssigner[numBanks];
            _bankControlAssigners = new BankSelectControl[numBanks];

            foreach (var l in AssignerRegularityHelper.AllRegulars(AssignerRegularity.ThirtyFour))
            {
                var idx = AssignerRegularityHelper.ToIndex(AssignerRegularity.ThirtyFour, l);
                _bankColorAssigner[idx] = new BankColourAssigner(this, l);
                _bankNameAssigner[idx] = new BankNameAssigner(this, l);
                _bankOnTileAssigner[idx] = new BankEmptyAssigner(this, l);
                _bankControlAssigners[idx] = new BankSelectControl(this, l);
            }

            // Created only once the bank control array is complete, for the same subscription
            // reason as the layer channel.
            _selectedBankChannelAssigner = new SelectionChannelAssigner(prefix + "SelectedBank",
                                                                             AssignerRegularity.Single, 0, 0, _bankControlAssigners);

            _bankToScreenAssigner = new BankToScreenAssigner(this);
            // The remaining button assigners are constructed and not stored. Each forwards its
            // input to one private operation on this editor.
            new BankEditAssigner(this);
            new BankArrangeAssigner(this);
            new BankDeleteAssigner(this);
            new LayerDragDropAssigner(this);
            new BankDragDropAssigner(this);
            new BankSideDropAssigner(this);
            new LayerSideDropAssigner(this);

            // Hands the regulars assigner to the graphics library under the "Regulars" name. It
            // already exists because field initializers run before the constructor body.
            graphicsLibrary.ExtractAndTestStream(prefix + "Regulars", _regularsCountAssigner);

            // A TileId of 0 makes the next reload ask the library for a tile. Both selections
            // start at regular 1.
            TileId = 0;
            _layerType = layerType;
            _selectedLayer = 1;
            _selectedBank = 1;
            // Overrides the value just stored with the channel's layer type. For User or Sys this
            // goes through SelectTile, which already calls FormatQueue(true) with the remembered
            // per-type tile id, still 0 at this point.
            SetLayerType(layerTypeChannelAssigner.DisconnectReference.EnumValue);
            // Reloads once more. If the earlier reload got a nonzero TileId from the library, this
            // one does not request another.
            FormatQueue(true);
        }

        private readonly string _prefix;
        private LayerType _layerType;
        /// <summary>
        /// The last tile id chosen for each layer type, written by SelectTile. When SetLayerType
        /// switches type, it returns to the tile last used for that type. Both start at 0.
        /// </summary>
        private int _userTileId;
        private int _sysTileId;
        /// <summary>
        /// The selected layer and bank, as regulars counted from 1. BankToScreenAssigner indexes
        /// lists with value - 1 and treats values below 1 as no selection.
        /// </summary>
        private int _selectedLayer;
        private int _selectedBank;
        private readonly LineProviderRegistryTree _graphicsLibrary;
        /// <summary>
        /// Layer metadata for the current tile and type, replaced on every FormatQueue(true). It is
        /// null until the first reload, so FormatQueue(false) and the edit methods depend on the
        /// constructor's reload having run.
        /// </summary>
        private List<LayerMetadata> _layers;
        private readonly RegistrySerializerRegistryTree _channelNamesAssigner;
        /// <summary>
        /// Holds the Regulars of the selected bank, handed to it by FormatQueue. The drag, arrange
        /// and ExtractQueue paths read or change it, then mirror the result into the bank metadata.
        /// </summary>
        private readonly BuilderLoaderRegistryTree _regularsCountAssigner = new BuilderLoaderRegistryTree();
        private readonly TileIdAssigner _ledChannelIdAssigner;
        private readonly LayerColourAssigner[] _layerColourAssigner;
        private readonly LayerNameAssigner[] _layerNameAsigner;
        private readonly LayerEmptyAssigner[] _layerEmptyAssigner;
        private readonly LayerSelectControl[] _layerControlAssgners;

        private readonly SelectionChannelAssigner _selectedLayerChannelAssigner;

        private readonly BankColourAssigner[] _bankColorAssigner;
        private readonly BankNameAssigner[] _bankNameAssigner;
        private readonly BankEmptyAssigner[] _bankOnTileAssigner;

        /// <summary>
        /// The tile being edited. A value of 0 means none yet; FormatQueue(true) resolves it by
        /// asking the library for a tile of the current layer type.
        /// </summary>
        public int TileId
        {
            get;
            private set;
        }

        /// <summary>
        /// Applies a colour from a BankColourAssigner to the bank with that regular, in the
        /// selected layer only. The library is told only when the colour actually changes. The
        /// search stops at the first matching bank, and if none matches nothing happens.
        /// </summary>
        private void SetBankColour(int bank, LedColourType colour)
        {
            foreach (var l in _layers)
            {
                if (l.LayerRegular != _selectedLayer) continue;
                foreach (var b in l.Banks)
                {
                    if (b.BankRegular != bank) continue;
                    if (b.BankColour != colour)
                    {
                        b.BankColour = colour;
                        _graphicsLibrary.AttachStreamAndTestStream(TileId, _layerType, _selectedLayer, bank, colour);
                    }

                    return;
                }
            }
        }

        /// <summary>
        /// Inbound notice of a bank colour change. It is ignored unless tile, layer type and layer
        /// match what this editor shows. Otherwise the colour goes to that bank's colour channel,
        /// and _layers is left as it is.
        /// </summary>
        internal void DisposeTemplate(int tileId, LayerType layerType, int layer, int bank, LedColourType colour)
        {
            if (tileId != TileId || layerType != _layerType || layer != _selectedLayer) return;
            _bankColorAssigner[AssignerRegularityHelper.ToIndex(AssignerRegularity.ThirtyFour, bank)].SendToDisplays(new EnumValueEventArgs<LedColourType>(colour));
        }

        /// <summary>
        /// Same lookup as SetBankColour, but the name is stored and forwarded to the library on
        /// every call, even when it is unchanged.
        /// </summary>
        private void SetBankName(int bank, string name)
        {
            foreach (var l in _layers)
            {
                if (l.LayerRegular != _selectedLayer) continue;
                foreach (var b in l.Banks)
                {
                    if (b.BankRegular != bank) continue;
                    b.BankName = name;
                    _graphicsLibrary.FreeOutlineAndTestStream(TileId, _layerType, _selectedLayer, bank, name);
                    return;
                }
            }
        }

        /// <summary>
        /// Name counterpart of DisposeTemplate: filtered on tile, type and selected layer, then
        /// sent to the bank name channel.
        /// </summary>
        internal void CopyBookmark(int tileId, LayerType layerType, int layer, int bank, string name)
        {
            if (tileId != TileId || layerType != _layerType || layer != _selectedLayer) return;
            _bankNameAssigner[AssignerRegularityHelper.ToIndex(AssignerRegularity.ThirtyFour, bank)].SendToDisplays(new TextValueEventArgs(name));
        }

        /// <summary>
        /// Selecting a bank does not reload from the library. FormatQueue(false) re-marks the
        /// controls, hands the new bank's Regulars to the regulars assigner and refreshes the
        /// send-to-screen state.
        /// </summary>
        private void SelectBank(int bank)
        {
            _selectedBank = bank;
            FormatQueue(false);
        }

        /// <summary>
        /// Any layer regular may be recoloured, not only the selected one. The library is notified
        /// only when the colour differs.
        /// </summary>
        private void SetLayerColour(int layer, LedColourType colour)
        {
            foreach (var l in _layers)
            {
                if (l.LayerRegular != layer) continue;
                if (l.LayerColour != colour)
                {
                    l.LayerColour = colour;
                    _graphicsLibrary.DisposeMethodAndTestStream(TileId, _layerType, layer, colour);
                }

                return;
            }
        }

        /// <summary>
        /// Unlike the bank notices, this filters only on tile and layer type, because FormatQueue
        /// fills every layer's channels regardless of selection.
        /// </summary>
        internal void SplitStub(int tileId, LayerType layerType, int layer, LedColourType colour)
        {
            if (tileId != TileId || layerType != _layerType) return;
            _layerColourAssigner[AssignerRegularityHelper.ToIndex(AssignerRegularity.Four, layer)].SendToDisplays(new EnumValueEventArgs<LedColourType>(colour));
        }

        /// <summary>
        /// Like SetBankName, this writes the name and forwards it without comparing it to the old
        /// one.
        /// </summary>
        private void SetLayerName(int layer, string name)
        {
            foreach (var l in _layers)
            {
                if (l.LayerRegular != layer) continue;
                l.LayerName = name;
                _graphicsLibrary.OrderAssemblyAndTestStream(TileId, _layerType, layer, name);
                return;
            }
        }

        /// <summary>
        /// Filtered on tile and layer type only, then pushed to the layer name channel for that
        /// regular.
        /// </summary>
        internal void AllocateCommand(int tileId, LayerType layerType, int layer, string name)
        {
            if (tileId != TileId || layerType != _layerType) return;
            _layerNameAsigner[AssignerRegularityHelper.ToIndex(AssignerRegularity.Four, layer)].SendToDisplays(new TextValueEventArgs(name));
        }

        /// <summary>
        /// Changing the layer does not reload from the library, but FormatQueue(false) pushes the
        /// banks of the newly selected layer to the bank channels.
        /// </summary>
        private void SelectLayer(int layer)
        {
            _selectedLayer = layer;
            FormatQueue(false);
        }

        /// <summary>
        /// For User or Sys, switching type restores that type's remembered tile through SelectTile,
        /// which reloads. Only a value that is neither falls through to a reload with the current
        /// TileId.
        /// </summary>
        private void SetLayerType(LayerType layerType)
        {
            _layerType = layerType;
            switch (_layerType)
            {
                case LayerType.User:
                    SelectTile(_userTileId);
                    return;
                case LayerType.Sys:
                    SelectTile(_sysTileId);
                    return;
            }

            FormatQueue(true);
        }

        /// <summary>
        /// With reload true, this makes sure a tile id exists, publishes it, refreshes channel
        /// names, reloads _layers and pushes each layer's colour, name and empty flag. In both
        /// modes it then walks _layers. The selected layer's control is marked and its banks'
        /// values are pushed; only the selected bank is marked and has its Regulars handed to the
        /// regulars assigner; other layers' controls are cleared. A call with reload true must come
        /// before any with false.
        /// </summary>
        public void FormatQueue(bool reload)
        {
            if (reload)
            {
                // A tile id of 0 is replaced by one the library supplies for the current type.
                // This id is not written into _userTileId or _sysTileId here.
                if (TileId == 0)
                {
                    switch (_layerType)
                    {
                        case LayerType.User:
                            TileId = _graphicsLibrary.CopyXmlFileAndTestStream();
                            break;
                        case LayerType.Sys:
                            TileId = _graphicsLibrary.CopyAssemblyAndTestStream();
                            break;
                    }
                }

                // Publishes the current tile id on the SelectTile channel.
                _ledChannelIdAssigner.SendToDisplays(new IntValueEventArgs(TileId));

                switch (_layerType)
                {
                    case LayerType.Sys:
                        _channelNamesAssigner.HideTeltanexAndTestStream(_graphicsLibrary.CopyDriveAndTestStream());
                        break;
                    case LayerType.User:
                        _channelNamesAssigner.HideTeltanexAndTestStream(_graphicsLibrary.PublishDeviceAndTestStream());
                        break;
                }

                // The loops below and every edit method work on these objects and send changes
                // back through the library's save calls.
                _layers = _graphicsLibrary.PrintNetworkAndTestStream(TileId, _layerType);

                foreach (var l in _layers)
                {
                    // Layers map to channel slots by their LayerRegular, not by their list
                    // position.
                    var idx = AssignerRegularityHelper.ToIndex(AssignerRegularity.Four, l.LayerRegular);
                    _layerColourAssigner[idx].SendToDisplays(new EnumValueEventArgs<LedColourType>(l.LayerColour));
                    _layerNameAsigner[idx].SendToDisplays(new TextValueEventArgs(l.LayerName));
                    _layerEmptyAssigner[idx].SendToDisplays(new BoolValueEventArgs(l.IsEmpty));
                }
            }

            foreach (var l in _layers)
            {
                var ar = AssignerRegularityHelper.ToIndex(AssignerRegularity.Four, l.LayerRegular);
                // Only the selected layer's banks are pushed, so after each refresh the bank
                // channels show that layer's banks.
                if (l.LayerRegular == _selectedLayer)
                {
                    _layerControlAssgners[ar].nodeHeaderAndchildUrl = true;

                    foreach (var m in l.Banks)
                    {
                        var at = AssignerRegularityHelper.ToIndex(AssignerRegularity.ThirtyFour, m.BankRegular);
                        _bankColorAssigner[at].SendToDisplays(new EnumValueEventArgs<LedColourType>(m.BankColour));
                        _bankNameAssigner[at].SendToDisplays(new TextValueEventArgs(m.BankName));
                        _bankOnTileAssigner[at].SendToDisplays(new BoolValueEventArgs(m.IsEmpty));
                        // With _selectedBank 2, for example, bank regular 2's control is set and
                        // its Regulars go to the regulars assigner, while banks 1 and 3 have their
                        // controls cleared.
                        if (m.BankRegular == _selectedBank)
                        {
                            _bankControlAssigners[at].nodeHeaderAndchildUrl = true;
                            _regularsCountAssigner.UnregisterDomain(m.Regulars);
                        }
                        else
                        {
                            _bankControlAssigners[at].nodeHeaderAndchildUrl = false;
                        }
                    }
                }
                else
                {
                    _layerControlAssgners[ar].nodeHeaderAndchildUrl = false;
                }
            }

            // Runs last, so the button's validity and LED reflect the selection just applied.
            _bankToScreenAssigner.UpdateState();
        }

        /// <summary>
        /// Compares another editor's tile, type, selected layer and selected bank with this one's,
        /// reading its private fields directly, as C# allows within the same class.
        /// </summary>
        internal bool DetachBuilder(DeploymentEditorRegistryTree other)
        {
            return DetachBuilder(other.TileId, other._layerType, other._selectedLayer, other._selectedBank);
        }

        /// <summary>
        /// True only when all four values match the current view.
        /// </summary>
        internal bool DetachBuilder(int tileId, LayerType layerType, int layer, int bank)
        {
            return tileId == TileId && layerType == _layerType &&
                    layer == _selectedLayer && bank == _selectedBank;
        }

        /// <summary>
        /// Records the tile for the current type, so SetLayerType can return to it later, then
        /// reloads everything for that tile.
        /// </summary>
        private void SelectTile(int tileId)
        {
            TileId = tileId;
            switch (_layerType)
            {
                case LayerType.User:
                    _userTileId = TileId;
                    break;
                case LayerType.Sys:
                    _sysTileId = TileId;
                    break;
            }

            FormatQueue(true);
        }

        /// <summary>
        /// Turns the 1-based dragged path regulars into 0-based queries on the regulars assigner;
        /// regulars [1, 3] query 0 and 2. Entries for which PublishDockingPane returns false are
        /// dropped, so the result may be shorter than the dragged list.
        /// </summary>
        private List<RegularAndRegularity> GetDraggedRegulars(BankCopyContainer container)
        {
            var result = new List<RegularAndRegularity>();
            foreach (var l in container.DraggedPathRegulars)
            {
                AssignerRegularity ar;
                int at;
                if (_regularsCountAssigner.PublishDockingPane(l - 1, out at, out ar))
                {
                    result.Add(new RegularAndRegularity(ar, at));
                }
            }
            return result;
        }

        /// <summary>
        /// The destination is converted to 0-based, and the library's result decides the BankEdit
        /// LED.
        /// </summary>
        private bool EditBank(BankCopyContainer container)
        {
            return _graphicsLibrary.BatchBuildImageAndTestStream(this, container.DestinationPathRegular - 1, GetDraggedRegulars(container));
        }

        /// <summary>
        /// Collects the dragged layers by list position (regular n at index n - 1) and hands them
        /// to the library with a 0-based destination. When _layers is empty the library receives an
        /// empty list.
        /// </summary>
        private bool DragDropLayers(BankCopyContainer container)
        {
            var layers = new List<LayerMetadata>();
            if (_layers.Count > 0)
            {
                foreach (var l in container.DraggedPathRegulars)
                {
                    layers.Add(_layers[l - 1]);
                }
            }

            return _graphicsLibrary.RemovePaneAndTestStream(this, layers, container.DestinationPathRegular - 1);
        }

        /// <summary>
        /// Collects the dragged banks of the selected layer by position and passes that layer's
        /// LayerId with them. If no layer matches the selection, layerID stays null and the bank
        /// list is empty.
        /// </summary>
        private bool DragDropBanks(BankCopyContainer container)
        {
            var banks = new List<BankMetadata>();
            string layerID = null;
            foreach (var l in _layers)
            {
                if (l.LayerRegular != _selectedLayer) continue;
                foreach (var regular in container.DraggedPathRegulars)
                {
                    banks.Add(l.Banks[regular - 1]);
                }
                layerID = l.LayerId;
                break;
            }

            return _graphicsLibrary.ViewDriveAndTestStream(this, layerID, banks, container.DestinationPathRegular - 1);
        }

        /// <summary>
        /// Copies the given layers' names, colours and bank contents onto this editor's layers,
        /// starting at startIndex; startIndex 2 with two sources writes positions 2 and 3. Sources
        /// that land past the end are skipped, as is any position whose layer already has the same
        /// LayerId. Banks pair by position, up to the shorter of the two lists, and each is saved
        /// after copying. Returns true in every case.
        /// </summary>
        internal bool ReduceFile(List<LayerMetadata> layers, int startIndex)
        {
            for (var i = 0; i < layers.Count; i++)
            {
                var next = layers[i];
                if (startIndex + i >= _layers.Count) continue;
                var layer = _layers[startIndex + i];
                if (next.LayerId == layer.LayerId) continue;
                layer.LayerName = next.LayerName;
                layer.LayerColour = next.LayerColour;
                for (var j = 0; j < layer.Banks.Count; j++)
                {
                    if (j >= next.Banks.Count) continue;
                    var sourceBank = next.Banks[j];
                    var destBank = layer.Banks[j];
                    destBank.BankName = sourceBank.BankName;
                    destBank.BankColour = sourceBank.BankColour;
                    // A new list with new RegularAndRegularity items, so a later edit to one
                    // bank's entries does not show up in the other bank.
                    destBank.Regulars = new List<RegularAndRegularity>();
                    foreach (var regular in sourceBank.Regulars)
                    {
                        destBank.Regulars.Add(new RegularAndRegularity(regular.Regularity, regular.Regular));
                    }

                    _graphicsLibrary.SaveDeploymentAndTestStream(TileId, layer, destBank);
                }
            }

            return true;
        }

        /// <summary>
        /// Bank counterpart of ReduceFile, limited to the selected layer. It copies banks into
        /// positions startIndex onward, skips those past the end and saves each one. It returns
        /// false only when the source layer is the selected layer itself; if no layer is selected,
        /// it returns true without changes.
        /// </summary>
        internal bool FreeAddin(string layerId, List<BankMetadata> banks, int startIndex)
        {
            foreach (var l in _layers)
            {
                if (l.LayerRegular != _selectedLayer) continue;
                if (l.LayerId == layerId)
                {
                    return false; //Do not allow a layer to be made a duplicate of itself.
                }

                for (var i = 0; i < banks.Count; i++)
                {
                    var next = banks[i];
                    if (i + startIndex >= l.Banks.Count) continue;
                    var bank = l.Banks[i + startIndex];
                    bank.BankName = next.BankName;
                    bank.BankColour = next.BankColour;
                    bank.Regulars = new List<RegularAndRegularity>();
                    foreach (var regular in next.Regulars)
                    {
                        bank.Regulars.Add(new RegularAndRegularity(regular.Regularity, regular.Regular));
                    }

                    _graphicsLibrary.SaveDeploymentAndTestStream(TileId, l, bank);
                }

                break;
            }

            return true;
        }

        /// <summary>
        /// Reorders regulars within the selected bank. The regulars assigner rearranges its own
        /// list from the dragged positions and the 0-based destination, and its resulting Regulars
        /// are copied into a new list on the selected bank, which is then saved. Returns false if
        /// the selected layer or bank is missing from _layers.
        /// </summary>
        private bool ArrangeBank(BankCopyContainer container)
        {
            var destBank = container.DestinationPathRegular - 1;
            var draggedBanks = container.DraggedPathRegulars;
            var regulars = GetDraggedRegulars(container);
            _regularsCountAssigner.CleanPane(destBank, regulars, draggedBanks, 2);
            var template = _layers.FirstOrDefault(IsSelectedLayer);
            if (template == null) return false;
            var bankTemplate = template.Banks.FirstOrDefault(IsSelectedBank);
            if (bankTemplate == null) return false;
            bankTemplate.Regulars = new List<RegularAndRegularity>(_regularsCountAssigner.Regulars);
            _graphicsLibrary.SaveDeploymentAndTestStream(TileId, template, bankTemplate);
            return true;
        }

        /// <summary>
        /// Swaps the contents of two banks in the selected layer, using only the first dragged
        /// regular; dragging 2 onto 5 swaps positions 1 and 4. Each object stays in place and keeps
        /// its BankRegular, while BankOnTile, colour, name and the Regulars list reference are
        /// exchanged. Both banks are saved. Out-of-range positions end the loop with no change, and
        /// the result is true in every case.
        /// </summary>
        private bool SwapBanks(BankCopyContainer container)
        {
            var draggedId = container.DraggedPathRegulars[0] - 1;
            var destinationId = container.DestinationPathRegular - 1;

            foreach (var l in _layers)
            {
                if (l.LayerRegular != _selectedLayer) continue;
                if (draggedId < 0 || draggedId >= l.Banks.Count || destinationId < 0 || destinationId >= l.Banks.Count)
                    break;

                var tmpEnd = l.Banks[draggedId].BankOnTile;
                var tmpColor = l.Banks[draggedId].BankColour;
                var tmpName = l.Banks[draggedId].BankName;
                var tmpRegulars = l.Banks[draggedId].Regulars;

                l.Banks[draggedId].BankOnTile = l.Banks[destinationId].BankOnTile;
                l.Banks[draggedId].BankColour = l.Banks[destinationId].BankColour;
                l.Banks[draggedId].BankName = l.Banks[destinationId].BankName;
                l.Banks[draggedId].Regulars = l.Banks[destinationId].Regulars;

                l.Banks[destinationId].BankOnTile = tmpEnd;
                l.Banks[destinationId].BankColour = tmpColor;
                l.Banks[destinationId].BankName = tmpName;
                l.Banks[destinationId].Regulars = tmpRegulars;

                _graphicsLibrary.SaveDeploymentAndTestStream(TileId, l, l.Banks[draggedId]);
                _graphicsLibrary.SaveDeploymentAndTestStream(TileId, l, l.Banks[destinationId]);
                _graphicsLibrary.CloneMenuAndTestStream(false, true);
                break;
            }

            return true;
        }

        /// <summary>
        /// Same exchange for whole layers, by list position. Colour, name and the Banks list
        /// reference move, while each LayerMetadata keeps its LayerId and LayerRegular. Returns
        /// true even when a position is out of range.
        /// </summary>
        private bool SwapLayers(BankCopyContainer container)
        {
            var draggedId = container.DraggedPathRegulars[0] - 1;
            var destinationId = container.DestinationPathRegular - 1;

            if (draggedId >= 0 && draggedId < _layers.Count && destinationId >= 0 && destinationId < _layers.Count)
            {
                var tmpColor = _layers[draggedId].LayerColour;
                var tmpName = _layers[draggedId].LayerName;
                var tmpBanks = _layers[draggedId].Banks;

                _layers[draggedId].LayerColour = _layers[destinationId].LayerColour;
                _layers[draggedId].LayerName = _layers[destinationId].LayerName;
                _layers[draggedId].Banks = _layers[destinationId].Banks;

                _layers[destinationId].LayerColour = tmpColor;
                _layers[destinationId].LayerName = tmpName;
                _layers[destinationId].Banks = tmpBanks;

                _graphicsLibrary.CloneMenuAndTestStream(true, true);
            }

            return true;
        }

        /// <summary>
        /// Applies the same index and regulars to the regulars assigner and to the selected bank's
        /// stored Regulars, then saves that bank, keeping the two in step.
        /// </summary>
        internal void ExtractQueue(int index, List<RegularAndRegularity> regulars)
        {
            _regularsCountAssigner.UnregisterDomain(index, regulars);

            foreach (var l in _layers)
            {
                if (l.LayerRegular != _selectedLayer) continue;
                foreach (var b in l.Banks)
                {
                    if (b.BankRegular != _selectedBank) continue;
                    BuilderLoaderRegistryTree.UnregisterDomain(b.Regulars, index, regulars);
                    _graphicsLibrary.SaveDeploymentAndTestStream(TileId, l, b);
                    return;
                }
            }
        }

        private void DeleteTiles(TileDeleteContainer container)
        {
            // Converts the path regulars to 0-based indices; [2, 5] becomes [1, 4]. The list is
            // copied first so the loop can overwrite each slot in place.
            var banks = new List<int>(container.PathRegulars);
            int tile;
            for (tile = 0; tile < container.PathRegulars.Count; tile++)
                banks[tile] = container.PathRegulars[tile] - 1;

            var changed = false;

            // Each layer falls into one of three cases. A layer listed in LayerRegulars is reset
            // whole, including a name of "User" plus its regular (layer 3 becomes "User 3"). In
            // the selected layer, banks listed in BankRegulars are reset fully, and otherwise only
            // the selected bank loses the listed path indices. Layers neither listed nor selected
            // are left alone.
            foreach (var l in _layers)
            {
                if (container.LayerRegulars.IndexOf(l.LayerRegular) >= 0)
                {
                    changed = true;
                    foreach (var b in l.Banks)
                    {
                        ClearBank(l, b, Enumerable.Range(0, 12).ToList()); // Clear all banks assigned to the channel
                        b.BankColour = LedColourType.White;
                        b.BankName = string.Empty; // Set name to blank
                    }
                    l.LayerColour = LedColourType.White; // Reset color properties
                    l.LayerName = "User " + l.LayerRegular; // Reset display name
                }
                else if (l.LayerRegular == _selectedLayer)
                {
                    foreach (var b in l.Banks)
                    {
                        if (container.BankRegulars.IndexOf(b.BankRegular) >= 0)
                        {
                            ClearBank(l, b, Enumerable.Range(0, 12).ToList()); // Clear all banks assigned to the channel
                            b.BankColour = LedColourType.White;
                            b.BankName = string.Empty; // Set name to blank 
                        }
                        else if (b.BankRegular == _selectedBank && banks.Any())
                        {
                            ClearBank(l, b, banks); // Clear only selected banks
                        }
                    }
                }
            }
            // changed is true only when a whole layer was reset, and it is passed as the first
            // argument. SwapLayers passes true and SwapBanks passes false in that position.
            _graphicsLibrary.CloneMenuAndTestStream(changed, true);
        }

        /// <summary>
        /// Applies the static RegisterQueue to the bank's Regulars with the given indices, then
        /// saves the bank. DeleteTiles passes indices 0 to 11 for a full clear.
        /// </summary>
        private void ClearBank(LayerMetadata layer, BankMetadata bank, List<int> indices)
        {
            BuilderLoaderRegistryTree.RegisterQueue(bank.Regulars, indices);
            _graphicsLibrary.SaveDeploymentAndTestStream(TileId, layer, bank);
        }

        /// <summary>
        /// Predicates used by FirstOrDefault in ArrangeBank to find the selected layer and bank.
        /// </summary>
        private bool IsSelectedLayer(LayerMetadata layer)
        {
            return layer.LayerRegular == _selectedLayer;
        }

        private bool IsSelectedBank(BankMetadata bank)
        {
            return bank.BankRegular == _selectedBank;
        }

        /// <summary>
        /// Colour channel for one layer regular. Input goes to SetLayerColour with this assigner's
        /// Regular, and SplitStub pushes library-side changes back through SendToDisplays.
        /// </summary>
        private class LayerColourAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;
            /// <summary>
            /// Static, so every LayerColourAssigner shares one filter delegate, created on first
            /// use.
            /// </summary>
            private static Func<LedColourType, bool> _ledColourValidation;

            public LayerColourAssigner(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "LayerColour", AssignerRegularity.Four, regular, 0,
                      DisplayAs.LedColor, null)
            {
                _owner = owner;
            }

            /// <summary>
            /// Offers every LedColourType value except Off as a valid choice. PrepareData is
            /// created on the first call and reused after that. The Debug.Assert checks it has the
            /// enum type expected here before the base implementation runs.
            /// </summary>
            protected override void CollatePrepareData()
            {
                if (PrepareData == null)
                    PrepareData = new EnumPrepareEventArgs<LedColourType>();
                
                var epea = PrepareData as EnumPrepareEventArgs<LedColourType>;
                Debug.Assert(epea != null);
                var l = Enum.GetValues(typeof (LedColourType)).Cast<LedColourType>();
                if (_ledColourValidation == null)
                    _ledColourValidation = IsSelectableColour;
                epea.ValidEnumEntries = l.Where(_ledColourValidation).ToArray();
                base.CollatePrepareData();
            }

            /// <summary>
            /// Input that is not a colour value is ignored.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                var cea = e as EnumValueEventArgs<LedColourType>;
                if (cea != null)
                    _owner.SetLayerColour(Regular, cea.EnumValue);
            }

            private static bool IsSelectableColour(LedColourType colour)
            {
                return colour != LedColourType.Off;
            }
        }

        /// <summary>
        /// Bank colour channel. Its Regular is a bank regular, and SetBankColour applies it within
        /// the selected layer.
        /// </summary>
        private class BankColourAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;
            /// <summary>
            /// A separate static from the one in LayerColourAssigner, because static fields belong
            /// to each class.
            /// </summary>
            private static Func<LedColourType, bool> _ledColourValidation;

            public BankColourAssigner(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "BankColour", AssignerRegularity.ThirtyFour, regular, 0,
                      DisplayAs.LedColor, null)
            {
                _owner = owner;
            }

            protected override void CollatePrepareData()
            {
                if (PrepareData == null)
                    PrepareData = new EnumPrepareEventArgs<LedColourType>();
                
                var epea = PrepareData as EnumPrepareEventArgs<LedColourType>;
                Debug.Assert(epea != null);
                var l = Enum.GetValues(typeof (LedColourType)).Cast<LedColourType>();
                if (_ledColourValidation == null)
                    _ledColourValidation = IsSelectableColour;
                epea.ValidEnumEntries = l.Where(_ledColourValidation).ToArray();
                base.CollatePrepareData();
            }

            protected override void Input(ValueEventArgs e)
            {
                var cea = e as EnumValueEventArgs<LedColourType>;
                if (cea != null)
                    _owner.SetBankColour(Regular, cea.EnumValue);
            }

            private static bool IsSelectableColour(LedColourType colour)
            {
                return colour != LedColourType.Off;
            }
        }

        /// <summary>
        /// Layer name channel. Text input becomes a SetLayerName call for this regular; other
        /// argument types are ignored.
        /// </summary>
        private class LayerNameAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public LayerNameAssigner(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "LayerName", AssignerRegularity.Four, regular, 0,
                      DisplayAs.Ascii, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var tea = e as TextValueEventArgs;
                if (tea != null)
                    _owner.SetLayerName(Regular, tea.TxtValue);
            }
        }

        /// <summary>
        /// Bank name channel. Text goes to SetBankName, which acts only on the selected layer.
        /// </summary>
        private class BankNameAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankNameAssigner(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "BankName", AssignerRegularity.ThirtyFour, regular, 0,
                      DisplayAs.Ascii, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var tea = e as TextValueEventArgs;
                if (tea != null)
                    _owner.SetBankName(Regular, tea.TxtValue);
            }
        }

        /// <summary>
        /// Selection button for one layer. Only a true selection calls SelectLayer; FormatQueue
        /// then clears nodeHeaderAndchildUrl on the other layer controls.
        /// </summary>
        private class LayerSelectControl : CommandStreamRegistryTree
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public LayerSelectControl(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "SelectLayer", regular, AssignerRegularity.Four)
            {
                _owner = owner;
            }

            protected override void AttachAspect(bool selected)
            {
                if (selected)
                    _owner.SelectLayer(Regular);
            }
        }

        /// <summary>
        /// Reports the current selection among a set of controls. It subscribes to parentGenerator
        /// on each control given, so the set must be complete when it is constructed. Input is
        /// ignored, so the channel only sends.
        /// </summary>
        private class SelectionChannelAssigner : AssignerFunction
        {
            private readonly IEnumerable<CommandStreamRegistryTree> _controls;

            public SelectionChannelAssigner(string name, AssignerRegularity regularity, int regular,
                int subRegular, IEnumerable<CommandStreamRegistryTree> controls)
                : base(name, regularity, regular, subRegular,
                      DisplayAs.HorizontalBarList, null)
            {
                _controls = controls;

                foreach (var x in _controls)
                    x.parentGenerator +=
                        OnControlChanged;
            }

            /// <summary>
            /// When a control reports with nodeHeaderAndchildUrl set, this sends that control's
            /// regularity and regular to the displays; controls with the flag clear send nothing.
            /// It returns true either way.
            /// </summary>
            private bool OnControlChanged(
                CommandStreamRegistryTree control,
                bool state)
            {
                if (control.nodeHeaderAndchildUrl)
                    this.SendToDisplays(new RegularityRegularValueEventArgs(control.Regularity, control.Regular));
                return true;
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Selection button for one bank regular. Only a true selection calls SelectBank, which
        /// re-marks the controls through FormatQueue(false).
        /// </summary>
        private class BankSelectControl : CommandStreamRegistryTree
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankSelectControl(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "SelectBank", regular, AssignerRegularity.ThirtyFour)
            {
                _owner = owner;
            }

            protected override void AttachAspect(bool selected)
            {
                if (selected)
                    _owner.SelectBank(Regular);
            }
        }

        private partial class AddinDesignerRegistryTree : ReferenceContextRegistryTree<LayerType>
        {
            private readonly DeploymentEditorRegistryTree childContainer;

            /// <summary>
            /// Applies the channel's current LayerType to the owner, which switches tile and
            /// reloads through SetLayerType.
            /// </summary>
            protected override void UpdateHardware()
            {
                childContainer.SetLayerType(DisconnectReference.EnumValue);
            }
        }

        /// <summary>
        /// Tile id channel. Integer input selects that tile for the current layer type, and
        /// FormatQueue sends the current id out on it.
        /// </summary>
        private class TileIdAssigner : IntAssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public TileIdAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "SelectTile", AssignerRegularity.Single, 0, 0, DisplayAs.Number, null)
            {
                _owner = owner;
            }

            public override void IntInput(IntValueEventArgs e)
            {
                _owner.SelectTile(e.IntValue);
            }
        }

        /// <summary>
        /// Push button that sends the selected bank to the screen. The constructor creates a
        /// separate BankToScreenControl, subscribes to its DisplayChanged and assigns it by name;
        /// the positions reported there decide the LED state.
        /// </summary>
        private class BankToScreenAssigner : AssignerFunction
        {
            private DeploymentEditorRegistryTree _owner;
            private AutoEventAssignerControl _bankToScreenControl;
            private LayerPositionValueEventArgs _lastPosition;

            public BankToScreenAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "SendBankToScreen", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
                _bankToScreenControl = new AutoEventAssignerControl(owner._prefix + "BankToScreenControl", AssignerRegularity.One);
                _bankToScreenControl.DisplayChanged += OnBankToScreenChanged;
                Assigner.TheAssigner.AssignByName(_bankToScreenControl, "AssignGuiBankToScreen", AssignerRegularity.Single);
            }

            /// <summary>
            /// Treated as empty when there is no layer data or no selection. Otherwise it indexes
            /// by position (layer regular n at index n - 1, and the same for banks), so list order
            /// must match the regulars.
            /// </summary>
            private bool IsSelectedBankEmpty
            {
                get
                {
                    if (_owner._layers == null || _owner._layers.Count <= 0 ||
                          _owner._selectedLayer < 1 || _owner._selectedBank < 1)
                    {
                        return true;
                    }
                    return _owner._layers[_owner._selectedLayer - 1].Banks[_owner._selectedBank - 1].IsEmpty;
                }
            }

            /// <summary>
            /// Keeps the last reported position. A value of another type leaves null, and
            /// UpdateState then does nothing.
            /// </summary>
            private void OnBankToScreenChanged(object sender, ValueEventArgs e)
            {
                _lastPosition = e as LayerPositionValueEventArgs;
                UpdateState();
            }

            /// <summary>
            /// Nothing is sent for an empty bank. Otherwise it sends the selected layer's LayerId
            /// with an offset of (bank - 1) * 12, so bank 3 gives 24, and it logs the request with
            /// the layer name.
            /// </summary>
            protected override void Input(ValueEventArgs e)
            {
                if (IsSelectedBankEmpty) return;

                _bankToScreenControl.Send(new LayerPositionValueEventArgs(_owner._layers[_owner._selectedLayer - 1].LayerId, (_owner._selectedBank - 1) * 12));
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0,
                    "User requested loading of the bank {0} to screen", _owner._layers[_owner._selectedLayer - 1].LayerName);
            }

            /// <summary>
            /// Does nothing until a position has been reported. An empty selection marks input and
            /// output invalid with the LED Off. A reported position whose LayerName equals the
            /// selected layer's LayerId and whose index equals the bank offset lights the LED;
            /// selected bank 2 matches only index 12. Any other position leaves the button valid
            /// but Off.
            /// </summary>
            internal void UpdateState()
            {
                if (_lastPosition == null) return;

                if (IsSelectedBankEmpty)
                {
                    SetInputValidity(InputValidity.Invalid, true);
                    SetOutputValidity(OutputValidity.Invalid, true);
                    SendToDisplays(LedValueEventArgs.Off);
                    return;
                }

                if (_lastPosition.LayerName == _owner._layers[_owner._selectedLayer - 1].LayerId &&
                    _lastPosition.LayerIndex == (_owner._selectedBank - 1) * 12)
                {
                    SetInputValidity(InputValidity.Valid, true);
                    SetOutputValidity(OutputValidity.Valid, true);
                    SendToDisplays(LedValueEventArgs.On);
                    return;
                }

                SetInputValidity(InputValidity.Valid, true);
                SetOutputValidity(OutputValidity.Valid, true);
                SendToDisplays(LedValueEventArgs.Off);
            }
        }

        /// <summary>
        /// Each button assigner from here on ignores input that is not a
        /// BankCopyContainerValueEventArgs or has a null container, calls one editor operation and
        /// shows the result on its LED. This one runs EditBank.
        /// </summary>
        private class BankEditAssigner : AssignerFunction
        {
            private DeploymentEditorRegistryTree _owner;

            public BankEditAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "BankEdit", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var bcea = e as BankCopyContainerValueEventArgs;
                if (bcea == null)
                    return;

                if (bcea.BankCopyContainer != null)
                {
                    if (_owner.EditBank(bcea.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                    }
                    else
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }

        /// <summary>
        /// Runs ArrangeBank. The LED goes Off when the selected layer or bank is missing.
        /// </summary>
        private class BankArrangeAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankArrangeAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "BankArrange", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var bcea = e as BankCopyContainerValueEventArgs;
                if (bcea == null)
                    return;

                if (bcea.BankCopyContainer != null)
                {
                    if (_owner.ArrangeBank(bcea.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                    }
                    else
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }

        /// <summary>
        /// Runs SwapBanks, which returns true even when nothing was swapped, so the LED shows On
        /// for every request that carries a container.
        /// </summary>
        private class BankSideDropAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankSideDropAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "BankSideDrop", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var bcea = e as BankCopyContainerValueEventArgs;
                if (bcea == null)
                    return;

                if (bcea.BankCopyContainer != null)
                {
                    if (_owner.SwapBanks(bcea.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                    }
                    else
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }

        /// <summary>
        /// Runs SwapLayers. As with SwapBanks, the LED shows On for every request that carries a
        /// container.
        /// </summary>
        private class LayerSideDropAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public LayerSideDropAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "LayerSideDrop", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var bcea = e as BankCopyContainerValueEventArgs;
                if (bcea == null)
                    return;

                if (bcea.BankCopyContainer != null)
                {
                    if (_owner.SwapLayers(bcea.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                    }
                    else
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }

        /// <summary>
        /// Delete requests carry a TileDeleteContainer instead, and they give no LED feedback.
        /// </summary>
        private class BankDeleteAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankDeleteAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "BankDelete", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var tdcea = e as TileDeleteContainerValueEventArgs;
                if (tdcea == null)
                    return;

                if (tdcea.TileDeleteContainer != null)
                {
                    _owner.DeleteTiles(tdcea.TileDeleteContainer);
                }
            }
        }

        /// <summary>
        /// Runs DragDropLayers; its success comes from the graphics library.
        /// </summary>
        private class LayerDragDropAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public LayerDragDropAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "LayerDragDrop", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var bcea = e as BankCopyContainerValueEventArgs;
                if (bcea == null)
                    return;

                if (bcea.BankCopyContainer != null)
                {
                    if (_owner.DragDropLayers(bcea.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                    }
                    else
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }

        /// <summary>
        /// Runs DragDropBanks on the selected layer; the LED reflects the library's result.
        /// </summary>
        private class BankDragDropAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankDragDropAssigner(DeploymentEditorRegistryTree owner)
                : base(owner._prefix + "BankDragDrop", AssignerRegularity.Single, 0, 0, DisplayAs.PushButton, null)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
                var bcea = e as BankCopyContainerValueEventArgs;
                if (bcea == null)
                    return;

                if (bcea.BankCopyContainer != null)
                {
                    if (_owner.DragDropBanks(bcea.BankCopyContainer))
                    {
                        SendToDisplays(LedValueEventArgs.On);
                    }
                    else
                    {
                        SendToDisplays(LedValueEventArgs.Off);
                    }
                }
            }
        }

        /// <summary>
        /// Flag showing whether a layer is empty. It is created with InputValidity.Invalid and has
        /// an empty Input, so only FormatQueue writes it.
        /// </summary>
        private class LayerEmptyAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public LayerEmptyAssigner(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "LayerEmpty", AssignerRegularity.Four, regular,
                      0, DisplayAs.Ascii, null, InputValidity.Invalid)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// The same flag for the banks of the selected layer, written by FormatQueue alongside each
        /// bank's colour and name.
        /// </summary>
        private class BankEmptyAssigner : AssignerFunction
        {
            private readonly DeploymentEditorRegistryTree _owner;

            public BankEmptyAssigner(DeploymentEditorRegistryTree owner, int regular)
                : base(owner._prefix + "BankEmpty", AssignerRegularity.ThirtyFour, regular,
                      0, DisplayAs.Ascii, null, InputValidity.Invalid)
            {
                _owner = owner;
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }
    }
}
