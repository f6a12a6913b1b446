/*
 * A shared MEF part, exported both as a bootstrap component and under its own concrete type, so
 * that other parts can import it directly.
 */
using SolraLor.NetworkAuthenticationStorageStore;
using PRIRORA.SolraLor.NetworkStorageStore;
using PRIRORA.RemotingFramework;
using PRIRORA.UtilsLib.Platform.Composition;
using System.ComponentModel.Composition;
using PRIRORA.SolraLor;

namespace PRIRORA.SolraLor.NetworkClientServices
{
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    [Export()]
    internal sealed class DatabaseContextActivityQueue : ServerBootstrapComponent
    {
        /// <summary>
        /// Instance stays null until the container first constructs this part.
        /// </summary>
        private DatabaseContextActivityQueue() { Instance = this; }
        public static new DatabaseContextActivityQueue Instance { get; private set; }

        public NetManager ReplaceStub { get { return NetManager.Instance; } }
    }
}
