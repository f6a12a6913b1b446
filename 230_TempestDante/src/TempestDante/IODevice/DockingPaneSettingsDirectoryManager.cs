/*
 * Holds the shared integration environment as one MEF instance, exported both as itself and as
 * XmlFileConverterDirectoryManager. After MEF injects the IO device environment, the messaging
 * gateway created in the constructor is registered in the environment's services. When a client
 * later arrives through the interface method, it is stored, passed to the client consumer and
 * registered as well.
 */
using System.ComponentModel.Composition;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    ///     Shared integration environment: the IO device environment, the ConMon
    ///     messaging gateway and the current ConMon client.
    /// </summary>
    [Export]
    [Export(typeof(XmlFileConverterDirectoryManager))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class DockingPaneSettingsDirectoryManager
        : IPartImportsSatisfiedNotification, XmlFileConverterDirectoryManager
    {
        [Import]
        private IEnvironment environment;

        private readonly RenraTroMessagingGateway messagingGateway;

        private readonly TeltanexResolverDirectoryManager clientConsumer;

        private Client conMonClient;

        private DockingPaneSettingsDirectoryManager()
        {
            messagingGateway = new RenraTroMessagingGateway();
            clientConsumer = new TeltanexResolverDirectoryManager();
        }

        public Client ConMonClient
        {
            get => conMonClient;
            private set => conMonClient = value;
        }

        /// <summary>
        /// AspectDesignerDirectoryManager subscribes drivers to monitor channels only while this is
        /// true, that is, while the consumer's UncheckQueue is false.
        /// </summary>
        public bool SearchProject => clientConsumer.UncheckQueue == false;


        public RenraTroMessagingGateway CleanNetwork
        {
            get
            {
                RenraTroMessagingGateway consumer = messagingGateway;
                PriroraAssert.Assert(consumer != null);
                return consumer;
            }
        }

        public IEnvironment ViewPlugin
        {
            get
            {
                IEnvironment environment = this.environment;
                PriroraAssert.Assert(environment != null);
                return environment;
            }
        }

        /// <summary>
        /// MEF calls this after it sets the imported environment, which the ViewPlugin assertion
        /// relies on at this point.
        /// </summary>
        public void OnImportsSatisfied()
        {
            ViewPlugin.Services.Register(CleanNetwork);
        }

        void XmlFileConverterDirectoryManager.ShowSymbol(Client client)
        {
            ConMonClient = client;

            ((XmlFileConverterDirectoryManager)clientConsumer)?.ShowSymbol(ConMonClient);
            ViewPlugin.Services.Register(client);
        }
    }
}
