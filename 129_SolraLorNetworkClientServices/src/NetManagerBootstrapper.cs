/*
 * Shared MEF part, exported both as a bootstrap component and as its own type, so both imports
 * receive one instance. It also publishes itself through a static property. NetManager simply
 * forwards to NetManager.Instance.
 */
namespace PRIRORA.SolraLor.NetworkClientServices {

    using PRIRORA.SolraLor;
    using PRIRORA.UtilsLib.Platform.Composition;
    using System.ComponentModel.Composition;

    [Export(typeof(IServerBootstrapComponent))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class NetManagerBootstrapper : ServerBootstrapComponent {
        static NetManagerBootstrapper instance;
        NetManagerBootstrapper() {
            // Instance stays null until MEF constructs this part.
            Instance = this;
        }
        public static NetManagerBootstrapper Instance {
            get {
                return instance;
            }
            private set {
                instance = value;
            }
        }
        public NetManager NetManager {
            get {
                return NetManager.Instance;
            }
        }
    }
}
