/*
 * Helpers for CSV export: normalising an export file path, turning one value into CSV cell text,
 * and exporting a result sequence to the file named by the "filepath" switch. CsvExport calls
 * MakeValueCsvFriendly for every cell and PrepareCsvFilePath when writing a file.
 * TryExportToCsvFile ties these together: it reads the argument, fills a CsvExport with the
 * results and writes it.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.IO;

using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics.Csv
{
    public static class CsvExtensions
    {
        #region Readonly & Static Fields

        public const string FileExtension = ".csv";

        public const string FilePathArgumentName = "filepath";

        public static readonly Argument FilePathArgument = new SwitchValueArgument('f', FilePathArgumentName, "Path of CSV file to export to.");

        #endregion Readonly & Static Fields
        #region Publishing

        public static string PrepareCsvFilePath(this string filePath)
        {
            filePath = filePath.Trim();
            // The check is case-sensitive, so "data.CSV" becomes "data.CSV.csv". Calling this
            // twice is harmless because the second call finds the extension already present.
            if (!filePath.EndsWith(CsvExtensions.FileExtension))
                return filePath + CsvExtensions.FileExtension;
            return filePath;
        }

        public static string MakeValueCsvFriendly(this object value)
        {
            if (value == null)
                return string.Empty;
            // Catches SqlTypes values such as a null SqlInt32, which are non-null objects that
            // represent a database null.
            var nullable = value as INullable;
            if (nullable != null && nullable.IsNull)
                return string.Empty;
            if (value is DateTime)
            {
                var date = (DateTime)value;
                // A value with no time component (exactly midnight) is printed as a date only; any
                // other value gets seconds precision.
                if (Math.Abs(date.TimeOfDay.TotalSeconds) < double.Epsilon)
                    return date.ToString("yyyy-MM-dd");
                return date.ToString("yyyy-MM-dd HH:mm:ss");
            }

            var text = value.ToString();
            // Text containing a comma, quote or line break is wrapped in quotes with inner quotes
            // doubled, e.g. a"b,c becomes "a""b,c".
            if (text.Contains(",") || text.Contains("\"") || text.Contains("\n") || text.Contains("\r"))
                text = "\"" + text.Replace("\"", "\"\"") + "\"";
            if (text.Length > 30000)
            {
                if (text.EndsWith("\""))
                {
                    var cut = text.Substring(0, 30000);
                    // Keep doubled quotes whole so the closing quote is not read as an inner one.
                    var trailingQuotes = cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length;
                    // Counts the run of quote characters at the end of the cut, ignoring the
                    // opening quote. With cut ending x"" the count is 2, a whole pair is kept and
                    // the closing quote gives x""". With cut ending x" the count is 1, the half
                    // pair is dropped and the result ends x".
                    if (trailingQuotes % 2 == 1)
                        cut = cut.Substring(0, cut.Length - 1);
                    text = cut + "\"";
                }
                else
                    text = text.Substring(0, 30000);
            }
            if (text.Length > 32767)
                return text.Substring(0, 32767);
            return text;
        }

        public static bool TryExportToCsvFile<T>(this IEnumerable<T> results, UserArgumentValues args) where T : class
        {
            string filePath;
            var hasFilePath = args.GetValueForArgument(CsvExtensions.FilePathArgumentName, out filePath);
            // Returns false without reading the results when no file path was given, so the caller
            // can show the results another way.
            if (!hasFilePath)
                return false;
            filePath = CsvExtensions.PrepareCsvFilePath(filePath);
            Console.WriteLine("Exporting results to {0}...", filePath);
            // The using block disposes the export right after the write. Any I/O exception from
            // the write propagates to the caller.
            using (var export = new CsvExport().AddRows(results))
                export.ExportToFile(filePath);

            return true;
        }

        #endregion Publishing
    }
}
