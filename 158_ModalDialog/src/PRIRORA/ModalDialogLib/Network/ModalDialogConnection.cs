using System.ServiceModel.Channels;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.UtilsLib;

namespace PRIRORA.ModalDialogLib.Network
{
    /// <summary>
    /// Each overload adds a new manager to the ModalDialog singleton; calling it again adds another
    /// manager rather than replacing the first.
    /// </summary>
    public static class DialogClient
    {
        /// <summary>
        /// Create a client application, with no graphical display handlers
        /// </summary>
        public static void CreateClient(ComponentType appType )
        {
            // A null display array gives a manager with no graphical display handlers.
            Singleton<ModalDialog>.Instance.AddManager(new NetworkModalDialogManager(null, appType));
        }

        /// <summary>
        /// Create a client application, with a graphical display handlers
        /// </summary>
        public static void CreateClient(ComponentType appType, IModalDialogDisplay display )
        {
            Singleton<ModalDialog>.Instance.AddManager(new NetworkModalDialogManager(new IModalDialogDisplay[] { display }, appType));
        }

        /// <summary>
        /// Create a client application, with a set of graphical display handlers
        /// </summary>
        public static void CreateClient(ComponentType appType, IModalDialogDisplay[] displays)
        {
            Singleton<ModalDialog>.Instance.AddManager(new NetworkModalDialogManager(displays, appType));
        }
    }

    public static class DialogService
    {
        private static bool s_inService;

        /// <summary>
        /// Hosts the relay in this process. The diagnostics object keeps a reference to the service
        /// and registers its console command when constructed.
        /// </summary>
        public static void CreateService()
        {
            s_inService = true;
            ModalDialogRelayService service = new ModalDialogRelayService();
            new ModalDialogRelayDiags(service);

            new SplitSingletonManagedService<IModalDialogRelayService>(service, GetServiceBindings(), null).OpenService();
        }

        /// <summary>
        /// returns the bindings for used by the modal dialog relay service
        /// </summary>
        /// <returns></returns>
        public static Binding[] GetServiceBindings()
        {
            // NetworkClient uses this same array, so clients and service always agree on the named
            // pipe and TCP transports.
            return new Binding[] { DefaultBindings.MakeDefaultNetPipeBinding(), DefaultBindings.MakeDefaultTcpBinding() };
        }
    }
}
