/*
 * Builds file metadata for an item path: names ending in ".csv" are read as comma-separated data
 * and given a row-count summary, while all other paths go to the base reader.
 */
using System;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;

namespace ConfigImportExport
{
    class LineSettings : FileMetadataReader
    {
        public LineSettings() : base()
        {
            
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        public override FileMetadata GetMetadata(string itemPath)
        {
            // EndsWith is case-sensitive here, so a name ending in ".CSV" takes the base path.
            if (itemPath.EndsWith(".csv"))
            {
                CsvDataArray csvData = new CsvDataReader(itemPath, ",").ReadDataFromFile();

                // A null result from the reader gives "Invalid CSV file" instead of a row count.
                string dataStr = csvData != null ? "CSV data with " + csvData.NumRows + " rows" : "Invalid CSV file";

                FileMetadata metadata = new CsvFileMetadata()
                {
                    FullPath = itemPath,
                    CsvData = csvData,
                    UserInfoStr = dataStr
                };

                GetDisplayName(metadata, itemPath);
                return metadata;
            }

            return base.GetMetadata(itemPath);
        }
    }
    
}
