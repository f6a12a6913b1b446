/*
 * Watches one or more assigner layers and rebuilds a list of layer and bank metadata whenever any
 * of them changes. The constructor subscribes to a single named layer, or to one layer per regular
 * of the given regularity, then builds the metadata once. Every OnLayerChanged event triggers the
 * same rebuild, which gathers each layer's regulars, passes them to LayerDataHelper, and hands the
 * resulting list to the callback. SetLayerName and SetBankName edit the current list in place
 * without notifying the callback.
 */
using System.Collections.Generic;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerGroups;
using PRIRORA.RalneRen.Platform;

namespace PRIRORA.LiveTabletBridge.MVVM
{
    class LayerDataListener
    {
        public delegate void LayerDataUpdatedDelegate(List<LayerData> layerData);
        private LayerDataUpdatedDelegate m_onLayerDataUpdated;

        /// <summary>
        /// Strips per bank passed to the helper; it matches the twelve fader strips that each
        /// bank-select view model creates.
        /// </summary>
        private const int NumberOfStrips = 12;
        List<IAssignerLayer> m_layers;
        public List<LayerData> LayerData;

        public LayerDataListener(string targetLayer, LayerDataUpdatedDelegate layerDataUpdated, AssignerRegularity regularity)
        {
            m_layers = new List<IAssignerLayer>();
            m_onLayerDataUpdated = layerDataUpdated;

            // Scale to a layer, or by its regularity so we can see all banks that have the same regularity, but don't have same regular.
            if (regularity == AssignerRegularity.NotSet)
            {
                // With NotSet, targetLayer is used as the full layer name.
                var layer = Singleton<GraphicsAssignerLib.LayerManager>.Instance.GetLayer(targetLayer);
                layer.OnLayerChanged += m_layer_OnLayerChanged;
                m_layers.Add(layer);
            }
            else
            {
                // Otherwise each regular is appended to targetLayer to form a layer name, and
                // names with no layer are skipped.
                foreach (var i in AssignerRegularityHelper.AllRegulars(regularity))
                {
                    string layerName = targetLayer + i;
                    IAssignerLayer layer = Singleton<GraphicsAssignerLib.LayerManager>.Instance.GetLayer(layerName);

                    if (layer != null)
                    {
                        layer.OnLayerChanged += m_layer_OnLayerChanged;
                        m_layers.Add(layer);
                    }
                }
            }
            // Builds the metadata once, so the callback fires during construction.
            GenerateLayerMetadata();
        }

        /// <summary>
        /// Both indices are ignored; any change rebuilds from all watched layers.
        /// </summary>
        private void m_layer_OnLayerChanged(int index1, int index2)
        {
            if (m_layers == null)
                return;

            GenerateLayerMetadata();
        }

        private void GenerateLayerMetadata()
        {
            if (m_layers == null)
                return;

            int totalCount = 0;
            List<RegularAndRegularity> regularList = new List<RegularAndRegularity>();

            // Regulars are collected layer by layer in order, and totalCount is their sum.
            for (int i = 0; i < m_layers.Count; i++)
            {
                totalCount += m_layers[i].GetNumberOfRegulars();
                for (int u = 0; u < m_layers[i].GetNumberOfRegulars(); u++)
                {
                    m_layers[i].GetRegular(u, out int regular, out AssignerRegularity regularity);
                    regularList.Add(new RegularAndRegularity(regularity, regular));
                }
            }

            LayerData = null;

            // LayerData becomes whatever the helper assigns to the out parameter.
            LayerDataHelper.GetLayerDataFromPaths(regularList, NumberOfStrips, totalCount, out LayerData);

            m_onLayerDataUpdated?.Invoke(LayerData);
        }

        /// <summary>
        /// Out-of-range indices are ignored, and no callback is raised for name edits.
        /// </summary>
        public void SetLayerName(int layerIndex, string name)
        {
            if (LayerData.Count > layerIndex)
            {
                LayerData[layerIndex].LayerName = name;
            }
        }

        public void SetBankName(int layerIndex, int bankIndex, string name)
        {
            if (LayerData.Count > layerIndex && LayerData[layerIndex].Banks.Count > bankIndex)
            {
                LayerData[layerIndex].Banks[bankIndex].BankDisplayName = name;
            }
        }
    }
}
