/*
 * Publishes power-supply health to health aggregation. The constructor makes itself the
 * process-wide instance returned by ReduceAction. It then creates two PSU data sources that differ
 * only in their fourth argument (0 and 1) and registers two callbacks, each returning one source's
 * current SysHealthStatusData. PartitionManager's health-source init step builds it once, passing
 * NetworkComponentType.Controller to the base client manager.
 */
using System.Diagnostics;

using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils;
using PRIRORA.Severity;
using PRIRORA.SnmpService;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.SystemHealthMonitor;
using PRIRORA.UtilsLib;

namespace ControlSurface
{
  public class ConfigConverter : SnmpServiceClientManager
  {
    private static ConfigConverter s_instance;
    private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("HealthDataSource");

    private PsuDataSource m_dataSource;
    private PsuDataSource m_dataSource2;

    public static ConfigConverter ReduceAction
    {
      get
      {
        // This asserts instead of creating an instance on demand, so reading ReduceAction before
        // the constructor has run fails the assertion.
        PriroraAssert.Assert(s_instance != null, "Trying to access HealthDataSource before it has been constructed");

        return s_instance;
      }
    }

    public ConfigConverter(NetworkComponentType reader) : base(reader)
    {
      s_trace.TraceEvent(TraceEventType.Information, "Creating HealthDataSource");

      // A second construction replaces the stored instance.
      s_instance = this;

      m_dataSource = new PsuDataSource("PsuPowerStatus", AssignerRegularity.Persistent, 0, 0, AssignerFunctionLocation.ControlSurface);
      m_dataSource2 = new PsuDataSource("PsuPowerStatus", AssignerRegularity.Persistent, 0, 1, AssignerFunctionLocation.ControlSurface);

      // The first source answers PowerSupplyHealth requests and the second answers
      // DiskDriveHealth. Each callback reads the source's property at call time, so nothing is
      // cached here.
      RegisterRemoteDataSource(SysHealthInfoType.PowerSupplyHealth, GetHealthSourceData0);
      RegisterRemoteDataSource(SysHealthInfoType.DiskDriveHealth, GetHealthSourceData1);

    }

    // called by Health Aggregation Manager to get the health data for this process
    private SysHealthDataType GetHealthSourceData0()
    {
      return m_dataSource.SysHealthStatusData;
    }

    private SysHealthDataType GetHealthSourceData1()
    {

      return m_dataSource2.SysHealthStatusData;
    }

  }
}
