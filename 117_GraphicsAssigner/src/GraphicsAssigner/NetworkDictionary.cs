/*
 * Per-layer switch function registered as "LayerPush" at regular 0, index 0, which ties text input
 * and display output to a LayerManager. Incoming text values go to the layer manager.
 * EditNodeAndClearCommand goes the other way: it builds through the manager and announces the
 * result to every display.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class NetworkDictionary : AssignerFunction
    {
        private readonly LayerManager m_layerManager;

        public NetworkDictionary(LayerManager layerManager)
            : base("LayerPush", AssignerRegularity.PerLayer, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid, DisplayUnits.DisplayUnitsUnknown, LedColourType.NotSet, true)
        {
            m_layerManager = layerManager;
        }

        protected override void Input(ValueEventArgs value)
        {
            TextValueEventArgs textValue = value as TextValueEventArgs;
            if (textValue != null)
            {
                // Inputs that are not TextValueEventArgs are dropped, so only text values reach
                // the layer manager.
                m_layerManager.EditNodeAndClearCommand(textValue.TxtValue);
            }
        }

        public void EditNodeAndClearCommand(string xmlName, HeterogeneousLayer layer)
        {
            // The quadrant number comes back from the manager's build call, and it is sent along
            // with the XML name and the layer's regulars.
            int quadrant = m_layerManager.BatchBuildXmlFileAndClearCommand(xmlName);
            SendToDisplays(new TileLayerEventArgs(xmlName, quadrant, layer.Regulars));
        }
    }
}
