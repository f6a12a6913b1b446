/*
 * Holds the serializable metadata for one layer: its ids, name, colour, type and the metadata of
 * its banks. IsEmpty and LayerOnTile combine the state of the banks, and the two editing methods
 * reset or copy the parts a user can edit, working on each bank in turn. Both editing methods
 * expect Banks to be set.
 */
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The contract namespace is fixed explicitly rather than taken from this CLR namespace, so the
    /// DataContract name stays the same whichever assembly the type lives in.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
    [ProtoContract]
    public class LayerMetadata
    {
        public LayerMetadata()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string LayerId { get; set; }

        /// <summary>
        /// Serialized by DataContract under the name "LayerNumber", while protobuf uses tag 2.
        /// </summary>
        [DataMember(Name = "LayerNumber")]
        [ProtoMember(2)]
        public int LayerRegular { get; set; }

        [DataMember]
        [ProtoMember(3)]
        public int TileId { get; set; }

        [DataMember]
        [ProtoMember(4)]
        public string LayerName { get; set; }

        [DataMember]
        [ProtoMember(5)]
        public LedColourType LayerColour { get; set; }

        [DataMember]
        [ProtoMember(6)]
        public LayerType LayerType { get; set; }

        [DataMember]
        [ProtoMember(7)]
        public List<BankMetadata> Banks { get; set; }

        /// <summary>
        /// A layer with no bank list counts as empty, and so does an empty list, because All is
        /// true when there are no items.
        /// </summary>
        public bool IsEmpty
        {
            get
            {
                if (Banks == null)
                {
                    return true;
                }

                return Banks.All(bank => bank.IsEmpty);
            }
        }

        /// <summary>
        /// False with no bank list or an empty one; otherwise true as soon as any bank is on the
        /// tile.
        /// </summary>
        public bool LayerOnTile
        {
            get
            {
                if (Banks == null)
                {
                    return false;
                }

                return Banks.Any(bank => bank.BankOnTile);
            }
        }

        /// <summary>
        /// Layer 3 is renamed "User 3", and every bank is reset to the given bank colour; a null
        /// Banks throws.
        /// </summary>
        public void ResetUserEditableData(LedColourType defaultLayerColour, LedColourType defaultBankColour)
        {
            this.LayerColour = defaultLayerColour;
            this.LayerName = "User " + this.LayerRegular;
            this.Banks.ForEach(bank => bank.ResetUserEditableData(defaultBankColour));
        }

        /// <summary>
        /// Banks are paired by index: with 4 banks here and 2 in the source, banks 0 and 1 are
        /// copied and 2 and 3 are reset to the default colour, and extra source banks are ignored.
        /// </summary>
        public void CopyUserEditableData(LayerMetadata layerMetadata, LedColourType defaultBankColour)
        {
            this.LayerColour = layerMetadata.LayerColour;
            this.LayerName = layerMetadata.LayerName;

            for (int i = 0; i < this.Banks.Count; i++)
            {
                if (i < layerMetadata.Banks.Count)
                {
                    this.Banks[i].CopyUserEditableData(layerMetadata.Banks[i]);
                    continue;
                }

                this.Banks[i].ResetUserEditableData(defaultBankColour);
            }
        }
    }
}
