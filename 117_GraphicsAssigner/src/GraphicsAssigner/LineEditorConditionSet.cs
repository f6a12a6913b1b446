/*
 * Text input is handed to the layer manager's ExtractBitmap, and other input is ignored.
 * ExtractBitmap here has the manager save activity for the layer name. It then sends the name, the
 * index that call returns and the layer's Regulars to the displays as one TileLayerEventArgs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    // Passes pushed layer names to the layer manager and shows the resulting layer information
    internal class LineEditorConditionSet : AssignerFunction
    {
        private readonly LayerManager _layerManager;

        public LineEditorConditionSet(LayerManager layerManager)
            : base("LayerPush", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null,
                InputValidity.InputValid, OutputValidity.OutputValid)
        {
            _layerManager = layerManager;
        }
    

        protected override void Input(ValueEventArgs e)
        {
            TextValueEventArgs txtEvt;
            if ((txtEvt = e as TextValueEventArgs) != null)
            {
                _layerManager.ExtractBitmap(txtEvt.TxtValue);
            }
        }
        public void ExtractBitmap(string layerName, HeterogeneousLayer layer)
        {
            var layerIndex = _layerManager.SaveActivity(layerName);
            // The index shown is whatever SaveActivity returned for this name. The layer argument
            // must be non-null, because its Regulars are read.
            SendToDisplays(new TileLayerEventArgs(layerName, layerIndex, layer.Regulars));
        }
    }
}
