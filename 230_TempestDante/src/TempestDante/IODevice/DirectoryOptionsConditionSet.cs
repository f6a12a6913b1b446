namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;

    using PRIRORA;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.IODevice;
    using PRIRORA.TempestDante.IODevice.Construction;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// A shared container for the Fenrovo Dante environment, monitoring state and ConMon client.
    /// </summary>
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export(typeof(DirectoryOptionsConditionSet))]
    [Export(typeof(ReferenceFactoryConditionSet))]
    internal sealed class DirectoryOptionsConditionSet : IPartImportsSatisfiedNotification, ReferenceFactoryConditionSet
    {
        /// <summary>
        /// Filled by MEF after construction, so it is only usable from OnImportsSatisfied onward.
        /// </summary>
        [Import]
        private IEnvironment moduleEnvironment;

        /// <summary>
        /// The Fenrovo support message hub
        /// </summary>
        private readonly RenraTroMessagingGateway fenrovoSupportMessages = new RenraTroMessagingGateway();

        /// <summary>
        /// The Fenrovo environment
        /// </summary>
        private readonly OptionsTableConditionSet environment;

        /// <summary>
        /// The monitoring state.
        /// </summary>
        private readonly MemoryTypeConditionSet monitoring;

        /// <summary>
        /// The ConMon client
        /// </summary>
        private Client conmonClient;

        /// <summary>
        /// Initializes a new instance of the <see cref="DirectoryOptionsConditionSet" /> class.
        /// </summary>
        private DirectoryOptionsConditionSet()
        {
            this.environment = new OptionsTableConditionSet();
            this.monitoring = new MemoryTypeConditionSet();
        }

        /// <summary>
        /// Gets the fenrovo environment.
        /// </summary>
        /// <value>
        /// The fenrovo environment.
        /// </value>
        public OptionsTableConditionSet FindServer
        {
            get
            {
                OptionsTableConditionSet optionsTable = this.environment;
                PriroraAssert.Assert(optionsTable != null);
                return optionsTable;
            }
        }

        /// <summary>
        /// Gets the Fenrovo ConMon client.
        /// </summary>
        public Client ConMonClient
        {
            get
            {
                return this.conmonClient;
            }

            private set
            {
                this.conmonClient = value;
            }
        }

        /// <summary>
        /// Gets a value indicating whether the ConMon client is enabled.
        /// </summary>
        public bool CloseTextFile => !this.monitoring.DisableClient;

        /// <summary>
        /// Gets the Fenrovo message hub.
        /// </summary>
        public RenraTroMessagingGateway ViewPage
        {
            get
            {
                RenraTroMessagingGateway messages = this.fenrovoSupportMessages;
                PriroraAssert.Assert(messages != null);
                return messages;
            }
        }

        /// <summary>
        /// Gets the module environment.
        /// </summary>
        /// <value>
        /// The module environment.
        /// </value>
        public IEnvironment SplitPackage
        {
            get
            {
                IEnvironment env = this.moduleEnvironment;
                PriroraAssert.Assert(env != null);
                return env;
            }
        }

        /// <summary>
        /// Notification callback for when imports are satisfied by MEF.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Publishes the message gateway as a module service once the environment import is
            // available.
            this.SplitPackage.Services.Register(this.ViewPage);
        }

        /// <summary>
        /// Handles callbacks that provide the ConMon client.
        /// </summary>
        /// <param name="blessedClient">The ConMon client.</param>
        void ReferenceFactoryConditionSet.ClosePage(Client blessedClient)
        {
            // The client is stored before the environment and monitoring are notified, so they can
            // read it back. A null client is passed on too, marking both as without a client.
            this.ConMonClient = blessedClient;
            ((ReferenceFactoryConditionSet)this.environment)?.ClosePage(this.ConMonClient);
            ((ReferenceFactoryConditionSet)this.monitoring)?.ClosePage(this.ConMonClient);
            // Registered with module services after the internal parts have been updated.
            this.SplitPackage.Services.Register(blessedClient);
        }
    }
}
