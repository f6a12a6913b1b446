using System;
using PRIRORA.NetworkTypes;

namespace PRIRORA.ConfigImportExport
{
    /// <summary>
    /// The console's path configurations as configuration import and export reach them: per path
    /// regularity, the collection an import writes to, the collection an export reads from, and the
    /// DSP usage changes. Written from its callers (253's ConsoleConfigurationViewModel, 031's
    /// import and export view models).
    /// </summary>
    public interface IManagesPathConfigurations
    {
        void AddDspUsageChangedEventHandler(AssignerRegularity regularity, EventHandler handler);

        IImportsPathConfigurations GetImportConfiguratorForRegularity(AssignerRegularity regularity);

        IExportsPathConfigurations GetExportConfiguratorForRegularity(AssignerRegularity regularity);
    }
}
