/*
 * Tracks which channel-view screen, if any, shows the tile whose id is given to the constructor,
 * and moves a SpillInfo control onto that screen. One tile-call control per screen reports the
 * tile id shown there. Each report updates a screen-to-tile map and rescans it, assigning
 * SpillInfo to the matching screen or to no function. Layer position values arriving on SpillInfo
 * spill the layer set by ConnectNode when the layer names match.
 */
using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;


namespace GraphicsAssigner
{
    internal class NetworkTypeSymbolSite
    {
        private readonly int tileId;

        private readonly AssignerControl spillInfoControl;
        private IAssignerLayer layer;
        private string layerName;

        /// <summary>
        /// Screen index to last reported tile id, shared between tile-call handlers and guarded by
        /// syncRoot.
        /// </summary>
        private readonly Dictionary<int, int> tileIdsByScreen = new Dictionary<int, int>();

        private readonly object syncRoot = new object();


        public NetworkTypeSymbolSite(int tileId)
        {
            this.tileId = tileId;
            var spillInfo = new AutoEventAssignerControl(
                "GroupAssignerSpillHelper.SpillInfo", AssignerRegularity.PerConsole, 0, 0);
            // This control is first assigned only once a tile-call change runs UpdateSpillInfo.
            spillInfo.DisplayChanged += OnSpillInfoChanged;
            spillInfoControl = spillInfo;


            // Screen indexes run from 1 to MaxChannelViews inclusive and become the control Index
            // read back in OnTileCalledToScreenChanged.
            for (var i = 1; i <= UISizes.MaxChannelViews; i++)
            {
                var tileCallToScreenMessageBox = new AutoEventAssignerControl(
                    "GroupAssignerSpillHelper.TileCalledToScreen", AssignerRegularity.PerConsole, 0, i);
                tileCallToScreenMessageBox.DisplayChanged += OnTileCalledToScreenChanged;
                Assigner.TheAssigner.AssignByName(tileCallToScreenMessageBox,
                    "TileIdCalledToScreen", AssignerRegularity.PerConsole, 0, i);
            }
        }

        public void ConnectNode(IAssignerLayer assignerLayer, string name)
        {
            layer = assignerLayer;
            layerName = name;
        }

        private void AssignSpillInfo(int? screenIndex)
        {
            if (screenIndex != null)
            {
                Assigner.TheAssigner.AssignByName(spillInfoControl, "SpillInfo", AssignerRegularity.PerConsole, 0,
                    screenIndex.Value);
            }
            else
            {
                Assigner.TheAssigner.AssignById(spillInfoControl, CommonFunctionIds.NoFunctionId);
            }
        }

        private void OnTileCalledToScreenChanged(object sender, ValueEventArgs args)
        {
            var newValueAsTileCall = sender as AssignerControl;
            var e = args as IntValueEventArgs;

            if (newValueAsTileCall == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender);
            }
            else if (e == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreen" + @"DisplayChanged received unsupported value " + args);
            }
            else
            {
                var index = newValueAsTileCall.Index;
                lock (syncRoot)
                {
                    tileIdsByScreen[index] = e.IntValue;
                }
            }
            // Runs even after a rejected sender or value, so the assignment is refreshed from the
            // current map either way.
            UpdateSpillInfo();
        }

        private void UpdateSpillInfo()
        {

            int? displayIndex = null;
            lock (syncRoot)
            {
                // If the tile id is reported on several screens, the first match in dictionary
                // enumeration order is used; with no match displayIndex stays null and SpillInfo
                // is unassigned.
                foreach (var keyValuePair in tileIdsByScreen)
                {
                    if (keyValuePair.Value == tileId)
                    {
                        displayIndex = keyValuePair.Key;
                        break;
                    }
                }
            }
            AssignSpillInfo(displayIndex);
        }


        private void OnSpillInfoChanged(object sender, ValueEventArgs args)
        {
            var eAsLayerPosition = args as LayerPositionValueEventArgs;
            if (eAsLayerPosition == null)
            {
                return;
            }
            if (layerName == eAsLayerPosition.LayerName)
            {
                // Layers that are not a SpillingLayer, and a layer not yet set by ConnectNode, are
                // skipped.
                var spillingLayer = layer as SpillingLayer;
                if (spillingLayer != null)
                {
                    spillingLayer.Spill(eAsLayerPosition.LayerIndex);
                }
            }
        }
    }
}
