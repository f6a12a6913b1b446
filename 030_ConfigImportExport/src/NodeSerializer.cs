/*
 * Supplies file browser metadata for CSV files by reading each one and summarising its row count.
 * Other files are left to the base reader.
 */
using System;
using System.IO;

using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

namespace ConfigImportExport
{
    internal class NodeSerializer : FileMetadataReader  // reads metadata for CSV files shown in the file browser
    {
        public NodeSerializer()
        {
        }
        /// <summary>
        /// Strips the directory and only the last extension, so "dir/a.b.csv" becomes "a.b".
        /// </summary>
        protected override string GetNameWithoutExtensions(string itemName) { return Path.GetFileNameWithoutExtension(itemName); }

        public override FileMetadata GetMetadata(string itemPath)
        {
            // The comparison is case-sensitive, so a ".CSV" file falls through to the base reader.
            if (itemPath.EndsWith(".csv"))
            {
                var csvReader = new CsvDataReader(itemPath, ",");
                var csvData = csvReader.ReadDataFromFile();

                // A null read result is labelled invalid, while 12 rows give "CSV data with 12
                // rows".
                string userInfo = csvData != null ? $"CSV data with {csvData.NumRows} rows" : "Invalid CSV file";

                var fmd = new CsvFileMetadata
                {
                    FullPath = itemPath,
                    CsvData = csvData,
                    UserInfoStr = userInfo
                };

                GetDisplayName(fmd, itemPath);

                return fmd;
            }
            else
            {
                return base.GetMetadata(itemPath);
            }            
        }
    }
}
