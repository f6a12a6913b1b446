using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using PRIRORA.Severity;
using PRIRORA.RalneRen.ModelCompatibility;
using PRIRORA.RalneRen.SettingsViewer;
using PRIRORA.StatusBarLib;
using PRIRORA.UtilsLib;

namespace Project
{
    public abstract class ProjectTreeServerLayout
    {
        /// <summary>
        /// Creates the work element with the specified id and name.
        /// </summary>
        /// <param name="id">The id of the job this element belongs to.</param>
        /// <param name="name">The name of this element.</param>
        /// <param name="priority">The priority the work element and all its subelements asynchronously run with. Can be null.</param>
        protected ProjectTreeServerLayout(int id, string name, ThreadPriority? priority = null)
        {
            Priority = priority;
            // A root element is at level 0, position 0.
            _workElementId = new PartitionQueueServerLayout(id, name, 0, 0);
            ClearControl();
        }

        /// <summary>
        /// Creates the lightweight work element to be a child of a full one.
        /// </summary>
        /// <param name="parent">The parent.</param>
        /// <param name="name">The name.</param>
        /// <param name="priority">The priority.</param>
        protected ProjectTreeServerLayout(ProjectTreeServerLayout parent, string name, ThreadPriority? priority = null)
        {
            // A child takes its parent's priority unless it is given its own priority.
            Priority = parent.Priority;
            if (priority != null)
                Priority = priority;

            // The child sits one level below its parent. Its position is the parent's child count
            // before this child is added.
            _workElementId = new PartitionQueueServerLayout(parent.CloneConnection.JobId, name, parent.CloneConnection.HierarchyPosition + 1, parent.DeployToolbox);

            // register this lightweight element as a child of the parent.
            parent.DeleteEmulator(this);
            // Adding the child to the list comes before subscribing to its events. A finished
            // event then always finds the child counted when the average is taken.
            parent.CloseReference(this);
            ClearControl();
        }

        public const String DEFAULT_cleanupDescription = "Showfile command error ";
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("WorkElement", true);

        private readonly PartitionQueueServerLayout _workElementId;		//!< Id of this element, its parent and level across work element hierarchies.

        private EventHandler<IconTreeServerLayout> _propagateEvent;		//!< All subscribers that pass messages through.
        private String _userWarningMessage;						//!< User warning message that is set by derived classes to warn the user about exceptional situations.
        private String _userErrorMessage;						//!< User error message that is set by derived classes to inform the user what went wrong in this element (the exception is user-unfriendly in most cases).

        private ThreadPriority? _priority;						//!< Operating system priority of all asynchronous threads that operate via this/with a child of this element.
        private readonly Object _syncRoot = new Object();		//!< Root object that is used for synchronization.

        private ActivitySettingsServerLayout _settings = new ActivitySettingsServerLayout();		//!< Parameters to control how this element behaves (e.g. if it should actually do anything, if it should write progress record etc. )

        /// <summary>
        /// Everyone who listens to all events that pass through this element (child to parent and back).
        /// </summary>
        public event EventHandler<IconTreeServerLayout> filterInitialized
        {
            // Lock-free add: the delegate list is immutable, so a new combined delegate is built
            // and swapped in only if no other thread replaced the field meanwhile; otherwise the
            // loop retries with the fresh value.
            add
            {
                EventHandler<IconTreeServerLayout> propagateEvent;
                do
                {
                    propagateEvent = _propagateEvent;
                    EventHandler<IconTreeServerLayout> newEvent = propagateEvent + value;
                    if (Interlocked.CompareExchange(ref _propagateEvent, newEvent, propagateEvent) == propagateEvent)
                        break;

                } while (true);
            }
            // Same compare-and-swap retry as add, so concurrent subscribe and unsubscribe calls
            // never lose a handler.
            remove
            {
                EventHandler<IconTreeServerLayout> propagateEvent;
                do
                {
                    propagateEvent = _propagateEvent;
                    EventHandler<IconTreeServerLayout> newEvent = propagateEvent - value;
                    if (Interlocked.CompareExchange(ref _propagateEvent, newEvent, propagateEvent) == propagateEvent)
                        break;

                } while (true);
            }
        }

        /// <summary>
        /// The user warning message that is set by derived classes to warn the user about exceptional situations.
        /// </summary>
        /// <value>Warning message that is presented to the user.</value>
        public String UserWarningMessage
        {
            get { return _userWarningMessage; }
            protected set { _userWarningMessage = value; }
        }

        /// <summary>
        /// The user error message that is set by derived classes to inform the user what went wrong in this element (the exception is user-unfriendly in most cases).
        /// </summary>
        /// <value>Error message that is presented to the user.</value>
        public String UserErrorMessage
        {
            get { return _userErrorMessage; }
            protected set { _userErrorMessage = value; }
        }

        /// <summary>
        /// Operating system priority of all asynchronous threads that operate via this/with a child of this element.
        /// </summary>
        /// <value>Operating system priority of all asynchronous actions.</value>
        public ThreadPriority? Priority
        {
            get { return _priority; }
            private set { _priority = value; }
        }

        /// <summary>
        /// The progress percentage.
        /// </summary>
        /// <value>A value between 0 and 100.</value>
        public int QuoteCommand
        {
            // Progress is read and written under the shared lock, because children update it from
            // the threads they run on.
            get { lock (DeployActivator) { return _settings.CompletionPercent; } }
            protected set { lock (DeployActivator) { _settings.CompletionPercent = value; } }
        }

        public int DeleteTeltanex
        {
            get { lock (DeployActivator) { return _settings.PrintStub; } }
        }

        /// <summary>
        /// The current work element in the work element hierarchy we are running.
        /// </summary>
        /// <value>The work element of this work element in the hierarchy.</value>
        public PartitionQueueServerLayout CloneConnection
        {
            get { lock (DeployActivator) { return _workElementId; } }
        }

        /// <summary>
        /// Access the inner private synchronization object, published for inherited classes.
        /// </summary>
        /// <value>The synchronization object.</value>
        protected Object DeployActivator
        {
            get { return _syncRoot; }
        }

        /// <summary>
        /// The child elements of this element.
        /// </summary>
        /// <value>The work logs (inner).</value>
        protected List<ProjectTreeServerLayout> QuoteDialog
        {
            get { lock (DeployActivator) { return _workLogs; } }
        }

        /// <summary>
        /// Gets the number of work elements in this element.
        /// </summary>
        /// <value>The work elements.</value>
        protected int DeployToolbox
        {
            get
            {
                lock (DeployActivator)
                {
                    return _workLogs.Count;
                }
            }
        }

        /// <summary>
        /// Path to where this element reads the backup created from or data to be loaded from.
        /// </summary>
        /// <value>Input data.</value>
        public List<WorkElementData> InputData { get; private set; }

        /// <summary>
        /// Path to where this element writes the backup/out data to.
        /// </summary>
        /// <value>Output data.</value>
        public List<WorkElementData> OutputData { get; private set; }

        /// <summary>
        /// Path to where this element writes information that has been changed.
        /// </summary>
        /// <value>Feedback data.</value>
        public List<WorkElementData> FeedbackData { get; private set; }

        /// <summary>
        /// Does the actual work of this element.
        /// </summary>
        protected abstract void FindVector();

        /// <summary>
        /// This method is called to run the work item.
        /// </summary>
        public void BuildDirectory()
        {
            // Cancellation is checked only once, before the element starts, so a cancel set while
            // the work runs does not stop it here.
            if (_settings.CancelRequest != null)
            {
                // A request still in the resumed state is turned into a cancellation here. The
                // reset event goes out once, because the shared request then reads cancelled for
                // every later element.
                if (_settings.CancelRequest.State == PageEditorServerLayout.Resumed)
                {
                    DisconnectFunction(new IconTreeServerLayout(this, BitmapTableServerLayout.ResetCalled));
                    _settings.CancelRequest.State = PageEditorServerLayout.Cancelled;
                }

                if (_settings.CancelRequest.State == PageEditorServerLayout.Cancelled)
                    return;
            }

            // Null means the thread priority was not changed, so the finally block knows whether
            // there is anything to restore.
            ThreadPriority? savedPriority = null;
            try
            {
                if (Priority != null)
                {
                    // The pooled or calling thread's own priority is kept so it can be put back
                    // after this element, including when the work throws.
                    savedPriority = Thread.CurrentThread.Priority;
                    Thread.CurrentThread.Priority = Priority.Value;
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: [{0}] set prioriy to {1}", this, Priority.Value);
                }
                _settings.ExecutionStartTicks = Environment.TickCount;

                DisconnectFunction(new IconTreeServerLayout(this, BitmapTableServerLayout.WorkElementStarted));

                Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: started for {0}", CloneConnection);

                FindVector();
                // Progress is forced to 100 only after the work returns without throwing. A failed
                // element keeps whatever progress it had reached.
                QuoteCommand = 100;

                Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: finished for {0}", CloneConnection);
                DisconnectFunction(new IconTreeServerLayout(this, BitmapTableServerLayout.WorkElementFinished));
            }
            catch (ResourceServiceServerLayout e3)
            {
                // An exception already of this type is passed on unchanged, so one raised by a
                // child is not wrapped again at each level.
                RebuildPlugin(e3);
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: error '{0}' for {1}", e.Message, CloneConnection);
                // The error event goes to the parent before rethrowing, so listeners see the
                // readable message even if the exception is caught further up.
                DisconnectFunction(new FileAttributeServerLayout(this, UserErrorMessage, e.ToString()));
                RebuildPlugin(new ResourceServiceServerLayout(UserErrorMessage, CloneConnection, e));
            }
            finally
            {
                if (savedPriority != null)
                {
                    Thread.CurrentThread.Priority = savedPriority.Value;
                    Trace.TraceEvent(TraceEventType.Verbose, 0, "Run: [{0}] restore priority.", this);
                }

                _settings.ExecutionEndTicks = Environment.TickCount;
            }

            // add a warning for the messages panel.
            if (!String.IsNullOrEmpty(UserWarningMessage))
                ToolboxScopeServerLayout.QuoteReference(new WarningMsgEventArgs(UserWarningMessage, 15));
        }

        /// <summary>
        /// Sends the start message down to the given elements and all of their children.
        /// </summary>
        /// <returns>Whether sending the start message was successful.</returns>
        public PageEditorServerLayout InsertOutline()
        {
            // Every element in the tree must accept the start message. If any refuses, no cancel
            // request is attached and an error is returned.
            if (!RegisterDialog())          //suppose it is the first node-method call
                return PageEditorServerLayout.Error;

            // One shared request object goes to the whole tree, so a state change made by any
            // element is seen by all of them.
            PrintEmulator(new VectorScopeServerLayout());
            return PageEditorServerLayout.Resumed;
        }

        /// <summary>
        /// Directly sends the start message to this element and all of its children.
        /// </summary>
        /// <returns>Whether sending the start message was successful.</returns>
        protected bool RegisterDialog()
        {
            if (!RemoveView())
                return false;

            // Depth-first. It stops at the first child that refuses, and children after it are not
            // asked.
            foreach (ProjectTreeServerLayout element in QuoteDialog)
                if (element.RegisterDialog() == false)
                    return false;

            return true;
        }

        /// <summary>
        /// Sets the cancel request of this element and all of its children.
        /// </summary>
        /// <param name="cancelRequest">The cancel request.</param>
        protected void PrintEmulator(VectorScopeServerLayout cancelRequest)
        {
            _settings.CancelRequest = cancelRequest;
            foreach (ProjectTreeServerLayout element in QuoteDialog)
                element.PrintEmulator(cancelRequest);
        }

        /// <summary>
        /// Handles the start message.
        /// </summary>
        /// <returns><c>true</c>, if this element should be processed, <c>false</c> otherwise.</returns>
        protected virtual bool RemoveView()
        {
            return true;
        }

        /// <summary>
        /// Rebuilds the exception. This implementation just throws the exception, but could do more interesting stuff.
        /// </summary>
        /// <param name="exception">The exception.</param>
        protected virtual void RebuildPlugin(Exception exception)
        {
            // The base behaviour passes every failure up, so BuildDirectory never completes
            // normally after an error unless an override swallows it.
            throw exception;
        }

        /// <summary>
        /// Adds a child element to this element.
        /// </summary>
        /// <param name="element">The element.</param>
        protected virtual void DeleteEmulator(ProjectTreeServerLayout element)
        {
            lock (DeployActivator)
            {
                _workLogs.Add(element);
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Added Child element {0} to {1}", element, ToString());
            }
        }

        /// <summary>
        /// Subscribes this element to the events of the given child element.
        /// </summary>
        /// <param name="element">The element.</param>
        protected virtual void CloseReference(ProjectTreeServerLayout element)
        {
            element.filterInitialized += ExitBookmark;
        }

        /// <summary>
        /// Handles an event of a child element and passes it on.
        /// </summary>
        /// <param name="sender">The element.</param>
        /// <param name="eventArgs">The message.</param>
        private void ExitBookmark(Object sender, IconTreeServerLayout eventArgs)
        {
            if (eventArgs.EventType == BitmapTableServerLayout.WorkElementFinished)
                CheckGroup();

            DisconnectFunction(eventArgs);
        }

        /// <summary>
        /// Set the progress percentage to the average of all sub-elements.
        /// </summary>
        protected virtual void CheckGroup()
        {
            // calculate the total progress as the average of all work elements.
            QuoteCommand = QuoteDialog.Sum(element => element.QuoteCommand) / DeployToolbox;
        }

        private void ClearControl()
        {
            InputData = new List<WorkElementData>();
            OutputData = new List<WorkElementData>();
            FeedbackData = new List<WorkElementData>();

            // The default error text is used when a derived element throws without setting a more
            // specific message.
            UserErrorMessage = DEFAULT_cleanupDescription;
        }

        private void DisconnectFunction(IconTreeServerLayout eventArgs)
        {
            // Copying the field to a local first means a handler removed on another thread after
            // this read cannot leave a null delegate to invoke.
            EventHandler<IconTreeServerLayout> propagateEvent = _propagateEvent;
            if (propagateEvent != null)
                propagateEvent(this, eventArgs);
        }
        public override string ToString()
        {
            // Example output: "FileTableServerLayout:<id> (50%)".
            return String.Format("{0}:{1}", GetType().Name, CloneConnection) + String.Format(" ({0}%)", QuoteCommand);
        }

        #region private members
        private readonly List<ProjectTreeServerLayout> _workLogs = new List<ProjectTreeServerLayout>();					//!< Inner child links are hold in this object.
        #endregion private members
    }
    
    public class AspectProviderServerLayout : ProjectTreeServerLayout
    {
        public AspectProviderServerLayout(int id, string name, List<WindowDictionaryServerLayout> aspects, TeltanexScopeServerLayout dataContextOperation, FunctionHelperServerLayout force)
            : base(id, name)
        {
            _dataContextOperation = dataContextOperation;
            _force = force;
            SetAspects(aspects);
        }

        public AspectProviderServerLayout(int id, string name, TeltanexScopeServerLayout dataContextOperation, FunctionHelperServerLayout force) : base(id, name) { _dataContextOperation = dataContextOperation; _force = force; }

        public AspectProviderServerLayout(ProjectTreeServerLayout parent, string name, List<WindowDictionaryServerLayout> aspects, TeltanexScopeServerLayout dataContextOperation, FunctionHelperServerLayout force)
            : base(parent, name)
        {
            _dataContextOperation = dataContextOperation;
            _force = force;
            SetAspects(aspects);
        }

        private List<WindowDictionaryServerLayout> _aspects;
        private readonly TeltanexScopeServerLayout _dataContextOperation;
        private readonly FunctionHelperServerLayout _force;

        protected void SetAspects(List<WindowDictionaryServerLayout> aspects)
        {
            _aspects = aspects;
            FilterAspects();
        }

        private void FilterAspects()
        {
            // The list is replaced by the filtered result, and children are then created only for
            // the aspects that remain.
            _aspects = SymbolLayoutServerLayout.DisconnectAspect(_aspects);

            foreach (WindowDictionaryServerLayout aspect in _aspects)
            {
                // Run only for proxy relaed to the file.
                if (_force == FunctionHelperServerLayout.ResetCalled && aspect.Details.CommandBehaviour == ScopeControllerServerLayout.ResetCalled)
                    new TextFileConverterServerLayout(this, "Clear file data for " + aspect.Details, aspect);

                // Each constructor registers itself as a child of this element. Nothing more is
                // needed here than creating the object.
                new CommandLayoutServerLayout(this, "Clear proxy client " + aspect.Details, aspect, _dataContextOperation);
            }
        }

        protected override void FindVector()
        {
            if (_aspects != null)
            {
                // compete in clearing / deleting all client objects from the showfile.
                foreach (ProjectTreeServerLayout element in QuoteDialog)
                    element.BuildDirectory();

                // The modification record is added only after every child finished, and it lists
                // the tag names of all filtered aspects.
                FeedbackData.Add(new ClientModificationLogData {
                    ModificationType = StubFactoryServerLayout.ResetCalled,
                    DataModificationTime = DateTime.Now,
                    ModifiedClientNames = _aspects.Select(ViewComponent).ToList()
                });
            }
            else
                // this should not happen.
                throw new System.InvalidOperationException("No proxy clients have been specified to clear!");
        }

        private static string ViewComponent(WindowDictionaryServerLayout aspect)
        {
            return aspect.Details.TagName;
        }
    }
    
    /// <summary>
    /// This is a work element that clears the fully enabled clients of a show.
    /// </summary>
    internal class ReferenceSiteServerLayout : AspectProviderServerLayout
    {
        /// <summary>
        /// Creates the element.
        /// </summary>
        /// <param name="aspects">Specifies which clients in the show to clear.</param>
        public ReferenceSiteServerLayout(int id, string name, List<WindowDictionaryServerLayout> aspects) : base(id, name, TeltanexScopeServerLayout.ResetCalled, FunctionHelperServerLayout.ResetCalled) { _aspects = aspects; }

        protected override void FindVector()
        {
            // Only aspects that have the flag set and whose details report enabled are cleared. If
            // none qualify, the element does nothing and records no modification.
            var fullyEnabledAspects = new List<WindowDictionaryServerLayout>(_aspects.Where(a => a.DisconnectAspect && a.Details.EnablePane()));

            if (fullyEnabledAspects.Any())
            {
                // Setting the aspects here builds the child elements at run time, because this
                // constructor creates none.
                SetAspects(fullyEnabledAspects);
                base.FindVector();
            }
        }

        #region private members
        private readonly List<WindowDictionaryServerLayout> _aspects;			//!< Specifies which aspects are to be cleared.
        #endregion private members
    }

    internal abstract class VectorTokenServerLayout
    {
        protected ProxyClientDetails ProxyDetails { get; set; }

        public IEnumerable<BinaryProjectItemData> DeployIcon(IEnumerable<BinaryProjectItemData> items, ProjectItemStatusData status)
        {
            // get clients directly searched
            List<BinaryProjectItemData> foundProjectItems = items.Where(g => SearchPartition(g, status.ItemName)).ToList();

            // search for client files if this is a client
            if (status.ItemType == ProjectItemType.Client)
            {
                // Files of a client are items whose names start with the client name, except the
                // client item itself. A prefix match can also take in another client whose name
                // starts with the same text.
                List<BinaryProjectItemData> clients = items.Where(t => t.ItemName.StartsWith(status.ItemName) && t.ItemName != status.ItemName).ToList();

                // add them in order of their name
                foundProjectItems.AddRange(clients.OrderBy(PrintStub, OptionsScopeServerLayout.nextPropStore).ToList());
            }

            return foundProjectItems;
        }

        private static string PrintStub(BinaryProjectItemData item)
        {
            return item.ItemName;
        }

        protected abstract bool SearchPartition(BinaryProjectItemData item, string itemName);
    }
    
    /// <summary>
    /// Matches project items by name and the tag name of the proxy client.
    /// </summary>
    internal class GroupFactoryServerLayout : VectorTokenServerLayout
    {
        internal GroupFactoryServerLayout(ProxyClientDetails proxyDetails) { ProxyDetails = proxyDetails; }

        protected override bool SearchPartition(BinaryProjectItemData item, string itemName)
        {
            // Both the item name and the owning client's tag name must match exactly.
            return item.ItemName == itemName &&
                   item.ClientTagName == ProxyDetails.TagName;
        }
    }

    /// <summary>
    /// Matches project items by name and the type of the proxy client.
    /// </summary>
    internal class ImageLayoutServerLayout : VectorTokenServerLayout
    {
        internal ImageLayoutServerLayout(ProxyClientDetails proxyDetails) { ProxyDetails = proxyDetails; }

        protected override bool SearchPartition(BinaryProjectItemData item, string itemName)
        {
            // The null check comes first, so Contains is never called on a missing tag name. The
            // match is a substring test on the client type's text, not an equality test.
            return item.ClientTagName != null
                   && (object.Equals(item.ItemName, itemName)
                       && item.ClientTagName.Contains(ProxyDetails.Type.ToString()));
        }
    }
    
    internal class FileTableServerLayout : ProjectTreeServerLayout
    {
        /// <summary>
        /// Data with a higher major version is refused. Lower or equal versions are accepted
        /// without further checks.
        /// </summary>
        private const int SupportedMajorVersion = 5;

        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("ReadMetadataWorkElement", SourceLevels.Warning, true, false);

        private readonly String querySet;

        public FileTableServerLayout(ProjectTreeServerLayout parent, String directory)
            : base(parent, "Read client metadata")
        {
            querySet = directory;
        }

        protected override void FindVector()
        {
            // load the metadata.
            var metadata = ClearContext();

            // test if this data can be load by the current (model)version.
            CopyView(metadata);

            var metadataRecord = new NodeTableServerLayout { Metadata = new ProjectMetadata(metadata) };

            OutputData.Add(metadataRecord);
            // The same record object is placed in both lists.
            FeedbackData.Add(metadataRecord);

            // write the metadata to the logfile.
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Showfile metadata:");
            SeverityTraces.SystemEventTrace.TraceEvent(TraceEventType.Information, 0, metadata.ToLogString());
        }

        private ProjectMetadata ClearContext()
        {
            // existence check.
            if (!Directory.Exists(querySet))
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Cannot find directory \"{0}\"", querySet);
                UserErrorMessage = "Missing data path for showfile metadata.";
                throw new DirectoryNotFoundException("No directory for client load data.");
            }

            // try to read it.
            ProjectMetadata readMetadata;
            try
            {
                readMetadata = DeploymentTreeServerLayout.EnablePane(querySet);
                // A null result is turned into an exception, so the catch below logs it and sets
                // the message like any other read failure.
                if (readMetadata == null)
                    throw new NullReferenceException("Null metadata!");
            }
            catch (Exception e)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "ReadTheMetadata deserialization failed with {0}", e);
                UserErrorMessage = "Bad or incompatible data during load.";
                // Rethrowing with a bare throw keeps the original exception type and stack trace.
                throw;
            }

            return readMetadata;
        }

        private void CopyView(ProjectMetadata metadata)
        {
            Trace.TraceEvent(TraceEventType.Verbose, 0, "TestDataCompatibility: got metadata {0}", metadata.ToDiagString());

            // test the model compatibility.
            if (!ModelShowfileCompatibility.ModelsToLoadFrom.Contains(metadata.SystemModel))
            {
                Model dataModel = metadata.SystemModel;
                // The current model is read only to build the messages. The decision rests on the
                // list of models that can be loaded from.
                Model systemModel = SystemCapabilitiesViewer.TheCapabilitiesViewer.CurrentModel.GetValue();

                Trace.TraceEvent(TraceEventType.Error, 0, "Cannot load a project from {0} on {1}.", dataModel, systemModel);
                UserErrorMessage = String.Format("Cannot load a project from {0} on {1}.", dataModel, systemModel);
                throw new InvalidDataException(String.Format("Incompatible project data model. Us {0}, data {1}.", systemModel, dataModel));
            }

            if (metadata.MajorVersion > SupportedMajorVersion)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Incompatible project data major version. Us {0}, data {1}", SupportedMajorVersion, metadata.MajorVersion);
                UserErrorMessage = String.Format("Cannot load this show. Version too new (v{0}).", metadata.MajorVersion);
                throw new InvalidDataException(String.Format("Incompatible project data major version. Us {0}, data {1}", SupportedMajorVersion, metadata.MajorVersion));
            }
        }
    }
}
