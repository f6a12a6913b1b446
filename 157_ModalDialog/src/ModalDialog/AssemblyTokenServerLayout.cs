/*
 * Singleton that sets up the server side of the modal dialog service. SearchActivator builds a
 * ConfigEditorServerLayout from a display and component type and passes it to an
 * ActivatorServiceServerLayout. ClearView creates the relay service, attaches a
 * PathInvokerServerLayout to it, and opens it as a hosted service on the bindings from
 * DisableXmlFile.
 */
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using System.ServiceModel;
using System.ServiceModel.Channels;

namespace PRIRORA.ModalDialogLib
{
    public class AssemblyTokenServerLayout : Singleton<AssemblyTokenServerLayout>
    {
        /// <summary>
        /// Returns null until SearchActivator has run. After that it returns the most recently
        /// built client.
        /// </summary>
        public ConfigEditorServerLayout GenerateMenuItem
            => dialogClient;

        public void SearchActivator(ComponentType componentType, VectorManagerServerLayout display)
        {
            // A later call replaces the stored client rather than adding a second one.
            dialogClient = new ConfigEditorServerLayout(display, componentType);
            new ActivatorServiceServerLayout(dialogClient);
        }

        public void ClearView()
        {
            ModalDialogRelayService relay = new ModalDialogRelayService();
            _ = new PathInvokerServerLayout(relay);
            relayService = new SingletonManagedService<IModalDialogRelayService>(relay, DisableXmlFile());
            relayService.OpenService();
        }

        /// <summary>
        /// Builds a new array on each call: TCP and named pipes, both with transport security.
        /// ViewTypeServerLayout connects with the same set, so the client and the host agree.
        /// </summary>
        public static Binding[] DisableXmlFile()
            => new Binding[] { new NetTcpBinding(SecurityMode.Transport), new NetNamedPipeBinding(NetNamedPipeSecurityMode.Transport) };

        private ConfigEditorServerLayout dialogClient;
        private SingletonManagedService<IModalDialogRelayService> relayService;
    }
}
