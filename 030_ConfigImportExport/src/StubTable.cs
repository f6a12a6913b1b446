/*
 * Subclasses the file metadata reader so that names lose only their final extension, system
 * templates are looked up in the executable's directory, and .csv files are parsed into row data
 * while all other items use the base reader.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Platform.FileSystem;
using PRIRORA.UtilsLib;

namespace ConfigImportExport
{
    // Minimal concrete implementation of FileMetadataReader so that its base class methods
    // can be used as static utilties within this library.
    internal class StubTable : FileMetadataReader
    {
        public StubTable()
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

        protected override PRIRORA.NetworkTypes.FileMetadata GetFileMetadata(DirItem item)
        {
            string fullPath = item.ItemFullPath;
            // The check is case-sensitive, so a file named "DATA.CSV" falls through to the base
            // reader.
            if (fullPath.EndsWith(".csv"))
            {
                CsvDataArray rows = new CsvDataReader(fullPath, ",").ReadDataFromFile();
                // A null parse result is reported as "Invalid CSV file" instead of raising an
                // error; three parsed rows give "CSV data with 3 rows".
                string userInfoStr = (rows == null) ? "Invalid CSV file" : "CSV data with " + rows.NumRows + " rows";
                CsvFileMetadata meta = new CsvFileMetadata
                {
                    FullPath = fullPath,
                    CsvData = rows,
                    UserInfoStr = userInfoStr
                };
                GetDisplayName(meta, fullPath);
                return meta;
            }
            return base.GetFileMetadata(item);
        }
    }
}
