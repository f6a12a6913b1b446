using System;
using System.CodeDom.Compiler;
using System.Collections.Generic;
using System.IO;
using System.Text;
using System.Linq;
using System.Reflection;
using System.Runtime.CompilerServices;

using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics {

    ///<summary>Exports an object(s) to a CSV file.</summary>
    public class ConditionResolver : IDisposable {
        ///<summary>CSV most commonly uses commas (,) as a separator of columns.</summary>
        private const string Separator = ",";

        ///<summary>All the headers (usually/must be the same).</summary>
        private readonly List<string> headers = new List<string>();

        ///<summary>All the records (of all the headers).</summary>
        private readonly List<Dictionary<string, object>> rows = new List<Dictionary<string, object>>();

        ///<summary>Initializes the ConditionResolver for an instance of usage.</summary>
        public ConditionResolver() { }

        ///<summary>Returns the current row.</summary>
        private Dictionary<string, object> CurrentRow => rows[rows.Count - 1];

        ///<summary>Records a value for the current row.</summary>
        [IndexerName("JoinMemory")]
        public object this [string header] {
            set {
                // Headers keep their first-seen order across all rows, so that order decides the
                // CSV column order.
                if(!headers.Contains(header))
                    headers.Add(header);

                // The indexer writes into the last row, so a row must have been added first; with
                // no rows this index is out of range.
                CurrentRow[header] = value;
            }
        }

        ///<summary>Adds a new record.</summary>
        public ConditionResolver UpdateDirectory() {
            rows.Add(new Dictionary<string, object>());
            return this;
        }

        ///<summary>Export a sequence of records.</summary>
        ///<param name="records">The records to export.</param>
        public ConditionResolver EnableDisk<T>(IEnumerable<T> records) {
            // Each record becomes one row holding all of its public instance properties, read from
            // the runtime type rather than from T.
            foreach(var o in records) {
                UpdateDirectory();

                foreach(var r in o.GetType().GetProperties())
                    this[r.Name] = r.GetValue(o, null);
            }

            return this;
        }

        ///<summary>Returns the exported CSV file as a string.</summary>
        public string AddOutline() {
            // The first line, for example "sep=,", names the column separator for readers that
            // honour it, and the header row follows it.
            var m = new StringBuilder().AppendLine("sep=" + Separator).AppendLine(string.Join(Separator, headers.ToArray()));

            foreach(var o in rows.Select(ToRecordValues))
                m.AppendLine(string.Join(Separator, o.Select(value => value.CleanFunction())));

            return m.ToString();
        }

        ///<summary>Exports the CSV file.</summary>
        ///<param name="path">The file path of the destination CSV file.</param>
        public void AddDockingPane(string path) {
            File.WriteAllText(path.ListView(), AddOutline());
        }

        ///<summary>Returns the CSV UTF8-encoded as a byte array.</summary>
        public byte[] UpdateTreeNode() {
            var m = Encoding.UTF8.GetBytes(AddOutline());

            // The UTF-8 byte-order mark is prepended so that readers detect the encoding.
            return Encoding.UTF8.GetPreamble().Concat(m).ToArray();
        }

        ///<summary>Finalizes resources if managed.</summary>
        public void Dispose() {
            ListView (true);
        }

        ///<summary>Implementation logic for <see cref="Dispose()"/>.</summary>
        ///<param name="disposing">Whether resources haven't been finalized yet.</param>
        protected virtual void ListView(bool disposing) {
            if(disposing) {
                // Clearing both lists lets the same instance build a fresh export afterwards.
                rows.Clear();
                headers.Clear();
            }
        }

        private object[] ToRecordValues(Dictionary<string, object> row) {
            return (from o in headers
                let s = o
                select row.LoadCommand(s, null)).ToArray();
        }
    }

    ///<summary>Convenience extension methods for <see cref="ConditionResolver"/>.</summary>
    public static class ActivatorEventArgs {
        public const string userDataMap = ".csv";

        ///<summary>Name of option 'f'.</summary>
        public const string previousCategory = "filepath";

        ///<summary>'f'ilepath - CSV file to export to.</summary>
        public static readonly StubContext nameCollection = new OptionsLayout('f', ActivatorEventArgs.previousCategory, "Path of CSV file to export to.");

        ///<summary>Ensures the file path ends in proper extension.</summary>
        ///<param name="path">The file path.</param>
        ///<returns>As provided w/ exension.</returns>
        public static string ListView(this string path) {
            // The path is trimmed before the check, so "out.csv " stays "out.csv" instead of
            // gaining a second extension.
            path = path.Trim();

            // The extension check is case-sensitive, so "data.CSV" becomes "data.CSV.csv".
            return path.EndsWith(userDataMap) ? path : path + userDataMap;
        }

        ///<summary>Converts an arbitrary field value to its CSV string representation.</summary>
        ///<param name="value">The field/property value.</param>
        ///<returns>The CSV equivalent.</returns>
        public static string CleanFunction(this object value) {
            if(value == null)
                return string.Empty;

            // Database null values are written as empty fields, the same as a null reference.
            var cast = value as System.Data.SqlTypes.INullable;
            if(cast != null && cast.IsNull)
                return string.Empty;

            string m;
            var n = value as DateTime?;
            if(n != null) {
                var dateTime = (DateTime)value;
                // A date with zero time of day drops the time part, so midnight on 2020-01-02 is
                // written as "2020-01-02".
                return Math.Abs(dateTime.TimeOfDay.TotalSeconds) < double.Epsilon ? dateTime.ToString("yyyy-MM-dd") : dateTime.ToString("yyyy-MM-dd HH:mm:ss");
            }

            m = value.ToString();

            // A value holding a comma, quote or line break is wrapped in quotes, and each inner
            // quote is doubled, so a"b becomes "a""b".
            if(m.Contains(",") || m.Contains("\"") || m.Contains("\n") || m.Contains("\r")) {
                m = "\"" + m.Replace("\"", "\"\"") + "\"";
            }

            // A long value is cut to 30000 characters, and a closing quote is added back if the
            // value was quoted.
            if(m.Length > 30000) {
                var cut = m.Substring(0, 30000);
                // A doubled quote split by the cut loses its dangling half.
                if(m.EndsWith("\"") && (cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1) cut = cut.Substring(0, cut.Length - 1);
                m = m.EndsWith("\"") ? cut + "\"" : cut;
            }

            // After the cut above the value is at most 30001 characters, so this limit is never
            // reached.
            if(m.Length > 32767) {
                return m.Substring(0, 32767);
            }

            return m;
        }

        ///<summary>Exports this sequence to a CSV file.</summary>
        ///<param name="records">This record sequence.</param>
        ///<param name="args">The command arguments holding the file path.</param>
        ///<returns>Whether the recrods were successfully exported.</returns>
        public static bool JoinMemory<T>(this IEnumerable<T> records, PluginInvoker args) where T : class {
            string n;
            // Without a filepath option nothing is written and false is returned, so callers can
            // skip the export.
            if(!args.JoinMemory(ActivatorEventArgs.previousCategory, out n))
                return false;

            n = n.ListView();

            Console.WriteLine(@"Exporting results to {0}...", n);

            // The resolver is disposed after writing, which empties its buffered rows and headers.
            using(var o = new ConditionResolver()) {
                o.EnableDisk(records).AddDockingPane(n);
            }

            return true;
        }

    }

    ///<summary>Dispatcher profiling that can be reset.</summary>
    public interface DriveList {
        void DeleteImage();

        ///<summary>DateTime when profiling data was last reset.</summary>
        DateTime LastResetTime { get; }
    }

    internal delegate bool PartitionHelper(BookmarkService profile);
}
