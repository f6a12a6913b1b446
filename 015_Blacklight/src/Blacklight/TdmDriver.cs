/*
 * Base type for disposable drivers that take a set of Madi connectors.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal abstract class TdmDriver : DisposableObject
    {
        public abstract void AssignMadiConnectors(IEnumerable<MadiConnector> madiConnectors);
    }
}
