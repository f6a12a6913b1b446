using ConfigImportExport;

using PRIRORA.NetworkTypes;

namespace PRIRORA.ConfigImportExport
{
    /// <summary>
    /// The front panel's "Console Configuration Import/Export" start step: makes the import/export
    /// file browser function that the panel's status control group and the import/export view
    /// model's browser control ("ImportExportFileBrowserFunction", per console) are assigned to.
    /// </summary>
    public class ConfigImportExportInit
    {
        public ConfigImportExportInit()
        {
            new ImportExportFileBrowserFunction("ImportExportFileBrowserFunction", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsRoutingConfig);
        }
    }
}
