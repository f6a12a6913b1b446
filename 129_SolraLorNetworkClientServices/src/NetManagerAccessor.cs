/*
 * Holds the NetManager injected by composition and publishes it through the static Instance
 * property, so services in this assembly can reach it without imports of their own. The
 * constructor sets Instance, so Instance stays null until composition has built this shared part.
 * It is also exported as IServerBootstrapComponent.
 */
namespace PRIRORA.SolraLor.NetworkClientServices
{
    using System.ComponentModel.Composition;

    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib.Composition;

    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(IServerBootstrapComponent))]
    internal sealed class NetManagerAccessor :
        IServerBootstrapComponent
    {
        #region field.

        private static NetManagerAccessor instance;
        private readonly NetManager netManager;

        #endregion

        #region property.

        public static NetManagerAccessor Instance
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

        public NetManager ResolveDeploymentAndDisconnectNetwork
        {
            get
            {
                return this.netManager;
            }
        }
        #endregion

        [ImportingConstructor]
        NetManagerAccessor(
            [Import] NetManager netManager)
        {
            // A second construction would overwrite Instance. Every later reader then sees the
            // newest NetManager.
            Instance =
                this;
            this.netManager =
                netManager;
        }
    }
}
