/*
 * Builds metadata for an item: paths ending in ".csv" are parsed as comma-separated data and
 * summarised by row count, and every other path goes to the base reader.
 */
using System;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.NetworkTypes;

namespace ConfigImportExport
{
	internal class ActivitySet : FileMetadataReader
	{
		public ActivitySet() {}

		protected override string GetNameWithoutExtensions(string itemName) { return FileExtensionUtilsEx.GetNameWithoutFinalExtension(itemName); }

		public override FileMetadata GetMetadata(string itemPath) 
		{
			// The check is case-sensitive, so a path ending in ".CSV" takes the base path instead.
			if (itemPath.EndsWith(".csv"))
			{
				CsvDataReader reader = new CsvDataReader(itemPath, ",");
				CsvDataArray data = reader.ReadDataFromFile();
				string fileInfo = (data != null) ? "CSV data with " + data.NumRows + " rows" : "Invalid CSV file";

				CsvFileMetadata meta = new CsvFileMetadata() { FullPath = itemPath, CsvData = data, UserInfoStr = fileInfo };
				GetDisplayName(meta, itemPath);

				return meta;
			}

			return base.GetMetadata(itemPath);
		}
	}
}
