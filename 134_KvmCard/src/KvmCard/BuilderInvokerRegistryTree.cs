/*
 * Compares the firmware version found in a firmware file next to the executable with the version a
 * card reports, shows both on displays, and starts an update on request. The constructor reads the
 * required version once, by scanning the file for an ASCII marker and parsing the number after it.
 * Each assignment to QuoteOptions sends a version-list entry that says whether an update is
 * available. Any input to the nested update function calls SplitStore with the default file.
 * SplitStore passes that file and a progress callback to CopyNetwork on the first registered card,
 * and the callback forwards progress to a progress popup.
 */
using System;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace KvmCard
{
    sealed class BuilderInvokerRegistryTree
    {
        /// <summary>
        /// Relative path, combined with the executable directory both when the required version is
        /// read and when SplitStore gets no file name.
        /// </summary>
        const string firmwareFileName = "KvmCardFirmware\\FirmwareD122.bin";
        const string versionSearchString = "This is the software version ";

        private readonly QueueDictionaryRegistryTree versionFunction;
        private readonly WindowDictionaryRegistryTree updateFunction;
        /// <summary>
        /// 0 means the file could not be read or parsed; displays then show an empty required
        /// version.
        /// </summary>
        private readonly ushort requiredVersion;
        private ushort currentVersion;

        internal BuilderInvokerRegistryTree()
        {
            this.requiredVersion = ReadRequiredVersion();
            this.versionFunction = new QueueDictionaryRegistryTree();
            this.updateFunction = new WindowDictionaryRegistryTree(this);
        }

        /// <summary>
        /// The setter stores the reported version and publishes it. For example, current 5 against
        /// required 7 publishes "Press and hold button to start update" with the update flag set,
        /// while 7 against 7 publishes "Up to date".
        /// </summary>
        public ushort QuoteOptions
        {
            get
            {
                return this.currentVersion;
            }
            set
            {
                this.currentVersion = value;
                if (this.currentVersion == this.requiredVersion)
                {
                    this.versionFunction.FreeConfigAndTestStream(this.currentVersion, this.requiredVersion, "Up to date", false);
                }
                else
                {
                    this.versionFunction.FreeConfigAndTestStream(this.currentVersion, this.requiredVersion, "Press and hold button to start update", true);
                }
            }
        }

        public ushort NavigateSolution
        {
            get
            {
                return this.requiredVersion;
            }
        }

        /// <summary>
        /// Returns false when no card is registered; otherwise it returns whatever CopyNetwork
        /// reports.
        /// </summary>
        internal bool SplitStore(string fileName, Action<bool, string, int> progressCallback)
        {
            if (string.IsNullOrEmpty(fileName))
            {
                fileName = Path.Combine(ProcessUtil.ExecutableDirectory, firmwareFileName);
            }
            bool updated = false;
            // Only the first card in the collection is updated, even when several are present.
            NodeEditorRegistryTree card = Singleton<FunctionHelperRegistryTree>.Instance.UnregisterRegistryAndTestStream.FirstOrDefault<NodeEditorRegistryTree>();
            if (card != null)
            {
                updated = card.CopyNetwork(fileName, progressCallback);
            }
            return updated;
        }

        // Find firmware file and read it to find major/minor version read from the file.
        private static ushort ReadRequiredVersion()
        {
            string documentation = Path.Combine(ProcessUtil.ExecutableDirectory, firmwareFileName);
            if (string.IsNullOrEmpty(documentation))
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to find firmware file name.");
                return 0;
            }
            byte[] handle;
            try
            {
                handle = Utils.DatabaseTableStubLoader.ConnectWindow(documentation);
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Failed to read firmware file: " + ex.Message);
                return 0;
            }

            // Each failure path from here on logs an error and returns 0 rather than throwing.
            int num = FindPattern(handle, GetAsciiBytes(versionSearchString));
            if (num <= 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Could not find search string in firmware file");
                return 0;
            }

            // The version text is taken from the 16 bytes that follow the marker and is cut at the
            // first space. For example, "12 built ..." gives "12". A result of 0 from IndexOf
            // means the text starts with a space, and -1 means it has no space.
            string text = Encoding.ASCII.GetString(handle, num + versionSearchString.Length, 16);
            int num2 = text.IndexOf(' ');
            if (num2 <= 0)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: Could not find offset in firmware file");
                return 0;
            }
            text = text.Substring(0, num2);
            ushort result;
            try
            {
                result = (ushort)Convert.ToDouble(text);
            }
            catch(Exception ex)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "ReadRequiredVersion error: " + ex.Message);
                result = 0;
            }
            return result;
        }

        /// <summary>
        /// Naive linear search that returns the offset of the first full match, or -1 for null,
        /// empty, too-long or unmatched input.
        /// </summary>
        static int FindPattern(byte[] data, byte[] pattern)
        {
            if (IsEmptyOrTooLong(data, pattern))
            {
                return -1;
            }
            for (int i = 0; i < data.Length; i++)
            {
                if (MatchesAt(data, i, pattern))
                {
                    return i;
                }
            }
            return -1;
        }

        private static bool IsEmptyOrTooLong(byte[] data, byte[] pattern)
        {
            return data == null || pattern == null || data.Length == 0 || pattern.Length == 0 || pattern.Length > data.Length;
        }

        static bool MatchesAt(byte[] data, int position, byte[] pattern)
        {
            // Stops a match from being tried when fewer bytes remain than the pattern needs, so
            // the loop below never indexes past the end of data.
            if (pattern.Length > data.Length - position)
            {
                return false;
            }
            for (int i = 0; i < pattern.Length; i++)
            {
                if (data[position + i] != pattern[i])
                {
                    return false;
                }
            }
            return true;
        }

        private static byte[] GetAsciiBytes(string text)
        {
            ASCIIEncoding aSCIIEncoding = new ASCIIEncoding();
            return aSCIIEncoding.GetBytes(text);
        }

        /// <summary>
        /// Display-only function that shows one version row for the card; it ignores all input.
        /// </summary>
        internal sealed class QueueDictionaryRegistryTree : AssignerFunction
        {
            internal QueueDictionaryRegistryTree()
                : base("KvmCardFirmwareVersionData", AssignerRegularity.Base, AssignerRegularityHelper.Min(AssignerRegularity.Base), 0, DisplayAs.VersionList, null, InputValidity.Any, OutputValidity.One, DisplayUnits.Any, LedColourType.Green, true)
            {
            }

            public void FreeConfigAndTestStream(ushort currentVersion, ushort requiredVersion, string status, bool updateAvailable)
            {
                // A version of 0 is shown as an empty string. Both versions are formatted with the
                // invariant culture.
                string max = currentVersion == 0 ? string.Empty : currentVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                string min = requiredVersion == 0 ? string.Empty : requiredVersion.ToString(System.Globalization.CultureInfo.InvariantCulture);
                VersionListValueEventArgs e = new VersionListValueEventArgs(new VersionData[]
                {
                    new VersionData("D122 KVM Card", max, min, status, updateAvailable, 0, 0, 0)
                });
                base.SendToDisplays(e);
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>
        /// Progress-popup function whose input starts the firmware update and whose output reports
        /// the update's progress.
        /// </summary>
        internal sealed class WindowDictionaryRegistryTree : AssignerFunction
        {
            readonly BuilderInvokerRegistryTree updater;
            public WindowDictionaryRegistryTree(BuilderInvokerRegistryTree updater)
                : base("KvmCardFirmwareUpdate", AssignerRegularity.Base, AssignerRegularityHelper.Min(AssignerRegularity.Base), 0, DisplayAs.ProgressPopup, null, InputValidity.One, OutputValidity.One, DisplayUnits.Any, LedColourType.Green, true)
            {
                this.updater = updater;
            }

            /// <summary>
            /// Used as the progress callback for CopyNetwork: each report is traced and then sent
            /// to displays as a popup state.
            /// </summary>
            public void SortStoreAndTestStream(bool inProgress, string message, int percent)
            {
                PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceInformation("KvmCardFirmwareUpdate: in progress {0}, '{1}' ({2}%)", new object[]
                {
                    inProgress,
                    message,
                    percent
                });
                base.SendToDisplays(new ProgressPopupValueEventArgs(inProgress, message, percent));
            }

            protected override void Input(ValueEventArgs e)
            {
                // The event's content is not inspected, so every input starts an update with the
                // default firmware file; the boolean result is discarded.
                this.updater.SplitStore(null, new Action<bool, string, int>(this.SortStoreAndTestStream));
            }
        }

        /// <summary>
        /// Static so that the static ReadRequiredVersion can log; it is initialized before the
        /// first instance runs that method.
        /// </summary>
        static readonly SeverityTraceSource traceSource = new SeverityTraceSource("KvmCardFirmwareUpdater", true);
    }
}
