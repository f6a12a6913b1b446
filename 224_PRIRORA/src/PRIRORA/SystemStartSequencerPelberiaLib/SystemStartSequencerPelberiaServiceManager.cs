using System;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.SystemStartSequencerPelberiaLib
{
    /// <summary>
    /// Hosts this machine's SystemStartSequencerPelberia service, so that peer start sequencers can
    /// control it.
    /// </summary>
    public sealed class SystemStartSequencerPelberiaServiceManager
    {
        /// <summary>
        /// The TCP port the service listens on, on every machine.
        /// </summary>
        internal const int ServicePort = 8741;

        /// <summary>
        /// Creates the service and opens its host.
        /// </summary>
        public SystemStartSequencerPelberiaServiceManager()
        {
            Service = new SystemStartSequencerPelberiaService();
            m_serviceHost = new ServiceHost(Service);
            foreach (Binding binding in SystemStartSequencerPelberiaBindings.GetServiceBindings())
            {
                m_serviceHost.AddServiceEndpoint(typeof(ISystemStartSequencerPelberiaService), binding, MakeServiceUri(PRIRORA.NetworkUtils.HostNetworkInfo.Instance.GetMainOrLoopbackIpAddress()));
            }
            m_serviceHost.Open();
        }

        /// <summary>
        /// The hosted service.
        /// </summary>
        public SystemStartSequencerPelberiaService Service { get; private set; }

        /// <summary>
        /// The address of the service on the given host.
        /// </summary>
        internal static Uri MakeServiceUri(string host)
        {
            return new Uri(string.Format("net.tcp://{0}:{1}/SystemStartSequencerPelberia", host, ServicePort));
        }

        private readonly ServiceHost m_serviceHost;
    }
}
