/*
 * Holds shared application objects behind a singleton and builds them in a fixed order.
 * DeleteOutline creates Server and runs several constructors whose results are not kept. It then
 * builds commandCollection and calls PublishSolution, which links two command lists to each other
 * and hands one to a new MdManager and the other to commandCollection. HideEmulator is a second
 * way to build MdManager, this time over the connected assigner's audio server client.
 * UpdateDockingPane stores an invoker and a Client that DisablePackage uses later, and the nested
 * ReferenceContext passes version strings to any attached handler.
 */
using System.IO;
using PRIRORA.UtilsLib;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.DirectData;
using PRIRORA.Severity;
using PRIRORA.TalbeVik.ModalDialog;

namespace Project
{
	/// <summary>
	/// A grand central for much of the OBVIOUS application state.
	/// </summary>
    public class ClientResolver : PRIRORA.UtilsLib.Singleton<ClientResolver>
	{

		
        public const string rootColor = "Project Server Status";
		public const string userDataList = "Project Server Current Path";
		public const string dataPosition = "Project Navigator";
		//--- From BrowserApp ---
		private StubInvoker stubInvoker;


		private CommandCollection commandCollection;


        private BitmapSet server;

        private WindowScope client;

        private EmulatorStack mdManager;
        private LineStream gcModeControl;
		private string softwareVersion;
        /// <summary>
        /// GcModeControl is the only object made here; Server, MdManager and Client stay null until
        /// DeleteOutline, PublishSolution, HideEmulator or UpdateDockingPane set them.
        /// </summary>
        public ClientResolver()
		{
			
			GcModeControl = new LineStream();
		}
        public void DeleteOutline()
        {
            SplitPlugin();
            Server = new BitmapSet();
            // These objects are created and dropped at once, so only the work their constructors
            // do remains. The sequence order matters because PublishSolution below reads
            // commandCollection, which CreateCommandCollection must have set first.
            new Condition();
            new TemplateScope();
            new ClientDesigner();
            new AssemblyAttribute();
            CreateCommandCollection();
            PublishSolution();
        }



        private void CreateCommandCollection()
        {
            commandCollection = new CommandCollection();
            new ServerTree(commandCollection);
        }
        /// <summary>
        /// Can be called on its own only after CreateCommandCollection has run, since it calls
        /// CloseConfig on commandCollection; each call replaces MdManager.
        /// </summary>
        public void PublishSolution()
        {
            var clientSide = new CommandList("MDM ClientSide", false);
            var serverSide = new CommandList("MDM ServerSide", false);

            // Each list names the other as its destination, so the pair links the MdManager client
            // side with the command collection server side in both directions.
            serverSide.Destination = clientSide;
            clientSide.Destination = serverSide;

               MdManager = new EmulatorStack(null, ComponentType.CacheMgrClient, clientSide);
            new BuilderTable(MdManager);
            commandCollection.CloseConfig(serverSide);
        }
        /// <summary>
        /// Replaces MdManager with one built over the audio server client of the current assigner,
        /// instead of the local list pair from PublishSolution.
        /// </summary>
        public void HideEmulator(ComponentType componentType, IModalDialogDisplay modalDialogDisplay)
        {
            var connectedAssigner = Assigner.TheAssigner as ConnectedAssigner;
            var audioServerClient = connectedAssigner.ClientForAudioServer;
            var templateCollection = new TemplateCollection(audioServerClient, DirectDataType.DataServerClient, true);
            MdManager = new EmulatorStack(modalDialogDisplay, componentType, templateCollection);
            new BuilderTable(MdManager);
        }
        public void SplitPlugin()
		{
			BookmarkTreePaneSite.DeployDisk(BookmarkTreePaneSite.BatchBuildRegistry, null, null, null);
		}

		public BitmapSet Server
		{
			get
			{

				return server;
			}
            private set
			{
				server = value;
			}
		}
		public WindowScope Client
		{
			get
			{

				return client;
			}
            private set
			{
				client = value;
			}
		}
		public EmulatorStack MdManager
		{
			get
			{

				return mdManager;
			}
            private set
			{
				mdManager = value;
			}
		}
        public LineStream GcModeControl
		{
			get
			{

				return gcModeControl;
			}
            private set
			{
				gcModeControl = value;
			}
		}
		public string SoftwareVersion
		{
			get
			{

				return softwareVersion;
			}
			set
			{
				softwareVersion = value;
			}
		}

		/// <summary>
		/// Uses Server, so DeleteOutline must have run first.
		/// </summary>
		public void EditWindow()
		{
			Server.AttachContext();
		}
		
		/// <summary>
		/// Client is replaced before the invoker is stored and handed to it, so the rebuild
		/// callback and DetachMenu both see the new scope.
		/// </summary>
		public void UpdateDockingPane(StubInvoker invoker)
		{
			Client = new WindowScope(invoker.ClientComponentType);
			stubInvoker = invoker;
			Client.OrderTreeNode(stubInvoker.RebuildNode);
			invoker.DetachMenu(Client);
		}
		
		/// <summary>
		/// Does nothing until UpdateDockingPane has stored an invoker; after that it passes the
		/// current Client to it.
		/// </summary>
		public void DisablePackage()
		{
			if(stubInvoker!=null)
			{
				stubInvoker.SearchServer(Client);
			}
		}
		
		internal void SortResource(string version)
		{
			SoftwareVersion = version;
		}
		//--- End from BrowserApp ---
		
		
		/// <summary>
		/// Implementation class for communication with the launcher manager, which is
		/// the service provider for the module manager.
		/// </summary>
		internal class ReferenceContext : AssignerControl
		{
			public delegate void MenuInfo(string versionReport);

			/// <summary>
			/// Contructor
			/// </summary>
			public ReferenceContext()
				: base("VersionReportingControl",
				       AssignerRegularity.Variant,
				       (int) UriSchemeDataKeys.None,
				       (int) DirectDataType.None)
			{
			}
			
			public MenuInfo userDataAvailable;

			/// <summary>
			/// A call happens only for VersionListValueEventArgs while a handler is attached; any
			/// other args, or no handler, are ignored.
			/// </summary>
			public override void Display(ValueEventArgs e)
			{
				VersionListValueEventArgs vChange = e as VersionListValueEventArgs;
				if(vChange != null)
					if(userDataAvailable!=null)
						userDataAvailable.Invoke(vChange.GetVersionsString());
			}


			public override void Prepare(PrepareEventArgs e)
			{
				// Giving a variant its version report is a one-way event. Normally variants cannot prepare Variantlets.
			}
		}
	}
}
