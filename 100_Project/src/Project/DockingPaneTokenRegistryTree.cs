/*
 * Front end for project data operations. Most of its methods wrap a request in a command object,
 * submit it through userDataID.NavigateSolution and return the int that call yields. The
 * constructor builds the collaborating components, wires their events to one another, resets the
 * temporary project directory and opens the project service last, so an instance is running once
 * constructed. It also maps the current hardware model to a remote client slot limit and can clear
 * all data when that model changes.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.ServiceModel;
using System.Threading;

using PRIRORA.CmdInterp;

using PRIRORA.AssignerLib.FunctionViewer;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkServiceManagerLib;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.TalbeVik.FileSystem;
using PRIRORA.UtilsLib;


namespace Project
{
    public class DockingPaneTokenRegistryTree
    {
        /// <summary>
        /// Submitter behind every NavigateSolution call; its childUrl event is forwarded to
        /// categoryID.QuoteSymbol.
        /// </summary>
        private readonly DatabaseListRegistryTree userDataID = new DatabaseListRegistryTree();

        private readonly FunctionProviderRegistryTree categoryID = new FunctionProviderRegistryTree();

        private readonly PluginDesignerRegistryTree keywordsCount = new PluginDesignerRegistryTree();

        /// <summary>
        /// Slot limits read by ExtractBuilder; the values are constants, so declaring them further
        /// down the class is fine.
        /// </summary>
        private readonly Dictionary<Model, int> queryCache = new Dictionary<Model, int>
        {
            { Model.Consul, MaxClientSlotsLargeShow },
            { Model.GLDIII, MaxClientSlotsSmallShow },
            { Model.Rev0, MaxClientSlotsSmallShow },
            { Model.Scorpion, MaxClientSlotsSmallShow },
            { Model.SAM, MaxClientSlotsSmallShow }
        };

        private const int MaxClientSlotsLargeShow = 1;

        private const int MaxClientSlotsSmallShow = 2;

        private const int MaxClientSlotsDefault = 2;

        private ProjectService containerCollection;

        private CommandStackRegistryTree categoryEnabled;

        private DialogResolverRegistryTree lineList;

        private ActivatorTypeRegistryTree namesLength;

        private ToolboxAttributeRegistryTree userDataInitialized;

        private ImageLayoutRegistryTree variableCollection;

        private DockingPaneServiceRegistryTree userDataCollection;

        /// <summary>
        /// Order matters here. BackgroundCtrl and State must exist before their events are
        /// subscribed, Clients before the ProjectService that receives it, and Actions after the
        /// wiring because it is handed this. A failed temp-directory reset is only logged, but
        /// CommandStackRegistryTree rethrows its own errors, so failing to create the snapshot
        /// directories aborts construction.
        /// </summary>
        public DockingPaneTokenRegistryTree()
        {
            userDataID.childUrl += categoryID.QuoteSymbol;
            Clients = new ImageLayoutRegistryTree();
            State = new DockingPaneServiceRegistryTree(keywordsCount);
            Background = new CommandStackRegistryTree();
            BackgroundCtrl = new DialogResolverRegistryTree();
            Callbacks = new ActivatorTypeRegistryTree();
            // Events from categoryID fan out to the background controller and the state object,
            // and the subscriptions below route their events back into categoryID.
            categoryID.containerCollection += BackgroundCtrl.SelectMenu;
            categoryID.containerCollection += State.ProcessNetwork;
            State.containerCollection += categoryID.HideMethod;
            BackgroundCtrl.userDataInitialized += categoryID.ExtractBuilder;
            BackgroundCtrl.userDataInitialized += State.QuoteDisk;
            Actions = new ToolboxAttributeRegistryTree(this);
            try
            {
                // Deletes and recreates the temporary project directory so each run starts with it
                // empty.
                AllocateCommand(PaneTokenStubLoader.DetachDrive);
            }
            catch (Exception)
            {
                childUrl.TraceEvent(TraceEventType.Error, 0, "Problems initializing Project file system!");
            }
            TheService = new ProjectService(Clients);
            // Opened only after every component is assigned and wired.
            var projectServerStart = new SplitSingletonManagedService<IProjectService>(TheService, WindowTokenRegistryTree.DetachBookmark());
            projectServerStart.OpenService();
        }

        public static int ResolveDockingPane => AssignerRegularityHelper.Max(AssignerRegularity.ProjectPort);

        public static int CheckMenuItem => AssignerRegularityHelper.Max(AssignerRegularity.ProjectCallbackPort);

        /// <summary>
        /// Each call adds another handler, so after two calls a single model change clears all data
        /// twice.
        /// </summary>
        public void HideMethod()
        {
            var viewer = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel;
            viewer.ValueChanged += PublishDockingPane;
        }

        /// <summary>
        /// Example: Consul gives 1 slot and SAM gives 2. A model missing from the table is logged
        /// as an error and gets 1.
        /// </summary>
        public int ExtractBuilder()
        {
            var value = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();
            if (queryCache.ContainsKey(value))
            {
                return queryCache[value];
            }
            childUrl.TraceEvent(TraceEventType.Error, 0, "MaxRemoteClientSlots, invalid model {0}", value);
            return MaxClientSlotsLargeShow;
        }

        private static readonly SeverityTraceSource childUrl = new SeverityTraceSource("ProjectServer", SourceLevels.Error, true, false);

        /// <summary>
        /// These component properties have private setters and are assigned only in the
        /// constructor.
        /// </summary>
        internal ProjectService TheService
        {
            get
            {
                return containerCollection;
            }
            private set
            {
                containerCollection = value;
            }
        }

        public CommandStackRegistryTree Background
        {
            get
            {
                return categoryEnabled;
            }
            private set
            {
                categoryEnabled = value;
            }
        }

        public DialogResolverRegistryTree BackgroundCtrl
        {
            get
            {
                return lineList;
            }
            private set
            {
                lineList = value;
            }
        }

        public ActivatorTypeRegistryTree Callbacks
        {
            get
            {
                return namesLength;
            }
            private set
            {
                namesLength = value;
            }
        }

        public ToolboxAttributeRegistryTree Actions
        {
            get
            {
                return userDataInitialized;
            }
            private set
            {
                userDataInitialized = value;
            }
        }

        /// <summary>
        /// Exposes the same categoryID instance the constructor wired, so outside subscribers get
        /// the events the internal components get.
        /// </summary>
        public FunctionProviderRegistryTree DisposeDirectory => categoryID;

        internal ImageLayoutRegistryTree Clients
        {
            get
            {
                return variableCollection;
            }
            private set
            {
                variableCollection = value;
            }
        }

        public DockingPaneServiceRegistryTree State
        {
            get
            {
                return userDataCollection;
            }
            private set
            {
                userDataCollection = value;
            }
        }

        /// <summary>
        /// A missing file is rejected before anything is queued. The load is then followed by a
        /// lowest-priority VectorLayoutRegistryTree command, and only the load's result is
        /// returned.
        /// </summary>
        public int ProcessNetwork(string urlList)
        {
            PRIRORA.Severity.SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Verbose, 0, "UserLoadAll called with project path '{0}'.", urlList);
            if (!File.Exists(urlList))
            {
                throw new GroupSettingsRegistryTree("The load file is invalid.");
            }
            var num = userDataID.NavigateSolution(new PackageFactoryRegistryTree(urlList));
            userDataID.NavigateSolution(new VectorLayoutRegistryTree(ThreadPriority.Lowest));
            return num;
        }

        /// <summary>
        /// Only the parent directory has to exist, and the file may be new. A bare name such as
        /// show.dat has an empty parent, which Directory.Exists rejects, and a root path gives
        /// null, so both throw.
        /// </summary>
        public int QuoteDisk(string urlList)
        {
            PRIRORA.Severity.SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Verbose, 0, "UserSaveAll called with project path '{0}'.", urlList);
            string directoryName = Path.GetDirectoryName(urlList);
            if (directoryName != null && Directory.Exists(directoryName))
            {
                return userDataID.NavigateSolution(new PackageQueueRegistryTree(urlList));
            }
            throw new GroupSettingsRegistryTree("Save directory does not exist.");
        }

        /// <summary>
        /// Every parameter is optional, and a null priority is handed to the command as is. With a
        /// load context, AllocateNode registers it under the command's JobId before the command is
        /// submitted.
        /// </summary>
        public int SelectMenu(ThreadPriority? urlList = null, PluginLoaderRegistryTree cancelInitialized = null, bool parentVersion = false)
        {
            var x = new VectorLayoutRegistryTree(urlList);
            AllocateNode(x, cancelInitialized);
            return userDataID.NavigateSolution(x, parentVersion);
        }

        public int DisposeTemplate()
        {
            PRIRORA.Severity.SeverityTraces.UserActionAlwaysTrace.TraceEvent(TraceEventType.Information, 0, "UserClearAll called.");
            return userDataID.NavigateSolution(new ComponentFactoryRegistryTree());
        }

        /// <summary>
        /// The first argument is the source client and the second the destination, as the
        /// CLIENTCOPY console command passes them.
        /// </summary>
        internal int ProcessSolution(DeviceEventArgsRegistryTree urlList, DeviceEventArgsRegistryTree cancelInitialized)
        {
            PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "CopyClients called.");
            return userDataID.NavigateSolution(new ProjectDictionaryRegistryTree(urlList, cancelInitialized));
        }

        public int CopyBookmark()
        {
            return userDataID.NavigateSolution(new TeltanexStreamRegistryTree());
        }

        /// <summary>
        /// Same pattern as SelectMenu, but always submits with the flag set to true.
        /// </summary>
        public int AttachConfig(PluginLoaderRegistryTree urlList = null)
        {
            var backgroundProject = new EditorEditorRegistryTree();
            AllocateNode(backgroundProject, urlList);
            return userDataID.NavigateSolution(backgroundProject, true);
        }

        internal int ListMemory(DeviceEventArgsRegistryTree urlList)
        {
            return userDataID.NavigateSolution(new MenuItemFactoryRegistryTree(urlList), true);
        }

        /// <summary>
        /// Apart from the read-only rejection, any error is logged and replaced by a generic
        /// FileOpException, so callers see one of two messages. Null notes fail at the Length read
        /// in the trace call and also end as the generic exception.
        /// </summary>
        public void SplitStub(string urlList, string cancelInitialized)
        {
            try
            {
                if (FileSystemFuncs.GetAttributes(urlList).HasFlag(FileAttributes.ReadOnly))
                {
                    throw new FileOpException("Cannot set notes on read-only file.");
                }
                PRIRORA.Severity.SeverityTraces.UserActionTrace.TraceEvent(TraceEventType.Information, 0, "UserSetProjectNotes called with project path '{0}', notes length {1} chars", urlList, cancelInitialized.Length);
                keywordsCount.DetachBookmark(urlList, cancelInitialized);
                childUrl.TraceEvent(TraceEventType.Verbose, 0, "Saved new project notes on {0}", urlList);
            }
            catch (FileOpException)
            {
                throw;
            }
            catch (Exception ex)
            {
                childUrl.TraceEvent(TraceEventType.Error, 0, "SetProjectNotes: Error when saving project notes {0}", ex);
                throw new FileOpException("Cannot set the notes for this file.");
            }
        }

        /// <summary>
        /// Hands a command id to the submitter; the CANCEL console command uses this and prints the
        /// returned object.
        /// </summary>
        public AssemblyHelperRegistryTree DeleteToolbox(int urlList)
        {
            return userDataID.LoadWindow(urlList);
        }

        /// <summary>
        /// Leaves an empty directory at the path: existing contents are force-deleted first, and
        /// CreateDirectory also builds missing parents. Failures are logged with the path and
        /// rethrown.
        /// </summary>
        public static void AllocateCommand(string urlList)
        {
            try
            {
                if (Directory.Exists(urlList))
                {
                    FileSystemFuncs.ForceDeleteDir(urlList);
                }
                Directory.CreateDirectory(urlList);
            }
            catch (Exception ex)
            {
                childUrl.TraceEvent(TraceEventType.Error, 0, "CleanTempDir: Cannot clean dir '{0}', '{1}'", urlList, ex.Message);
                throw;
            }
        }

        /// <summary>
        /// Added by HideMethod; any change of the current model clears all data through
        /// DisposeTemplate.
        /// </summary>
        private void PublishDockingPane(object urlList, EventArgs cancelInitialized)
        {
            PRIRORA.Severity.SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Clearing all showfile data due to model value change event.");
            DisposeTemplate();
        }

        /// <summary>
        /// Without a load context nothing is registered for the command.
        /// </summary>
        private void AllocateNode(ResourceServiceRegistryTree urlList, PluginLoaderRegistryTree cancelInitialized)
        {
            if (cancelInitialized != null)
            {
                categoryID.LoadWindow(urlList.JobId, cancelInitialized);
            }
        }
    }
}
