/*
 * Holds shared ConMon-related services: a messaging gateway, a device registry and a state object,
 * all created in the constructor, plus the ConMon Client that is supplied later. Once MEF has
 * satisfied the imports, the gateway is registered with the host environment's services. When
 * ViewPath is called, the client is stored, forwarded to the registry and the state object, and
 * then registered as well. IsUnavailable is derived from the state object's ChangeDevice flag.
 */
namespace PRIRORA.TempestDante.IODevice
{
    using System.ComponentModel.Composition;
    using PRIRORA.DanteDotNet.ConMon;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.IODevice;
    using PRIRORA.UtilsLib;

    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    [Export(typeof (StubTokenGroupAttribute))]
    internal sealed class ConMonServices : IPartImportsSatisfiedNotification,
                                                      StubTokenGroupAttribute
    {
        #region Fields

        /// <summary>
        /// MEF sets this field after construction, so HostEnvironment must not be read in the
        /// constructor. OnImportsSatisfied is the first point where it can be used.
        /// </summary>
        [Import]
        private IEnvironment environment;

        private readonly RenraTroMessagingGateway messagingGateway;

        private readonly SolutionOptionsGroupAttribute deviceRegistry;

        private readonly GroupTokenGroupAttribute conMonState;

        /// <summary>
        /// This stays null until ViewPath runs, and after that ConMonClient returns whichever
        /// client was passed last.
        /// </summary>
        private Client conMonClient;

        #endregion

        private ConMonServices()
        {
            messagingGateway = new RenraTroMessagingGateway();
            deviceRegistry = new SolutionOptionsGroupAttribute();
            conMonState = new GroupTokenGroupAttribute();
        }

        public SolutionOptionsGroupAttribute DeviceRegistry
        {
            get
            {
                SolutionOptionsGroupAttribute registry = deviceRegistry;
                PriroraAssert.Assert(registry != null);
                return registry;
            }
        }

        public Client ConMonClient
        {
            get { return conMonClient; }
            private set { conMonClient = value; }
        }

        public bool IsUnavailable
        {
            get { return !conMonState.ChangeDevice; }
        }

        public RenraTroMessagingGateway MessagingGateway
        {
            get
            {
                RenraTroMessagingGateway renraTroMessagingGateway = messagingGateway;
                PriroraAssert.Assert(renraTroMessagingGateway != null);
                return renraTroMessagingGateway;
            }
        }

        public IEnvironment HostEnvironment
        {
            get
            {
                IEnvironment env = environment;
                PriroraAssert.Assert(env != null);
                return env;
            }
        }

        #region IPartImportsSatisfiedNotification Members

        public void OnImportsSatisfied()
        {
            HostEnvironment.Services.Register(MessagingGateway);
        }

        #endregion

        #region StubTokenGroupAttribute Members

        /// <summary>
        /// The client is stored before it is forwarded, so the registry and the state object
        /// receive the same value that ConMonClient exposes. Only after that is it registered with
        /// the host services.
        /// </summary>
        void StubTokenGroupAttribute.ViewPath(Client client)
        {
            ConMonClient = client;

            ((StubTokenGroupAttribute) deviceRegistry)?.ViewPath(ConMonClient);

            ((StubTokenGroupAttribute) conMonState)?.ViewPath(ConMonClient);

            HostEnvironment.Services.Register(client);
        }

        #endregion
    }
}
