/*
 * Abstract, disposable base whose subclasses implement one operation taking a sequence of
 * MadiConnector values.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    abstract class ActivatorManager : DisposableObject
    {
        public abstract void AttachNetworkAndClearServer(IEnumerable<MadiConnector> madiConnectors);
    }
}
