using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// The base of the group assigners that assign a bank of a layer (the tile, GUI and overview bank
    /// group assigners): the layer and the index of the bank's first element in it, and the events
    /// that tell the select switch and path lock switch managers when either changes.
    /// </summary>
    public abstract class BankGroupAssigner
    {
        /// <summary>
        /// The name of the layer assigned, as the layer manager knows it (null before the first).
        /// </summary>
        protected string m_layerName;

        /// <summary>
        /// The layer assigned (null while none is found).
        /// </summary>
        protected IAssignerLayer m_layer;

        /// <summary>
        /// The index in the layer of the bank's first element.
        /// </summary>
        protected int m_layerIndex;

        /// <summary>
        /// Raised with the new index of the bank's first element when another bank is assigned.
        /// </summary>
        public event BankChangeDelegate OnBankChanged;

        /// <summary>
        /// Raised when the layer changes, or elements of it change (first index, last index or -1 for
        /// all that follow).
        /// </summary>
        public event LayerChangeDelegate OnLayerChanged;

        public string LayerName
        {
            get { return m_layerName; }
        }

        public IAssignerLayer Layer
        {
            get { return m_layer; }
        }

        public int LayerIndex
        {
            get { return m_layerIndex; }
        }

        protected void FireLayerChangedEvent(int firstIndex, int lastIndex)
        {
            OnLayerChanged?.Invoke(firstIndex, lastIndex);
        }

        protected void FireBankChangedEvent(int bankStartIndex)
        {
            OnBankChanged?.Invoke(bankStartIndex);
        }

        /// <summary>
        /// Writes the layer and bank assigned to the console (diagnostics).
        /// </summary>
        public void Show(string preamble)
        {
            Console.WriteLine(preamble + "m_layerName: " + m_layerName);
            Console.WriteLine(preamble + "m_layerIndex: " + m_layerIndex);
        }
    }
}
