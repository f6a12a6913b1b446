using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    public class AddinList
    {
        //The source assigner unique identifier
        private readonly string sourceId;

        //Selected tile
        //0 = none
        private int tileId;

        //Layer type for selected tile
        private LayerType layerType;

        //Tile kept while no layer type is selected
        private int unsetTypeTileId;

        //Tile kept for the System layer type
        private int systemTileId;

        //Layer number for selected tile
        private int selectedLayer;

        //Bank number for selected tile
        private int selectedBank;

        //Command manager instance
        private readonly CommandManager commandManager;

        //Copy of metadata structure for all Layers of the selected tile
        //Layer number is used as index
        private List<LayerMetadata> layers;

        //Tile IDs and names
        private readonly DialogAttribute tileIdsAndNames;

        //Tile output
        private readonly TileOutput tileOutput;

        //Layer colour (LedColour type)
        private readonly LayerColourFunction[] layerColours;

        //Layer text (material)
        private readonly LayerNameFunction[] layerNames;

        //Layer picker
        private readonly LayerSelector[] layerSelectors;

        //Selected layer
        private readonly SelectionOutput selectedLayerOutput;

        //Bank colour
        private readonly BankColourFunction[] bankColours;

        //Bank Text
        private readonly BankNameFunction[] bankNames;

        //Bank picker
        private readonly BankSelector[] bankSelectors;

        //Selected bank
        private readonly SelectionOutput selectedBankOutput;

        //Sends the selected bank to screen and shows whether it is on screen
        private readonly AddinList.BankToScreen bankToScreen;

        //Regulars for curently selected Tile (material)
        private readonly OptionsResolver regulars = new OptionsResolver();

        //Layer type definition (System or User) (binary)
        private readonly LayerTypeSelector[] layerTypeSelectors = new LayerTypeSelector[2];

        //Constructor - this is the "main" function of the class
        public AddinList(string   sourceId, LayerType   layerType, CommandManager   commandManager)
        {
            //Save source assigner id
            this.sourceId   = sourceId;

            //Save ref to command manager
            this.commandManager = commandManager;

            //Create tile IDs and names
            tileIdsAndNames = new DialogAttribute(sourceId + "ChannelTileIDsAndNames");

            //Create tile output
            tileOutput =  new TileOutput(this);

            //Create Layer colour, text and picker for all layers
            int   layerCount = AssignerRegularityHelper.Max(AssignerRegularity.Selector) - AssignerRegularityHelper.Min(AssignerRegularity.Selector)+1;
            // One entry per layer number in the Selector range. For example, a range of 1 to 8
            // gives 8 slots, with layer n in slot n-1.
            layerColours =  new LayerColourFunction[layerCount];
            layerNames =  new LayerNameFunction[layerCount];
            layerSelectors =  new LayerSelector[layerCount];

            for (int layer = AssignerRegularityHelper.Min(AssignerRegularity.Selector) ;layer <= AssignerRegularityHelper.Max(AssignerRegularity.Selector) ;layer++)
            {
                int   index = layer - AssignerRegularityHelper.Min(AssignerRegularity.Selector);
                layerColours[index] =  new LayerColourFunction(this, layer);
                layerNames[index] =  new LayerNameFunction(this, layer);
                layerSelectors[index] =  new LayerSelector(this, layer);
            }

            //Create Layer picker
            selectedLayerOutput =  new SelectionOutput (sourceId + "SelectedLayer", AssignerRegularity.Pieces, 0, 0, layerSelectors);

            //Create Layer type definition
            layerTypeSelectors[0] = new LayerTypeSelector(this, 1);
            // The selector indexes 1 and 2 map to System and User in LayerTypeSelector.
            layerTypeSelectors[1] = new LayerTypeSelector(this, 2);

            //Create Bank colour for all banks
            int   bankCount = AssignerRegularityHelper.Max(AssignerRegularity.Strips) - AssignerRegularityHelper.Min(AssignerRegularity.Strips)+1;
            bankColours = new BankColourFunction[bankCount];
            bankNames = new BankNameFunction[bankCount];
            bankSelectors = new BankSelector[bankCount];

            for (int bank = AssignerRegularityHelper.Min(AssignerRegularity.Strips) ;bank <= AssignerRegularityHelper.Max(AssignerRegularity.Strips) ;bank++)
            {
                int   index = bank - AssignerRegularityHelper.Min(AssignerRegularity.Strips);
                bankColours[index] =  new BankColourFunction(this, bank);
                bankNames[index] =  new BankNameFunction(this, bank);
                bankSelectors[index] =  new BankSelector(this, bank);
            }

            //Create Bank picker
            selectedBankOutput =  new SelectionOutput (sourceId + "SelectedBank", AssignerRegularity.Pieces, 0, 0, bankSelectors);

            //Create Bank to screen
            bankToScreen =  new BankToScreen(this);

            //Create Bank Edit
            new BankEdit(this);

            //Create Bank Arrange
            new BankArrange(this);

            //Create Bank Delete
            new BankDelete(this);

            //Create Layer drag drop
            new LayerDragDrop(this);

            //Create Bank drag drop
            new BankDragDrop(this);

            //Create Bank Side drop
            new BankSideDrop(this);

            //Create Layer side drop
            new LayerSideDrop(this);

            // Registered once for this source; SaveDialog later only changes its contents.
            commandManager.AddToolbox(sourceId + "Regulars", regulars);

            // Starts with no tile, layer 1 and bank 1. The reload below then picks a tile for
            // unset and System types.
            this.tileId = 0;
            this.layerType = layerType;
            this.selectedLayer = 1;
            this.selectedBank = 1;

            // The first load must be a full reload, because layers is null until it runs.
            SaveDialog( true       );
        }

        public void SaveDialog(bool   reload)
        {
            // When reload is false, the cached layers list is reused and only the selection
            // highlights, bank texts and colours are refreshed. The list must already have been
            // loaded by an earlier reload.
            if (reload)
            {
                // A tile of 0 means no tile is selected. A tile is fetched from the command
                // manager only for the unset and System layer types; for User it stays 0.
                if (tileId == 0)
                {
                    if (layerType == default(LayerType))
                    {
                        tileId = commandManager.RebuildSelection();
                    }
                    else if (layerType == LayerType.System)
                    {
                        tileId = commandManager.PrintBookmark();
                    }
                }

                // The tile is sent out before the layers are loaded, so displays show the tile
                // even if the layer load below returns nothing.
                tileOutput.SendToDisplays( new IntValueEventArgs (this.tileId));

                switch (this.layerType)
                {
                    case LayerType.System:
                        tileIdsAndNames.CopyDisk (commandManager.InsertTeltanex());
                        layerTypeSelectors[0].ReduceStore = true;
                        layerTypeSelectors[1].ReduceStore = false;
                        break;
                    case LayerType.User:
                        tileIdsAndNames.CopyDisk (commandManager.HidePane());
                        layerTypeSelectors[0].ReduceStore = false;
                        layerTypeSelectors[1].ReduceStore = true;
                        break;
                }

                // Replaces the whole cached copy. Edits made through the setters below change only
                // this copy and are pushed to the command manager one by one.
                layers = commandManager.InsertBitmap (this.tileId, this.layerType);

                foreach (LayerMetadata   layer in layers)
                {
                    // Layer numbers start at the Selector minimum, so subtracting it gives the
                    // array slot. For example, with a minimum of 1, layer 1 goes into slot 0.
                    int   index = layer.LayerNumber - AssignerRegularityHelper.Min(AssignerRegularity.Selector);
                    layerColours[index].SendToDisplays (new LedValueEventArgs (LedStatus.Flashing, layer.LayerColour, LedColourType.Green));
                    layerNames[index].SendToDisplays (new TextValueEventArgs (layer.LayerName));
                }
            }

            foreach (LayerMetadata   layer in layers)
            {
                int   layerIndex = layer.LayerNumber - AssignerRegularityHelper.Min(AssignerRegularity.Selector);

                // Only the selected layer's banks are drawn, so bank displays always reflect one
                // layer at a time.
                if (layer.LayerNumber == selectedLayer)
                {
                    layerSelectors[layerIndex].ReduceStore = true;

                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        int   bankIndex = bank.BankNumber - AssignerRegularityHelper.Min(AssignerRegularity.Strips);
                        bankColours[bankIndex].SendToDisplays (new LedValueEventArgs (LedStatus.Flashing, bank.BankColour, LedColourType.Green));
                        bankNames[bankIndex].SendToDisplays (new TextValueEventArgs (bank.BankName));

                        if (bank.BankNumber == selectedBank)
                        {
                            bankSelectors[bankIndex].ReduceStore = true;
                            // The regulars toolbox is loaded only from the selected bank. If the
                            // selected bank number is not in the layer, the toolbox keeps its
                            // previous contents.
                            regulars.EnableAspect (bank.Regulars);
                        }
                        else
                        {
                            bankSelectors[bankIndex].ReduceStore = false;
                        }
                    }
                }
                else
                {
                    layerSelectors[layerIndex].ReduceStore = false;
                }
            }

            // Runs on every refresh so the send-to-screen control follows the new selection.
            bankToScreen.UpdateState();
        }

        //Called from Bank colour input
        private void SetBankColour(int   bankNumber, LedColourType   colour)
        {
            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        if (bank.BankNumber == bankNumber)
                        {
                            // An unchanged colour is not sent to the command manager, which avoids
                            // redundant notifications.
                            if (bank.BankColour != colour)
                            {
                                bank.BankColour = colour;
                                // Colour edits always apply to a bank of the selected layer, never
                                // to other layers.
                                commandManager.SearchDisk(tileId, layerType, selectedLayer, bankNumber, colour);
                            }

                            return;
                        }
                    }
                }
            }
        }

        //Called when a Bank colour changed (other modules) - Software event
        internal void CheckForm(int   tile, LayerType   type, int   layerNumber, int   bankNumber, LedColourType   colour)
        {
            // Events for other tiles, layer types or layers are ignored because their banks are
            // not on display.
            if (tile == tileId && type == layerType && layerNumber == selectedLayer)
            {
                bankColours[bankNumber - AssignerRegularityHelper.Min(AssignerRegularity.Strips)].SendToDisplays (new LedValueEventArgs (LedStatus.Flashing, colour, LedColourType.Green));
            }
        }

        //Called from Bank Text input
        private void SetBankName(int   bankNumber, string   name)
        {
            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        if (bank.BankNumber == bankNumber)
                        {
                            // Names are always sent to the command manager, even when they are
                            // unchanged, unlike colours.
                            bank.BankName = name;
                            commandManager.TestWindow(tileId, layerType, selectedLayer, bankNumber, name);
                            return;
                        }
                    }
                }
            }
        }

        //Called when a Bank Name text changed (other modules) - Software event
        internal void TestDockingPane(int   tile, LayerType   type, int   layerNumber, int   bankNumber, string   name)
        {
            if (tile == tileId && type == layerType && layerNumber == selectedLayer)
            {
                bankNames[bankNumber - AssignerRegularityHelper.Min(AssignerRegularity.Strips)].SendToDisplays (new TextValueEventArgs (name));
            }
        }

        //Called from click Layer Colour
        private void SetLayerColour(int   layerNumber, LedColourType   colour)
        {
            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == layerNumber)
                {
                    if (layer.LayerColour != colour)
                    {
                        layer.LayerColour = colour;
                        commandManager.OpenMenuItem(tileId, layerType, layerNumber, colour);
                    }

                    return;
                }
            }
        }

        //Called when a Layer colour changed (other modules) - Software event
        internal void UnregisterOutline(int   tile, LayerType   type, int   layerNumber, LedColourType   colour)
        {
            // Layer events need no layer check, because all layers of the tile are displayed at
            // once.
            if (tile == tileId && type == layerType)
            {
                layerColours[layerNumber - AssignerRegularityHelper.Min(AssignerRegularity.Selector)].SendToDisplays (new LedValueEventArgs (LedStatus.Flashing, colour, LedColourType.Green));
            }
        }

        //Called from click Layer Text (ScrollList)
        private void SetLayerName(int   layerNumber, string   name)
        {
            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == layerNumber)
                {
                    layer.LayerName = name;
                    commandManager.DisposeBuilder(tileId, layerType, layerNumber, name);
                    return;
                }
            }
        }

        //Called when Layer Name text changed (other modules) - Software event
        internal void ClearStore(int   tile, LayerType   type, int   layerNumber, string   name)
        {
            if (tile == tileId && type == layerType)
            {
                layerNames[layerNumber - AssignerRegularityHelper.Min(AssignerRegularity.Selector)].SendToDisplays (new TextValueEventArgs (name));
            }
        }

        //Checks whether another source has the same tile, layer type, layer and bank selected
        //other - the class to check
        //return - true for check pass, false for not
        internal bool DeployBuilder(AddinList   other)
        {
            // All four values must match. The tile, layer type, layer and bank together identify
            // the bank being edited.
            return other.tileId == tileId && other.layerType == layerType && other.selectedLayer == selectedLayer && other.selectedBank == selectedBank;
        }

        //Called from Layer picker when a layer is selected
        private void SelectLayer(int   layerNumber)
        {
            selectedLayer = layerNumber;
            SaveDialog( false        );
        }

        //Called from Bank picker when a bank is selected
        private void SelectBank(int   bankNumber)
        {
            selectedBank = bankNumber;
            SaveDialog( false        );
        }

        //Called from Layer type definition when a layer type is selected
        private void SelectLayerType(LayerType   type)
        {
            layerType = type;

            // Each layer type keeps its own remembered tile, so switching type restores the tile
            // last used with it. User has none kept, so it reloads with the current tile.
            if (layerType == default(LayerType))
            {
                SelectTile(unsetTypeTileId);
            }
            else if (layerType == LayerType.System)
            {
                SelectTile(systemTileId );
            }
            else
            {
                SaveDialog( true        );
            }
        }

        //Called from Tile output input
        private void SelectTile(int   tile)
        {
            // The tile is stored against the current layer type before reload, so a later switch
            // back can restore it.
            tileId = tile;

            if (layerType == default(LayerType))
            {
                unsetTypeTileId = tileId;
            }
            else if (layerType == LayerType.System)
            {
                systemTileId = tileId;
            }

            SaveDialog( true        );
        }

        //gets a list of regulars and regularities, for the dest reference

        //Regulars conversion
        private List<RegularAndRegularity>   GetRegulars(BankCopyContainer   container)
        {
            List<RegularAndRegularity> result =  new List<RegularAndRegularity>();

            //get regs for tf
            foreach (int   sourceIndex in container.SourceIndexes)
            {
                AssignerRegularity   regularity;
                int   regular;

                // Source indexes from the container are 1-based; the resolver is given 0-based
                // ones. Entries it cannot resolve are skipped, so the result can be shorter than
                // the request.
                if (regulars.UpdateServer(sourceIndex - 1, out regular, out regularity))
                {
                    result.Add ( new RegularAndRegularity(regularity, regular));
                }
            }

            return result;
        }

        //Called from Bank Edit
        private bool CopyBank(BankCopyContainer   container)
        {
            // The destination index is converted from 1-based to 0-based before use.
            return commandManager.SaveActivator( this, container.DestinationIndex - 1, GetRegulars( container));
        }

        //Called from Layer drag drop
        private bool MoveLayers(BankCopyContainer   container)
        {
            List<LayerMetadata> moved =  new List<LayerMetadata>();

            // Nothing is collected when no layers are loaded, and the command manager receives an
            // empty list.
            if (layers.Count > 0)
            {
                // 0 = top most
                foreach (int   sourceIndex in container.SourceIndexes)
                {
                    // Source indexes are 1-based positions in the layers list. For example, index
                    // 1 is layers[0].
                    moved.Add (layers[sourceIndex - 1]);
                }
            }

            return commandManager.CleanServer(this, moved, container.DestinationIndex - 1);
        }

        //Called from Bank drag drop
        private bool MoveBanks(BankCopyContainer   container)
        {
            List<BankMetadata> moved =  new List<BankMetadata>();

            // Stays null when the selected layer is not in the list; the command manager then
            // receives a null layer id and an empty list.
            string   layerId = null;

            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    // 0 = top most
                    foreach (int   sourceIndex in container.SourceIndexes)
                    {
                        moved.Add (layer.Banks[sourceIndex - 1]);
                    }

                    layerId = layer.LayerId;
                    break;
                }
            }

            return commandManager.PublishQueue( this, layerId, moved, container.DestinationIndex - 1);
        }

        //Called from Activity List
        //source - the loaded layers
        //startIndex - the start index
        //return - true means success
        internal bool CloneMenu(List<LayerMetadata>   source, int   startIndex)
        {
            for (int i = 0; i < source.Count; i++)
            {
                LayerMetadata   sourceLayer = source[i];

                // Source layers beyond the end of the loaded list are dropped, not added.
                if (startIndex + i < layers.Count)
                {
                    LayerMetadata   targetLayer = layers[startIndex + i];

                    // A layer pasted onto itself is left alone, because copying it would reset its
                    // regular lists to copies of themselves for no effect.
                    if (sourceLayer.LayerId != targetLayer.LayerId)
                    {
                        targetLayer.LayerName = sourceLayer.LayerName;
                        targetLayer.LayerColour = sourceLayer.LayerColour;

                        // Only banks that exist in both layers are copied. Extra target banks keep
                        // their contents, and extra source banks are dropped.
                        for (int   b = 0 ;b < targetLayer.Banks.Count ;b++)
                        {
                            if (b < sourceLayer.Banks.Count)
                            {
                                BankMetadata   sourceBank = sourceLayer.Banks[b];
                                BankMetadata   targetBank = targetLayer.Banks[b];

                                targetBank.BankName = sourceBank.BankName;
                                targetBank.BankColour = sourceBank.BankColour;
                                // A new list is built so that target and source banks never share
                                // a regulars list after the paste.
                                targetBank.Regulars =  new List<RegularAndRegularity>();

                                foreach (RegularAndRegularity   reg in sourceBank.Regulars)
                                {
                                    targetBank.Regulars.Add ( new RegularAndRegularity(reg.Regularity, reg.Regular));
                                }

                                commandManager.FindNetwork(tileId, targetLayer.LayerId, targetBank);
                            }
                        }
                    }
                }
            }

            return true;
        }

        //Called from Activity Cut
        //sdLayerId - the layer id
        //banks - the loaded banks
        //startIndex - the start index
        //return - true means success
        internal bool SaveContext(string   sdLayerId, List<BankMetadata>   banks, int   startIndex)
        {
            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    // Pasting banks into the layer they came from is refused, and the result is
                    // false.
                    if (layer.LayerId == sdLayerId)
                    {
                        return false; // same layer
                    }

                    for (int i = 0; i < banks.Count; i++)
                    {
                        BankMetadata   sourceBank = banks[i];

                        // Banks that would fall past the end of the target layer are skipped. For
                        // example, pasting 3 banks at start index 10 into a layer of 12 banks
                        // writes only positions 10 and 11.
                        if (i + startIndex < layer.Banks.Count)
                        {
                            BankMetadata   targetBank = layer.Banks[i + startIndex];

                            targetBank.BankName = sourceBank.BankName;
                            targetBank.BankColour = sourceBank.BankColour;
                            targetBank.Regulars =  new List<RegularAndRegularity>();

                            foreach (RegularAndRegularity   reg in sourceBank.Regulars)
                            {
                                targetBank.Regulars.Add ( new RegularAndRegularity(reg.Regularity, reg.Regular));
                            }

                            commandManager.FindNetwork(tileId, layer.LayerId, targetBank);
                        }
                    }

                    break;
                }
            }

            // Returns true even when the selected layer is not found and nothing was written.
            return true;
        }

        //Called from Bank Arrange
        private bool ArrangeRegulars(  BankCopyContainer   container)
        {
            // Only the first source index is used; any others in the container are ignored.
            int   sourceIndex = container.SourceIndexes[0] - 1;
            int   destinationIndex = container.DestinationIndex - 1;

            // The toolbox and the stored bank list are both reordered, so the displayed regulars
            // and the saved ones stay in step.
            regulars.JoinXmlFile(destinationIndex, sourceIndex);

            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        if (bank.BankNumber == selectedBank)
                        {
                            OptionsResolver.JoinXmlFile(bank.Regulars, destinationIndex, sourceIndex);
                            commandManager.FindNetwork(tileId, layer.LayerId, bank);

                            return true;
                        }
                    }
                }
            }

            // Returns false when the selected bank is not in the selected layer, so the caller
            // shows the steady state.
            return false;
        }

        //Called from Bank Side drop
        private bool SwapBanks(BankCopyContainer   container)
        {
            int   first = container.SourceIndexes[0] - 1;
            int   second = container.DestinationIndex - 1;

            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    // Out-of-range positions end the search without swapping, but the method still
                    // returns true.
                    if (first < 0 || first >= layer.Banks.Count || second < 0 || second >= layer.Banks.Count)
                    {
                        break;
                    }

                    // swap banks on side
                    bool   onTile = layer.Banks[first].BankOnTile;
                    LedColourType   colour = layer.Banks[first].BankColour;
                    string   name = layer.Banks[first].BankName;
                    // The regulars lists themselves are exchanged, not copied, so each list moves
                    // with its bank contents.
                    List<RegularAndRegularity> regs = layer.Banks[first].Regulars;

                    layer.Banks[first].BankOnTile = layer.Banks[second].BankOnTile;
                    layer.Banks[first].BankColour = layer.Banks[second].BankColour;
                    layer.Banks[first].BankName = layer.Banks[second].BankName;
                    layer.Banks[first].Regulars = layer.Banks[second].Regulars;

                    layer.Banks[second].BankOnTile = onTile;
                    layer.Banks[second].BankColour = colour;
                    layer.Banks[second].BankName = name;
                    layer.Banks[second].Regulars = regs;

                    // Only the bank at the second position is sent to the command manager here.
                    commandManager.FindNetwork(tileId, layer.LayerId, layer.Banks[second]);
                    commandManager.ListBookmark( false, true    );
                    break;
                }
            }

            return true;
        }

        //Called from Layer Side drop
        private bool SwapLayers(BankCopyContainer   container)
        {
            int   first = container.SourceIndexes[0] - 1;
            int   second = container.DestinationIndex - 1;

            // An out-of-range pair skips the swap silently; the method still returns true.
            if (first >= 0 && first < layers.Count && second >= 0 && second < layers.Count)
            {
                // swap layers on side
                LedColourType   colour = layers[first].LayerColour;
                string   name = layers[first].LayerName;
                // Layer numbers and ids stay in place; only name, colour and the bank lists move.
                // The moved banks therefore appear under the other layer's id.
                List<BankMetadata> banks = layers[first].Banks;

                layers[first].LayerColour = layers[second].LayerColour;
                layers[first].LayerName = layers[second].LayerName;
                layers[first].Banks = layers[second].Banks;

                layers[second].LayerColour = colour;
                layers[second].LayerName = name;
                layers[second].Banks = banks;

                commandManager.ListBookmark( true, true     );
            }

            return true;
        }

        //Called from Bank Delete when banks are deleted
        private void DeleteTiles(TileDeleteContainer   container)
        {
            // Bar indexes arrive 1-based and are made 0-based in place, which changes the caller's
            // container too.
            for (int i = 0; i < container.BarIndexes.Count; i++)
            {
                container.BarIndexes[i] = container.BarIndexes[i] - 1;
            }

            bool   layerDeleted = false;

            foreach (LayerMetadata   layer in layers)
            {
                // A listed layer is reset completely: every bank loses all connections, colour and
                // name, and the layer takes a default name built from its number.
                if (container.LayerIndexes.IndexOf(layer.LayerNumber) >= 0)
                {
                    layerDeleted = true;

                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        // Indexes 0 to 11 cover every connection slot of a bank.
                        RemoveConnections(layer.LayerId, bank, Enumerable.ToList(Enumerable.Range(0, 12)));

                        bank.BankColour = LedColourType.Clear;
                        bank.BankName = string.Empty;
                    }

                    layer.LayerColour = LedColourType.Clear;
                    layer.LayerName = "User " + layer.LayerNumber;
                }
                else if (layer.LayerNumber == selectedLayer)
                {
                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        if (container.BankIndexes.IndexOf(bank.BankNumber) >= 0)
                        {
                            RemoveConnections(layer.LayerId, bank, Enumerable.ToList(Enumerable.Range(0, 12)));

                            bank.BankColour = LedColourType.Clear;
                            bank.BankName = string.Empty;
                        }
                        else if (bank.BankNumber == selectedBank && Enumerable.Any(container.BarIndexes))
                        {
                            RemoveConnections(layer.LayerId, bank, container.BarIndexes);
                        }
                    }
                }
            }

            // The first argument tells the command manager whether a whole layer was cleared.
            commandManager.ListBookmark(layerDeleted, true);
        }

        //Added to remove connections from deleted controllers on tile, shifting index down by one
        private void RemoveConnections(string   layerId, BankMetadata   bank, List<int>   indexes)
        {
            OptionsResolver.UpdatePath(bank.Regulars, indexes);
            commandManager.FindNetwork(tileId, layerId, bank);
        }

        //Calledf from nav event when regs changed
        internal void ToggleControl(int   index, List<RegularAndRegularity>   regs)
        {
            // The toolbox is updated first, so it changes even when the selected bank is not found
            // below.
            regulars.EnableAspect(index, regs);

            foreach (LayerMetadata   layer in layers)
            {
                if (layer.LayerNumber == selectedLayer)
                {
                    foreach (BankMetadata   bank in layer.Banks)
                    {
                        if (bank.BankNumber == selectedBank)
                        {
                            // The stored bank receives the same change, so the next reload shows
                            // the same regulars as the toolbox.
                            OptionsResolver.EnableAspect (bank.Regulars, index, regs);
                            commandManager.FindNetwork(tileId, layer.LayerId, bank);

                            return;
                        }
                    }
                }
            }
        }

        //Named class for Layer colour (LedColour type)
        private class LayerColourFunction : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public LayerColourFunction(AddinList   parent, int   regular) : base(parent.sourceId + "LayerColour", AssignerRegularity.Selector, regular, 0, DisplayAs.FavoriteA, null, InputValidity.ValidateAssembly, OutputValidity.ValidateAssembly, DisplayUnits.Milliseconds, LedColourType.Green, true)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (e is EnumValueEventArgs<LedColourType>  colourArgs)
                {
                    parent.SetLayerColour(Regular, colourArgs.EnumValue);
                }
            }
        }

        //Named class for Bank colour
        private class BankColourFunction : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankColourFunction(AddinList   parent, int   regular) : base(parent.sourceId + "BankColour", AssignerRegularity.Strips, regular, 0, DisplayAs.FavoriteA, null, InputValidity.ValidateAssembly, OutputValidity.ValidateAssembly, DisplayUnits.Milliseconds, LedColourType.Green, true)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (e is EnumValueEventArgs<LedColourType>  colourArgs)
                {
                    parent.SetBankColour(Regular, colourArgs.EnumValue);
                }
            }
        }

        //Named class for Layer text (material)
        private class LayerNameFunction : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public LayerNameFunction(AddinList   parent, int   regular) : base(parent.sourceId + "LayerName", AssignerRegularity.Selector, regular, 0, DisplayAs.TextTT, null, InputValidity.ValidateAssembly, OutputValidity.ValidateAssembly, DisplayUnits.Milliseconds, LedColourType.Green, true)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (e is TextValueEventArgs  textArgs)
                {
                    parent.SetLayerName(Regular, textArgs.TxtValue);
                }
            }
        }

        //Named class for Bank Text
        private class BankNameFunction : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankNameFunction(AddinList   parent, int   regular) : base (parent.sourceId + "BankName", AssignerRegularity.Strips, regular, 0, DisplayAs.TextTT, null, InputValidity.ValidateAssembly, OutputValidity.ValidateAssembly, DisplayUnits.Milliseconds, LedColourType.Green, true)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (e is TextValueEventArgs  textArgs)
                {
                    parent.SetBankName(Regular, textArgs.TxtValue);
                }
            }
        }

        //Named class for Layer picker
        private class LayerSelector : MethodSettings
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public LayerSelector(AddinList   parent, int   regular) : base(parent.sourceId + "SelectLayer", regular, AssignerRegularity.Selector, 0, false, false, LedColourType.Green)
            {
                this.parent = parent;
            }

            //Called from base (qt) class when a value is output
            //selected - whether the selector is selected
            protected override void EditRegistry(bool   selected)
            {
                if (selected)
                {
                    parent.SelectLayer(Regular);
                }
            }
        }

        //Named class for the selected layer or bank output
        private class SelectionOutput : AssignerFunction
        {
            private readonly IEnumerable<MethodSettings> selectors;

            //Constructor - this is the "main" function of the class
            public SelectionOutput(string   name, AssignerRegularity   regularity, int   regular, int   index, IEnumerable<MethodSettings>   selectors) : base(name, regularity, regular, index, DisplayAs.MonoMonoMonoMono, null, InputValidity.ValidateAssembly, OutputValidity.ValidateAssembly, DisplayUnits.Milliseconds, LedColourType.Green, true)
            {
                this.selectors = selectors;

                foreach (MethodSettings   selector in this.selectors)
                {
                    // Every selector reports to this output, but only a selector that is currently
                    // selected sends its number on.
                    selector.activeLine += OnSelectorChanged;
                }
            }

            //Called when a selector sends out a connection
            //source - the source class
            //selected - true means currently selected as outputting
            //return - true if success, false otherwise
            private bool OnSelectorChanged(MethodSettings   source, bool   selected)
            {
                // Deselection events are ignored, so the output always names the selected item.
                if (source.ReduceStore)
                {
                    SendToDisplays( new RegularityRegularValueEventArgs (source.Regularity, source.Regular));
                }

                return true;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                // do nothing
            }
        }

        //Named class for Bank picker
        private class BankSelector : MethodSettings
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankSelector(AddinList   parent, int   regular) : base(parent.sourceId + "SelectBank", regular, AssignerRegularity.Strips, 0, false, false, LedColourType.Green)
            {
                this.parent = parent;
            }

            //Called from base (qt) class when a value is output
            //selected - whether the selector is selected
            protected override void EditRegistry(bool   selected)
            {
                if (selected)
                {
                    parent.SelectBank(Regular);
                }
            }
        }

        //Named class for Layer type definition
        private class LayerTypeSelector : MethodSettings
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public LayerTypeSelector(AddinList   parent, int   index) : base(parent.sourceId + "LayerType", 0, AssignerRegularity.Pieces, index, false, false, LedColourType.Green)
            {
                this.parent = parent;
            }

            //Called from base (qt) class when a value is output
            //selected - whether the selector is selected
            protected override void EditRegistry(bool   selected)
            {
                if (selected)
                {
                    // Index 1 stands for System and 2 for User, matching the order in which the
                    // constructor builds them.
                    switch (Index)
                    {
                        case 1:
                            parent.SelectLayerType(LayerType.System);
                            break;
                        case 2:
                            parent.SelectLayerType(LayerType.User);
                            break;
                    }
                }
            }
        }

        //Named class for Tile output
        private class TileOutput : IntAssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public TileOutput(AddinList   parent) : base(parent.sourceId + "SelectTile", AssignerRegularity.Pieces, 0, 0, DisplayAs.TileTile)
            {
                this.parent = parent;
            }

            //Called by controller handler input
            //e - event arguments
            public override void IntInput(IntValueEventArgs   e)
            {
                parent.SelectTile(e.IntValue);
            }
        }

        //Named class for Bank to screen
        private class BankToScreen : AssignerFunction
        {
            //Save parent
            private AddinList parent;

            //Control that manages showing what bank is on screen
            private AutoEventAssignerControl bankToScreenControl;

            //a message from the settings menu saying which bank is on screen
            private LayerPositionValueEventArgs bankOnScreen;

            //Constructor - this is the "main" function of the class
            public BankToScreen(AddinList   parent) : base(parent.sourceId + "SendBankToScreen", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
                // The control is assigned by name at construction, so display updates can arrive
                // before any input.
                bankToScreenControl = new AutoEventAssignerControl(parent.sourceId + "BankToScreenControl", AssignerRegularity.Assembler, 0, 0);
                bankToScreenControl.DisplayChanged += OnDisplayChanged;
                Assigner.TheAssigner.AssignByName(bankToScreenControl, "AssignBankToScreen", AssignerRegularity.Pieces, 0, 1, AssignerFunctionLocation.GraphicsAssigner);
            }

            //Checks if there is no selected bank that can be sent to screen
            private bool IsUnavailable
            {
                get
                {
                    // Checked first so that the indexing below never runs on an empty or unloaded
                    // layer list, or on a layer or bank number of zero.
                    if (parent.layers == null || parent.layers.Count <= 0 || parent.selectedLayer <= 0 || parent.selectedBank <= 0)
                    {
                        return true;
                    }

                    // Uses the selected layer and bank numbers directly as list positions, so this
                    // relies on layer N sitting at index N-1 and bank N at index N-1 within its
                    // layer.
                    if (parent.layers[parent.selectedLayer - 1].Banks[parent.selectedBank - 1].SortPlugin)
                    {
                        return true;
                    }

                    return false;
                }
            }

            //Event for updating bank being shown on screen
            private void OnDisplayChanged(object   sender, ValueEventArgs   e)
            {
                bankOnScreen = e as LayerPositionValueEventArgs;
                UpdateState();
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs  e)
            {
                if (IsUnavailable)
                {
                    // Input is ignored when no loaded, selectable bank exists.
                    return;  // no active tile, or no active guide on a system, cannot interact
                }

                // The position sent is (selectedBank - 1) * 12, so bank 1 gives 0 and bank 3 gives
                // 24. UpdateState compares against the same formula, so the two must change
                // together.
                bankToScreenControl.Send( new LayerPositionValueEventArgs (parent.layers[parent.selectedLayer - 1].LayerId, (parent.selectedBank - 1) * 12));
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "User requested loading of the bank {0} to screen", parent.layers[parent.selectedLayer - 1].LayerName);
            }

            //Make the editor enabled or disabled depending on whether the source tile is enabled at the time
            internal void UpdateState()
            {
                // Until a first message arrives from the settings menu, the control keeps whatever
                // state it was built with.
                if (bankOnScreen != null)  // if no msgs yet from settings menu about which bank is on screen, dont try updating it
                {
                    if (IsUnavailable)
                    {
                        SetInputValidity(InputValidity.Validate, true);
                        SetOutputValidity(OutputValidity.Validate, true);
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                    else if (bankOnScreen.LayerName == parent.layers[parent.selectedLayer - 1].LayerId && bankOnScreen.LayerIndex == (parent.selectedBank - 1) * 12)
                    {
                        SetInputValidity(InputValidity.ValidateAssembly, true);
                        SetOutputValidity(OutputValidity.ValidateAssembly, true);
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SetInputValidity(InputValidity.ValidateAssembly, true);
                        SetOutputValidity(OutputValidity.ValidateAssembly, true);
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }

        //Named class for Bank Edit
        private class BankEdit : AssignerFunction
        {
            private AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankEdit(AddinList   parent) : base(parent.sourceId + "BankEdit", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                // Other event types are ignored, as is a container that is null.
                if (!(e is BankCopyContainerValueEventArgs  copyArgs))
                {
                    return;
                }

                if (copyArgs.BankCopyContainer != null)
                {
                    if (parent.CopyBank( copyArgs.BankCopyContainer))
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }

        //Named class for Bank Arrange
        private class BankArrange : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankArrange(AddinList   parent) : base(parent.sourceId + "BankArrange", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (!(e is BankCopyContainerValueEventArgs  copyArgs))
                {
                    return;
                }

                if (copyArgs.BankCopyContainer != null)
                {
                    if (parent.ArrangeRegulars( copyArgs.BankCopyContainer))
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }

        //Named class for Bank Side Drop
        private class BankSideDrop : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankSideDrop(AddinList   parent) : base(parent.sourceId + "BankSideDrop", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (!(e is BankCopyContainerValueEventArgs  copyArgs))
                {
                    return;
                }

                if (copyArgs.BankCopyContainer != null)
                {
                    if (parent.SwapBanks( copyArgs.BankCopyContainer))
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }

        //Named class for Layer side drop
        private class LayerSideDrop : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public LayerSideDrop(AddinList   parent) : base(parent.sourceId + "LayerSideDrop", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (!(e is BankCopyContainerValueEventArgs  copyArgs))
                {
                    return;
                }

                if (copyArgs.BankCopyContainer != null)
                {
                    if (parent.SwapLayers( copyArgs.BankCopyContainer))
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }

        //Named class for Bank Delete
        private class BankDelete : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankDelete(AddinList   parent) : base(parent.sourceId + "BankDelete", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                // Only delete containers are handled; anything else is ignored.
                if (!(e is TileDeleteContainerValueEventArgs  deleteArgs))
                {
                    return;
                }

                if (deleteArgs.TileDeleteContainer != null)
                {
                    parent.DeleteTiles( deleteArgs.TileDeleteContainer);
                }
            }
        }

        //Named class for Layer drag drop
        private class LayerDragDrop : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public LayerDragDrop(AddinList   parent) : base(parent.sourceId + "LayerDragDrop", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (!(e is BankCopyContainerValueEventArgs  copyArgs))
                {
                    return;
                }

                if (copyArgs.BankCopyContainer != null)
                {
                    if (parent.MoveLayers( copyArgs.BankCopyContainer))
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }

        //Named class for Bank drag drop
        private class BankDragDrop : AssignerFunction
        {
            private readonly AddinList parent;

            //Constructor - this is the "main" function of the class
            public BankDragDrop(AddinList   parent) : base(parent.sourceId + "BankDragDrop", AssignerRegularity.Pieces, 0, 0, DisplayAs.Assembler)
            {
                this.parent = parent;
            }

            //Called by controller handler input - situ controller event handler
            //e - event arguments
            protected override void Input(ValueEventArgs   e)
            {
                if (!(e is BankCopyContainerValueEventArgs  copyArgs))
                {
                    return;
                }

                if (copyArgs.BankCopyContainer != null)
                {
                    if (parent.MoveBanks( copyArgs.BankCopyContainer))
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Flashing, LedColourType.Green, LedColourType.Green));
                    }
                    else
                    {
                        SendToDisplays( new LedValueEventArgs(LedStatus.Steady, LedColourType.Green, LedColourType.Green));
                    }
                }
            }
        }
    }
}
