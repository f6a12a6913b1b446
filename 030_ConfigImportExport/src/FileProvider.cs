/*
 * Builds file metadata for directory items: paths ending in ".csv" are read as comma-separated
 * data and described by their row count, and every other file falls back to the base reader's
 * metadata; system templates are taken from the running executable's directory.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace ConfigImportExport
{
    class FileProvider : FileMetadataReader
    {
        public FileProvider()
        {
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return itemName.GetNameWithoutFinalExtension();
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }

        protected override FileMetadata GetFileMetadata(DirItem item)
        {
            string fullPath = item.ItemFullPath;
            if (fullPath.EndsWith(".csv"))
            {
                var csvReader = new CsvDataReader(fullPath, ",");
                var csvData = csvReader.ReadDataFromFile();
                // When the reader returns null, the user info marks the file invalid, but metadata
                // is still returned with null CsvData.
                var infoStr = (csvData != null) ? "CSV data with " + csvData.NumRows.ToString() + " rows" : "Invalid CSV file";
                var csvFileMeta = new CsvFileMetadata
                {
                    FullPath = fullPath,
                    CsvData = csvData,
                    UserInfoStr = infoStr,
                };
                GetDisplayName(csvFileMeta, fullPath);
                return csvFileMeta;
            }
            else
            {
                return base.GetFileMetadata(item);
            }
        }
    }
}
