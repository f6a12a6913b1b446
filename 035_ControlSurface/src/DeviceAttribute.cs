/*
 * Publishes health data for two power supplies to the SNMP service. The constructor builds PSU
 * data sources with index 0 and 1 and registers callbacks for PSU A and PSU B. Each callback
 * returns that source's current status data whenever the service asks. The most recently
 * constructed instance is kept in a static field and returned by InsertEmulator.
 */
using System.Diagnostics;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SnmpService;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.SystemHealthMonitor.DataCache;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
    public class DeviceAttribute : SnmpServiceClientManager
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("HealthDataSource");

        static DeviceAttribute instance;
        PsuDataSource psuA;
        PsuDataSource psuB;
        /// <summary>
        /// psuA and psuB are assigned before the callbacks are registered, so a callback never sees
        /// a null source.
        /// </summary>
        public DeviceAttribute(NetworkComponentType component)
            : base(component)
        {
            trace.TraceEvent(TraceEventType.Information, "Creating HealthDataSource");

            // Each construction overwrites the static reference, so InsertEmulator returns the
            // latest instance.
            instance = this;

            // Instantiate an SysHealthDataSource for PSU A and assigner it to the dictionary
            psuA = new PsuDataSource("PsuPowerStatus", AssignerRegularity.Primary, 0, 0, AssignerFunctionLocation.ControlSurface);

            // Instantiate an SysHealthDataSource for PSU B and assigner it to the dictionary
            psuB = new PsuDataSource("PsuPowerStatus", AssignerRegularity.Primary, 0, 1, AssignerFunctionLocation.ControlSurface);

            // Tell the server to poll the DataCache these objects.
            base.RegisterRemoteDataSource(SysHealthInfoType.PsuPowerStatus_A, GetPsuAStatus);
            base.RegisterRemoteDataSource(SysHealthInfoType.PsuPowerStatus_B, GetPsuBStatus);
        }

        public static DeviceAttribute InsertEmulator
        {
            get
            {
                // Asserts that a DeviceAttribute has been constructed; it still returns instance,
                // possibly null, after the assert.
                PriroraAssert.Assert(instance != null, "Trying to access HealthDataSource before it has been constructed");

                return instance;
            }
        }

        /// <summary>
        /// The status is read at call time rather than cached, so every poll gets the source's
        /// latest data.
        /// </summary>
        SysHealthDataType GetPsuAStatus()
        {
            return psuA.SysHealthStatusData;
        }

        SysHealthDataType GetPsuBStatus()
        {
            return psuB.SysHealthStatusData;
        }
    }
}
