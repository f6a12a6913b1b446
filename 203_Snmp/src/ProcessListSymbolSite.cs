/*
 * Answers an SNMP GET for one integer system-health reading from the shared DataCache singleton
 * and returns it unchanged as an Integer32. The reading kind is fixed at construction, and the
 * caller supplies the OID. If the cache holds an error entry or an unexpected type, a warning is
 * traced and NoSuchObject is returned. The warnings are limited by one throttler shared by all
 * instances of this class.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using System.Diagnostics;

namespace PRIRORA.Snmp
{
    sealed class ProcessListSymbolSite : ScalarObject
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SnmpIntResponse");
        /// <summary>
        /// The throttler is static, so all instances share one limit on how often warnings are
        /// written.
        /// </summary>
        private static readonly HotThrottler printThrottler = new HotThrottler(0.05, 1000, 0.5);
        private readonly SysHealthInfoType itemChosenType;

        public ProcessListSymbolSite(string oid, SysHealthInfoType infoType) : base(new ObjectIdentifier(oid))
        {
            itemChosenType = infoType;
        }
        public override ISnmpData Data
        {
            get
            {
                // The cache is consulted on every request, and the result is not kept.
                SysHealthDataType dataType = Singleton<DataCache>.Instance.GetCachedData(itemChosenType);
                SysHealthIntData intData = dataType as SysHealthIntData;
                if (intData != null)
                {
                    // Passed through unchanged, unlike the float reading, which is scaled by ten.
                    return new Integer32(intData.IntValue);
                }
                else
                {
                    SysHealthErrorData errorData = dataType as SysHealthErrorData;
                    if (errorData != null)
                    {
                        if (!printThrottler.ShouldThrottle())
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                string.Format("Cached data for request '{0}' had error '{1}'",
                                itemChosenType, errorData.ErrorString));
                        }
                    }
                    else
                    {
                        // A null entry skips the warning and returns NoSuchObject silently. A
                        // non-null value of another type is traced with its runtime type name.
                        if(dataType != null && !printThrottler.ShouldThrottle())
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                string.Format("Cached data for request '{0}' was unknown type '{1}'",
                                itemChosenType, dataType.GetType()));

                        }
                    }
                    // Returned for error, unknown and null data alike, so the manager never
                    // receives a placeholder number.
                    return new NoSuchObject();
                }
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
