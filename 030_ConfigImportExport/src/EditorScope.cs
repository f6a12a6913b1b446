/*
 * Supplies a file metadata reader that takes system templates from the executable's directory and
 * delegates name trimming to FileExtensionUtilsEx. Items whose path ends in ".csv" are read with a
 * comma delimiter into CSV metadata carrying a row-count summary, and every other item falls back
 * to the base reader.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace ConfigImportExport
{
    class EditorScope : PRIRORA.TalbeVik.Platform.FileSystem.FileMetadataReader
    {
        public EditorScope() { }

        protected override string GetNameWithoutExtensions(string itemName)
        {
            return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName);
        }

        protected override string GetSystemTemplatesDirPath()
        {
            return ProcessUtil.ExecutableDirectory;
        }

        protected override PRIRORA.NetworkTypes.FileMetadata GetFileMetadata(DirItem item)
        {
            string path = item.ItemFullPath;
            // The match is case-sensitive, so "data.CSV" goes to the base reader.
            if (path.EndsWith(".csv"))
            {
                CsvDataReader reader = new CsvDataReader(path, ",");
                CsvDataArray csvData = reader.ReadDataFromFile();
                // A null read result gives "Invalid CSV file" and leaves CsvData null, while 12
                // rows gives "CSV data with 12 rows".
                string s = csvData != null ? "CSV data with " + csvData.NumRows.ToString() + " rows" : "Invalid CSV file";
                CsvFileMetadata csvFileMetaData = new CsvFileMetadata
                {
                    FullPath = path,
                    CsvData = csvData,
                    UserInfoStr = s
                };
                this.GetDisplayName(csvFileMetaData, path);
                return csvFileMetaData;
            }

            return base.GetFileMetadata(item);
        }
    }
}
