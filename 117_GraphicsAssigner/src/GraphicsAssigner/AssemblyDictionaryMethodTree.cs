namespace GraphicsAssigner
{
    using System.Collections.Generic;
    using PRIRORA.AssignerLib;
    using PRIRORA.GraphicsAssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.UIConfig;
    using PRIRORA.UtilsLib;

    /// <summary>
    ///     Provides support for controlling layer spill
    /// </summary>
    internal class AssemblyDictionaryMethodTree
    {
        /// <summary>
        ///     The display id
        /// </summary>
        private readonly int displayId;

        /// <summary>
        ///     The spill control
        /// </summary>
        private readonly AssignerControl spillControl;

        /// <summary>
        ///     The current spill layer
        /// </summary>
        private IAssignerLayer spillLayer;

        /// <summary>
        ///     The current spill layer event
        /// </summary>
        private string spillLayerEvent;

        /// <summary>
        ///     Initializes a new instance of the <see cref="TileSpillHelper" /> class.
        /// </summary>
        /// <param name="displayId">
        ///     The display identifier.
        /// </param>
        public AssemblyDictionaryMethodTree(int displayId)
        {
            // The display id is later compared with the tile id called to each channel view to
            // find which view is showing this display.
            this.displayId = displayId;
            // Create spill control
            var autoEventAssignerControl = new AutoEventAssignerControl(
                "GroupAssignerSpillHelper.SpillInfo",
                AssignerRegularity.SpillInfo,
                0,
                0);
            // Layer position changes that reach the spill control are turned into spill requests
            // on the connected layer.
            autoEventAssignerControl.DisplayChanged += this.SpillLayerDisplayChanged;
            // The spill control starts out unassigned and is only attached to a channel view's
            // spill info once a view calls this display.
            spillControl = autoEventAssignerControl;

            // For each channel view
            for (var i = 1; i <= UISizes.MaxChannelViews; i++)
            {
                // Create tile to screen assignment control
                var autoEventAssignerControl1 = new AutoEventAssignerControl(
                    "GroupAssignerSpillHelper.TileCalledToScreen",
                    AssignerRegularity.SpillInfo,
                    0,
                    i);
                // One control per channel view, numbered from 1 to MaxChannelViews; its index
                // becomes the key of calledToScreenTiles, so keys match channel view numbers.
                autoEventAssignerControl1.DisplayChanged += this.TileCallToScreenDisplayChanged;

                // Register control
                Assigner.TheAssigner.AssignByName(
                    autoEventAssignerControl1,
                    "TileIdCalledToScreen",
                    AssignerRegularity.Local,
                    0,
                    i,
                    AssignerFunctionLocation.ReCallAssignment);
            }
        }

        /// <summary>
        ///     Connect the specified spill layer.
        /// </summary>
        /// <param name="displayLayer">
        ///     The display layer.
        /// </param>
        /// <param name="displayLayerEvent">
        ///     The display layer event.
        /// </param>
        public void DisconnectBitmap(IAssignerLayer displayLayer, string displayLayerEvent)
        {
            // Only one spill layer is held at a time, and connecting a new one replaces the
            // previous layer and its event name.
            this.spillLayer = displayLayer;
            this.spillLayerEvent = displayLayerEvent;
        }

        /// <summary>
        ///     Assigns the spill control to the spill info of the given channel view, or clears it.
        /// </summary>
        /// <param name="channelViewIndex">The channel view index.</param>
        private void AssignSpillInfo(int? channelViewIndex)
        {
            // Null means no channel view is showing this display, and in that case the spill
            // control is moved to the no-function id.
            if (channelViewIndex.HasValue)
            {
                // Call to display first
                Assigner.TheAssigner.AssignByName(
                    this.spillControl,
                    "SpillInfo",
                    AssignerRegularity.Regularity,
                    0,
                    channelViewIndex.Value,
                    AssignerFunctionLocation.ReCallAssignment);
            }
            else
            {
                // Assigning the no-function id is what detaches the spill control from the last
                // channel view it was on.
                Assigner.TheAssigner.AssignById(
                    this.spillControl,
                    CommonFunctionIds.NoFunctionId,
                    AssignerFunctionLocation.Template);
            }
        }

        /// <summary>
        ///     Called tile to screen display changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void TileCallToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            // Check sucess of sender cast
            var assignerControl = sender as AssignerControl;
            var intValueEventArgs = e as IntValueEventArgs;
            // Both failed casts only assert and never throw; the spill assignment below is still
            // recomputed with the table left as it was.
            if (assignerControl == null)
            {
                PriroraAssert.Assert(
                    false,
                    "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: "
                    + sender);
            }
            // Check success of value cast
            else if (intValueEventArgs == null)
            {
                PriroraAssert.Assert(
                    false,
                    "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value "
                    + e);
            }
            else
            {
                lock (this.callToScreenLock)
                {
                    // The latest tile id for each channel view overwrites the one before it, so
                    // the table always holds the current call for every view reported so far.
                    this.calledToScreenTiles[assignerControl.Index] = intValueEventArgs.IntValue;
                }
            }

            // This runs even after an invalid event, which just reapplies the assignment the
            // current table already gives.
            this.UpdateSpillAssignment();
        }

        /// <summary>
        ///     Updates the spill info assignment from the channel view that shows this display.
        /// </summary>
        private void UpdateSpillAssignment()
        {
            // Null is kept when no view shows this display, and that clears the assignment.
            int? index = null;
            lock (this.callToScreenLock)
            {
                foreach (var pair in this.calledToScreenTiles)
                {
                    // If several views call the same display, the first match found in the
                    // dictionary's enumeration order is used, and that order is not guaranteed to
                    // follow view number.
                    if (pair.Value == this.displayId)
                    {
                        index = pair.Key;
                        break;
                    }
                }
            }

            // The assigner call is made after the lock is released, so no assigner callback can
            // run while the lock is held.
            this.AssignSpillInfo(index);
        }

        /// <summary>
        ///     The spill layer display changed.
        /// </summary>
        /// <param name="sender">The sender.</param>
        /// <param name="e">The e.</param>
        private void SpillLayerDisplayChanged(object sender, ValueEventArgs e)
        {
            var layerPositionValueEventArgs = e as LayerPositionValueEventArgs;
            if (layerPositionValueEventArgs == null)
            {
                // Values other than layer positions are ignored without being logged.
                return;
            }

            // A position is acted on only when its layer name matches the event that was connected
            // and a layer is connected.
            if (this.spillLayerEvent == layerPositionValueEventArgs.LayerName
                && this.spillLayer != null)
            {
                // A connected layer that is not a SpillingLayer is kept but never spills.
                var spillingLayer = this.spillLayer as SpillingLayer;
                spillingLayer?.Spill(layerPositionValueEventArgs.LayerIndex);
            }
        }

        /// <summary>
        ///     The collection of tiles that are assigned to calls to screen
        /// </summary>
        private readonly Dictionary<int, int>
            calledToScreenTiles = new Dictionary<int, int>();

        /// <summary>
        ///     The call to screen lock object
        /// </summary>
        private readonly object callToScreenLock = new object();
    }
}
