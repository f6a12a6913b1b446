using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Severity;
using System;
using System.Diagnostics;
using System.ServiceModel.Discovery;

namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>    
    /// Discovery client manager class with a DiscoveryClient (WCF's DiscoveryClient i.e.  
    /// System.ServiceModel.Discovery.DiscoveryClient) to use network discovery and GetDiscoveryClient 
    /// and KillDiscoveryClient methods inside InformationService class.    
    /// </summary>
    internal class DiscoveryClientManager
    {
        /// <summary>
        /// A single client is shared and created lazily. Every access goes through
        /// m_networkDisoveryClientLock.
        /// </summary>
        private DiscoveryClient m_networkDiscoveryClient;

        //Network discoverly client lock object
        private readonly object m_networkDisoveryClientLock = new object();

        /// <summary>
        /// Trace source for tracing messages from DiscoveryClientManager.
        /// </summary>
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DiscoveryClientManager", SourceLevels.Information);

        /// <summary>    
        /// Gets Discovery client.    
        /// </summary>    
        /// <returns>discoveryclient</returns> 
        public DiscoveryClient GetDiscoveryClient()
        {
            lock (m_networkDisoveryClientLock)
            {
                // The cached client is returned without checking its state. A client that has
                // faulted stays in use until KillDiscoveryClient clears it.
                if (m_networkDiscoveryClient != null)
                {
                    return m_networkDiscoveryClient;
                }

                try
                {
                    // If construction fails, the error is logged and null is returned, so callers
                    // must handle null. The next call tries again.
                    m_networkDiscoveryClient = new DiscoveryClient(new LongTtlWorkaroundUdpDiscoveryEndpoint());

                    s_trace.TraceEvent(TraceEventType.Information, 0, "GetDiscoveryClient: New Discovery Client created.");
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"GetDiscoveryClient: Error creating client {e}");
                    m_networkDiscoveryClient = null;
                }

                return m_networkDiscoveryClient;
            }
        }

        /// <summary>
        /// Kills discovery client.    
        /// </summary>
        public void KillDiscoveryClient()
        {
            lock (m_networkDisoveryClientLock)
            {
                if (m_networkDiscoveryClient == null)
                {
                    return;
                }

                try
                {
                    // Close errors are only logged. The field is still cleared, so the next Get
                    // always builds a new client.
                    m_networkDiscoveryClient.Close();
                }
                catch (Exception e)
                {
                    s_trace.TraceEvent(TraceEventType.Error, 0, $"KillDiscoveryClient: Error closing: {e}");
                }

                m_networkDiscoveryClient = null;
            }
        }
    }
}
