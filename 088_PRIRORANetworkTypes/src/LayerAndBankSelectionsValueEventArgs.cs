using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Send the layer and a dictionary of the selected bank for the layer.
    /// Key=LayerRegular Value=BankRegular
    /// New Banks may be created if the selected bank doesn't exist.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class LayerAndBankSelectionsValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// This is the selected layer.  
        /// </summary>
        /// <remarks>
        /// 'BankRegular' is selected for the 'SelectedLayerRegular' and therefore expressed in the dictionary.
        /// </remarks>
        [DataMember]
        [ProtoMember(1)]
        public int SelectedLayerRegular { get; private set; }

        /// <summary>
        /// Layer is the key and means 'look up' the Bank Regular.  
        /// </summary>
        /// <remarks>
        /// Bank Regular is 'MzPort' + 1.
        /// </remarks>
        public IReadOnlyDictionary<int, int> BankSelections {
            get { return m_bankSelections; }
        }

        /// <summary>
        /// Bank for the selected layer, or 0 when that layer has no entry.
        /// </summary>
        public int BankRegularForSelectedLayer {
            get {
                if (!this.m_bankSelections.TryGetValue(this.SelectedLayerRegular, out int bankRegular))
                {
                    return 0;
                }
                return bankRegular;
            }
        }

        /// <summary>
        /// Initialised here so a deserialised message with no dictionary still has an empty one.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        private Dictionary<int, int> m_bankSelections = new Dictionary<int, int>();

        public LayerAndBankSelectionsValueEventArgs(int selectedLayerRegular,
            Dictionary<int, int> bankSelections)
        {
            // The selected layer must have an entry, otherwise BankRegularForSelectedLayer would
            // fall back to 0.
            PriroraAssert.Assert(bankSelections != null && bankSelections.ContainsKey(selectedLayerRegular));
            this.SelectedLayerRegular = selectedLayerRegular;
            // The caller's dictionary is kept by reference; CloneDictionary gives an independent
            // copy.
            this.m_bankSelections = bankSelections;
        }

        public LayerAndBankSelectionsValueEventArgs()
        {
        }

        public override string ToString()
        {
            return string.Format("Layer={0} Bank={1} dictionary={2}", SelectedLayerRegular,
                BankRegularForSelectedLayer, m_bankSelections.AsString(false, false, " "));
        }

        public bool IsValidData(int numLayers, int numBanks)
        {
            // Layer regulars are 1 based, so 0 or negative is invalid.
            if (SelectedLayerRegular <= 0)
            {
                return false;
            }

            if (SelectedLayerRegular > numLayers)
            {
                return false;
            }

            // Only the count is checked, not which layers are keys, so keys 1,2,5 pass for three
            // layers.
            if (BankSelections.Count != numLayers)
            {
                return false;
            }

            // Max on an empty dictionary throws, but that is only reached when numLayers is zero.
            if (BankSelections.Values.Max() > numBanks)
            {
                return false;
            }

            return true;
        }
        /// <summary>
        /// Clone the dictionary so it can be modified without affecting the original.
        /// </summary>
        /// <returns></returns>
        public Dictionary<int, int> CloneDictionary()
        {
            // A shallow copy is enough because keys and values are ints.
            return new Dictionary<int, int>(m_bankSelections);
        }
    }
}
