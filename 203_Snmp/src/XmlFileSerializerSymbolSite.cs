/*
 * Answers an SNMP GET for one system-health status from the shared DataCache singleton, returning
 * the status's integer value as an Integer32. The reading kind is fixed at construction, and the
 * caller supplies the OID. If the cache holds an error entry or an unexpected type, a warning is
 * traced and NoSuchObject is returned. A throttler shared by all instances of this class limits
 * how often those warnings are written.
 */
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using System.Diagnostics;

namespace PRIRORA.Snmp
{
    sealed class XmlFileSerializerSymbolSite : ScalarObject
    {
        private readonly SysHealthInfoType itemChosenType;

        private static readonly SeverityTraceSource trace = new SeverityTraceSource("SnmpSysHealthStatusResponse");
        /// <summary>
        /// The throttler is static, so one rate limit covers warnings from every instance of this
        /// class.
        /// </summary>
        private static readonly HotThrottler printThrottler = new HotThrottler(0.05, 1000, 0.5);

        public XmlFileSerializerSymbolSite(string oid, SysHealthInfoType infoType) : base(new ObjectIdentifier(oid))
        {
            itemChosenType = infoType;

        }
        public override ISnmpData Data
        {
            get
            {
                // The cache is read on every request, and this object keeps no copy of the
                // reading.
                SysHealthDataType dataType = Singleton<DataCache>.Instance.GetCachedData(itemChosenType);
                SysHealthStatusData statusData = dataType as SysHealthStatusData;
                if (statusData != null)
                {
                    // The status is sent as its integer value, so a manager must map the numbers
                    // back to meanings itself.
                    return new Integer32((int)statusData.Status);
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
                        // A null cache entry is not traced, so only non-null values of an
                        // unexpected type produce this warning.
                        if (dataType != null && !printThrottler.ShouldThrottle())
                        {
                            trace.TraceEvent(TraceEventType.Warning, 0,
                                string.Format("Cached data for request '{0}' was unknown type '{1}'",
                                itemChosenType, dataType.GetType()));

                        }
                    }
                    // Error, unknown and null entries all return NoSuchObject rather than a
                    // default status.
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
