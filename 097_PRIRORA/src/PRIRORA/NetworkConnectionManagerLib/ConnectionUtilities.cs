using PRIRORA.NetworkDatabaseLib;

namespace PRIRORA.NetworkConnectionManagerLib
{
    /// <summary>
    /// The component types this program connects to, chosen by the product family it is built for.
    /// </summary>
    public static class ConnectionUtilities
    {
        /// <summary>
        /// The audio server of this product family; Unknown when the build names no family.
        /// </summary>
        public static NetworkComponentType MyAudioServerType()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return NetworkComponentType.BroadcastAudioServer;
            }

            return Options.Options.IsLiveFamily ? NetworkComponentType.LiveAudioServer : NetworkComponentType.Unknown;
        }

        /// <summary>
        /// The meter data manager of this product family; Unknown when the build names no family.
        /// </summary>
        public static NetworkComponentType MyMeterDataManagerType()
        {
            if (Options.Options.IsBroadcastFamily)
            {
                return NetworkComponentType.BroacastMeterDataManager;
            }

            return Options.Options.IsLiveFamily ? NetworkComponentType.LiveMeterDataManager : NetworkComponentType.Unknown;
        }
    }
}
