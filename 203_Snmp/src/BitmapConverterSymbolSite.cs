/*
 * Answers an SNMP GET for one system-health reading, taken from the shared DataCache singleton and
 * returned as an Integer32 scaled to tenths. The kind of reading is fixed at construction, and the
 * caller supplies the full OID string. If the cache holds an error entry or an unexpected type,
 * the getter traces a warning and returns NoSuchObject. One throttler, shared by all instances of
 * this class, limits how often those warnings are written.
 */
using System;
using Lextm.SharpSnmpLib;
using Lextm.SharpSnmpLib.Pipeline;
using PRIRORA.Severity;
using PRIRORA.SystemHealthMonitor;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.Snmp
{
    sealed class BitmapConverterSymbolSite : ScalarObject
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("CpuTemperatureObject");
        /// <summary>
        /// The throttler is static, so a flood of failing requests across many instances still
        /// produces only limited warning output.
        /// </summary>
        private static readonly HotThrottler printThrottler = new HotThrottler(0.05, 1000, 0.5);
        private readonly SysHealthInfoType itemChosenType;

        public BitmapConverterSymbolSite(string oid, SysHealthInfoType infoType) : base(new ObjectIdentifier(oid))
        {
            itemChosenType = infoType;
        }

        public override ISnmpData Data
        {
            get
            {
                // The cache is read on every GET, so this getter never holds a reading of its own.
                SysHealthDataType dataType = Singleton<DataCache>.Instance.GetCachedData(itemChosenType);
                SysHealthFloatData floatData = dataType as SysHealthFloatData;
                if (floatData != null)
                {
                    // The value is multiplied by ten and rounded to keep one decimal place as an
                    // integer. For example, 47.26 becomes 472.6, which rounds to 473.
                    return new Integer32((int)Math.Round(floatData.FloatValue * 10));
                }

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
                    // A null cache entry gets no warning, because only non-null values of an
                    // unknown type are traced. Both cases still fall through to NoSuchObject.
                    if (dataType != null && !printThrottler.ShouldThrottle())
                    {
                        trace.TraceEvent(TraceEventType.Warning, 0,
                            string.Format("Cached data for request '{0}' was unknown type '{1}'",
                            itemChosenType, dataType.GetType()));
                    }
                }
                // Error, unknown and null data all end here, so the manager sees a missing object
                // rather than a made-up value.
                return new NoSuchObject();
            }
            set
            {
                throw new AccessFailureException();
            }
        }
    }
}
