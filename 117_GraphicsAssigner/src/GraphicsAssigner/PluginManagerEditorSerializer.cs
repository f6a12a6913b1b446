using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.MiscAssignerArgs;
using PRIRORA.Severity;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;
using System;
using System.Collections.Generic;
using System.Linq;

namespace GraphicsAssigner
{
    /// <summary>
    /// Performs separation of layers/tiles during a spill
    /// 
    /// Spill works with IAssignerLayers and so must interact with the layer manager to control the asssignment of
    /// layers to tiles. This class does the spill orchestration.
    /// </summary>
    internal class PluginManagerEditorSerializer
    {
        /// <summary>
        /// The LayerManager that performs AssignerLayer/Tile assignments
        /// </summary>
        private IAssignerLayer target;

        /// <summary>
        /// The group key the target layer manages screen updates for
        /// </summary>
        private string groupKey;

        /// <summary>
        /// Caches the spill info from attached tiles
        /// </summary>
        private readonly Dictionary<int, int> tileSessions = new Dictionary<int, int>();

        /// <summary>
        /// Lock to protect tileSessions
        /// </summary>
        private readonly object tileSessionsLock = new object();

        /// <summary>
        /// The session id this instance is operating on
        /// </summary>
        private readonly int sessionId;

        /// <summary>
        /// The function the session id writes to when assigned to a tile
        /// </summary>
        private readonly AssignerControl spillInfo;


        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="sessionId"></param>
        public PluginManagerEditorSerializer(int sessionId)
        {
            this.sessionId = sessionId;
            // This control is detached until AssignSpillInfo binds it to the tile this session is
            // called to.
            var spillInfoControl = new AutoEventAssignerControl("GroupAssignerSpillHelper.SpillInfo",
                AssignerRegularity.PerConsole, 0, 0);
            spillInfoControl.DisplayChanged += OnSpillInfoDisplayChanged;
            spillInfo = spillInfoControl;

            // One listener per tile, indexes 1 to MaxChannelViews inclusive, so tileSessions keys
            // follow the same one-based range.
            for (int index = 1; index <= UISizes.MaxChannelViews; index++)
            {
                var tilecalledtoscreenfunction = new AutoEventAssignerControl(
                    "GroupAssignerSpillHelper.TileCalledToScreen", AssignerRegularity.PerConsole, 0, index);

                tilecalledtoscreenfunction.DisplayChanged += OnTileCallToScreenDisplayChanged;
                // Each listener reports which session its tile currently shows, and feeds
                // tileSessions.
                Assigner.TheAssigner.AssignByName(tilecalledtoscreenfunction, "TileIdCalledToScreen", AssignerRegularity.PerConsole, 0, index, AssignerFunctionLocation.Here);
            }            
        }

        /// <summary>
        /// Set the layer and group key that spill requests are passed to
        /// </summary>
        /// <param name="layer"></param>
        /// <param name="key"></param>
        public void DisconnectPage(IAssignerLayer layer, string key)
        {
            // Until this is called, target is null and spill requests are dropped.
            target = layer;
            groupKey = key;
        }

        /// <summary>
        /// Assign the spill info to the tile the session is called to
        /// </summary>
        /// <param name="tileIndex"></param>
        private void AssignSpillInfo(int? tileIndex)
        {
            if (tileIndex.HasValue)
            {
                // Only one tile carries the spill info at a time; reassigning moves it from any
                // earlier tile.
                Assigner.TheAssigner.AssignByName(spillInfo, "SpillInfo", AssignerRegularity.PerConsole, 0, tileIndex.Value, AssignerFunctionLocation.Here);
            }
            else
            {
                // No current call to screen, disassign...
                Assigner.TheAssigner.AssignById(spillInfo, CommonFunctionIds.NoFunctionId, AssignerFunctionLocation.Here);
            }
        }

        /// <summary>
        /// A tile <index> has updated the session id the menubutton is called to - index = ((AssignerControl)sender).Index
        /// </summary>
        /// <param name="sender">AssignerControl</param>
        /// <param name="e">IntValueEventArgs</param>
        private void OnTileCallToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            var control = sender as AssignerControl;
            var intValue = e as IntValueEventArgs;
            if(control == null)
            {
                // After a failed assert the search still runs, so the spill info assignment is
                // refreshed from the cached state.
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender);
            }
            else if(intValue == null)
            {
                PriroraAssert.Assert(false, "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " + e);
            }
            else
            {
                int index = control.Index;
                lock (tileSessionsLock)
                {
                    // The latest value wins; a tile that moves to another session overwrites its
                    // entry rather than adding one.
                    tileSessions[index] = intValue.IntValue;
                }
            }

            HandleTileCallToScreenChanged();
        }

        /// <summary>
        /// Perform session search of the tiles to detect whether this session is called to any tile and assign the spill info to that tile if so
        /// </summary>
        private void HandleTileCallToScreenChanged()
        {
            int? tileIndex = null;
            lock (tileSessionsLock)
            {
                // If several tiles show this session, the first one found in dictionary order gets
                // the spill info, and that order is not guaranteed.
                foreach (var spill in tileSessions)
                {
                    if (spill.Value == sessionId)
                    {
                        tileIndex = spill.Key;
                        break;
                    }
                }
            }

            // Called outside the lock so the assigner call cannot hold tileSessionsLock.
            AssignSpillInfo(tileIndex);
        }

        private void OnSpillInfoDisplayChanged(object sender, ValueEventArgs e)
        {
            var spillInfoValue = e as LayerPositionValueEventArgs;
            if (spillInfoValue == null)
            {
                return;
            }
            // Requests for another group's layer name are ignored, as is any request before
            // DisconnectPage sets a target.
            if (groupKey == spillInfoValue.LayerName && target != null)
            {
                // Pass the spill request to the active the layer
                var spilling_layer = target as SpillingLayer;
                if (spilling_layer != null)
                {
                    spilling_layer.Spill(spillInfoValue.LayerIndex);
                }
            }            
        }
    }
}
