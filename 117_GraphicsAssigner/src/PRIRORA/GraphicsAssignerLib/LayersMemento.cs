using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes;

namespace PRIRORA.GraphicsAssignerLib
{
    /// <summary>
    /// What the layer manager stores in the project: the user layers, the tile shown on each channel
    /// view, the bay regular of each channel tile and each tile's swap metadata.
    /// </summary>
    [DataContract(Namespace = "http://schemas.datacontract.org/2004/07/PRIRORA.GraphicsAssignerLib")]
    public class LayersMemento : ProjectMemento
    {
        [DataMember]
        public List<LayerMetadata> Layers { get; set; }

        /// <summary>
        /// The tile ID shown on each channel view, in channel view order; -1 where none is shown.
        /// </summary>
        [DataMember]
        public int[] TileIdsCurrentlyOnScreen { get; set; }

        /// <summary>
        /// The bay regular of each channel tile (keyed by tile ID) when the memento was made.
        /// </summary>
        [DataMember]
        public Dictionary<int, int> TileIdToRegular { get; set; }

        /// <summary>
        /// The swap metadata of each tile, keyed by tile ID.
        /// </summary>
        [DataMember]
        public Dictionary<int, SwapMetaData> SwapMetaDataDictionary { get; set; }

        /// <summary>
        /// The tile shown on the first channel view, or -1 when none was stored.
        /// </summary>
        public int GetTileIdOnFirstScreen()
        {
            return TileIdsCurrentlyOnScreen != null && TileIdsCurrentlyOnScreen.Length > 0 ? TileIdsCurrentlyOnScreen[0] : -1;
        }

        /// <summary>
        /// Whether the tile was shown on any channel view.
        /// </summary>
        public bool OnScreenIdsContains(int tileId)
        {
            return TileIdsCurrentlyOnScreen != null && TileIdsCurrentlyOnScreen.Contains(tileId);
        }
    }
}
