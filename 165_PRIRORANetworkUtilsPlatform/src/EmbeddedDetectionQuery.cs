/*
 * Runs a WMI query for physical network adapters whose PNP device ID contains PCI or USB, and
 * passes the resulting objects, with the adapter id, to AdapterDetection.DetectAdapter.
 */
using System.Diagnostics;
using System.Linq;
using PRIRORA.Severity;
using PRIRORA.UtilsLib.Platform;

namespace PRIRORA.NetworkUtils.Platform
{
    public class EmbeddedDetectionQuery
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DetectionQuery", SourceLevels.Warning);

        private readonly object m_lock = new object();
        private const string EmbeddedPciOrUsbDetectQueryStr =
                    "SELECT * FROM Win32_NetworkAdapter WHERE " +
                    "PhysicalAdapter=\"True\" AND " +
                    "(PNPDeviceID LIKE \"%PCI%\" OR " + 
                    "PNPDeviceID LIKE \"%USB%\")";

        public void RunQueryAndDetect(NetAdapterId id, AdapterDetection dInfo)
        {
            // Serialises queries when one instance is shared by several callers.
            lock (m_lock)
            {
                // The WmiQuery is disposed when the block ends, even if Run or DetectAdapter
                // throws.
                using (var query = new WmiQuery(EmbeddedPciOrUsbDetectQueryStr, s_trace))
                {
                    query.Run();
                    // With no results, DetectAdapter is not called at all.
                    if (query.NumResults != 0)
                    {
                        var results = query.Objects.Cast<System.Management.ManagementObject>().ToList();
                        dInfo.DetectAdapter(id, results);
                    }
                }
            }
        }
    }
}
