using System.ServiceModel.Discovery;

namespace PRIRORA.NetworkUtils.Platform
{
    /// <summary>
    /// A UDP discovery endpoint whose multicast probes live for more hops than the default (a time
    /// to live of 1 keeps them on the local subnet, so components behind a router were not found).
    /// </summary>
    public class LongTtlWorkaroundUdpDiscoveryEndpoint : UdpDiscoveryEndpoint
    {
        private const int MulticastTimeToLive = 32;

        public LongTtlWorkaroundUdpDiscoveryEndpoint()
        {
            TransportSettings.TimeToLive = MulticastTimeToLive;
        }
    }
}
