/*
 * Holds the server's main components as one shared singleton and wires them together in two
 * stages. Increase builds the server-side parts. SearchActivator then builds the client component
 * and the callback handler from a DatabaseProviderServerLayout, passing in the Server that
 * Increase created. AllocateTextFile and ChangeDomain forward work to the initializer and callback
 * handler, and they do nothing until SearchActivator has run. A nested assigner control forwards
 * received version reports to whatever delegate is attached to it.
 */
using PRIRORA.UtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen;
using PRIRORA.NetworkConnectionManagerLib;
using PRIRORA.NetworkConnectedClientManagerLib;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace Project
{
    /// <summary>
    /// Holds the server's singleton components.
    /// </summary>
    public class StubProviderServerLayout : Singleton<StubProviderServerLayout>
    {
        #region Public members

        public const string previousIdAndsyncObjectCache = "Project Server Status";
        public const string versionPositionAndsyncObjectCache = "Project Server Current Path";
        public const string handlerEnabledAndsyncObjectCache = "Project Navigator";

        #region Singleton items (ServerComponent, ClientComponent, and AssignerSequence instance)

        /// <summary>
        /// Set only by SearchActivator. While it is null, AllocateTextFile does nothing.
        /// </summary>
        private DatabaseProviderServerLayout clientInitializer;

        /// <summary>
        /// Wrapped server component.
        /// </summary>
        public NodeSettingsServerLayout Server { get; private set; }

        /// <summary>
        /// Wrapped client component.
        /// </summary>
        public MenuScopeServerLayout Client { get; private set; }

        /// <summary>
        /// Wrapped program slot assignment instance
        /// </summary>
        public TemplateTableServerLayout CallbackHandler { get; private set; }

        /// <summary>
        /// Built from Server in Increase, so it is null until then.
        /// </summary>
        public ViewAttributeServerLayout ServerSlotAssignments { get; private set; }

        public BookmarkEventArgsServerLayout GcModeControl { get; private set; }

        #endregion

        public string SoftwareVersion { get; set; }

        #endregion

        #region Public functions

        /// <summary>
        /// GcModeControl is the only component built at construction. Everything else waits for
        /// Increase and SearchActivator.
        /// </summary>
        public StubProviderServerLayout()
        {
            GcModeControl = new BookmarkEventArgsServerLayout();
        }

        /// <summary>
        /// Must run before BatchBuildToolbox and SearchActivator, because both of them use the
        /// Server created here.
        /// </summary>
        public void Increase()
        {
            RegisterSolution();

            // instantiate modules
            Server = new NodeSettingsServerLayout();
            // These three modules are constructed and no reference to them is kept in this class.
            new PaneStackServerLayout();
            new AddinManagerServerLayout(); 
            new DriveDesignerServerLayout();

            // Depends on Server, so it has to come after the assignment above.
            ServerSlotAssignments = new ViewAttributeServerLayout(Server);

            // Runs last, after every module above exists.
            Server.State.CopyEmulator();    // set-up server record
        }

        public void RegisterSolution()
        {
            Utils.PathDictionaryServerLayout.SearchToolbar(Utils.PathDictionaryServerLayout.DetachWindow, null, null, null);
        }

        #endregion


        #region Core Singleton Objects

        /// <summary>
        /// Server is null until Increase has run, so calling this earlier throws a
        /// NullReferenceException.
        /// </summary>
        public void BatchBuildToolbox()
        {
            Server.SortReference();
        }

        /// <summary>
        /// Create a new client component.
        /// </summary>
        public void SearchActivator(DatabaseProviderServerLayout classToInit)
        {
            // The network group and index come from NetworkGroupManager at the moment of the call
            // and are passed to the new client component.
            string netGrp = NetworkGroupManager.Instance.GetNetworkGroup();
            uint netIndex = (uint)NetworkGroupManager.Instance.GetNetworkIndex();

            Client = new MenuScopeServerLayout(classToInit.ClientComponentType, netGrp, netIndex);
            // Stored before EditDrive so that the later calls use the same initializer object.
            clientInitializer = classToInit;
            Client.EditDrive(clientInitializer.LoadPage);
            // The handler is built from both the Server made in Increase and the Client just made.
            // If Increase has not run, Server is passed as null.
            CallbackHandler = classToInit.SearchPartition(Server, Client);
        }

        /// <summary>
        /// Do client-specific threads
        /// </summary>
        public void AllocateTextFile()
        {
            // Before SearchActivator this is a no-op instead of an error.
            if (clientInitializer != null)
                clientInitializer.DeployIcon(Client);
        }

        internal void AllocateDatabase(string softwareVersion)
        {
            SoftwareVersion = softwareVersion;
        }

        #endregion

        #region Client connection functions

        /// <summary>
        /// Passes client connection changes on to the callback handler.
        /// </summary>
        /// <param name="sender">Sender</param>
        /// <param name="connChange">Client connection change</param>
        public void ChangeDomain(object sender, ServerConnectionChangeEventArgs connChange)
        {
            // Call specific define method if exists
            if (CallbackHandler != null)
            {
                // SomeClients and AllClients both lead to UncheckMethod, and NoClients leads to
                // QuoteReference. Any other command is ignored, and so is every change before
                // SearchActivator has set the handler.
                if (connChange.Command == ServerConnectivityCommand.SomeClients ||
                    connChange.Command == ServerConnectivityCommand.AllClients)
                    CallbackHandler.UncheckMethod();

                if (connChange.Command == ServerConnectivityCommand.NoClients)
                    CallbackHandler.QuoteReference();
            }
        }
        #endregion

        /// <summary>
        /// Passes received version reports on to a registered handler.
        /// </summary>
        internal class ServerListServerLayout : AssignerControl
        {
            public delegate void AddinLayoutServerLayout(string versionReport);
            /// <summary>
            /// Public delegate field. Display calls it with the version string, and when it is null
            /// reports are dropped.
            /// </summary>
            public AddinLayoutServerLayout activeFont;

            public ServerListServerLayout() 
                : base("VersionReportingControl", AssignerRegularity.Server, 0, 0)
            {
            }

            #region ClientAssigner override

            public override void Display(ValueEventArgs valEvArg)
            {
                if (valEvArg is VersionListValueEventArgs)
                {
                    // The delegate is copied to a local first, so another thread clearing the
                    // field between the null check and the call cannot cause a
                    // NullReferenceException.
                    AddinLayoutServerLayout handler = activeFont;
                    VersionListValueEventArgs filenameEvArt = valEvArg as VersionListValueEventArgs;
                    if (handler != null)
                    {
                        // Only VersionListValueEventArgs values reach this point; other value
                        // types are ignored.
                        handler(filenameEvArt.GetVersionsString());
                    }
                }
            }
            #endregion

            /// <summary>
            /// Prepare is deliberately empty.
            /// </summary>
            public override void Prepare(PrepareEventArgs nullEvArg)
            {
            }
        }
    }
}
