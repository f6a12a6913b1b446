/*
 * Passes text input to the layer manager and pushes layer contents to displays. A text value
 * arriving on input goes to the manager's DisposeTreeNode. DisposeTreeNode here looks up the
 * layer's index by name and sends the name, index and the layer's regulars to every display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
namespace GraphicsAssigner
{
    class AssistantQueueDriveConverter : AssignerFunction
    {
        private readonly LayerManager m_layerManager;
        public AssistantQueueDriveConverter(LayerManager layerManager) : base("LayerPush", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            m_layerManager = layerManager;
        }
        protected override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // Values that are not text are ignored.
            if (e is PRIRORA.NetworkTypes.TextValueEventArgs te)
                m_layerManager.DisposeTreeNode(te.TxtValue);
        }
        public void DisposeTreeNode(string name, HeterogeneousLayer layer)
        {
            var layerIndex = m_layerManager.SearchActivity(name);
            SendToDisplays(new PRIRORA.NetworkTypes.TileLayerEventArgs(name, layerIndex, layer.Regulars));
        }
    }
}
