/*
 * Wraps a layer data listener for one layer-selection control. Listener updates always reach the
 * change callback, but they reach the selection callback only while Selected is true. Selection
 * callbacks carry a UniqueIndex drawn from a counter shared by all instances. SendPressRelease
 * marks the control selected, recomputes NumBanks and pushes the current data, and the name
 * setters write through to the listener.
 */
using System.Collections.Generic;

using PRIRORA.LiveTabletBridge.MVVM;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge
{
    public class LayerSelectionControlViewModel : LedSwitchAssignerControlViewModel
    {
        private readonly LayerDataListener m_layerDataListener;

        public delegate void LayerSelectedDelegate(int tileIndex, List<LayerData> listData);

        public delegate void LayerChangeDelegate(List<LayerData> layerData);

        LayerSelectedDelegate m_onLayerSelected;
        LayerChangeDelegate m_onLayerChanged;

        /// <summary>
        /// Each constructor takes the current value and then increments it, so indexes run 0, 1, 2
        /// in creation order.
        /// </summary>
        static int s_uniqueIdCounter;

        int m_numBanks;
        bool m_selected;

        public int UniqueIndex { get; private set; }

        /// <summary>
        /// Change notification is raised only when the value actually changes. Selected follows the
        /// same rule.
        /// </summary>
        public int NumBanks
        {
            get { return m_numBanks; }
            set
            {
                if (m_numBanks == value)
                    return;

                m_numBanks = value;
                OnPropertyChanged( "NumBanks" );
            }
        }

        public bool Selected
        {
            get { return m_selected; }
            set
            {
                if (m_selected == value)
                    return;

                m_selected = value;
                OnPropertyChanged( "Selected" );
            }
        }

        public LayerSelectionControlViewModel(string targetLayer, LayerSelectedDelegate layerSelectionDelegate, AssignerRegularity layerRegularity, LayerChangeDelegate layerChangeDelegate)
        {
            UniqueIndex = s_uniqueIdCounter++;

            m_onLayerSelected = layerSelectionDelegate;
            m_onLayerChanged = layerChangeDelegate;

            m_layerDataListener = new LayerDataListener(targetLayer, OnLayerDataUpdated, layerRegularity);
        }

        public void SendPressRelease()
        {
            Selected = true;
            OnSelected();
        }

        public void OnLayerDataUpdated(List<LayerData> layerData)
        {
            m_onLayerChanged?.Invoke( layerData );

            // Forwards only while selected and only once the listener holds data.
            if (Selected && m_onLayerSelected != null && m_layerDataListener != null && m_layerDataListener.LayerData != null)
            {
                m_onLayerSelected( UniqueIndex, layerData );
            }
        }


        public void OnSelected()
        {
            if (m_layerDataListener != null && m_layerDataListener.LayerData != null)
            {
                // Five banks per layer: for example, 3 layers give NumBanks 15.
                NumBanks = m_layerDataListener.LayerData.Count * 5;
                m_onLayerSelected( UniqueIndex, m_layerDataListener.LayerData );
            }
        }

        /// <summary>
        /// Passing notifyListeners false renames the layer without firing the selection callback.
        /// </summary>
        public void SetLayerName(int layerIndex, string name, bool notifyListeners = true)
        {
            m_layerDataListener.SetLayerName(layerIndex, name);

            if (Selected && m_onLayerSelected != null && notifyListeners && m_layerDataListener != null && m_layerDataListener.LayerData != null)
            {
                m_onLayerSelected(UniqueIndex, m_layerDataListener.LayerData);
            }
        }

        public void SetBankName(int layerIndex, int bankIndex, string name)
        {
            m_layerDataListener.SetBankName(layerIndex, bankIndex, name);
        }
    }
}
