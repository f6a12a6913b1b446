/*
 * Supplies template-file metadata by specializing FileMetadataReader: it strips only the last
 * extension from names, looks for system templates beside the running executable, and builds
 * CSV-specific metadata for files ending in ".csv" while leaving every other file to the base
 * reader.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using PRIRORA.TalbeVik.Platform.FileSystem;

namespace ConfigImportExport
{
    class TemplateProvider : FileMetadataReader
    {
        #region ==================== Constructor =========================

        public TemplateProvider()
        {
        }

        #endregion ================= Constructor =========================


        #region ================= Protected methods ======================

        /// <summary>
        /// If a filename ends in a file type extension, 
        /// remove the final one and return the name before.
        /// </summary>
        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        /// <summary>
        /// System templates are read from the executable's own directory.
        /// </summary>
        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }

        protected override FileMetadata GetFileMetadata(DirItem item)
        {
            string fullPath = item.ItemFullPath;

            // This match is case-sensitive, so a name ending in ".CSV" falls through to the base
            // reader.
            if (fullPath.EndsWith(".csv"))
            {
                CsvDataArray csvData = (new CsvDataReader(fullPath, ",").ReadDataFromFile());
                // A null read result still yields metadata, with null CsvData and the "Invalid CSV
                // file" text.
                string userInfoStr = csvData != null ? $"CSV data with {csvData.NumRows} rows" : "Invalid CSV file";
                CsvFileMetadata fileData = new CsvFileMetadata()
                {
                    FullPath = fullPath,
                    CsvData = csvData,
                    UserInfoStr = userInfoStr
                };
                // The return value of GetDisplayName is not used here.
                GetDisplayName(fileData, fullPath);
                return fileData;
            }

            return base.GetFileMetadata(item);
        }

        #endregion ============= Protected methods ======================
    }
}
