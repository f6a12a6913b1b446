/*
 * Abstract disposable base for types that apply a given sequence of MADI connectors.
 */
using System.Collections.Generic;
using PRIRORA.BulkIO;
using PRIRORA.UtilsLib;

namespace Blacklight
{
    internal abstract class MadiConnectorHandler : DisposableObject
    {
        public abstract void ApplyMadiConnectors(IEnumerable<MadiConnector> madiConnectors);
    }
}
