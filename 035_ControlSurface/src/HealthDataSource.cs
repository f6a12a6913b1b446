using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.SnmpService;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;
using System.Diagnostics;

namespace ControlSurface
{
    /// <summary>
    /// Defines the <see cref="HealthDataSource" />
    /// </summary>
    public class HealthDataSource : SnmpServiceClientManager
    {
        /// <summary>
        /// Defines the TraceSource
        /// </summary>
        private static readonly SeverityTraceSource TraceSource = new SeverityTraceSource("HealthDataSource");
        /// <summary>
        /// Defines the _healthDataSource
        /// </summary>
        private static HealthDataSource _healthDataSource;
        /// <summary>
        /// Defines the _psu0HealthDataSource
        /// </summary>
        private PsuDataSource _psu0HealthDataSource;
        /// <summary>
        /// Defines the _psu1HealthDataSource
        /// </summary>
        private PsuDataSource _psu1HealthDataSource;

        /// <summary>
        /// Initializes a new instance of the <see cref="HealthDataSource"/> class
        /// </summary>
        /// <param name="networkComponentType">The networkComponentType<see cref="NetworkComponentType"/></param>
        public HealthDataSource(NetworkComponentType networkComponentType)
            : base(networkComponentType)
        {
            TraceSource.TraceEvent(TraceEventType.Information, "Creating HealthDataSource");
            // The last instance constructed becomes the one CloneView returns.
            _healthDataSource = this;

            // Both sources share one name and differ only in the fourth argument, 0 and 1.
            _psu0HealthDataSource = new PsuDataSource(@"PsuPowerStatus", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.ControlSurface);
            _psu1HealthDataSource = new PsuDataSource(@"PsuPowerStatus", AssignerRegularity.PerConsole, 0, 1, AssignerFunctionLocation.ControlSurface);

            // PSU A health is read from the PSU 0 source, PSU B health from the PSU 1 source.
            RegisterRemoteDataSource(SysHealthInfoType.MainFppPsuAStatus, PsuSysHealthSource);
            RegisterRemoteDataSource(SysHealthInfoType.MainFppPsuBStatus, Psu1SysHealthSource);
        }

        /// <summary>
        /// Gets CloneView
        /// </summary>
        public static HealthDataSource CloneView
        {
            get
            {
                // Asserts when the getter is used before any instance has been constructed.
                PriroraAssert.Assert(_healthDataSource != null, "Trying to access HealthDataSource before it has been constructed");
                return _healthDataSource;
            }
        }
        #region Private Methods
        /// <summary>
        /// The PsuSysHealthSource
        /// </summary>
        /// <returns>The <see cref="SysHealthDataType"/></returns>
        private SysHealthDataType PsuSysHealthSource()
        {
            return _psu0HealthDataSource.SysHealthStatusData;
        }

        /// <summary>
        /// The Psu1SysHealthSource
        /// </summary>
        /// <returns>The <see cref="SysHealthDataType"/></returns>
        private SysHealthDataType Psu1SysHealthSource()
        {
            return _psu1HealthDataSource.SysHealthStatusData;
        }
        #endregion
    }
}
