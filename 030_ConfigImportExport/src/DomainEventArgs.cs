/*
 * Builds file metadata, giving paths ending in ".csv" a CSV-specific record that holds the parsed
 * data (comma-separated) and a summary text. Every other path goes to the base class's
 * GetMetadata.
 */
using System;

using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.FileSystem;

using IOPath = System.IO.Path;


namespace ConfigImportExport
{
    internal class DomainEventArgs : FileMetadataReader
    {
        #region Public constructors

        public DomainEventArgs()
            : base()
        { }

        #endregion

        #region FileMetadataReader Methods

        /// <summary>
        /// Only the last extension is removed, so "a.tar.gz" becomes "a.tar".
        /// </summary>
        protected override string GetNameWithoutExtensions(string itemName) 
            => IOPath.GetFileNameWithoutExtension(itemName);

        public override FileMetadata GetMetadata(string itemPath)
        {
            // The comparison is case-sensitive, so "DATA.CSV" takes the base path.
            if (itemPath.EndsWith(".csv"))
            {
                CsvDataReader reader = new CsvDataReader(itemPath, ",");
                CsvDataArray csvData = reader.ReadDataFromFile();
                // A null parse result yields "Invalid CSV file"; 12 rows yield "CSV data with 12
                // rows".
                string userInfoStr = (csvData != null ? "CSV data with " + csvData.NumRows + " rows" : "Invalid CSV file");
                CsvFileMetadata fileData = new CsvFileMetadata()
                {
                    FullPath = itemPath,
                    CsvData = csvData,
                    UserInfoStr = userInfoStr
                };
                this.GetDisplayName(fileData, itemPath);
                return fileData;
            }
            else
                return base.GetMetadata(itemPath);
        }

        #endregion
    }
}
