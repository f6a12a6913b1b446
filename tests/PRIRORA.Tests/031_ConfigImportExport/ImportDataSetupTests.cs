using System.Collections.Generic;
using System.IO;
using PRIRORA.ConfigImportExport.ViewModels;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConfigImportExportViewModels
{
    /// <summary>
    /// The import setup as the console configuration screen drives it. A CSV file's view model
    /// measures its column widths with WPF text formatting, which does not run under Mono; the
    /// setup's own checks before it builds one run: metadata without CSV data (a file the reader
    /// could not read) or with a header row only is shown as nothing to import.
    /// </summary>
    // Run early (NetworkCollectionsFirst): a type scan of the loaded parts (EarlyStaticConstruction) leaves the CSV
    // view model, which holds a WPF type, unloadable under Mono.
    [Collection("ConfigImportExport")]
    public class ImportDataSetupTests
    {
        [Fact]
        public void AFileWithoutCsvDataRowsShowsNothingToImport()
        {
            var path = Path.Combine(Path.GetTempPath(), "import.csv");
            var headerOnly = new CsvDataArray(new List<string[]> { new[] { "Name", "Format" }, new[] { "", "" } });
            foreach (var csvData in new[] { null, headerOnly })
            {
                var setup = new ImportDataSetupViewModel();
                setup.SetFreeDspPathCount(4);
                setup.SetCsvImportData(new CsvFileMetadata { FullPath = path, CsvData = csvData });

                var data = Assert.IsType<UnknownImportDataViewModel>(setup.ImportData);
                Assert.Equal("Invalid CSV data file", data.UserInfoStr);
                Assert.False(setup.DataValidForImport);
                Assert.Empty(setup.GetCurrentImportPathConfigurations());
            }
        }
    }
}
