using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.UIConfig;
using PRIRORA.UtilsLib;
using PRIRORA.DisplayUtils;

namespace GraphicsAssigner
{
    /// <summary>
    /// Supports dynamic updating of the spill info assignment depending on which tile calls this group to screen.
    /// </summary>
    internal class GroupAssignerSpillHelper
    {
        private readonly int groupId;

        private readonly AssignerControl spillInfoControl;

        private IAssignerLayer layer;
        private string layerName;

        /// <summary>
        /// Maps tile index to the group ID that the tile has called to screen; a tile's entry is
        /// overwritten on each new call.
        /// </summary>
        private readonly Dictionary<int, int> callsToScreen = new Dictionary<int, int>();

        private readonly object syncRoot = new object();

        /// <summary>
        /// The constructor
        /// </summary>
        /// <param name="groupId">
        /// The group ID of the group this helper is supporting the updating of its call.
        /// </param>
        public GroupAssignerSpillHelper(int groupId)
        {
            this.groupId = groupId;

            // First the outputting control of THIS group
            AutoEventAssignerControl ctrl = new AutoEventAssignerControl ("GroupAssignerSpillHelper.SpillInfo",
                                                                          AssignerRegularity.SpecialOutput,
                                                                          0,
                                                                          0
                                                                          );
            // Layer positions arrive on this control once it is assigned to a tile's spill info in
            // CallResolved.
            ctrl.DisplayChanged += LayerSelectionDisplayChanged;
            spillInfoControl = ctrl;


            // The inputting controls of the groups we're monitoring or special output functions
            for (int ii = 1;
                ii <= UISizes.MaxChannelViews;
                ++ii)
            {
                ctrl = new AutoEventAssignerControl ("GroupAssignerSpillHelper.TileCalledToScreen",
                                                     AssignerRegularity.SpecialOutput,
                                                     0,
                                                     ii
                                                     );
                ctrl.DisplayChanged += TileCallToScreenDisplayChanged;

                Assigner.TheAssigner.AssignByName (ctrl,
                                                   "TileIdCalledToScreen",
                                                   AssignerRegularity.SpecialInput,
                                                   0,
                                                   ii,
                                                   AssignerFunctionLocation.DefaultGroup
                                                   );

            }  // for (ii)
        }  // GroupAssignerSpillHelper (groupId)

        /// <summary>
        /// Configure the layer to spill and the name of the layer whose position is received.
        /// </summary>
        /// <param name="layer">The generic function containing the display group or bank group to display</param>
        /// <param name="layerName">The pathname of the layer whose index is received on the index control</param>
        public void Configure(IAssignerLayer layer, string layerName)
        {
            // The two fields are set without the lock, so a position can arrive after the layer is
            // set but before its name matches; such a position is ignored.
            this.layer = layer;
            this.layerName = layerName;
        }  // Configure ()


        /// <summary>
        /// Handle the resolved call switching on value input.
        /// </summary>
        /// <param name="index">The index of the tile calling this group.  If this is null no function is assigned.</param>
        private void CallResolved(int? index)
        {
            // With a tile index, spill info follows that tile's function; with none, the control
            // is moved to the no-function ID so it stops receiving positions.
            if (index.HasValue)
                Assigner.TheAssigner.AssignByName (spillInfoControl,
                                                   "SpillInfo",
                                                   AssignerRegularity.Special,
                                                   0,
                                                   index.Value,
                                                   AssignerFunctionLocation.DefaultGroup
                                                   );
            else
                Assigner.TheAssigner.AssignById (spillInfoControl,
                                                 CommonFunctionIds.NoFunctionId,
                                                 AssignerFunctionLocation.ProcInputFunctionList
                                                 );
        }  // CallResolved()




        /// <summary>
        /// Handle a change in tile call input.
        /// </summary>
        /// <param name="sender">Who sent this event.</param>
        /// <param name="e">The unpacked display data.</param>
        private void TileCallToScreenDisplayChanged(object sender, ValueEventArgs e)
        {
            AssignerControl ctrl = sender as AssignerControl;
            IntValueEventArgs re = e as IntValueEventArgs;

            // Assert the sender type
            if (ctrl == null)
            {
                PriroraAssert.Assert (false,
                                       "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged called but sender is invalid: " + sender
                                       );
            }
            else if (re == null)
            {
                PriroraAssert.Assert (false,
                                       "GroupAssignerSpillHelper.TileCallToScreenDisplayChanged received unsupported value " + e
                                       );
            }
            else
            {
                // Associate the call to screen with its group assigner assignable control
                int ix = ctrl.Index;

                lock (syncRoot)
                    callsToScreen[ix] = re.IntValue;
            }


            // Runs even when the sender or value was rejected, so the assignment is recomputed
            // from the calls already stored.
            UpdateCall ();

        }  // TileCallToScreenDisplayChanged ()




        /// <summary>
        /// Determine if the assigner control has content and update the group corresponding to this instance.
        /// </summary>
        private void UpdateCall()
        {
            // Stays null when no tile has called this group, and the spill info control is then
            // unassigned.
            int? ix = null;

            lock (syncRoot)
            {
                // If several tiles call this group, whichever the dictionary enumerates first is
                // used; its order is not the tile order.
                foreach (KeyValuePair<int, int> kvp in callsToScreen)
                {
                    if (kvp.Value == groupId)
                    {
                        ix = kvp.Key;
                        break;
                    }
                }
            }

            // Called outside the lock so the assigner does not run while syncRoot is held.
            CallResolved (ix);
        }  // UpdateCall ()




        /// <summary>
        /// Handle a layer position received on the spill info control and spill the configured layer
        /// at that position.
        /// </summary>
        /// <param name="sender">Who sent this event.</param>
        /// <param name="e">The assigner event data.</param>
        private void LayerSelectionDisplayChanged (object sender, ValueEventArgs e)
        {
            LayerPositionValueEventArgs layerPosition = e as LayerPositionValueEventArgs;
            if (layerPosition == null) return;

            // Positions for other layers are ignored, and so is everything until Configure has set
            // a layer; layers that are not spilling layers are not spilled.
            if (layerName == layerPosition.LayerName &&
                layer != null
                )
            {
                SpillingLayer spillingLayer = layer as SpillingLayer;
                if (spillingLayer != null)
                    spillingLayer.Spill (layerPosition.LayerIndex);
            }
        }  // LayerSelectionDisplayChanged ()
    }  // GroupAssignerSpillHelper
}
