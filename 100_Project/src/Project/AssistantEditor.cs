using System;
using System.Diagnostics;
using System.Threading;
using PRIRORA.Severity;

namespace Project
{
    /// <summary>
    /// Base class for all command entities.
    /// </summary>
    public abstract class AssistantEditor : ContextTable, IDisposable
    {
        /// <summary>
        /// Trace output for every command of this type goes through this one shared source, named
        /// after the comms channel.
        /// </summary>
        private static readonly SeverityTraceSource SystemEventTrace =
          new SeverityTraceSource("CommsChannelBase", true);

        /// <summary>
        /// Ensures synchronisation for any non-readonly members
        /// </summary>
        private readonly object _syncRoot = new object();

        private readonly string _additionalInput;

        private readonly bool _asyncMode;

        /// <summary>
        /// Created only in async mode; it stays null otherwise, so every use of it is guarded by
        /// _asyncMode.
        /// </summary>
        private readonly Utils.RegistryDesignerAspectToken _asyncCommandService;

        private AspectSerializer _activeFont;

        /// <summary>
        /// Signalled when a command is executed, with the parameters it was given.
        /// </summary>
        public event EventHandler sessionCache;

        /// <summary>
        /// Signalled when the channel state changes.
        /// </summary>
        public event EventHandler uriHandle;

        /// <summary>
        /// <para>Constructs a new command with the provided name.</para>
        /// <para>In async mode commands are executed in the background.</para>
        /// </summary>
        protected AssistantEditor(string remotePath, bool onAttribChange)
        {
            _additionalInput = remotePath;

            _asyncMode = onAttribChange;
            // Async mode is fixed at construction, so a command never switches between background
            // and foreground execution.
            if (_asyncMode)
            {
                _asyncCommandService = new Utils.RegistryDesignerAspectToken(_additionalInput, SystemEventTrace, ThreadPriority.Normal);
            }
        }

        /// <summary>
        /// Destructor, which just calls <see cref="Dispose()"/>
        /// </summary>
        ~AssistantEditor()
        {
            // Runs only when Dispose was not called, because an explicit Dispose suppresses the
            // finalizer.
            Dispose();
        }

        /// <summary>
        /// Handles a command with the given parameters.
        /// </summary>
        public abstract void SortVector(EventArgs parameterList);

        /// <summary>
        /// The current channel state.
        /// </summary>
        public AspectSerializer ClearPlugin
        {
            get
            {
                lock (_syncRoot)
                {
                    return (_activeFont);
                }
            }

            // The field is updated under the lock but the notification is raised outside it, so
            // that handlers reading ClearPlugin cannot deadlock on _syncRoot.
            protected set
            {
                lock (_syncRoot)
                {
                    // Assigning the current state again returns early, so uriHandle fires only on
                    // a real change.
                    if (value == _activeFont)
                    {
                        return;
                    }
                    _activeFont = value;
                }

                ShowDatabase(value);
            }
        }

        /// <summary>
        /// <para>Initiates execution of a command with the given parameters.</para>
        /// <para>In async mode command execution occurs in the background.</para> 
        /// <para>Otherwise the command execution occurs in the foreground.</para>
        /// <para>On execution, event <see cref="sessionCache"/> is signalled.</para>
        /// </summary>
        /// <param name="parameterList">The parameters of the command.
        /// </param>
        public void QuoteStub(EventArgs parameterList)
        {
            if (_asyncMode)
            {
                // The delegate captures parameterList, which is read when the background service
                // runs it and not at queue time.
                _asyncCommandService.BatchBuildTemplate(delegate { SelectIcon(parameterList); });
            }
            else
            {
                SelectIcon(parameterList);
            }
        }

        /// <summary>
        /// The name of this command.
        /// </summary>
        public string ExtractTextFile
        {
            get { return (_additionalInput); }
        }

        private void SelectIcon(EventArgs parameterList)
        {
            // Copying the delegate first keeps a handler that unsubscribes between the null check
            // and the call from causing a null reference.
            EventHandler localCopy = sessionCache;
            if (localCopy != null)
            {
                localCopy(this, parameterList);
            }
        }

        /// <summary>
        /// Traces the command and channel states.
        /// </summary>
        /// <param name="state">The new channel state.</param>
        protected void ShowDatabase(AspectSerializer state)
        {
            SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "OnCommsStateChange called for channel {0} with state {1}", _additionalInput, state);

            EventHandler localCopy = uriHandle;
            if (localCopy != null)
            {
                // This runs on whatever thread set the state, so handlers must not assume they are
                // on the UI thread.
                localCopy(this, new AssistantSet { ChannelState = state });
            }
        }

        /// <summary>
        /// A decent human-readable presentation of the command.
        /// </summary>
        public override string ToString()
        {
            // With no async flag the name and the state are joined without a separator.
            return (ExtractTextFile + "  " + (_asyncMode ? "Async" : "") + ClearPlugin);
        }

        #region IDisposable Members

        /// <summary>
        /// Disposes of the command item. Destroys the asynchronous command generator.
        /// </summary>
        public void Dispose()
        {
            SystemEventTrace.TraceEvent(TraceEventType.Information, 0, "Calling IDisposable.Dispose() for {0}", this);

            if (_asyncMode)
            {
                // Only async commands own a background service, and synchronous commands have
                // nothing to release.
                _asyncCommandService.Dispose();
            }

            GC.SuppressFinalize(this);
        }

        #endregion
    }
}
