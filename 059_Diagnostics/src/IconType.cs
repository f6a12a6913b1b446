/*
 * Shared CSV export helpers: a path normalizer, a cell formatter and an export routine driven by
 * command arguments. CloseDirectory reads the argument named by handlerHandle, normalizes it with
 * ExitContext and hands the items to ClientToken, which formats each cell through ClearComponent.
 */
using System;
using System.Collections.Generic;
using System.Data.SqlTypes;
using PRIRORA.CmdInterp;

namespace PRIRORA.Diagnostics
{
    public static class IconType
    {
        public const string nameInstance = ".csv";

        public const string handlerHandle = "filepath";

        /// <summary>
        /// Declares the f/filepath option, whose long name is the same constant that CloseDirectory
        /// looks up.
        /// </summary>
        public static readonly ToolbarStream childOutput = new PartitionScope('f', handlerHandle, "Path of CSV file to export to.");

        public static string ExitContext(this string path)
        {
            path = path.Trim();
            // The check is case-sensitive, so " out.CSV " becomes "out.CSV.csv".
            if (!path.EndsWith(IconType.nameInstance))
            {
                return path + IconType.nameInstance;
            }

            return path;
        }

        public static string ClearComponent(this object value)
        {
            if (value == null)
            {
                return string.Empty;
            }

            if (value is INullable && ((INullable)value).IsNull)
            {
                return string.Empty;
            }

            if (value is DateTime)
            {
                DateTime date = (DateTime)value;
                // A value at exactly midnight prints as a date only; any other time adds hours,
                // minutes and seconds in 24-hour form.
                if (Math.Abs(date.TimeOfDay.TotalSeconds) < double.Epsilon)
                {
                    return date.ToString("yyyy-MM-dd");
                }

                return date.ToString("yyyy-MM-dd HH:mm:ss");
            }

            string text = value.ToString();
            if (text.Contains(",") || text.Contains("\"")
                || text.Contains("\n") || text.Contains("\r"))
            {
                // Quotes are doubled and the whole cell is wrapped, so a"b,c becomes "a""b,c".
                text = "\"" + text.Replace("\"", "\"\"") + "\"";
            }

            // Over 30000 characters, the text is cut to at most 30000 without splitting a doubled
            // quote, plus one closing quote if it was quoted. That keeps it under the 32767 limit
            // checked below.
            if (text.Length > 30000)
            {
                if (text.EndsWith("\""))
                {
                    string cut = text.Substring(0, 30000);
                    int run = 0;
                    // Counts trailing quotes but stops before index 0, the opening quote. An odd
                    // count means the cut split a doubled quote, so its first half is dropped
                    // before the closing quote is added: a cut ending ...x"" stays, and one ending
                    // ...x" loses its last quote.
                    while (run < cut.Length - 1 && cut[cut.Length - 1 - run] == '"')
                    {
                        run++;
                    }

                    if (run % 2 == 1)
                    {
                        cut = cut.Substring(0, cut.Length - 1);
                    }

                    text = cut + "\"";
                }
                else
                {
                    text = text.Substring(0, 30000);
                }
            }

            if (text.Length > 32767)
            {
                return text.Substring(0, 32767);
            }

            return text;
        }

        public static bool CloseDirectory<T>(this IEnumerable<T> items, ProjectConverter args)
            where T : class
        {
            // Without the filepath argument nothing is exported and false is returned; I/O errors
            // from the file write propagate to the caller.
            if (!args.CloseDirectory(IconType.handlerHandle, out string path))
            {
                return false;
            }

            path = path.ExitContext();
            Console.WriteLine("Exporting results to {0}...", path);
            using (ClientToken writer = new ClientToken())
            {
                writer.FormatFile<T>(items)
                      .SortForm(path);
            }

            return true;
        }
    }
}
