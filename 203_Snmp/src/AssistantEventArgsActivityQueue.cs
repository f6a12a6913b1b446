/*
 * Answers an SNMP get for one system-health item by looking up its latest value in the shared data
 * cache and returning it as an Integer32. Only integer data produces a value. An error entry, an
 * unexpected data type or a missing entry each yield NoSuchObject. The first two also trace a
 * warning unless the throttler suppresses it. The caller supplies the full OID as a string rather
 * than an index.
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
    internal sealed class AssistantEventArgsActivityQueue : ScalarObject
    {
        private readonly PRIRORA.SystemHealthMonitor.SysHealthInfoType categoryHeader;

        public AssistantEventArgsActivityQueue(string queryHeader, PRIRORA.SystemHealthMonitor.SysHealthInfoType currentKeywords)
            : base(new ObjectIdentifier(queryHeader))
        {
            categoryHeader = currentKeywords;
        }
    
        /// <summary>
        /// Static, so every instance of this class writes to the same trace source.
        /// </summary>
        private static readonly SeverityTraceSource childNode =
            new SeverityTraceSource("SnmpIntResponse", SourceLevels.Information);

        // This is intended to prevent redundant errors from going to severity.
        private static readonly HotThrottler lastCancel =
            new HotThrottler(0.05 /* Tenths of a degree */, 1000 /* ms */, 0.5 /* ms */);

        public override ISnmpData Data
        {
            get
            {
                // Reads only the cache and triggers no fresh measurement, so the answer is as
                // current as the cache entry.
                SysHealthDataType data = Singleton<DataCache>.Instance.GetCachedData(categoryHeader);

                if (data is SysHealthIntData dataInt)
                {
                    return new Integer32(dataInt.IntValue);
                }
                if (data is SysHealthErrorData dataError)
                {
                    // The throttler is static, so all instances share one rate limit on these
                    // warnings and a repeating failure does not flood the trace.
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
                
                // Reached for error data, unknown types and a null entry. A null entry returns
                // NoSuchObject without any trace.
                return new NoSuchObject();
            }

            set
            {
                // Writes are always rejected; this object is read-only.
                throw new AccessFailureException();
            }
        }
    }
}
