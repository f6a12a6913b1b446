/*
 * Holds the import view model for the currently chosen file type and keeps the free DSP path count
 * applied to it. CSV data comes from a cache, while HTML and unknown data get fresh view models.
 * Every change of data or count pushes the limit into the current view model when it is a CSV one.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UtilsLib;

namespace ConfigImportExport.ViewModels
{
    /// <summary>
    /// Import data setup for specific file type with screening
    /// </summary>
    public class ImportDataSetupViewModel : ViewModel
    {
        private readonly CsvImportDataViewModelCache _csvImportDataViewModelCache = new CsvImportDataViewModelCache();

        private ImportDataViewModel _importData;
        /// <summary>
        /// Zero until SetFreeDspPathCount is called.
        /// </summary>
        private int _freeDspPathCount;

        public ImportDataSetupViewModel()
        {
            // Starts with an unknown-data view model so ImportData is non-null before any file is
            // chosen.
            ImportData = new UnknownImportDataViewModel("");
        }

        public bool DataValidForImport { get { return ImportData.ValidForImport; } }

        public ImportDataViewModel ImportData
        {
            get { return _importData; }
            set
            {
                if (_importData != value)
                {
                    _importData = value;
                    OnPropertyChanged("ImportData");
                    CheckFreeDspPathCount();
                }
            }
        }

        public double UIWidth
        {
            set { _csvImportDataViewModelCache.SetUiWidth(value); }
        }

        private void CheckFreeDspPathCount()
        {
            var castData = ImportData as CsvImportDataViewModel;
            // Only CSV view models take a path limit; other kinds ignore the count.
            if (castData != null)
                castData.SetMaxImportablePaths(_freeDspPathCount);
        }

        public void SetCsvImportData(CsvFileMetadata metadata)
        {
            ImportData = _csvImportDataViewModelCache.GetCsvImportDataVm(metadata);
            // Also called here because the setter skips everything, including this call, when the
            // cache hands back the instance already shown.
            CheckFreeDspPathCount();
        }

        public void SetHtmlImportData(HtmlFileMetadata metadata)
        {
            ImportData = new HtmlImportDataViewModel();
            CheckFreeDspPathCount();
        }

        public void ClearImportData()
        {
            ImportData = new UnknownImportDataViewModel("");
            CheckFreeDspPathCount();
        }

        public void SetFreeDspPathCount(int pathCount)
        {
            _freeDspPathCount = pathCount;
            CheckFreeDspPathCount();
        }

        public List<string> GetCurrentImportPathConfigurations()
        {
            return ImportData.GetSelectedPathNamesForImport();
        }
    }
}
