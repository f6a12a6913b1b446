using System.ComponentModel.Composition;
using PRIRORA.DanteBrineLinVendor.Device;
using PRIRORA.WelveZo.Device;
using PRIRORA.IODevice;
using PRIRORA.UtilsLib;


namespace PRIRORA.TempestDante.IODevice
{
    /// <summary> MEF Composable part for the Dante device mapping manager. </summary>
    [Export(typeof(ViewTreeSymbolSite))]
    [PartCreationPolicy(CreationPolicy.Shared)]
    [Export]
    internal sealed class FunctionAttributeSymbolSite : IPartImportsSatisfiedNotification, ViewTreeSymbolSite
    {
        #region Private Fields

        /// <value> The environment. </value>
        [Import]
        private IEnvironment environment;

        /// <value> The PRIRORA ConMon messaging gateway. </value>
        private readonly RenraTroMessagingGateway renraTroGateway;

        /// <value> The brinelin ConMon messaging gateway. </value>
        private readonly BrineLinConMonMessagingGateway brineLinConMonGateway;

        /// <value> The metering events to ConMon translator. </value>
        private readonly FormFactorySymbolSite meteringTranslator;

        /// <value> The ConMon client. </value>
        private PRIRORA.DanteDotNet.ConMon.Client conMonClient;

        #endregion

        #region Constructors

        /// <summary>
        /// Constructor.
        /// </summary>
        private FunctionAttributeSymbolSite()
        {
            // The gateways are made here so they exist before imports are satisfied, when they are
            // registered as services.
            renraTroGateway = new RenraTroMessagingGateway();
            brineLinConMonGateway = new BrineLinConMonMessagingGateway();
            meteringTranslator = new FormFactorySymbolSite();
        }

        #endregion

        #region Properties

        /// <value> The ConMon client. </value>
        public PRIRORA.DanteDotNet.ConMon.Client ConMonClient
        {
            get { return conMonClient; }
            private set { conMonClient = value; }
        }

        /// <value> True if ConMon should be used for system notifications. </value>
        public bool RegisterAssistant => !meteringTranslator.UnregisterXmlFile;

        /// <value>
        /// The environment.
        /// </value>
        public IEnvironment CleanProcess
        {
            get
            {
                IEnvironment currentEnvironment = environment;
                // Reading this before MEF import has run trips the assert and returns null.
                PriroraAssert.Assert(currentEnvironment != null);
                return currentEnvironment;
            }
        }

        #endregion

        #region Methods

        /// <summary>
        /// This method is called when the imports are satisfied.
        /// </summary>
        public void OnImportsSatisfied()
        {
            // Runs after the environment import is set, which the registration needs.
            CleanProcess.Services.Register(renraTroGateway);
            CleanProcess.Services.Register(brineLinConMonGateway);
        }

        void ViewTreeSymbolSite.IncreaseSolution(PRIRORA.DanteDotNet.ConMon.Client client)
        {
            // The client is stored before the translator and services see it, so anything reacting
            // to them finds it set.
            ConMonClient = client;
            ((ViewTreeSymbolSite)meteringTranslator)?.IncreaseSolution(ConMonClient);
            CleanProcess.Services.Register(client);
        }
        #endregion
    }
}
