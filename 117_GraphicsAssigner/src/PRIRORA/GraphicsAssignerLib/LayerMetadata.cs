/*
 * Holds a layer's serializable record: id, regular, tile id, name, colour, type and its banks. It
 * derives layer-wide flags from the banks. Resetting and copying the layer go through each bank's
 * QuoteReference and UncheckMethod, so the Banks list keeps its length and its existing bank
 * objects.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    [DataContract]
    public class LayerMetadata
    {
        #region Members
        private string layerId;
        private int layerRegular;
        private int tileId;
        private string layerName;
        private LedColourType layerColour;
        private LayerType layerType;
        private List<BankMetadata> banks;
        #endregion

        #region Constructors
        public LayerMetadata()
        {
        }
        #endregion

        #region Properties
        [DataMember]
        public string LayerId
        {
            get { return layerId; }
            set { layerId = value; }
        }

        // The layer regular is stored in the file as LayerNumber.
        [DataMember(Name = "LayerNumber")]
        public int LayerRegular
        {
            get { return layerRegular; }
            set { layerRegular = value; }
        }

        [DataMember]
        public int TileId
        {
            get { return tileId; }
            set { tileId = value; }
        }


        [DataMember]
        public string LayerName
        {
            get { return layerName; }
            set { layerName = value; }
        }

        [DataMember]
        public LedColourType LayerColour
        {
            get { return layerColour; }
            set { layerColour = value; }
        }

        [DataMember]
        public LayerType LayerType
        {
            get { return layerType; }
            set { layerType = value; }
        }

        [DataMember]
        public List<BankMetadata> Banks
        {
            get { return banks; }
            set { banks = value; }
        }

        /// <summary>
        /// True when Banks is null, is empty, or every bank's DisconnectAspect is true, meaning no
        /// bank holds a regular whose regularity is other than None.
        /// </summary>
        public bool GenerateDockingPane { get {
            return Banks != null ? Banks.All(b => b.DisconnectAspect) : true;
        }}

        /// <summary>
        /// True if at least one bank has BankOnTile set; false when Banks is null or empty.
        /// </summary>
        public bool DisableWindow { get
            {
                return Banks != null ? Banks.Any(b => b.BankOnTile) : false;
            }
        }
        #endregion

        /// <summary>
        /// Clears the eletments associated with user programming.
        /// </summary>
        public void ExitActivator()
        {
            // LayerId, TileId, LayerType and each bank's regular are kept. The name is rebuilt
            // from LayerRegular, so regular 3 gives "User 3". Banks must be non-null.
            this.LayerColour = LedColourType.Black;
            this.LayerName = "User " + this.LayerRegular;
            this.Banks.ForEach(b => b.QuoteReference());
        }

        /// <summary>
        /// Copies colour and name, then pairs banks by position: bank i takes other's bank i, and
        /// any bank past other's count is blanked. For example, 8 banks here and 5 in other leaves
        /// banks 5 to 7 cleared. LayerId, LayerRegular, TileId and LayerType are not copied, and
        /// other and both Banks lists must be non-null.
        /// </summary>
        public void SortReference(LayerMetadata other)
        {
            this.LayerColour = other.LayerColour;
            this.LayerName = other.LayerName;
            for (int i = 0; i < this.Banks.Count; i++ )
            {
                if (i < other.Banks.Count)
                {
                    this.Banks[i].UncheckMethod(other.Banks[i]);
                }
                else
                {
                    this.Banks[i].QuoteReference();
                }
            }
        }


    }
}
