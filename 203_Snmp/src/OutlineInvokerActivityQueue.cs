/*
 * Answers an SNMP get for one system-health status item by reading the shared data cache and
 * returning the status enum's numeric value as an Integer32. Error entries, unexpected data types
 * and missing entries yield NoSuchObject. Warnings for the first two pass through a static
 * throttler.
 */
using System.Diagnostics;
using System.Linq;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    internal sealed class OutlineInvokerActivityQueue : ScalarObject
    {
        private readonly PRIRORA.SystemHealthMonitor.SysHealthInfoType categoryHeader;

        public OutlineInvokerActivityQueue(string queryHeader, PRIRORA.SystemHealthMonitor.SysHealthInfoType currentKeywords)
            : base(new ObjectIdentifier(queryHeader))
        {
            categoryHeader = currentKeywords;
        }
    
        /// <summary>
        /// The trace source is static and shared by every instance.
        /// </summary>
        private static readonly SeverityTraceSource childNode =
            new SeverityTraceSource("SnmpSysHealthStatusResponse", SourceLevels.Information);

        // This is intended to prevent redundant errors from going to severity.
        private static readonly HotThrottler lastCancel =
            new HotThrottler(0.05 /* Tenths of a degree */, 1000 /* ms */, 0.5 /* ms */);

        public override ISnmpData Data
        {
            get
            {
                SysHealthDataType data = Singleton<DataCache>.Instance.GetCachedData(categoryHeader);

                if (data is SysHealthStatusData dataInt)
                {
                    // Casts the status enum to int, so the SNMP value is the enum member's
                    // underlying number. Changing the enum's numbering changes what managers see.
                    return new Integer32((int)dataInt.Status);
                }
                if (data is SysHealthErrorData dataError)
                {
                    // Throttling keeps a persistently failing item from writing the same warning
                    // on every poll.
                    if (!lastCancel.ShouldThrottle())
                    {
                        childNode.TraceEvent(TraceEventType.Warning,
                            0, $"Cached data for request '{categoryHeader}' had error '{dataError.ErrorString}'");
                    }
                }
                else if (data != null) // Unknown or unconventional variety
                {
                    if (!lastCancel.ShouldThrottle())
                    {
                        childNode.TraceEvent(TraceEventType.Warning,
                            0, $"Cached data for request '{categoryHeader}' was unknown type '{data.GetType()}'");
                    }
                }
                // Reached for error data, unknown types and a null entry. A null entry produces no
                // trace.
                return new NoSuchObject();
            }

            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
