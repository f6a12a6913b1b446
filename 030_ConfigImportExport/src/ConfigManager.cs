/*
 * Supplies file metadata to the FileMetadataReader base, with templates taken from the
 * executable's directory. Items whose path ends in ".csv" are read as comma-separated data and
 * wrapped in CsvFileMetadata with a row-count summary; all other items go to the base
 * implementation.
 */
using System;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;

namespace ConfigImportExport
{
    class ConfigManager : FileMetadataReader
    {
        public ConfigManager() : base()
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

        protected override FileMetadata GetFileMetadata(PRIRORA.NetworkTypes.DirItem item)
        {
            string fullPath = item.ItemFullPath;
            // The match is case-sensitive, so a name ending in ".CSV" falls through to the base
            // handler.
            if (fullPath.EndsWith(".csv"))
            {
                CsvDataArray csvData = new CsvDataReader(fullPath, ",").ReadDataFromFile();
                // A null result from the reader is still stored, labelled as an invalid file
                // rather than thrown.
                string userInfo = csvData != null ? "CSV data with " + csvData.NumRows + " rows" : "Invalid CSV file";
                CsvFileMetadata fmeta = new CsvFileMetadata
                {
                    FullPath = fullPath,
                    CsvData = csvData,
                    UserInfoStr = userInfo
                };
                base.GetDisplayName(fmeta, fullPath);
                return fmeta;
            }
            return base.GetFileMetadata(item);
        }
    }
}
