/*
 * Supplies front panel health values to the SNMP health service client base class. The constructor
 * first subscribes to the adapters connection status list through the assigner and caches each
 * list as it arrives. It then registers CPU temperature and storage usage callbacks under info
 * types chosen by the network index. Last, it creates a LAN adapter selection source and registers
 * a connectivity callback. That callback matches the cached list against the selected adapter's
 * id, so it reports Unknown until the first list arrives.
 */
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.SnmpService;
using PRIRORA.TalbeVik.HardwareMonitorLib;
using PRIRORA.SystemHealthMonitor;
using static PRIRORA.SystemHealthMonitor.DataCache;
using PRIRORA.UtilsLib;

namespace PRIRORA.FrontPanel.Shared
{
    /// <summary>
    /// FrontPanel specific health data
    /// </summary>
    public class HealthDataSource : SnmpServiceClientManager
    {
        #region Private
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("HealthDataSource", SourceLevels.Information);
        #endregion Private

        #region Local Data Members
        /// <summary>
        /// Latest status list from the assigner, null until the first delivery; each delivery
        /// replaces it whole rather than merging.
        /// </summary>
        private IReadOnlyList<AdapterConnectionStatusLedValueEventArgs> adaptersConnectionStatus;
        private readonly NetworkAdapterDataSource lanAdapterDataSource;
        #endregion Local Data Members

        #region Register Sources

        private void OnAdaptersConnectionStatusChanged(object sender, ValueEventArgs eventArgs)
        {
            // Event args of any other type are ignored, so the previously cached list stays in
            // place.
            var args = eventArgs as AdaptersConnectionStatusListValueEventArgs;
            if (args == null)
            {
                return;
            }

            adaptersConnectionStatus = args.AdaptersConnectionStatus;
            trace.TraceEvent(TraceEventType.Verbose, $"OnAdapterInfoHasChanged Set args to '{adaptersConnectionStatus}'");
        }
        #endregion Register Sources

        #region Data Source
        private SysHealthDataType GetCpuTemperature()
        {
            // The reading is nullable; a missing value becomes error data instead of a number.
            var temperature = Singleton<HardwareMonitor>.Instance.GetFppCpuTemperatureValue();

            if (temperature.HasValue)
            {
                return new SysHealthFloatData(temperature.Value);
            }

            return new SysHealthErrorData("Failed to get Cpu temperature");
        }

        private SysHealthFloatArrayData GetHddAvailableSpaces()
        {
            // The percentages from the hardware monitor are wrapped as they are, with no null or
            // range check.
            return new SysHealthFloatArrayData(Singleton<HardwareMonitor>.Instance.GetFppHddPercentageValues());
        }
        #endregion

        #region Web server data
        private SysHealthStatusData GetAdapterStatus(string adapterId)
        {
            // Unknown covers two cases: no adapter is selected yet, or no status list has arrived.
            if (string.IsNullOrEmpty(adapterId) || adaptersConnectionStatus == null)
            {
                return SysHealthStatusData.Unknown;
            }

            // SingleOrDefault throws if two entries share the id. With no match, or a missing LED
            // value, the result is Bad: LED On gives Good, and Off or absent gives Bad.
            var liveStatus = adaptersConnectionStatus.SingleOrDefault(s => s.AdapterUniqueIdentifier == adapterId);
            return liveStatus?.LedValue?.LedStatus == LedStatus.On ? SysHealthStatusData.Good : SysHealthStatusData.Bad;
        }
        #endregion Web server data

        #region Source List
        private SysHealthDataType GetLanToMasterStatus()
        {
            // The adapter id is read on each call rather than cached, so the current selection is
            // always used.
            return GetAdapterStatus(lanAdapterDataSource.UniqueAdapterId);
        }
        #endregion Source List

        /// <summary>
        /// Registers the front panel health data sources.
        /// </summary>
        public HealthDataSource(NetworkComponentType serverComponentType)
            : base(serverComponentType)
        {
            trace.TraceEvent(TraceEventType.Verbose, "Creating HealthDataSource");

            // Observe changes to adapter information
            var assignerControl = new EventAssignerControl(
                "HealthDataSource.AdaptersConnectionStatusList",
                AssignerRegularity.PerConsole,
                0,
                0);
            assignerControl.DisplayChanged += OnAdaptersConnectionStatusChanged;
            // Binds the event control to the adapters status list function on this console, so
            // later lists reach OnAdaptersConnectionStatusChanged.
            AssignerLib.Assigner.TheAssigner.AssignByName(assignerControl, "AdaptersConnectionStatusList",
                AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            // Register data sources, differs between remote server and master to include lan monitoring
            var networkIndex = NetworkGroupManager.Instance.GetNetworkIndex();
            // Index 1 maps to the Member1 types, 2 to Member2 and 3 to Remote1. Any other index
            // registers neither source, and only the connectivity source below is added.
            switch (networkIndex)
            {
                case 1:
                    RegisterRemoteDataSource(
                        SysHealthInfoType.Member1CpuTemperature,
                        GetCpuTemperature);
                    RegisterRemoteDataSource(
                        SysHealthInfoType.Member1StorageUsage,
                        GetHddAvailableSpaces);
                    break;
                case 2:
                    RegisterRemoteDataSource(
                        SysHealthInfoType.Member2CpuTemperature,
                        GetCpuTemperature);
                    RegisterRemoteDataSource(
                        SysHealthInfoType.Member2StorageUsage,
                        GetHddAvailableSpaces);
                    break;
                case 3: // WAN Network
                    RegisterRemoteDataSource(
                        SysHealthInfoType.Remote1CpuTemperature,
                        GetCpuTemperature);
                    RegisterRemoteDataSource(
                        SysHealthInfoType.Remote1StorageUsage,
                        GetHddAvailableSpaces);

                    break;
                default:
                    trace.TraceEvent(TraceEventType.Warning, $"Not creating Remote data sources for unknown network Index '{networkIndex}'");
                    break;
            }

            // Must exist before GetLanToMasterStatus can run, because that callback reads its
            // UniqueAdapterId.
            lanAdapterDataSource = new NetworkAdapterDataSource(
                "Lan AdapterSelection",
                AssignerRegularity.PerConsole,
                0,
                0,
                AssignerFunctionLocation.Here);
            // Registered for every network index, unlike the CPU and storage sources above.
            RegisterRemoteDataSource(SysHealthInfoType.ConnectivityNic, GetLanToMasterStatus);
        }
    }
}
