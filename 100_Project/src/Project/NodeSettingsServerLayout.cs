/*
 * Hosts the project server. It owns a command queue, a status relay, a notes store and the client,
 * state and background objects, and exposes them through properties. The constructor wires events
 * so queue notifications reach the status relay, which feeds the background controller and the
 * state object, with their events flowing back into the relay. It then empties the FreeLine
 * directory and publishes a ProjectService over the clients as a managed IProjectService. Most
 * user actions build a command object, pass it to the queue's QuoteReference and return the
 * integer it gives back.
 */
namespace Project
{
    using System;
    using System.IO;
    using System.ServiceModel;
    using System.ServiceModel.Channels;
    using System.Threading;


    using PRIRORA.AssignerLib.FunctionViewer;
    using PRIRORA.NetworkServiceManagerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Options;
    using PRIRORA.ProjectLib;
    using PRIRORA.Severity;
    using PRIRORA.RalneRen.SettingsViewer;
    using PRIRORA.TalbeVik.FileSystem;

    using Utils;

    /// <remarks />
    public class NodeSettingsServerLayout
    {
        private readonly ActionServiceServerLayout commandQueue = new ActionServiceServerLayout();

    
        private readonly MemoryListServerLayout statusRelay = new MemoryListServerLayout();

    
        private readonly AddinTableServerLayout notesStore = new AddinTableServerLayout();
    
        private static readonly SeverityTraceSource ServerTrace = new SeverityTraceSource("ProjectServer", System.Diagnostics.SourceLevels.Error, true, false);

    
        public const int nextPropStore = 2;
        private ProjectService theService;
        private NetworkDesignerServerLayout background;
        private ToolbarStreamServerLayout backgroundCtrl;
        private ActionInvokerServerLayout callbacks;
        private ConfigQueueServerLayout actions;
        private StreamDesignerServerLayout clients;
        private ToolbarDictionaryServerLayout state;

        /// <remarks />
        public NodeSettingsServerLayout()
        {
            // Queue notifications go to statusRelay.DisableWindow. The relay's outputLength then
            // feeds BackgroundCtrl.EditDrive and State.UpdateDisk, while State and BackgroundCtrl
            // raise events back into the relay, and BackgroundCtrl also raises events into State.
            this.commandQueue.wrapperDisposed += this.statusRelay.DisableWindow;
            this.Clients = new StreamDesignerServerLayout();
            // State is built over the same notesStore instance that EditDrive writes notes into.
            this.State = new ToolbarDictionaryServerLayout(this.notesStore);
            this.Background = new NetworkDesignerServerLayout();
            this.BackgroundCtrl = new ToolbarStreamServerLayout();
            this.Callbacks = new ActionInvokerServerLayout();

            this.statusRelay.outputLength += this.BackgroundCtrl.EditDrive;
            this.statusRelay.outputLength += this.State.UpdateDisk;
            this.State.outputLength += this.statusRelay.AttachNode;
            this.BackgroundCtrl.nextLock += this.statusRelay.InsertSymbol;
            this.BackgroundCtrl.nextLock += this.State.ShowXmlFile;
            // Actions receives this server while it is still being built; TheService is not set
            // until later in the constructor.
            this.Actions = new ConfigQueueServerLayout(this);
            try
            {
                // A failure to empty FreeLine is traced and swallowed so construction can
                // continue. CloseFunction has already traced the exception message before
                // rethrowing it.
                CloseFunction(PathDictionaryServerLayout.FreeLine);
            }
            catch (Exception)
            {
                ServerTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Problems initializing Project file system!");
            }

            // ProjectService is built over Clients, so this must follow the Clients assignment
            // above. The managed service is opened as the last step of construction.
            this.TheService = new ProjectService(this.Clients);
            var managedService = new SingletonManagedService<IProjectService>(this.TheService, ConditionFactoryServerLayout.SearchPartition(), null);
            managedService.OpenService();
        }


    
        /// <remarks />
        public static int ExitActivator => AssignerRegularityHelper.Max((AssignerRegularity)70);

        /// <remarks />
        public void SortReference()
        {
            ((FunctionViewerControl)SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel).ValueChanged += this.OnModelValueChanged;
        }

    
        internal ProjectService TheService
        {
            get => this.theService;
            private set => this.theService = value;
        }

        /// <remarks />
        public NetworkDesignerServerLayout Background
        {
            get => this.background;
            private set => this.background = value;
        }

        /// <remarks />
        public ToolbarStreamServerLayout BackgroundCtrl
        {
            get => this.backgroundCtrl;
            private set => this.backgroundCtrl = value;
        }

        /// <remarks />
        public ActionInvokerServerLayout Callbacks
        {
            get => this.callbacks;
            private set => this.callbacks = value;
        }

        /// <remarks />
        public ConfigQueueServerLayout Actions
        {
            get => this.actions;
            private set => this.actions = value;
        }

        /// <remarks />
        public MemoryListServerLayout CleanAddin => this.statusRelay;

        internal StreamDesignerServerLayout Clients
        {
            get => this.clients;
            private set => this.clients = value;
        }

        /// <remarks />
        public ToolbarDictionaryServerLayout State
        {
            get => this.state;
            private set => this.state = value;
        }

        /// <summary />
        /// <param name="projectPath" />
        /// <remarks />
        public int AttachNode(string projectPath)
        {
            // The file must exist before anything is queued; a missing file throws
            // TemplateServiceServerLayout to the caller.
            SeverityTraces.UserActionAlwaysTrace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UserLoadAll called with project path '{0}'.", projectPath);
            if (!File.Exists(projectPath))
            {
                throw new TemplateServiceServerLayout("The load file is invalid.");
            }

            // The load is queued first and a lowest-priority background save right after it. The
            // caller gets the load's result, and the save's result is discarded.
            var result = this.commandQueue.QuoteReference(new MemoryEditorServerLayout(projectPath));
            this.commandQueue.QuoteReference(new IconFactoryServerLayout(ThreadPriority.Lowest));
            return result;
        }

        /// <summary />
        /// <param name="projectPath" />
        /// <remarks />
        public int InsertSymbol(string projectPath)
        {
            SeverityTraces.UserActionAlwaysTrace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UserSaveAll called with project path '{0}'.", projectPath);
            // GetDirectoryName returns null for a root path, which falls through to the same
            // exception as a missing directory. Only the directory is checked, not the file
            // itself.
            var projectDir = Path.GetDirectoryName(projectPath);
            if (projectDir != null && Directory.Exists(projectDir))
            {
                return this.commandQueue.QuoteReference(new DockingPaneHelperServerLayout(projectPath));
            }

            throw new TemplateServiceServerLayout("Save directory does not exist.");
        }

        /// <summary />
        /// <param name="priority" />
        /// <remarks />
        public int CheckMenuItem(System.Nullable<System.Threading.ThreadPriority> priority = default(System.Nullable<System.Threading.ThreadPriority>))
        {
            // The default null priority is passed through unchanged to IconFactoryServerLayout.
            return this.commandQueue.QuoteReference(new IconFactoryServerLayout(priority));
        }

        /// <remarks />
        public int NavigateDialog()
        {
            SeverityTraces.UserActionAlwaysTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "UserClearAll called.");
            // OnModelValueChanged also calls this method, so a model change clears data exactly as
            // the user clear does.
            return this.commandQueue.QuoteReference(new DirectoryResolverServerLayout());
        }

        internal int CopyEmulator(WindowDictionaryServerLayout source, WindowDictionaryServerLayout destination)
        {
            SeverityTraces.UserActionTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "CopyClients called.");
            return this.commandQueue.QuoteReference(new IconEditorServerLayout(source, destination));
        }

        /// <summary />
        /// <remarks />
        public int UpdateDisk()
        {
            return this.commandQueue.QuoteReference(new ReferenceEventArgsServerLayout());
        }

        internal int ShowXmlFile(WindowDictionaryServerLayout client)
        {
            // Unlike the other queue calls in this class, this one passes true as QuoteReference's
            // second argument.
            return this.commandQueue.QuoteReference(new PaneServiceServerLayout(client), true);
        }

        /// <summary />
        /// <param name="projectPath" />
        /// <param name="notes" />
        /// <remarks />
        public void EditDrive(string projectPath, string notes)
        {
            try
            {
                // The read-only check comes first, and its FileOpException is rethrown unchanged
                // by the first catch. Any other failure, such as a failing GetAttributes or a null
                // notes string reaching notes.Length, is traced and replaced by a generic
                // FileOpException.
                if (FileSystemFuncs.GetAttributes(projectPath).HasFlag(FileAttributes.ReadOnly))
                {
                    throw new FileOpException("Cannot set notes on read-only file.");
                }

                SeverityTraces.UserActionTrace.TraceEvent(System.Diagnostics.TraceEventType.Verbose, 0, "UserSetProjectNotes called with project path '{0}', notes length {1} chars", projectPath, notes.Length);
                this.notesStore.SearchPartition(projectPath, notes);
                ServerTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Saved new project notes on {0}", projectPath);
            }
            catch (FileOpException)
            {
                throw;
            }
            catch (Exception e)
            {
                ServerTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "SetProjectNotes: Error when saving project notes {0}", e);
                throw new FileOpException("Cannot set the notes for this file.");
            }
        }

        /// <summary />
        /// <param name="commandId" />
        /// <remarks />
        public PageEditorServerLayout AttachContext(int commandId)
        {
            // Forwards the id to the queue's ExitActivator and returns its PageEditorServerLayout
            // unchanged.
            return this.commandQueue.ExitActivator(commandId);
        }

        /// <summary />
        /// <param name="directory" />
        /// <remarks />
        public static void CloseFunction(string directory)
        {
            try
            {
                // Deleting first and then creating leaves the directory present and empty on
                // success, and a missing directory is simply created. Errors are traced with only
                // their message and rethrown.
                if (Directory.Exists(directory))
                {
                    FileSystemFuncs.ForceDeleteDir(directory);
                }

                Directory.CreateDirectory(directory);
            }
            catch (Exception e)
            {
                ServerTrace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CleanTempDir: Cannot clean dir '{0}', '{1}'", directory, e.Message);
                throw;
            }
        }

        private void OnModelValueChanged(object sender, EventArgs e)
        {
            SeverityTraces.SystemEventTrace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "Clearing all showfile data due to model value change event.");
            // The returned value is ignored. SortReference adds this handler each time it is
            // called, so calling it twice makes one model change queue two clears.
            this.NavigateDialog();
        }
    }
}
