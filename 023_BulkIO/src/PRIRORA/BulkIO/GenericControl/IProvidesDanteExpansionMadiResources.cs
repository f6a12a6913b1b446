using System.Collections.Generic;

namespace PRIRORA.BulkIO.GenericControl
{
    /// <summary>
    /// The MADI resources of the Live Dante Expansion: the MADI connectors it is patched to (made by the
    /// builder function that DanteExpansionMadiResourcesBuilder is given).
    /// </summary>
    public interface IProvidesDanteExpansionMadiResources
    {
        /// <summary>
        /// rangeIndex defaults to 0, the first range.
        /// </summary>
        IEnumerable<MadiConnector> GetMadiConnectors(int rangeIndex = 0);
    }
}
