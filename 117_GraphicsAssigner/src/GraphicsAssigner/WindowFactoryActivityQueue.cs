/*
 * Console-wide "LayerPush" string function that links text input to a LayerManager. A layer name
 * received as input is passed to the manager's DisconnectServer. DisconnectServer here publishes a
 * TileLayerEventArgs carrying the name, the index returned by the manager's QuoteProcess and the
 * layer's Regulars.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class WindowFactoryActivityQueue : AssignerFunction
    {
        private readonly LayerManager layerManager;

        public WindowFactoryActivityQueue(LayerManager manager) : base("LayerPush", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet)
        {
            layerManager = manager;
        }

        protected override void Input(ValueEventArgs e)
        {
            TextValueEventArgs itemName = e as TextValueEventArgs;
            if (itemName != null)
            {
                layerManager.DisconnectServer(itemName.TxtValue);
            }
        }

        public void DisconnectServer(string layerName, HeterogeneousLayer layer)
        {
             int layerIndex = layerManager.QuoteProcess(layerName);
             // layer must not be null, since its Regulars are read.
             SendToDisplays(new TileLayerEventArgs(layerName, layerIndex, layer.Regulars));
        }
    }
}
