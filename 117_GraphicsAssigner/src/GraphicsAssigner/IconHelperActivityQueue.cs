/*
 * Tracks which channel view has a given tile called to screen and points a spill-info control at
 * that view. The constructor creates one control per view, from 1 to UISizes.MaxChannelViews, and
 * assigns each to that view's TileIdCalledToScreen function. Each reported tile id is recorded by
 * view. After every report the map is searched for this tile, and the spill-info control is either
 * assigned to that view's SpillInfo function or unassigned when no view shows the tile. Spill-info
 * updates then spill the layer set by ChangeVector when their layer name matches.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using System.Collections.Generic;

namespace GraphicsAssigner
{
    internal class IconHelperActivityQueue
    {
        private readonly int tileId;
        private readonly AssignerControl spillInfoControl;
        private IAssignerLayer layer;
        private string layerName;
        /// <summary>
        /// Maps each view index to the last tile id reported for that view. It is guarded by
        /// syncLock in both the update and the search path.
        /// </summary>
        private readonly Dictionary<int, int> tileIdsByView = new Dictionary<int, int>();
        private readonly object syncLock = new object();

        public IconHelperActivityQueue(int tileId)
        {
            this.tileId = tileId;
            AutoEventAssignerControl spillControl =
                new AutoEventAssignerControl("GroupAssignerSpillHelper.SpillInfo", AssignerRegularity.Regularity1_22, 0, 0);
            spillControl.DisplayChanged += SpillInfoDisplayChanged;
            spillInfoControl = spillControl;
            for (int viewIndex = 1; viewIndex <= UISizes.MaxChannelViews; ++viewIndex)
            {
                AutoEventAssignerControl tileControl = 
                    new AutoEventAssignerControl("GroupAssignerSpillHelper.TileCalledToScreen", AssignerRegularity.Regularity1_22, 0, viewIndex);
                tileControl.DisplayChanged += TileCalledToScreenDisplayChanged;
                Assigner.TheAssigner.AssignByName(
                    tileControl, "TileIdCalledToScreen", AssignerRegularity.Regularity1_23, 0, viewIndex, AssignerFunctionLocation.Controller);
            }
        }

        /// <summary>
        /// Until this runs, layer is null, so SpillInfoDisplayChanged ignores every update.
        /// </summary>
        public void ChangeVector(IAssignerLayer layer, string layerName)
        {
            this.layer = layer;
            this.layerName = layerName;
        }

        private void AssignSpillInfo(int? viewIndex)
        {
            if (viewIndex != null)
            {
                Assigner.TheAssigner.AssignByName(
                    spillInfoControl, "SpillInfo",
                    AssignerRegularity.Regularity1_3, 0, viewIndex.Value,
                    AssignerFunctionLocation.Controller);
            }
            else
            {
                Assigner.TheAssigner.AssignById(spillInfoControl, CommonFunctionIds.NoFunctionId);
            }
        }

        //NOLINTNEXTLINE(misra-c2012-2.7)
        private void TileCalledToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            AssignerControl control = sender as AssignerControl;
            IntValueEventArgs intArgs = e as IntValueEventArgs;
            if (control == null)
            {
                PriroraAssert.Assert(false,
                    "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " +
                    sender);
            }
            else if (intArgs == null)
            {
                PriroraAssert.Assert(false,
                    "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " +
                    e);
            }
            else
            {
                int index = control.Index;
                lock (syncLock)
                {
                    tileIdsByView[index] = intArgs.IntValue;
                }
            }

            // Runs even after a failed assertion, re-evaluating the unchanged map.
            UpdateSpillInfoAssignment();
        }

        private void UpdateSpillInfoAssignment()
        {
            int? index = null;
            lock (syncLock)
            {
                // Dictionary enumeration order is unspecified, so if several views show the tile,
                // which view wins is not fixed. For example, with tileId 7 and a map of {1: 3, 2:
                // 7}, index becomes 2; once view 2 reports another tile, index stays null and the
                // control is unassigned.
                foreach (KeyValuePair<int, int> kvPair in tileIdsByView)
                {
                    if (kvPair.Value == tileId)
                    {
                        index = kvPair.Key;
                        break;
                    }
                }
            }

            // Called outside the lock so that assigner work does not hold syncLock.
            AssignSpillInfo(index);
        }

        //NOLINTNEXTLINE(misra-c2012-2.7)
        private void SpillInfoDisplayChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPosition = e as LayerPositionValueEventArgs;
            if (layerPosition == null) { return; }
            if ((layerName == layerPosition.LayerName) &&
                (layer != null))
            {
                // Only SpillingLayer instances are spilled; other layer types ignore the position.
                SpillingLayer spillingLayer = layer as SpillingLayer;
                if (spillingLayer != null)
                {
                    spillingLayer.Spill(layerPosition.LayerIndex);
                }
            }
        }
    }
}
