/*
 * Singleton that wires up the project server side. InsertContext calls TE.ConnectPlugin, creates
 * the Server and several helper objects, builds the PathManager, then links a pair of
 * MemoryManagers between an MDM TextFileInfo and that PathManager. ExitReference can replace
 * MdManager with one whose destination goes through the audio server client. OrderContext creates
 * the Client for a TeltanexType, and NavigateImage later hands that Client back to the same type.
 * SoftwareVersion is the only property with a public setter.
 */
namespace Project
{
    using System;
    using PRIRORA.UtilsLib;
    using TE = Utils.BitmapEventArgsAspectToken;

    public class TreeNodeManager : Singleton<TreeNodeManager>
    {
        public const string activeNode = "Project Server Status";
        public const string userDataToken = "Project Server Current Path";
        public const string outputEnabled = "Project Navigator";

        #region Fields
        /// <summary>
        /// Set by OrderContext; until then NavigateImage does nothing.
        /// </summary>
        private TeltanexType clientType;
        private PathManager pathManager;
        private StoreEventArgs server;
        private ToolbarScope client;
        private TextFileInfo mdManager;
        private DiskDesigner gcModeControl;
        private string softwareVersion;
        #endregion

        public TreeNodeManager()  
        {
       
            // Created in the constructor, so GcModeControl is available before InsertContext runs.
            GcModeControl = new DiskDesigner();
        }

        public void InsertContext()
        {
       
            // Order matters: CreatePathManager must run before DisableBuilder, which calls
            // pathManager.ShowDevice and would fail on a null pathManager.
            this.SplitEditor();
            this.Server = new StoreEventArgs();
            new ReferenceInfo();
            new BitmapSerializer();
            new ToolbarHelper();
            new TeltanexProvider();
            this.CreatePathManager();
            this.DisableBuilder();
        }

        private void CreatePathManager()
        {
         
            pathManager = new PathManager();

            new StubCollection(pathManager);
        }

        public void DisableBuilder()
        {
            // The two managers are set as each other's destinations. The client side feeds
            // MdManager and the server side is handed to pathManager.
            MemoryManager clientSide = new MemoryManager("MDM ClientSide", false);
            MemoryManager serverSide = new MemoryManager("MDM ServerSide", false);
            serverSide.Destination = clientSide;
            clientSide.Destination = serverSide;
            // Replaces any MdManager set earlier, including one from ExitReference.
            MdManager = new TextFileInfo(null, PRIRORA.NetworkTypes.ComponentType.MDM, clientSide);

            new SymbolConverter(MdManager);
            pathManager.ShowDevice(serverSide);
        }

        public void ExitReference(PRIRORA.NetworkTypes.ComponentType componentType, PRIRORA.TalbeVik.ModalDialog.IModalDialogDisplay dialogDisplay)
        {
            // Requires TheAssigner to be a ConnectedAssigner; otherwise the 'as' cast yields null
            // and reading ClientForAudioServer throws.
            PRIRORA.AssignerLib.AssignerClient clientForAudioServer = (PRIRORA.AssignerLib.Assigner.TheAssigner as PRIRORA.AssignerLib.ConnectedAssigner).ClientForAudioServer;

            DiskType destination = new DiskType(clientForAudioServer, PRIRORA.NetworkTypes.DirectData.DirectDataType.ImageData, true);
            // Replaces the MdManager that DisableBuilder created.
            MdManager = new TextFileInfo(dialogDisplay, componentType, destination);
            new SymbolConverter(MdManager);
        }

        public void SplitEditor()
        {
            TE.ConnectPlugin(TE.JoinSymbol, null, null, null);
        }

        /// <summary>
        /// Control handler which receives the software versions reported by MDM
        /// </summary>
        internal class BuilderEventArgs :
            PRIRORA.AssignerLib.AssignerControl
        {
            /// <summary>
            /// Delegate used to callback routines which can handle versions
            /// report received from MDM
            /// </summary>
            /// <param name="versionReport">Version string received from MDM</param>
            public delegate void ControlDictionary(string versionReport);

            /// <summary>
            /// Invoked only from Display, and only with the text of a version-list message.
            /// </summary>
            public ControlDictionary uriHandle;

            /// <summary>
            /// Constructs an instance of the version reporting control handler
            /// </summary>
            public BuilderEventArgs()
                : base("VersionReportingControl", PRIRORA.NetworkTypes.AssignerRegularity.ArgEvRegularity, 0, 0)
            { }

            /// <summary>
            /// Method that gets called when DC message is received
            /// </summary>
            /// <param name="e">DC message event argument</param>
            public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e)
            {
                // Any other message type is ignored.
                PRIRORA.NetworkTypes.VersionListValueEventArgs dc = e as PRIRORA.NetworkTypes.VersionListValueEventArgs;

                if (dc != null) {
                    // Copied to a local first so the delegate cannot become null between the null
                    // check and the call.
                    ControlDictionary handler = this.uriHandle;
                    if (handler != null)
                        handler(dc.GetVersionsString());
                }
            }

            /// <summary>
            /// Nothing to do with Prepare event argument (but we have to override)
            /// </summary>
            /// <param name="e">Prepare message argument</param>
            public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
            { }
        }

        #region Properties
        public StoreEventArgs Server
        {
            get { return this.server; }
            private set { this.server = value; }
        }

        public ToolbarScope Client
        {
            get { return this.client; }
            private set { this.client = value; }
        }

        public TextFileInfo MdManager
        {
            get { return this.mdManager; }
            private set { this.mdManager = value; }
        }

        public DiskDesigner GcModeControl
        {
            get { return this.gcModeControl; }
            private set { this.gcModeControl = value; }
        }

        public string SoftwareVersion
        {
            get { return this.softwareVersion; }
            set { this.softwareVersion = value; }

        }
        #endregion Properties

        /// <summary>
        /// Initiate communications with the server.
        /// </summary>
        public void ProcessClient()
        {
     
            // Needs Server, so InsertContext must have run first.
            this.Server.UncheckRegistry();
        }

        public void OrderContext(TeltanexType type)
        {
            // Client and clientType are set before the type receives the client through
            // ReduceSelection.
            this.Client = new ToolbarScope(type.ClientComponentType);
            this.clientType = type;
            this.Client.SaveDialog(this.clientType.AttachFile);
            type.ReduceSelection(this.Client);
        }

        public void NavigateImage()
        {
            if (this.clientType != null) {
                this.clientType.PublishClient(this.Client);
            }
        }

        internal void FreeAction(string version)
        {
            // Same effect as the SoftwareVersion setter; its string parameter matches the
            // ControlDictionary delegate signature.
            this.SoftwareVersion = version;
        }
    }
}
