/*
 * Keeps a lock-guarded set of host IDs whose streaming nodes are inhibited. Public methods add and
 * remove hosts, and code in the same assembly asks whether a host is in the set.
 */
using System.Collections.Generic;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;

namespace PRIRORA.RoutingEngine.Streaming
{
    /// <summary>
    /// With the shared creation policy, the composition container gives every importer the same
    /// instance, so all inhibit and query calls see one set.
    /// </summary>
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public class StreamingNodeRegistrationInhibitor
    {
        [ImportingConstructor]
        public StreamingNodeRegistrationInhibitor()
        {
            inhibitedHosts = new HashSet<HostID>();
        }

        internal bool IsInhibited(HostID hostId)
        {
            lock(syncRoot)
            {
                return inhibitedHosts.Contains(hostId);
            }
        }

        public void InhibitStreamingNode(HostID hostId)
        {
            lock(syncRoot)
            {
                // Adding a host that is already present leaves the set unchanged, so one uninhibit
                // call clears it no matter how many inhibit calls came before.
                inhibitedHosts.Add(hostId);
            }
        }

        public void UninhibitStreamingNode(HostID hostId)
        {
            lock(syncRoot)
            {
                inhibitedHosts.Remove(hostId);
            }
        }

        readonly HashSet<HostID> inhibitedHosts;
        readonly object syncRoot = new object();
    }
}
