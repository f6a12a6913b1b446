/*
 * Holds the import data for the chosen file and swaps it between CSV, HTML and unknown variants.
 * CSV view models come from a per-instance cache keyed by file metadata, which also receives the
 * UI width. Whenever the import data or the free DSP path count changes, the count is pushed to
 * the current data if it is CSV. Validity and the selected path names are read straight from the
 * current import data.
 */
using System.Collections.Generic;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;

namespace PRIRORA.ConfigImportExport.ViewModels
{
   public class ImportDataSetupViewModel : ViewModel
   {
      private readonly CsvImportDataViewModelCache s_csvImportDataCache = new CsvImportDataViewModelCache();
      private ImportDataViewModel m_importData;
      /// <summary>
      /// Stays zero until SetFreeDspPathCount is called, so CSV data set before then is given zero.
      /// </summary>
      private int m_maxFreeDspPaths;

      public ImportDataSetupViewModel()
      {
         // Starting with unknown data means ImportData is set before any getter reads it.
         ImportData = new UnknownImportDataViewModel("");
      }

      public bool DataValidForImport
      {
         get { return ImportData.ValidForImport; }
      }

      public ImportDataViewModel ImportData
      {
         get { return m_importData; }
         set
         {
            if(m_importData != value)
            {
               m_importData = value;
               OnPropertyChanged("ImportData");
               PublishMaxImportablePaths();
            }
         }
      }

      public double UIWidth
      {
         set { s_csvImportDataCache.SetUiWidth(value); }
      }

      private void PublishMaxImportablePaths()
      {
         var csvImportData = ImportData as CsvImportDataViewModel;
         csvImportData?.SetMaxImportablePaths(m_maxFreeDspPaths);
      }

      public void SetCsvImportData(CsvFileMetadata metadata)
      {
         ImportData = s_csvImportDataCache.GetCsvImportDataVm(metadata);
         // The explicit publish covers the case where the cache returns the instance already set,
         // since the setter then skips its own publish.
         PublishMaxImportablePaths();
      }

      public void SetHtmlImportData(HtmlFileMetadata metadata)
      {
         ImportData = new HtmlImportDataViewModel();
         PublishMaxImportablePaths();
      }

      public void ClearImportData()
      {
         ImportData = new UnknownImportDataViewModel("");
         PublishMaxImportablePaths();
      }

      /// <summary>
      /// Stores the count even when no CSV data is current, so CSV data set later still receives
      /// it.
      /// </summary>
      public void SetFreeDspPathCount(int pathCount)
      {
         m_maxFreeDspPaths = pathCount;
         PublishMaxImportablePaths();
      }

      public List<string> GetCurrentImportPathConfigurations()
      {
         return ImportData.GetSelectedPathNamesForImport();
      }
   }
}
