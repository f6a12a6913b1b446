/*
 * Console-wide "LayerPush" function. Text input names a layer that is passed to the LayerManager's
 * ViewBitmap. ViewBitmap here reports a layer to displays as its name, the index that
 * ProcessAspect gives for that name, and the layer's Regulars.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class MenuItemTableSymbolSite : AssignerFunction
    {
        private readonly LayerManager layerManager;

        public MenuItemTableSymbolSite(LayerManager manager)
            : base("LayerPush", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsLayerBankSelection)
        {
            layerManager = manager;
        }

        protected override void Input(ValueEventArgs e)
        {
            var eAsTextValueEventArgs = e as TextValueEventArgs;
            if (eAsTextValueEventArgs != null)
            {
                layerManager.ViewBitmap(eAsTextValueEventArgs.TxtValue);
            }
        }

        public void ViewBitmap(string layerName, HeterogeneousLayer layer)
        {
            var index = layerManager.ProcessAspect(layerName);
            SendToDisplays(new TileLayerEventArgs(layerName, index, layer.Regulars));
        }
    }
}
