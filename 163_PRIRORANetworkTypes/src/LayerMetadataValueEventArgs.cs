/*
 * Defines serialisable metadata for layers and their banks, plus a swap record and a
 * ValueEventArgs that carries a list of layers. A LayerMetadata owns a list of BankMetadata, and
 * each bank owns a list of RegularAndRegularity entries. The reset and copy methods work from the
 * layer down to each bank and then to each entry, and they keep every list's length. Only colours,
 * names and entries are changed; ids, numbers, types and BankOnTile are left alone.
 */
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The data-contract namespace is fixed explicitly instead of coming from this class's own CLR
    /// namespace.
    /// </summary>
    [ProtoContract, DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
    public class LayerMetadata
    {
        [ProtoMember(1), DataMember]
        public string LayerId { get; set; }
        /// <summary>
        /// The Name override keeps the data-contract member name LayerNumber, while protobuf-net
        /// still uses field number 2.
        /// </summary>
        [ProtoMember(2), DataMember(Name = "LayerNumber")]
        public int LayerRegular { get; set; }
        [ProtoMember(3), DataMember]
        public int TileId { get; set; }
        [ProtoMember(4), DataMember]
        public string LayerName { get; set; }
        [ProtoMember(5), DataMember]
        public LedColourType LayerColour { get; set; }
        [ProtoMember(6), DataMember]
        public LayerType LayerType { get; set; }
        [ProtoMember(7), DataMember]
        public List<BankMetadata> Banks { get; set; }

        /// <summary>
        /// True when Banks is null or when every bank is empty; a layer with zero banks also counts
        /// as empty, because All returns true for an empty list.
        /// </summary>
        public bool IsEmpty
        {
            get { return Banks == null || Banks.All(bank => bank.IsEmpty); }
        }

        /// <summary>
        /// False when Banks is null or empty; true as soon as any bank has BankOnTile set.
        /// </summary>
        public bool LayerOnTile
        {
            get { return Banks != null && Banks.Any(bank => bank.BankOnTile); }
        }

        /// <summary>
        /// Banks must not be null here, because ForEach is called on it directly.
        /// </summary>
        public void ResetUserEditableData(LedColourType defaultLayerColour, LedColourType defaultBankColour)
        {
            LayerColour = defaultLayerColour;
            // The name is built from the layer number, so LayerRegular 3 gives "User 3".
            LayerName = "User " + LayerRegular;
            Banks.ForEach(bank => bank.ResetUserEditableData(defaultBankColour));
        }

        /// <summary>
        /// The source layer and its Banks must not be null. Only this layer's own bank count is
        /// looped over, so extra banks in the source are ignored.
        /// </summary>
        public void CopyUserEditableData(LayerMetadata layerMetadata, LedColourType defaultBankColour)
        {
            LayerColour = layerMetadata.LayerColour;
            LayerName = layerMetadata.LayerName;
            // Banks that the source does not have are reset instead. If this layer has 4 banks and
            // the source has 2, banks 0 and 1 are copied and banks 2 and 3 are reset to
            // defaultBankColour.
            for (var bankIndex = 0; bankIndex < Banks.Count; bankIndex++)
            {
                if (bankIndex < layerMetadata.Banks.Count)
                {
                    Banks[bankIndex].CopyUserEditableData(layerMetadata.Banks[bankIndex]);
                }
                else
                {
                    Banks[bankIndex].ResetUserEditableData(defaultBankColour);
                }
            }
        }
    }

    [ProtoContract, DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
    public class BankMetadata
    {
        /// <summary>
        /// The data-contract member name stays BankNumber, while protobuf-net uses field number 1.
        /// </summary>
        [ProtoMember(1), DataMember(Name = "BankNumber")]
        public int BankRegular { get; set; }
        [ProtoMember(2), DataMember]
        public string BankName { get; set; }
        [ProtoMember(3), DataMember]
        public LedColourType BankColour { get; set; }
        [ProtoMember(4), DataMember]
        public List<RegularAndRegularity> Regulars { get; set; }
        [ProtoMember(5), DataMember]
        public bool BankOnTile { get; set; }

        /// <summary>
        /// True when Regulars is null or when every entry's Regularity is NotSet; an empty list
        /// counts as empty.
        /// </summary>
        public bool IsEmpty
        {
            get { return Regulars == null || Regulars.All(regular => regular.Regularity == AssignerRegularity.NotSet); }
        }

        /// <summary>
        /// Regulars must not be null. Each entry is replaced with RegularAndRegularity.Empty, so
        /// the list keeps its length, and BankRegular and BankOnTile are not touched.
        /// </summary>
        public void ResetUserEditableData(LedColourType defaultBankColour)
        {
            BankColour = defaultBankColour;
            BankName = string.Empty;
            for (int i = 0; i < Regulars.Count; i++)
            {
                Regulars[i] = RegularAndRegularity.Empty;
            }
        }

        /// <summary>
        /// The source bank and its Regulars must not be null. This works like the layer copy:
        /// entries are copied by index while the source has them, and the rest are set to Empty.
        /// </summary>
        public void CopyUserEditableData(BankMetadata bankMetadata)
        {
            BankColour = bankMetadata.BankColour;
            BankName = bankMetadata.BankName;
            for (var regularIndex = 0; regularIndex < Regulars.Count; regularIndex++)
            {
                if (regularIndex < bankMetadata.Regulars.Count)
                {
                    // The entry is assigned straight from the source list, so both banks then hold
                    // the same RegularAndRegularity value.
                    Regulars[regularIndex] = bankMetadata.Regulars[regularIndex];
                }
                else
                {
                    Regulars[regularIndex] = RegularAndRegularity.Empty;
                }
            }
        }
    }

    /// <summary>
    /// Carries only data-contract attributes, unlike the two classes above, and the Name overrides
    /// keep the member names SwappedBankIndex and OriginalBankIndex.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
    public class SwapMetaData
    {

        [DataMember]
        public bool IsSwapped { get; set; }

        [DataMember]
        public string SwappedLayerId { get; set; }

        [DataMember(Name = "SwappedBankIndex")]
        public int SwappedBankRegular { get; set; }

        [DataMember]
        public string OriginalLayerId { get; set; }

        [DataMember(Name = "OriginalBankIndex")]
        public int OriginalBankRegular { get; set; }

        /// <summary>
        /// Sets every field back to its default: false, null and 0.
        /// </summary>
        public void ClearMetaData()
        {
            IsSwapped = false;
            SwappedLayerId = null;
            SwappedBankRegular = 0;
            OriginalLayerId = null;
            OriginalBankRegular = 0;
        }

        /// <summary>
        /// Copies all five fields from source, which must not be null; the layer ids are strings,
        /// so both objects then refer to the same string instances.
        /// </summary>
        public void SetMetadata(SwapMetaData source)
        {
            OriginalBankRegular = source.OriginalBankRegular;
            OriginalLayerId = source.OriginalLayerId;
            SwappedBankRegular = source.SwappedBankRegular;
            SwappedLayerId = source.SwappedLayerId;
            IsSwapped = source.IsSwapped;
        }
    }


    /// <summary>
    /// Carries a list of LayerMetadata as protobuf field 1.
    /// </summary>
    [ProtoContract, DataContract]
    public class LayerMetadataValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        List<LayerMetadata> m_metadata;

        public LayerMetadataValueEventArgs(IEnumerable<LayerMetadata> metadata)
        {
            // Copies the incoming sequence into a new list, but the LayerMetadata objects in it
            // are still shared with the caller.
            m_metadata = new List<LayerMetadata>(metadata);
        }

        public LayerMetadataValueEventArgs()
        {
            //Deserialisation
            m_metadata = new List<LayerMetadata>();
        }

        /// <summary>
        /// Returns the stored list itself, so changes made through it also change this object's
        /// contents.
        /// </summary>
        public List<LayerMetadata> Metdata { get { return m_metadata; } }
    }
}
