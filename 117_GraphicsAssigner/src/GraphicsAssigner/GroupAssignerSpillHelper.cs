using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;

namespace GraphicsAssigner
{
    /// <summary>
    /// Connects a spilling layer to the assigner for sending SpillInfo and receiving TileIdCalledToScreen.
    /// Listens for the tile called to screen on every channel view; when the tile of this helper is called
    /// to a channel view, the SpillInfo control is assigned to that channel view, and any spill info received
    /// for the current layer name is passed on to the layer.
    ///
    /// There should be one instance per group that uses a spill helper.
    /// </summary>
    internal class GroupAssignerSpillHelper
    {
        readonly int m_tileId;
        readonly AssignerControl m_spillInfoCtrl;
        IAssignerLayer m_layer;
        string m_layerName;

        /// <summary>
        /// Maps channel view to the tile id last called to it; it is written from display events
        /// and read when checking, so both take m_lock.
        /// </summary>
        readonly Dictionary<int, int> m_tilesCalledToScreen = new Dictionary<int, int>();
        readonly object m_lock = new object();

        /// <summary>
        /// Initialises this spill helper
        /// </summary>
        /// <param name="tileId">The tile this spill helper is for</param>
        public GroupAssignerSpillHelper(int tileId)
        {
            this.m_tileId = tileId;

            var spillInfoCtrl = new AutoEventAssignerControl("GroupAssignerSpillHelper.SpillInfo", AssignerRegularity.PerAutomatic);
            spillInfoCtrl.DisplayChanged += SpillInfoDisplayChanged;
            m_spillInfoCtrl = spillInfoCtrl;

            // One listener per channel view, numbered from 1 up to UISizes.MaxChannelViews
            // inclusive.
            for (int channelView = 1; channelView <= UISizes.MaxChannelViews; channelView++)
            {
                var recCtl =
                    new AutoEventAssignerControl("GroupAssignerSpillHelper.TileCalledToScreen", AssignerRegularity.PerAutomatic, index: channelView);
                recCtl.DisplayChanged += TileCalledToScreenDisplayChanged;
                Assigner.TheAssigner.AssignByName(recCtl, "TileIdCalledToScreen", AssignerRegularity.PerConsole, 0, channelView, AssignerFunctionLocation.Here);
            }
        }

        /// <summary>
        /// Sets the layer to be spilled when spill info for the given layer name is received.
        /// </summary>
        public void SetLayer(IAssignerLayer layer, string layerName)
        {
            m_layer = layer;
            m_layerName = layerName;
        }

        /// <summary>
        /// Assigns the SpillInfo control to the given channel view, or to no function if there is none
        /// </summary>
        /// <param name="channelView">The channel view the tile is called to</param>
        void AssignSpillInfo(int? channelView)
        {
            // A null channel view means this tile is not on any screen, so the control is moved to
            // no function rather than left on a stale view.
            if (channelView != null)
            {
                Assigner.TheAssigner.AssignByName(m_spillInfoCtrl, "SpillInfo", AssignerRegularity.PerConsole, 0, channelView.Value, AssignerFunctionLocation.Here);
            }
            else
            {
                Assigner.TheAssigner.AssignById(m_spillInfoCtrl, CommonFunctionIds.NoFunctionId);
            }
        }

        /// <summary>
        /// Handles a TileCalledToScreen message received via the assigner and records the tile
        /// called to the sender's channel view.
        /// </summary>
        void TileCalledToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            var ctrl = sender as AssignerControl;
            IntValueEventArgs intArgs = e as IntValueEventArgs;
            if (ctrl == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender);
            }
            else if (intArgs == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " + e);
            }
            else
            {
                // The control's Index is taken as the channel view it was created for.
                int channelView = ctrl.Index;
                lock (m_lock)
                {
                    // A later call to the same channel view overwrites the earlier tile, so each
                    // view holds only its current tile.
                    m_tilesCalledToScreen[channelView] = intArgs.IntValue;
                }
            }
            // The check runs even when the event was rejected, so the assignment is refreshed from
            // the recorded state either way.
            CheckTileCalledToScreen();
        }

        /// <summary>
        /// Checks if this tile is called to the screen on any channel view
        /// and assigns the SpillInfo control accordingly
        /// </summary>
        void CheckTileCalledToScreen()
        {
            int? nullable;
            nullable = default(int?);
            lock (m_lock)
            {
                // Only the first matching view found is used; if the tile is on several views, the
                // others get no spill info.
                foreach (var some in m_tilesCalledToScreen)
                {
                    if (some.Value == m_tileId)
                    {
                        nullable = some.Key;
                        break;
                    }
                }
            }
            AssignSpillInfo(nullable);
        }

        void SpillInfoDisplayChanged(object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs recLypos = e as LayerPositionValueEventArgs;
            if (recLypos == null) { return; }

            // Spill info is applied only when it names the current layer, and only if that layer
            // is a SpillingLayer.
            if (m_layerName == recLypos.LayerName && m_layer != null)
            {
                SpillingLayer spillable = m_layer as SpillingLayer;
                if (spillable != null)
                {
                    spillable.Spill(recLypos.LayerIndex);
                }
            }
        }
    }
}
