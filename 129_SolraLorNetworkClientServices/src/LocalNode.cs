/*
 * Holds the NetManager that composition supplies and exposes it through the static Instance, which
 * the remoting services read on every call. Composition creates it as a single shared part, and
 * the constructor stores itself as Instance.
 */
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib.Composition;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    /// <summary>
    ///     Provides a local singleton.
    /// </summary>
    [Export(typeof(IServerBootstrapComponent))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class LocalNode : IServerBootstrapComponent
    {
        #region Fields and Construction

        private readonly NetManager _networkManager;
        private static LocalNode _node;

        [ImportingConstructor]
        private LocalNode([Import]NetManager networkManager)
        {
            // Instance stays null until this constructor runs, so code that reads
            // LocalNode.Instance depends on composition having built this part first.
            Instance = this;
            _networkManager = networkManager;
        }

        #endregion

        #region Properties

        /// <summary>
        /// Gets the node.
        /// </summary>
        /// <value>The node.</value>
        public static LocalNode Instance
        {
            get { return _node; }
            private set { _node = value; }
        }

        /// <summary>
        /// Gets the network manager.
        /// </summary>
        public NetManager NetManager
        {
            get { return _networkManager; }
        }

        #endregion
    } // class
}
