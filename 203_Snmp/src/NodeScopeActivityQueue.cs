/*
 * Answers an SNMP get for one system-health reading by taking its cached float value and returning
 * it as an integer in tenths. Error entries, unexpected data types and missing entries yield
 * NoSuchObject. The first two trace a warning, subject to a throttler shared by all instances. The
 * caller supplies the full OID string.
 */
using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SystemHealthMonitor;

using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    internal sealed class NodeScopeActivityQueue : ScalarObject
    {
        private readonly PRIRORA.SystemHealthMonitor.SysHealthInfoType categoryHeader;

        public NodeScopeActivityQueue(string queryHeader, PRIRORA.SystemHealthMonitor.SysHealthInfoType currentKeywords)
            : base(new ObjectIdentifier(queryHeader))
        {
            categoryHeader = currentKeywords;
        }
    
        /// <summary>
        /// A single static trace source serves every instance of this class.
        /// </summary>
        private static readonly SeverityTraceSource childNode =
            new SeverityTraceSource("CpuTemperatureObject", SourceLevels.Information);

        // This is intended to prevent redundant errors from going to severity.
        private static readonly HotThrottler lastCancel =
            new HotThrottler(0.05 /* Tenths of a degree */, 1000 /* ms */, 0.5 /* ms */);

        public override ISnmpData Data
        {
            get
            {
                SysHealthDataType data = Singleton<DataCache>.Instance.GetCachedData(categoryHeader);

                if (data is SysHealthFloatData dataFloat)
                {
                    // Scales the float by ten and rounds to the nearest integer. For example,
                    // 45.67 becomes 456.7 and is returned as 457.
                    return new Integer32((int)Math.Round(dataFloat.FloatValue * 10));
                }
                if (data is SysHealthErrorData dataError)
                {
                    if (!lastCancel.ShouldThrottle())
                    {
                        childNode.TraceEvent(TraceEventType.Warning,
                            0, $"Cached data for request '{categoryHeader}' had error '{dataError.ErrorString}'");
                    }
                }
                else if (data != null) // Unknown or unconventional variety
                {
                    // Data of any other type is reported rather than converted, so only float
                    // entries ever produce a number.
                    if (!lastCancel.ShouldThrottle())
                    {
                        childNode.TraceEvent(TraceEventType.Warning,
                            0, $"Cached data for request '{categoryHeader}' was unknown type '{data.GetType()}'");
                    }
                }
                // Also returned, silently, when the cache holds no entry for this item.
                return new NoSuchObject();
            }

            set
            {
                // Sets are always refused.
                throw new AccessFailureException();
            }
        }
    }
}
