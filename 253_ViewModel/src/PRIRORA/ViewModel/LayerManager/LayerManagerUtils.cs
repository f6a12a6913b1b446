/*
 * Enums separating layers from banks and source from destination sections, plus a lookup from
 * collection type to assigner regularity.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Constants;
namespace PRIRORA.ViewModel.LayerManager
{
    public static class LayerManagerUtils
    {
        public enum CollectionType
        {
            Layer,
            Bank
        }
        public enum SectionName
        {
            Source,
            Destination
        }
        /// <summary>
        /// Layer maps to PerLayer and Bank to PerBank.
        /// </summary>
        public static Dictionary<CollectionType, AssignerRegularity> CollectionRegularityByType = new Dictionary<CollectionType, AssignerRegularity>
        {
            { CollectionType.Layer, AssignerRegularity.PerLayer}, { CollectionType.Bank, AssignerRegularity.PerBank}
        };
    }
}
