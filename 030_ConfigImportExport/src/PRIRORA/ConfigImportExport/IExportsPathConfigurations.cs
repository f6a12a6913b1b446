using System;
using System.Collections.Generic;
using ConfigImportExport;

namespace PRIRORA.ConfigImportExport
{
    /// <summary>
    /// A path collection that configuration export reads from (253's
    /// BackingDataPathCollectionViewModel, the stored configuration). Written from its callers
    /// (IManagesPathConfigurations; 031's export functions).
    /// </summary>
    public interface IExportsPathConfigurations
    {
        event EventHandler FormattedPathCountChanged;

        int GetFormattedPathCount();

        List<ConfiguredPathData> GetConfiguredPathDataList();
    }
}
