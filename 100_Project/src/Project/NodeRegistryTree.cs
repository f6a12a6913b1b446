/*
 * Holds the program-wide project objects as a singleton and sets the order of their startup and
 * connection. SaveMemoryAndTestStream runs two ToggleConfig calls, creates the server, builds
 * three objects without keeping them, creates slot assignments from the server and reloads the
 * saved project state. ClearAndTestStream then creates the client for the current network group
 * and index, gives it the site's TestStream and keeps the callback handler that
 * OpenDatabaseAndTestStream drives on connect and disconnect commands.
 */
using PRIRORA.ModalDialogLib;
using PRIRORA.AssignerLib;
using PRIRORA.CmdInterp;
using PRIRORA.Displays;
using PRIRORA.NetworkConnectionManager;
using PRIRORA.NetworkDatabaseLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Ssmp;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Extensions;
using PRIRORA.StatusBarLib;
using System.IO;

namespace Project
{
    public class NodeRegistryTree : Singleton<NodeRegistryTree>
    {
        public const string idCacheAndcancelInitialized = "Project Server Status";
        public const string fontInstanceAndcancelInitialized = "Project Server Current Path";
        public const string dataLengthAndcancelInitialized = "Project Navigator";
        /// <summary>
        /// Assigned only in ClearAndTestStream; until then ExtractMenuAndTestStream does nothing.
        /// </summary>
        ServerSiteRegistryTree serverSite = null;
        DockingPaneTokenRegistryTree server = null;
        StreamSetRegistryTree client = null;
        FormTokenRegistryTree callbackHandler = null;
        DiskServiceRegistryTree serverSlotAssignments = null;
        XmlFileTypeRegistryTree gcModeControl = null;
        string softwareVersion = null;

        /// <summary>
        /// Forwards the version string from VersionListValueEventArgs to keywordsHeader; other
        /// value types are ignored, and nothing happens while keywordsHeader is unset.
        /// </summary>
        internal class PageScopeRegistryTree : AssignerControl
        {
            public delegate void BuilderResolverRegistryTree(string versionReport);

            public BuilderResolverRegistryTree keywordsHeader;

            public PageScopeRegistryTree()
              : base("VersionReportingControl", 
              AssignerRegularity.assignerRegularity_ConsideredInvalidIfNotUpdatedAtLeastEvery5Seconds,
              0,
              0)
            {
            }

            public override void Display(ValueEventArgs e)
            {
                if (e is VersionListValueEventArgs versionsListEventArgs)
                {
                    keywordsHeader?.Invoke(versionsListEventArgs.GetVersionsString());
                }
            }

            public override void Prepare(PrepareEventArgs e)
            {
                // We don't need to prepare anything for this parameter.
            }
        }

        public NodeRegistryTree()
        {
            // Only GcModeControl is created here; Server, Client, CallbackHandler and
            // ServerSlotAssignments stay null until the startup methods run.
            GcModeControl = new XmlFileTypeRegistryTree();
        }

        public void SaveMemoryAndTestStream()
        {
            ClosePluginAndTestStream();

            // Server is assigned before the objects below, because DiskServiceRegistryTree takes
            // it and the final call goes through Server.State.
            Server = new DockingPaneTokenRegistryTree();

            // These instances are not stored in any field here.
            new VectorProviderRegistryTree();
            new EditorLoaderRegistryTree();
            new DeviceStackRegistryTree();

            ServerSlotAssignments = new DiskServiceRegistryTree(Server);
            // Reloading saved state runs last, after everything else is constructed, and raises
            // the state's change events.
            Server.State.DisposeDirectory();
        }

        public void ClosePluginAndTestStream()
        {
            Utils.PaneTokenStubLoader.ToggleConfig(Utils.PaneTokenStubLoader.BatchBuildProject, null, null, null);
            Utils.PaneTokenStubLoader.ToggleConfig(Utils.PaneTokenStubLoader.IncreaseProcess, null, null, null);
        }

        public DockingPaneTokenRegistryTree Server
        {
            get { return server; }
            private set { server = value; }
        }

        public StreamSetRegistryTree Client
        {
            get { return client; }
            private set { client = value; }
        }

        public FormTokenRegistryTree CallbackHandler
        {
            get { return callbackHandler; }
            private set { callbackHandler = value; }
        }

        public DiskServiceRegistryTree ServerSlotAssignments
        {
            get { return serverSlotAssignments; }
            private set { serverSlotAssignments = value; }
        }

        public XmlFileTypeRegistryTree GcModeControl
        {
            get { return gcModeControl; }
            private set { gcModeControl = value; }
        }

        public string SoftwareVersion
        {
            get { return softwareVersion; }
            // The only property here with a public setter; ReplaceMenuAndTestStream also writes
            // it.
            set { softwareVersion = value; }
        }

        public void ResolveWindowAndTestStream()
        {
            // Throws if called before SaveMemoryAndTestStream has created Server.
            Server.HideMethod();
        }
            
        /// <summary>
        /// Must follow SaveMemoryAndTestStream, since Server is passed to the site. CallbackHandler
        /// stays null until this runs.
        /// </summary>
        public void ClearAndTestStream(ServerSiteRegistryTree site)
        {
            string networkGroup = NetworkGroupManager.Instance.GetNetworkGroup();
            // The network index is cast to uint for the client constructor.
            uint networkIndex = (uint)NetworkGroupManager.Instance.GetNetworkIndex();
            Client = new StreamSetRegistryTree(site.ClientComponentType, networkGroup, networkIndex);
                
            serverSite = site;
            Client.DisposeTemplate(serverSite.TestStream);

            CallbackHandler = site.DetachBookmark(Server, Client);
        }

        public void ExtractMenuAndTestStream()
        {
            serverSite?.JoinAspect(Client);
        }

        internal void ReplaceMenuAndTestStream(string version)
        {
            SoftwareVersion = version;
        }

        /// <summary>
        /// Both disconnect variants call SplitStore, and Connect calls NavigateSolution. Other
        /// commands, and any call made before ClearAndTestStream, do nothing.
        /// </summary>
        public void OpenDatabaseAndTestStream(object sender, ServerConnectionChangeEventArgs e)
        {
            if (CallbackHandler != null)
            {
                if (e.Command == ServerConnectivityCommand.ServerConnectivityCommand_Disconnect ||
                    e.Command == ServerConnectivityCommand.ServerConnectivityCommand_Disconnect_And_Stop_EODs)
                {
                    CallbackHandler.SplitStore();
                }

                if (e.Command == ServerConnectivityCommand.ServerConnectivityCommand_Connect)
                {
                    CallbackHandler.NavigateSolution();
                }
            }
        }
    }

}
