/*
 * Gives the network client services one shared way to reach the network manager. The composition
 * container builds this part through the private constructor, which stores the object in the
 * static Instance. The services then read NetworkManager from it on each call, and that property
 * forwards to NetManager.Instance.
 */
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class ClientServicesBootstrap : ServerBootstrapComponent
    {
        #region Construction
        private ClientServicesBootstrap()
        {
            // Every service reaches the manager through Instance, so this constructor must have
            // run, by composition, before any service request is handled.
            Instance = this;
        }
        #endregion

        #region Properties
        #region Instance
        public static ClientServicesBootstrap Instance
        {
            get
            {
                return instance;
            }
            private set
            {
                instance = value;
            }
        }
        #endregion
        #region NetworkManager
        /// <summary>
        /// Nothing is cached here; each read returns whatever NetManager.Instance holds at that
        /// moment.
        /// </summary>
        public NetManager NetworkManager
        {
            get
            {
                return NetManager.Instance;
            }
        }
        #endregion
        #endregion

        #region Private Members
        private static ClientServicesBootstrap instance;
        #endregion
    }
}
