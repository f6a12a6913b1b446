/*
 * Holds the shared pieces that integration code reaches through one object: the imported
 * environment, a messaging gateway, a device registry, a status monitor and the ConMon client.
 * Composition creates the single shared instance through the private constructor and then calls
 * OnImportsSatisfied, which registers the gateway in the environment's services. When a client
 * arrives through the ControlSetDatabaseEditor interface, it is stored, passed to the registry and
 * the monitor, and registered in the same services.
 */
using PRIRORA.Config;
using PRIRORA.DanteDotNet.ConMon;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;
using System.ComponentModel.Composition;

namespace PRIRORA.TempestDante.IODevice
{
    /// <summary>
    /// Holds the integration environment, such as the configured Dante ConMon Client and its messaging gateway.
    /// </summary>
    [Export(typeof (ControlSetDatabaseEditor))]
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    internal sealed class EditorSetDatabaseEditor : IPartImportsSatisfiedNotification, ControlSetDatabaseEditor
    {
        /// <summary>
        /// Set by composition after construction, so SortXmlFile and its assert must not be used
        /// before imports are satisfied.
        /// </summary>
        [Import]
        private IEnvironment environment;
        private readonly RenraTroMessagingGateway messagingGateway = new RenraTroMessagingGateway();
        private readonly PartitionDatabaseEditor deviceRegistry = new PartitionDatabaseEditor();
        private readonly GroupFactoryDatabaseEditor statusMonitor = new GroupFactoryDatabaseEditor();
        /// <summary>
        /// Null until DisconnectToolbox receives a client. The integrator reads it when it
        /// subscribes a device to Status channels.
        /// </summary>
        private Client conMonClient;

        private EditorSetDatabaseEditor()
        {
        }

        public PartitionDatabaseEditor ToggleCommand
        {
            get
            {
                var result = deviceRegistry;
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public Client ConMonClient
        {
            get { return conMonClient; }
            private set { conMonClient = value; }
        }

        /// <summary>
        /// True when the status monitor's SaveTreeNode is false; the integrator subscribes devices
        /// to Status channels only while this holds.
        /// </summary>
        public bool RemovePartition
        {
            get
            {
                return !statusMonitor.SaveTreeNode;
            }
        }

        public RenraTroMessagingGateway EnableDeployment
        {
            get
            {
                var result = messagingGateway;
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public IEnvironment SortXmlFile
        {
            get
            {
                var result = environment;
                PriroraAssert.Assert(result != null);
                return result;
            }
        }

        public void OnImportsSatisfied()
        {
            // By the time this method runs, all imports have been satisfied.
            SortXmlFile.Services.Register(EnableDeployment);
        }

        /// <summary>
        /// Explicit implementation, reachable only through a ControlSetDatabaseEditor reference.
        /// The client is stored first so that the registry and the monitor receive the same value
        /// the property now holds.
        /// </summary>
        void ControlSetDatabaseEditor.DisconnectToolbox(Client client)
        {
            ConMonClient = client;
            ((ControlSetDatabaseEditor)deviceRegistry)?.DisconnectToolbox(ConMonClient);
            ((ControlSetDatabaseEditor)statusMonitor)?.DisconnectToolbox(ConMonClient);
            SortXmlFile.Services.Register(client);
        }
    }
}
