/*
 * Each view's TileCalledToScreen control reports an integer through OnTileCalledToScreenChanged,
 * which records it under a lock against that view's index. UpdateSpillTile then picks a view whose
 * recorded value equals this window number. It binds the SpillInfo control to that view number, or
 * to no function when no view matches. Spill info arriving on that control is compared by layer
 * name with the layer registered through InsertBuilder. That layer is spilled at the reported
 * index only if it is a SpillingLayer.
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
    // Follows which tile is called to screen in each view and spills the linked layer
    // when spill information for that tile arrives
    internal class ConnectionEditorConditionSet
    {
        private readonly int _windowNumber;
        private readonly AssignerControl _spillInfoControl;
        /// <summary>
        /// Maps a view number to the last integer that view reported. It is read and written only
        /// under _lock, because the change handlers and UpdateSpillTile both touch it.
        /// </summary>
        private readonly Dictionary<int, int> _tileIdsByView = new Dictionary<int, int>();
        private readonly object _lock = new object();
        private IAssignerLayer _spillingLayer;
        private string _layerName;

        public ConnectionEditorConditionSet(int windowNumber)
        {
            _windowNumber = windowNumber;
            _spillInfoControl = new AutoEventAssignerControl(
                "GroupAssignerSpillHelper.SpillInfo",
                AssignerRegularity.GlobalReadOnlyIndependent,
                0, 0);
            _spillInfoControl.DisplayChanged += OnSpillInfoChanged;
            // Views are numbered from 1, so each control's index is its view number. Each control
            // is bound to TileIdCalledToScreen for that view.
            for (var i = 1; i <= UISizes.MaxChannelViews; i++)
            {
                var assignable = new AutoEventAssignerControl(
                    "GroupAssignerSpillHelper.TileCalledToScreen",
                    AssignerRegularity.GlobalReadOnlyIndependent, 0, i);
                assignable.DisplayChanged += OnTileCalledToScreenChanged;
                Assigner.TheAssigner.AssignByName(assignable,
                    "TileIdCalledToScreen",
                    AssignerRegularity.LocalReadOnlyDependent, 0, i, AssignerFunctionLocation.XmlAssignerFile);
            }
        }

        /// <summary>
        /// Until this runs, spill info is ignored, because OnSpillInfoChanged requires a layer.
        /// </summary>
        public void InsertBuilder(IAssignerLayer layer, string layerName)
        {
            _spillingLayer = layer;
            _layerName = layerName;
        }

        /// <summary>
        /// A number rebinds SpillInfo with that number as the regular index. A null unbinds it to
        /// NoFunctionId, so no stale view keeps feeding spill info.
        /// </summary>
        private void UpdateAssignment(int? tileId)
        {
            if (tileId != null)
            {
                Assigner.TheAssigner.AssignByName(_spillInfoControl, "SpillInfo",
                    AssignerRegularity.LocalWritableDependent, 0, tileId.Value, AssignerFunctionLocation.XmlAssignerFile);
            }
            else
            {
                Assigner.TheAssigner.AssignById(_spillInfoControl, CommonFunctionIds.NoFunctionId,
                    AssignerFunctionLocation.Defaults);
            }
        }

        private void OnTileCalledToScreenChanged(object sender, ValueEventArgs value)
        {
            var changed = sender as AssignerControl;
            var intValue = value as IntValueEventArgs;
            // A bad sender or value only raises an assert and leaves the table unchanged.
            // UpdateSpillTile still runs afterwards and reassigns from the table as it stands.
            if (changed == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " +
                                      sender);
            }
            else if (intValue == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " +
                                      value);
            }
            else
            {
                var index = changed.Index;
                lock (_lock)
                {
                    _tileIdsByView[index] = intValue.IntValue;
                }
            }
            UpdateSpillTile();
        }

        private void UpdateSpillTile()
        {
            int? tileId = null;
            lock (_lock)
            {
                // The key, not the value, becomes the index. For example, window 3 with the
                // entries {1: 5, 2: 3} gives 2. Dictionary order is not defined, so if several
                // views report the same window, which one wins is not fixed.
                foreach (var entry in _tileIdsByView)
                {
                    if (entry.Value == _windowNumber)
                    {
                        tileId = entry.Key;
                        break;
                    }
                }
            }
            // Called outside the lock, so the assigner call is not made while _lock is held.
            UpdateAssignment(tileId);
        }

        private void OnSpillInfoChanged(object sender, ValueEventArgs value)
        {
            var layerInfo = value as LayerPositionValueEventArgs;
            if (layerInfo == null)
            {
                return;
            }

            // Values of other types return early. Info for a different layer name, or info that
            // arrives before a layer is set, changes nothing.
            if (_layerName == layerInfo.LayerName
                && _spillingLayer != null)
            {
                var spLayer = _spillingLayer as SpillingLayer;
                if (spLayer != null)
                {
                    spLayer.Spill(layerInfo.LayerIndex);
                }
            }
        }
    }

}
