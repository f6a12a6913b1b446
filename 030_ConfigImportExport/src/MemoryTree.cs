/*
 * Reads file metadata, stripping only the final extension from item names and using the
 * executable's directory for system templates. Files ending in ".csv" are parsed with a comma
 * separator into row data plus a summary string; all other files go to the base reader.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace ConfigImportExport
{
    internal class MemoryTree : FileMetadataReader
    {
        public MemoryTree()
        {
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
		    return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }

        protected override FileMetadata GetFileMetadata(DirItem item)
        {
            string filepath = item.ItemFullPath;
            // The match is case-sensitive, so a name ending in ".CSV" takes the base path.
            if (filepath.EndsWith(".csv"))    // Special handling for CSV Files.
            {
                CsvDataReader csvReader = new CsvDataReader(filepath, ",");
                CsvDataArray csvData = csvReader.ReadDataFromFile();
                // A null parse result still yields metadata, with null CsvData and an "Invalid CSV
                // file" summary.
                var userInfoStr = csvData != null ? "CSV data with " + csvData.NumRows + " rows" : "Invalid CSV file";

                var csvMetaData = new CsvFileMetadata { FullPath = filepath, CsvData = csvData, UserInfoStr = userInfoStr };
                GetDisplayName(csvMetaData, filepath);
                return csvMetaData;
            }
            return base.GetFileMetadata(item);
        }
    }
}
