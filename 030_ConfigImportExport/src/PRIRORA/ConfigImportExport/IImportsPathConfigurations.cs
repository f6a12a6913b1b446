using System.Collections.Generic;
using ConfigImportExport;

namespace PRIRORA.ConfigImportExport
{
    /// <summary>
    /// A path collection that configuration import writes to (253's PathCollectionViewModel, the
    /// edited copy). Written from its callers (IManagesPathConfigurations; 031's import target).
    /// </summary>
    public interface IImportsPathConfigurations
    {
        void ImportPathConfigurations(List<PathData> paths, bool overwrite);

        int GetFreeDspPathCount();

        int GetUsedDspPathCount();

        DspStats GetDspCounts();
    }
}
