using PRIRORA.NetworkUtils.Platform;

namespace PRIRORA.SnmpService
{
    /// <summary>
    /// Implements callback functionality defined in ISnmpServiceCallback
    /// This is used by the NetworkConnectedClientManager and the SnmpClientManager in SnmpServiceManager.
    /// It allows the SnmpService to contact the SnmpClientManager at the other end of the WCF Duplex Service when
    /// necessary.
    /// </summary>
    public class SnmpClientCallbackHandler : KeepAliveService, ISnmpServiceCallback
    {
        /// <summary>
        /// Increment this when the functionality implemented by this file changes.
        /// </summary>
        private const int generatorInitialized = 1;

        /// <summary>
        ///     Default constructor.
        /// </summary>
        public SnmpClientCallbackHandler()
        {
        }

        #region Implementation of ISnmpServiceCallback

        /// <summary>
        /// Obtain the version number of this file.
        /// </summary>
        /// <returns></returns>
        public int SnmpCallbackVersion()
        {
            return generatorInitialized;
        }
        #endregion
    }
}
