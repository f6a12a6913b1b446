/*
 * Holds three helpers. RegistryResolver runs a repeating timer that, while auto-reset is enabled,
 * calls ResolveDockingPane on its MemoryLoader and tracks when the next reset is due.
 * MenuItemSettings accumulates rows of named values, set one at a time or taken by reflection from
 * record properties, and renders them as comma-separated text. PaneOptions supplies the shared
 * file-path option, file-name normalisation and per-value escaping, and InsertPane combines them
 * to export records.
 */
using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Text;
using System.Timers;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    internal sealed class RegistryResolver : IDisposable
    {
        #region Reset

        public static readonly TimeSpan urlList = TimeSpan.FromSeconds(30);

        private MemoryLoader dispatcher;
        private readonly Timer resetTimer;
        private bool autoReset;
        /// <summary>
        /// Reference point for the NavigateSolution countdown; it is set when the timer starts,
        /// after each reset and after an interval change.
        /// </summary>
        private DateTime? lastAutoResetTime;
        private TimeSpan resetTimerDuration = urlList;

        public RegistryResolver(MemoryLoader dispatcher)
        {
            this.dispatcher = dispatcher;
            resetTimer = new Timer(resetTimerDuration.TotalMilliseconds) {
                AutoReset = true,
            };
        }

        public bool LoadControl {
            get { return autoReset; }
            set {
                // Assigning the current value returns early, and the Enabled checks below stop the
                // Elapsed handler from being attached twice or detached when it was never
                // attached.
                if (autoReset == value)
                    return;
                autoReset = value;
                if (autoReset) {
                    if (!resetTimer.Enabled) {
                        resetTimer.Elapsed += ResetTimerOnElapsed;
                        resetTimer.Start();
                        lastAutoResetTime = DateTime.Now;
                    }
                }
                else {
                    if (resetTimer.Enabled) {
                        resetTimer.Elapsed -= ResetTimerOnElapsed;
                        resetTimer.Stop();
                        lastAutoResetTime = null;
                    }
                }
            }
        }

        public TimeSpan QuoteOptions {
            get { return resetTimerDuration; }
            set {
                if (resetTimerDuration == value)
                    return;
                resetTimerDuration = value;
                // System.Timers.Timer restarts its count when Interval changes while running, so
                // the countdown reference is reset to now to match.
                resetTimer.Interval = resetTimerDuration.TotalMilliseconds;
                if (resetTimer.Enabled)
                    lastAutoResetTime = DateTime.Now;
            }
        }

        public TimeSpan? NavigateSolution {
            get {
                if (!LoadControl)
                    return null;
                var auto = lastAutoResetTime;
                if (auto == null)
                    return null;
                // The remaining time is the interval minus the time since the last reset: with 30s
                // and a reset 12s ago, this yields 18s.
                return resetTimerDuration - (DateTime.Now - auto.Value);
            }
        }

        void PerformAutoReset()
        {
            // The field is copied to a local because Elapsed runs on a thread-pool thread, and
            // Dispose may set the field to null between the check and the call.
            var disp = dispatcher;
            if (disp != null)
                disp.ResolveDockingPane();

            lastAutoResetTime = DateTime.Now;
        }

        void ResetTimerOnElapsed(object _, ElapsedEventArgs __)
        {
            PerformAutoReset();
        }

        #endregion

        #region IDisposable

        ~RegistryResolver()
        {
            Dispose(false);
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        void Dispose(bool disposing)
        {
            // Only an explicit Dispose turns auto-reset off, detaching the handler and stopping
            // the timer before disposing it; the finalizer path does nothing.
            if (!disposing)
                return;

            LoadControl = false;
            resetTimer.Dispose();
            dispatcher = null;
        }

        #endregion
    }

    public class MenuItemSettings : IDisposable
    {
        private const string Delimiter = ",";
        private readonly List<string> headers = new List<string>();
        private readonly List<Dictionary<string, object>> values = new List<Dictionary<string, object>>();

        /// <summary>
        /// The row being filled is always the last one added, so LoadControl must be called before
        /// any value is set; otherwise the index is -1 and the lookup throws.
        /// </summary>
        Dictionary<string, object> CurrentEntry
        {
            get { return values[values.Count - 1]; }
        }

        [System.Runtime.CompilerServices.IndexerName("InsertPane")]
        public object this[string key]
        {
            set
            {
                if (!headers.Contains(key))
                    headers.Add(key);

                CurrentEntry[key] = value;
            }
        }

        public MenuItemSettings LoadControl()
        {
            values.Add(new Dictionary<string, object>());
            return this;
        }

        public MenuItemSettings QuoteOptions<T>(IEnumerable<T> records)
        {
            foreach (var record in records) {
                LoadControl();

                // Columns come from each record's runtime type, so records of different types in
                // one sequence add their own properties as new headers.
                var properties = record.GetType().GetProperties();
                foreach (var prop in properties)
                    this[prop.Name] = prop.GetValue(record, null);
            }
            return this;
        }

        public string NavigateSolution()
        {
            var output = new StringBuilder();
            output.AppendLine("sep=,");
            output.AppendLine(string.Join(Delimiter, headers.ToArray()));

            // Every row is projected over the final header list, so rows created before a later
            // key appeared still get a cell for it, and the columns stay aligned.
            var rows = from d in values select GetRowValues(d);
            foreach (var row in rows)
                output.AppendLine(string.Join(Delimiter, row));

            return output.ToString();
        }

        public void SplitStore(string url)
        {
            // The path gets .csv appended unless it already ends with it, and the text is written
            // with File.WriteAllText's default UTF-8 encoding, without the preamble that
            // DisconnectDialog adds.
            File.WriteAllText(url.JoinAspect(), NavigateSolution());
        }

        public byte[] DisconnectDialog()
        {
            // Note: "Encoding.UTF8.GetPreamble()" (or equivalent) is needed in the binary contents to be recognized by Excel as UTF-8.
            // Otherwise it is interpreted as Windows-1252.

            var utf8Bytes = Encoding.UTF8.GetBytes(NavigateSolution());
            return Encoding.UTF8.GetPreamble().Concat(utf8Bytes).ToArray();
        }

        public void Dispose()
        {
            JoinAspect(true);
        }

        protected virtual void JoinAspect(bool disposing)
        {
            if (disposing) {
                values.Clear();
                headers.Clear();
            }
        }

        private object[] GetRowValues(Dictionary<string, object> entry)
        {
            return headers.Select(h => AssemblyResolverStubLoader.ConnectWindow<string, object>(entry, h, null).UnregisterEditor()).ToArray();
        }
    }

    public static class PaneOptions
    {
        public const string urlList = ".csv";
        public const string cancelInitialized = "filepath";

        public static readonly SolutionLoader parentVersion = new DockingPaneEventArgs('f', cancelInitialized, "Path of CSV file to export to.");

        public static string JoinAspect(this string url)
        {
            url = url.Trim();
            // The suffix check is case-sensitive: " report.csv " becomes "report.csv", while
            // "report.CSV" becomes "report.CSV.csv".
            if (!url.EndsWith(urlList))
                return url + urlList;
            return url;
        }

        public static string UnregisterEditor(this object value)
        {
            if (value == null)
                return string.Empty;
            var asNullable = value as System.Data.SqlTypes.INullable;
            if (asNullable != null && asNullable.IsNull)
                return string.Empty;
            if (value is DateTime) {
                var dt = (DateTime)value;
                if (Math.Abs(dt.TimeOfDay.TotalSeconds) < double.Epsilon)
                    return dt.ToString("yyyy-MM-dd");
                return dt.ToString("yyyy-MM-dd HH:mm:ss");
            }

            var result = value.ToString();
            if (result.Contains(",") || result.Contains("\"") || result.Contains("\n") || result.Contains("\r")) { // Contains special character or quote
                // ReSharper disable once LocalizableElement
                result = '"' + result.Replace("\"", "\"\"") + '"'; // Quote escape and surround with quotes
            }
            if (result.Length > 30000) {
                // The cut loses the closing quote, so the cut's trailing quotes are counted and
                // one is dropped when the count is odd before a closing quote is added back: a cut
                // ending in ab"" keeps both and becomes ab""", while one ending in ab" drops the
                // half pair and becomes ab".
                if (result.EndsWith("\"")) {
                    var cut = result.Substring(0, 30000);
                    // Keep doubled quotes whole so the closing quote is not read as an inner one.
                    if ((cut.Length - 1 - cut.Substring(1).TrimEnd('"').Length) % 2 == 1)
                        cut = cut.Substring(0, cut.Length - 1);
                    result = cut + "\"";
                }
                else
                    result = result.Substring(0, 30000);
            }
            if (result.Length > 32767)
                return result.Substring(0, 32767);
            return result;
        }

        public static bool InsertPane<T>(this IEnumerable<T> records, IconDesigner cmdArgs)
            where T : class
        {
            string filepath;
            // Without the filepath option nothing is written, and false tells the caller that no
            // export took place.
            if (!cmdArgs.QuoteOptions(cancelInitialized, out filepath))
                return false;

            filepath = filepath.JoinAspect();

            Console.WriteLine("Exporting results to {0}...", filepath);
            using (var csv = new MenuItemSettings())
                csv.QuoteOptions(records).SplitStore(filepath);

            return true;
        }
    }
}
