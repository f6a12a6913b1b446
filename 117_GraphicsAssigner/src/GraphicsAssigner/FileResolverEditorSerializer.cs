using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    /// <summary>
    /// Pushes a layer on the stack displaying the layer to the identified tile
    /// </summary>
    internal class FileResolverEditorSerializer : AssignerFunction
    {
        /// <summary>
        /// Constructor
        /// </summary>
        /// <param name="layerManager"></param>
        public FileResolverEditorSerializer(LayerManager layerManager)
            : base("LayerPush", AssignerRegularity.Float, 0, 0, DisplayAs.Touch, null, InputValidity.Set, OutputValidity.Set, DisplayUnits.Text, LedColourType.Amber, true)
        {
            // The layer manager serves both directions: pushes coming in by text and tile displays
            // going out.
            this.layerManager = layerManager;
        }

        /// <summary>
        /// Override input to get the push command from the SigDrv
        /// </summary>
        /// <param name="e"></param>
        protected override void Input(ValueEventArgs e)
        {
            // A push arrives as a feature name in text; anything else is ignored.
            var text = e as TextValueEventArgs;
            if (text != null)
            {
                layerManager.ResolveToolbar(text.TxtValue);
            }
        }

        /// <summary>
        /// Private member for the layer_manager the function is associated with
        /// </summary>
        private readonly LayerManager layerManager;

        /// <summary>
        /// Push the graphic onto the layer stack and display on the corresponding tile
        /// </summary>
        /// <param name="featureName">the feature name of the graphic to push</param>
        /// <param name="layer"></param>
        public void ResolveToolbar(string featureName, HeterogeneousLayer layer)
        {
            // The layer index comes from the manager for this feature name and is sent with it so
            // the tile shows that layer.
            int layerIndex = layerManager.DetachSymbol(featureName);

            SendToDisplays(new TileLayerEventArgs(featureName, layerIndex, layer.Regulars));
        }
    }
}
