/*
 * Handles a function named "LayerPush" at Index regularity, regular 0 and index 0. Text input is
 * passed to the LayerManager as a layer name to push. ShowBuilderAndDisconnectNetwork sends a
 * TileLayerEventArgs with the name, an index from the manager and the layer's regulars to this
 * function's displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System;
using System.Linq;

namespace GraphicsAssigner
{
    internal class DatabaseLoaderConditionInfo : AssignerFunction
    {

        private readonly LayerManager mLayerManager;

        public DatabaseLoaderConditionInfo(LayerManager layerManager) :
            base("LayerPush", AssignerRegularity.Index, 0, 0,
            DisplayAs.Undefined,
            null,
            InputValidity.Both,
            OutputValidity.Both,
            DisplayUnits.Value,
            LedColourType.Undefined)
        {
            mLayerManager = layerManager;
        }

        protected override void Input(ValueEventArgs e)
        {
            TextValueEventArgs v = e as TextValueEventArgs;
            // Only text values are acted on; anything else is ignored.
            if (v != null)
            {
                // push layer to tile display(s)
                mLayerManager.ShowBuilderAndDisconnectNetwork(v.TxtValue);
            }
        }

        /// <summary>
        /// Send the copied layer information to an actual display function
        /// </summary>
        public void ShowBuilderAndDisconnectNetwork(string layerName, HeterogeneousLayer editableLayer)
        {
            // The index comes from the layer manager for this layer name and is sent together with
            // the name.
            int index = mLayerManager.BatchBuildReferenceAndDisconnectNetwork(layerName);
            // editableLayer must not be null, since its Regulars are read here.
            SendToDisplays(new TileLayerEventArgs(layerName, index, editableLayer.Regulars));
        }

    }
}
