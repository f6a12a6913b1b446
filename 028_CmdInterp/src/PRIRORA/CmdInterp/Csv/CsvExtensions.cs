/*
 * Turns command-line input and arbitrary values into CSV output. TryExportToCsvFile reads the
 * filepath switch from the parsed arguments, normalises it with PrepareCsvFilePath and passes the
 * objects to CsvExport, which formats each cell with MakeValueCsvFriendly.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using System.Diagnostics.CodeAnalysis;
using System.Globalization;
using System.Linq;
using JetBrains.Annotations;
using PRIRORA.UtilsLib;

namespace PRIRORA.CmdInterp.Csv {
  public static class CsvExtensions {
    [NotNull]
    public const string FileExtension = ".csv";

    [NotNull]
    public static readonly Argument FilePathArgument = new SwitchValueArgument('f', FilePathArgumentName,
        "Path of CSV file to export to.");

    [NotNull]
    public const string FilePathArgumentName = "filepath";

    [NotNull]
    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static string PrepareCsvFilePath([NotNull] this string filePath) {
      PriroraAssert.Assert(!string.IsNullOrEmpty(filePath),
          "CsvExtensions.PrepareCsvFilePath: filePath should not be null or empty.");
      filePath = filePath.Trim();
      // The match is ordinal and case-sensitive, so "out.CSV" becomes "out.CSV.csv".
      var result =
          filePath.EndsWith(FileExtension, StringComparison.Ordinal) ? filePath : filePath + FileExtension;
      PriroraAssert.Assert(!string.IsNullOrEmpty(result),
          "CsvExtensions.PrepareCsvFilePath: result should not be null or empty.");
      return result;
    }

    [NotNull]
    [SuppressMessage("Microsoft.Globalization", "CA1303:DoNotPassLiteralsAsLocalizedParameters")]
    [SuppressMessage("Microsoft.Globalization", "CA1305:SpecifyIFormatProvider", MessageId = "System.Object.ToString")]
    public static string MakeValueCsvFriendly([CanBeNull] this object value) {
      if (value == null) {
        return string.Empty;
      }

      var nullable = value as INullable;
      // Database null values such as SqlInt32.Null give an empty cell, just like a plain null.
      if (nullable?.IsNull == true) {
        return string.Empty;
      }

      if (value is DateTime dt) {
        // A time of day of zero means midnight, which is written as a bare date.
        if (Math.Abs(dt.TimeOfDay.TotalSeconds) < double.Epsilon) {
          return dt.ToString("yyyy-MM-dd", CultureInfo.CurrentCulture);
        }

        return dt.ToString("yyyy-MM-dd HH:mm:ss", CultureInfo.CurrentCulture);
      }

      var s = value.ToString();
      // A value holding a comma, quote or line break is wrapped in quotes with inner quotes
      // doubled, so a"b becomes "a""b".
      if (s.Contains(",") || s.Contains("\"") || s.Contains("\n") || s.Contains("\r")) {
        s = "\"" + s.Replace("\"", "\"\"") + "\"";
      }

      // Long values are capped at 30000 characters; a quoted value keeps its closing quote, so it
      // can reach 30001.
      if (s.Length > 30000) {
        if (s.EndsWith("\"", StringComparison.Ordinal)) {
          var cut = s.Substring(0, 30000);
          // A doubled quote split by the cut loses its dangling half.
          if ((cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1) {
            cut = cut.Substring(0, cut.Length - 1);
          }
          s = cut + "\"";
        }
        else {
          s = s.Substring(0, 30000);
        }
      }

      var result = s.Length <= 32767 ? s : s.Substring(0, 32767);
      PriroraAssert.Assert(result != null, "CsvExtensions.MakeValueCsvFriendly: result should not be null!");
      return result;
    }

    [SuppressMessage("Microsoft.Design", "CA1062:ValidateArgumentsOfPublicMethods")]
    public static bool TryExportToCsvFile<T>([NotNull, InstantHandle] this IEnumerable<T> results,
        [NotNull] UserArgumentValues args) where T : class {
      // Returns false without writing anything when no filepath switch was given.
      if (!args.GetValueForArgument(FilePathArgumentName, out string filePath)) {
        return false;
      }

      // Normalising here makes the printed path match the file; ExportToFile normalises again,
      // which leaves a path already ending in .csv unchanged.
      filePath = filePath.PrepareCsvFilePath();
      Console.WriteLine("Exporting results to {0}...", filePath);
      using (var export = new CsvExport()) {
        export.AddRows(results).ExportToFile(filePath);
      }

      return true;
    }
  }
}
