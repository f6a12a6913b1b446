/*
 * Searches over UDP discovery for endpoints that implement TContract. ReplaceDeployment starts one
 * asynchronous five-second find at a time and passes a new list as user state, which the base
 * class's handlers fill and then report.
 */
using System;
using System.Collections.Generic;
using System.ServiceModel.Discovery;

namespace PRIRORA.ConnectivityDiscoveryLib
{
    public class ServiceDiscovery<TContract> : ServiceDiscoveryBase
    {
        private const int FindDurationSeconds = 5;
        private readonly DiscoveryClient discoveryClient = new DiscoveryClient(new UdpDiscoveryEndpoint());

        public ServiceDiscovery()
        {
            discoveryClient.FindCompleted += OnFindCompleted;
            discoveryClient.FindProgressChanged += OnFindProgressChanged;
        } 
        
        public sealed override void ReplaceDeployment()
        {
            // Checking and setting the flag under one lock means overlapping calls return at once
            // until the running find completes.
            lock (this)
            {
                if (findInProgress)
                {
                    return;
                }
                
                findInProgress = true;
            }

            FindCriteria criteria = new FindCriteria(typeof(TContract))
            {
                Duration = TimeSpan.FromSeconds(FindDurationSeconds),
            };

            lock (SyncRoot)
            {
                try
                {
                    discoveryClient.FindAsync(criteria, new List<EndpointDiscoveryMetadata>());
                }
                catch
                {
                    // Clearing the flag on failure lets the next pass retry, and the rethrown
                    // exception still reaches ThreadMain's log.
                    lock (this)
                    {
                        findInProgress = false;
                    }
                    throw;
                }
            }
        }
    }
}
