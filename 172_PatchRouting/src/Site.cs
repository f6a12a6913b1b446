using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.ConsoleIO;
using PRIRORA.Severity;
using PRIRORA.RalneRen.Platform.SettingsViewer;
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Text.RegularExpressions;
using PRIRORA.UtilsLib;
using RoutingAssignerArgs = PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace PatchRouting
{
    internal class PackageSiteSymbolSite
    {
        public const int activeSession = 1;

        public PackageSiteSymbolSite()
        {

        }

        /// <summary>
        /// Both addresses use the local network id, read when the class is first used, with
        /// sub-host numbers 3 and 4.
        /// </summary>
        public static readonly Address parentLock = new Address(NetManager.Instance.LocalId, (ushort)3);
        public static readonly Address optionsCache = new Address(NetManager.Instance.LocalId, (ushort)4);

        public static string RebuildPath(Address address)
        {
            return null;
        }

        public static IEnumerable<Domain> DisconnectBitmap()
        {
            // For each discrete slot under either address, the first destination sub-domain is
            // taken and kept only if its zero-based io index is 1. Its sub-domains are then
            // flattened, with nulls dropped at each stage. A slot or io of another type makes the
            // casts throw.
            return NetManager.Instance.Domains.GetSubDomains(parentLock, RoutingAssignerArgs.IoStyle.Discrete).Concat(NetManager.Instance.Domains.GetSubDomains(optionsCache, RoutingAssignerArgs.IoStyle.Discrete)).Select(slot =>
                ((Slot)slot).SubDomains.FirstOrDefault(domain => domain.Address.IsDestination)).WhereNotNull().Where(io => ((Io)io).Address.IoIndexZeroBased.Equals((ushort)1)).SelectMany(io =>
                    ((Io)io)?.SubDomains).WhereNotNull();
        }

        /// <summary>
        /// True when the sub-host equals that of either fixed address.
        /// </summary>
        public static bool DisposeFunction(SubHostID subHost)
        {
            return
                subHost.Equals(parentLock.SubHost) ||
                subHost.Equals(optionsCache.SubHost);
        }
    }

    internal static class DriveSetSymbolSite
    {
        static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("PatchRoutingCsvDataArrayExtension");

        /// <summary>
        /// The range starts on the row after the matching header and ends on the row before the
        /// next header of any name, or on the last row if none follows. For rows [Information],
        /// a=b, [PatchData], h, d with section PatchData, the header is at index 2, so startRow is
        /// 3; no later header appears, so endRow is 4. Every row needs at least one cell. With no
        /// rows or no match it returns false and both outputs stay 0.
        /// </summary>
        internal static bool SaveStream(this CsvDataArray data, string section, out ushort startRow, out ushort endRow)
        {
            bool foundStart = false;
            startRow = 0;
            endRow = 0;
            ushort i;
            for (i = 0; i < data.NumRows; i++)
            {
                string[] rowData = data.Data[i];
                if (foundStart == false)
                {
                    if (DatabaseInvokerSymbolSite.ProcessDrive(rowData[0], section))
                    {
                        // Clamped so that a header on the last row still gives a start index
                        // inside the data.
                        startRow = (ushort)Math.Min(i + 1, (data.NumRows - 1));
                        foundStart = true;
                    }
                }
                else
                {
                    if (DatabaseInvokerSymbolSite.ProcessDrive(rowData[0]))
                    {
                        // Never below startRow, so a header directly after the start row still
                        // yields a one-row range.
                        endRow = (ushort)Math.Max(i - 1, startRow);
                        break;
                    }
                }
                endRow = i;  // Set to end row in case last row
            }
            return foundStart;
        }

        internal static bool ChangeMemory(this CsvDataArray data, ushort startRow, ushort endRow, out string[][] rows)
        {
            rows = null;
            if (data.NumRows <= startRow)
            {
                traceSource.TraceEvent(TraceEventType.Warning, 0, "No data in CSV Patch File");
                return false;
            }
            try
            {
                // The range is inclusive. Any failure while copying, such as an end row past the
                // data, is caught and reported as false.
                rows = new string[endRow - startRow + 1][];
                for (ushort i = startRow; i <= endRow; i++)
                {
                    int cols = data.Data[i].Length;
                    rows[i - startRow] = new string[cols];
                    Array.Copy(data.Data[i], 0, rows[i - startRow], 0, cols);
                }
            }
            catch
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, "Cannot extract CSV Patch Data");
                return false;
            }
            return true;
        }

        internal static IEnumerable<KeyValuePair<string, string>> RebuildPath(this CsvDataArray data, ushort startRow, ushort endRow)
        {
            Dictionary<string, string> values = new Dictionary<string, string>();
            for (ushort i = startRow; i <= endRow; i++)
            {
                string[] pair = data.Data[i];
                if (pair.Length >= 1)
                {
                    // Only the text before the first and second '=' is used, so a=b=c stores a=b.
                    // Cells without '=' are skipped, and a repeated key makes Dictionary.Add
                    // throw.
                    string[] parts = pair[0].Split(new char[] { '=' });
                    if (parts.Length >= 2)
                    {
                        values.Add(parts[0], parts[1]);
                    }
                }
            }
            return values;
        }
    }
    
    internal static class DatabaseInvokerSymbolSite
    {
        /// <summary>
        /// Matches one word character, digits, one non-word character, then digits, so V1.0 gives
        /// major 1 and minor 0.
        /// </summary>
        private const string versionPattern = "^\\w(\\d+)\\W(\\d+)$";

        /// <summary>
        /// Matches a name wrapped in single non-word characters, such as [PatchData], capturing
        /// PatchData.
        /// </summary>
        private const string sectionPattern = "^\\W(\\w+)\\W$";

        public const string managerCollection = "DataVersion";

        public const string valuesPosition = "SystemName";

        public const string firstPath = "SystemModel";

        public const string timerDisposed = "SystemVersion";

        public const string rootCategory = "SystemDateTime";

        private static readonly Dictionary<string, Func<string>> valueProviders = new Dictionary<string, Func<string>>
        {
            { DatabaseInvokerSymbolSite.managerCollection, DatabaseInvokerSymbolSite.GetDataVersion },
            { DatabaseInvokerSymbolSite.valuesPosition, DatabaseInvokerSymbolSite.GetSystemName },
            { DatabaseInvokerSymbolSite.rootCategory, DatabaseInvokerSymbolSite.GetSystemDateTime },
            { DatabaseInvokerSymbolSite.firstPath, DatabaseInvokerSymbolSite.GetSystemModel },
            { DatabaseInvokerSymbolSite.timerDisposed, DatabaseInvokerSymbolSite.GetSystemVersion },
        };

        internal static IEnumerable<string[]> UncheckAssembly()
        {
            // ToList evaluates the providers at once, so each value, including the timestamp,
            // reflects the moment of the call. Each row holds one cell, such as DataVersion=V1.0.
            return (from provider in DatabaseInvokerSymbolSite.valueProviders
                    select
                        new[]
                        {
                            provider.Key + "=" + provider.Value.Invoke(),
                        }).ToList();
        }

        internal static bool IncreaseSolution(string text, out System.Version version)
        {
            version = null;
            
            if (text == null)
            {
                return false;
            }

            System.Text.RegularExpressions.Match result =
                System.Text.RegularExpressions.Regex.Match(
                    text,
                    DatabaseInvokerSymbolSite.versionPattern);

            if ((result.Success != true) || (result.Groups.Count != 3))
            {
                return false;
            }

            int major;
            // TryParse also fails when the digits overflow Int32, so such text is rejected rather
            // than truncated.
            if (Int32.TryParse(result.Groups[1].Value, out major) != true)
            {
                return false;
            }

            int minor;
            if (Int32.TryParse(result.Groups[2].Value, out minor) != true)
            {
                return false;
            }

            version = new System.Version(major, minor, 0, 0);

            return true;
        }

        internal static string ConnectPane(string section)
        {
            return "[" + section + "]";
        }

        internal static bool ProcessDrive(string text, string section = null)
        {
            Match match = Regex.Match(text, DatabaseInvokerSymbolSite.sectionPattern);

            if (!match.Success || match.Groups.Count != 2)
            {
                return false; 
            }

            // Without a section any wrapped header matches; with one, the captured name must equal
            // it exactly, case included.
            if (!string.IsNullOrEmpty(section) && !section.Equals(match.Groups[1].Value))
            {
                return false;
            }

            return true;
        }


        private static string GetDataVersion()
        {
            System.Version version = QueueInfoSymbolSite.CurrentVersion;
            return string.Format("V{0}.{1}", version.Major, version.Minor);
        }

        private static string GetSystemName()
        {
            return ProcessUtil.MachineName;
        }

        private static string GetSystemModel()
        {
            return SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue().ToDescription();
        }

        private static string GetSystemVersion()
        {
            return ProcessUtil.ExecutableFileVersion;
        }

        private static string GetSystemDateTime()
        {
            return DateTime.Now.ToString("yyyy-MM-dd HH:mm:ss");
        }
    }

    internal static class QueueInfoSymbolSite
    {
        const int majorVersion = 1;
        const int minorVersion = 0;
        const int buildVersion = 0;

        public const string valuesPosition = "Information";

        public const string firstPath = "PatchData";

        private static readonly System.Version currentVersion = new System.Version(1, 0, 0, 0);

        /// <summary>
        /// Serves as the only registered reader version and as the source of the DataVersion value.
        /// </summary>
        public static System.Version CurrentVersion
        {
            get
            {
                return QueueInfoSymbolSite.currentVersion;
            }
        }
    }
}
