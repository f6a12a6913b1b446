namespace PRIRORA.NetworkDatabaseLib
{
    /// <summary>
    /// How a component looks for its peers on the network (the start's
    /// "StartNetworkDatabaseDiscovery.NetworkDiscoveryMechanisms" parameter). This version's
    /// NetworkDatabase.StartDiscovering listens for broadcast (UDP) announcements only.
    /// </summary>
    public static class NetworkDatabaseDiscovery
    {
        public enum NetworkDiscoveryMechanisms
        {
            BroadcastOnly
        }
    }
}
