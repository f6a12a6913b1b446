/*
 * Base for disposable helpers that process a set of MADI connectors through one abstract method.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal abstract class SelectionHelper : DisposableObject
    {
        public abstract void SortDriveAndFindStore(IEnumerable<MadiConnector> madiConnectors);
    }
}
