/*
 * Client side of the modal dialog relay. The constructor creates a duplex managed client for
 * IModalDialogRelayService with the given callback and component type, using the same bindings the
 * server hosts on, and starts connecting at once.
 */
using PRIRORA.ModalDialogLib;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;

namespace PRIRORA.ModalDialogLib
{
    public class ViewTypeServerLayout
    {
        public ViewTypeServerLayout(IModalDialogServiceCallback callback, NetworkComponentType componentType)
        {
            ManagedClient = new ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback>(
                callback, componentType, typeof(IModalDialogRelayService).ToString(), true,
                AssemblyTokenServerLayout.DisableXmlFile());
            ManagedClient.StartConnecting();
        }

        public ConnectedDuplexManagedClient<IModalDialogRelayService, IModalDialogServiceCallback> ManagedClient
        {
            get => managedClient;
            private set => managedClient = value;
        }

        private ConnectedDuplexManagedClient<IModalDialogRelayService,
            IModalDialogServiceCallback> managedClient;
    }
}
