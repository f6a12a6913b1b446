using System;
using System.Collections.Generic;
using ConfigImportExport;
using PRIRORA.ConfigImportExport;
using PRIRORA.ConfigImportExport.ViewModels;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.ConfigImportExportViewModels
{
    /// <summary>
    /// The import target as the import command drives it: with path name format parsing on, the
    /// names are joined into formatted paths and handed to the console's collection, overwriting by
    /// default.
    /// </summary>
    // Run early (NetworkCollectionsFirst): a type scan of the loaded parts (EarlyStaticConstruction) leaves the CSV
    // view model, which holds a WPF type, unloadable under Mono.
    [Collection("ConfigImportExport")]
    public class ImportTargetTests
    {
        private class Collection : IManagesPathConfigurations, IImportsPathConfigurations
        {
            public List<PathData> Imported;
            public bool Overwrite;

            public void AddDspUsageChangedEventHandler(AssignerRegularity regularity, EventHandler handler) { }
            public IImportsPathConfigurations GetImportConfiguratorForRegularity(AssignerRegularity regularity) { return this; }
            public IExportsPathConfigurations GetExportConfiguratorForRegularity(AssignerRegularity regularity) { return null; }
            public void ImportPathConfigurations(List<PathData> paths, bool overwrite) { Imported = paths; Overwrite = overwrite; }
            public int GetFreeDspPathCount() { return 8; }
            public int GetUsedDspPathCount() { return 0; }
            public DspStats GetDspCounts() { return new DspStats { FreeDspCount = 8 }; }
        }

        [Fact]
        public void ImportedNamesBecomeFormattedPathsOfTheCollection()
        {
            var collection = new Collection();
            var target = new ImportTargetViewModel(collection) { ParsePathNameFormatInfo = true };

            Assert.True(target.ImportPathData(new List<string> { "Vox L", "Vox R", "Kick" }));

            Assert.True(collection.Overwrite);
            Assert.Equal(new[] { "Vox", "Kick" }, collection.Imported.ConvertAll(path => path.Name));
            Assert.Equal(2, collection.Imported[0].FormatIdData.NumComponents);
        }

        [Fact]
        public void TheFreeDspPathCountIsReadWhenTheTargetIsMade()
        {
            var target = new ImportTargetViewModel(new Collection());

            Assert.Equal(8, target.FreeDspPaths);
        }
    }
}
