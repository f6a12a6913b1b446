/*
 * Reads file metadata with special handling for CSV: a path ending in .csv is parsed as
 * comma-separated data and returned with its table and a row-count summary, while other paths use
 * the inherited reader.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace ConfigImportExport
{
    internal class StoreOptions : FileMetadataReader
    {
        public StoreOptions()
        {
        }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        public override FileMetadata GetMetadata(string itemPath)
        {
            // EndsWith with a string argument is case-sensitive, so a ".CSV" file takes the base
            // path.
            if (itemPath.EndsWith(".csv"))
            {
                var csvTable = new CsvDataReader(itemPath, ",").ReadDataFromFile();
                // A null table yields the invalid-file text here instead of a row count.
                string info =  csvTable != null ? ("CSV data with " + csvTable.NumRows + " rows") : "Invalid CSV file";
                var result = new CsvFileMetadata
                {
                    FullPath = itemPath,
                    CsvData = csvTable,
                    UserInfoStr = info
                };
                this.GetDisplayName(result, itemPath);
                return result;
            }

            return base.GetMetadata(itemPath);
        }
    }
}
