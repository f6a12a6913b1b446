using System.Diagnostics;
using System.ServiceModel;
using ProtoBuf.ServiceModel;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.SnmpService
{
    /// <summary>
    /// Singleton class that creates and holds onto the Singleton SingletonManagedService that is running the
    /// SnmpService to allow clients to communicate with it.
    /// </summary>
    public class SnmpServiceManager
    {
        /// <summary>
        /// The single instance of SnmpServiceManager.
        /// </summary>
        private static SnmpServiceManager s_instance;

        /// <summary>
        /// A Singleton ManagedService that is open while this SnmpServiceManager is running.
        /// </summary>
        private SingletonManagedService<ISnmpService> m_snmpManagedService;
        
        /// <summary>
        /// Trace for logging.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("SnmpServiceManager", SourceLevels.Information);

        /// <summary>
        /// Ensure that only one SnmpServiceManager exists.
        /// </summary>
        public SnmpServiceManager()
        {
            PriroraAssert.Assert(s_instance == null, "Only one SnmpServiceManager may be created");

            s_instance = this;
            StartSnmpService();
        }

        /// <summary>
        /// static member function that returns an instance of this instantiated class
        /// </summary>
        public static SnmpServiceManager Instance
        {
            get
            {
                PriroraAssert.Assert(s_instance != null, "Trying to access SnmpServiceManager before it has been created");
                return s_instance;
            }
        }

        #region Private Methods
        /// <summary>
        /// Start the SnmpWcfService and open it.
        /// </summary>
        private void StartSnmpService()
        {
            s_trace.TraceEvent(TraceEventType.Verbose, 0, "Starting Snmp Service");

            m_snmpManagedService = new SingletonManagedService<ISnmpService>(
                new SnmpService(),
                new[] { new NetTcpBinding { Security = { Mode = SecurityMode.None } } });

            Singleton<ProtoBufTypeModelUtils>.Instance.IncludeExtraTypesInModel();

            m_snmpManagedService.AddOptionalEndpointBehaviour(new ProtoEndpointBehavior());

            m_snmpManagedService.OpenService();
        }
        #endregion
    }
}
