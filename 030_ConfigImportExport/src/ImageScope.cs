/*
 * Builds file metadata for directory items: comma-delimited ".csv" files get CSV metadata holding
 * the parsed data and a row-count summary, and other items go to the base reader. Names lose only
 * their final extension, and templates are looked up in the executable's directory.
 */
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;
using System;

namespace ConfigImportExport
{
    class ImageScope : FileMetadataReader
    {
        public ImageScope() : base()
        {
        }

        protected override string GetNameWithoutExtensions(string itemName) => itemName.GetNameWithoutFinalExtension();

        protected override string GetSystemTemplatesDirPath() => ProcessUtil.ExecutableDirectory;

        protected override PRIRORA.NetworkTypes.FileMetadata GetFileMetadata(PRIRORA.NetworkTypes.DirItem item)
        {
            var file = item.ItemFullPath;
            // The match is case-sensitive, so ".CSV" takes the base path.
            if (file.EndsWith(".csv"))
            {
                var csvData = new CsvDataReader(file,",").ReadDataFromFile();
                // Null data still yields a metadata object, labelled invalid.
                var csvInfo = csvData != null ? $"CSV data with {csvData.NumRows} rows" : "Invalid CSV file";
                var result = new PRIRORA.NetworkTypes.CsvFileMetadata() { FullPath = file, CsvData = csvData, UserInfoStr = csvInfo };
                // Sets the display name before the result is returned.
                base.GetDisplayName(result, file);
                return result;
            }
            else
            {
                return base.GetFileMetadata(item);
            }
        }
    }
}
