/*
 * Abstract disposable base for the strategies that DirectoryInfo.AttachComponent selects, each
 * accepting replacement MADI connectors.
 */
namespace Blacklight
{
    using PRIRORA.BulkIO;
    using PRIRORA.IODevice;
    using PRIRORA.UtilsLib;
    using System.Collections.Generic;

    internal abstract class TemplateQueue : DisposableObject
    {
        public abstract void ClearProjectAndReplaceDomain(IEnumerable<MadiConnector> madiConnectors);
    }
}
