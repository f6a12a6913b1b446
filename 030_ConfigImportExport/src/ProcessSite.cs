/*
 * Builds file metadata for a path. Paths ending in ".csv" are parsed with a comma separator, and
 * the parsed data is attached along with a row-count message. Any other path gets the base
 * reader's metadata.
 */
namespace ConfigImportExport
{
    using PRIRORA.NetworkTypes;
    using PRIRORA.TalbeVik.FileSystem;

    class ProcessSite : FileMetadataReader
    {
        public ProcessSite()
        {
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        public override FileMetadata GetMetadata(string itemPath)
        {
            // The default EndsWith comparison is case-sensitive, so a name ending in ".CSV" takes
            // the base path.
            if (itemPath.EndsWith(".csv"))
            {
                CsvDataArray csvData = new CsvDataReader(itemPath, ",").ReadDataFromFile();
                // A null read result still yields metadata, with null CsvData and the "Invalid CSV
                // file" message.
                string message = csvData != null ? "CSV data with " + csvData.NumRows + " rows" : "Invalid CSV file";
                FileMetadata fileMetaData = new CsvFileMetadata
                                                {
                                                    FullPath = itemPath,
                                                    CsvData = csvData,
                                                    UserInfoStr = message
                                                };
                GetDisplayName(fileMetaData, itemPath);
                return fileMetaData;
            }

            return base.GetMetadata(itemPath);
        }
    }
}
