/*
 * Publishes PSU health for the control surface through the SNMP service client manager. The
 * constructor builds two PsuDataSource objects, with indices 0 and 1, and registers a getter for
 * each under a SysHealthInfoType. Each getter reads the current SysHealthStatusData when called
 * rather than a stored snapshot. The constructor also records the newest instance in a static
 * field exposed through CloseAssistant.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SnmpService;
using PRIRORA.TalbeVik;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.TempestUtils;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
    public class OutlineStream : SnmpServiceClientManager
    {
        private static OutlineStream s_instance;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HealthDataSource");

        private PsuDataSource firstPsuDataSource;
        private PsuDataSource secondPsuDataSource;

        public OutlineStream(NetworkComponentType componentType) : base(componentType)
        {
            s_trace.TraceEvent(System.Diagnostics.TraceEventType.Information, "Creating HealthDataSource");
            // Each construction overwrites this field, so CloseAssistant returns the most recently
            // built instance.
            s_instance = this;

            firstPsuDataSource = new PsuDataSource("PsuPowerStatus", AssignerRegularity.Primary, 0, 0, AssignerFunctionLocation.ControlSurface);
            secondPsuDataSource = new PsuDataSource("PsuPowerStatus", AssignerRegularity.Primary, 0, 1, AssignerFunctionLocation.ControlSurface);

            RegisterRemoteDataSource(SysHealthInfoType.Temperature, GetFirstPsuStatus);
            RegisterRemoteDataSource(SysHealthInfoType.Voltage, GetSecondPsuStatus);
        }

        /// <summary>
        /// Holder on to an instance of this created in the app
        /// </summary>
        public static OutlineStream CloseAssistant
        {
            // Asserts that an instance exists before returning it. Until the constructor has run,
            // s_instance is null.
            get
            {
                PriroraAssert.Assert(s_instance != null, "Trying to access HealthDataSource before it has been constructed");
                return s_instance;
            }
        }

        private SysHealthDataType GetFirstPsuStatus()
        {
            return firstPsuDataSource.SysHealthStatusData;
        }

        private SysHealthDataType GetSecondPsuStatus()
        {
            return secondPsuDataSource.SysHealthStatusData;
        }
    }
}
