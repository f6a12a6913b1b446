using System;
using System.Diagnostics;
using System.Diagnostics.CodeAnalysis;
using PRIRORA.Delegates;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RemotingFramework;
using MessageEventArgs = PRIRORA.NetworkTypes.MsgEventArgs;
using ErrorMessageEventArgs = PRIRORA.NetworkTypes.ErrorMsgEventArgs;
using WarningMessageEventArgs = PRIRORA.NetworkTypes.WarningMsgEventArgs;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// A base class for implenting a client-side service
    /// that listens to messages from a client connection
    /// </summary>
    public abstract class ActionTypeRegistryTree<AsyncQueryT, SubjectImplTypeT>
        : ViewSettingsRegistryTree<SubjectImplTypeT>, IService, IKeepAlive, DirectoryEventArgsRegistryTree
        where AsyncQueryT : FunctionScopeRegistryTree where SubjectImplTypeT : class
    {
        #region Fields
        /// <summary>
        /// The default validation levels for client-side checks.
        /// </summary>
        public const Layers DefaultValidationLayers = Layers.Session;

        /// <summary>
        /// The service-specific <see cref="TraceSource"/> for
        /// project-specific trace sources with product specific implementation code
        /// to access
        /// </summary>
        [System.Diagnostics.CodeAnalysis.SuppressMessage("Microsoft.Usage", "CA2213:DisposableFieldsShouldBeDisposed", MessageId = "traceSource")]
        private readonly TraceSource traceSource;
        
        /// <summary>
        /// Guards start, stop and restart so that ending the old session and creating a new one
        /// never interleave across threads.
        /// </summary>
        private readonly object sessionLock = new object();
        
        private SubjectCollection subjects;
        
        private AsyncQueryT currentSession;

        private Layers validationLayers = DefaultValidationLayers;
        #endregion


        /// <summary>
        /// Initialises a new instance of the service with the given name and <see cref="TraceSource"/>.
        /// </summary>
        protected ActionTypeRegistryTree(string name, TraceSource traceSource)
            : base(name, traceSource)
        {
            // Kept separately so derived classes can trace through JoinComponent with the same
            // source passed to the base.
            this.traceSource = traceSource;
        }


        #region Operations
        /// <summary>
        /// Updates <see cref="TraceSource"/>-<see cref="MessageEventArgs"/> listeners
        /// </summary>
        public abstract void UpdateAssembly(MessageEventArgs msg);

        /// <summary>
        /// Returns a new instance of the <see cref="AsyncQueryT"/>, which will typically
        /// inherit from <see cref="FunctionScopeRegistryTree"/>
        /// </summary>
        protected abstract AsyncQueryT FindPlugin(SubjectStyle style);

        #endregion


        #region Properties
        /// <summary>
        /// Gets the <see cref="TraceSource"/> defined for the <see cref="ActionTypeRegistryTree{AsyncQueryT,SubjectImplTypeT}"/>
        /// </summary>
        public TraceSource JoinComponent
        {
            get
            {
                return traceSource;
            }
        }

        /// <summary>
        /// Gets the <see cref="SubjectCollection"/> to be used by the <see cref="ActionTypeRegistryTree{AsyncQueryT,SubjectImplTypeT}"/>
        /// </summary>
        public SubjectCollection Subjects
        {
            get
            {
                return subjects;
            }
            private set
            {
                subjects = value;
            }
        }

        /// <summary>
        /// Gets or sets the validation levels for client-side checks.
        /// </summary>
        public Layers UncheckSolution 
        {
            get
            {
                return validationLayers;
            }
            set
            {
                validationLayers = value;
            }
        }

        /// <summary>
        /// Gets the routing data repository.
        /// </summary>
        public TeltanexFactoryRegistryTree ExtractPlugin
        {
            get
            {
                return Router.QuoteSymbol;
            }
        }

        /// <summary>
        /// Gets the <see cref="Domain"/> by the <see cref="Subject"/>ID.
        /// </summary>
        public Domain CloseAssistant(Subject subject)
        {
            return FormDictionaryRegistryTree.Instance.FindTextFileAndTestStream(subject);
        }

        /// <summary>
        /// To be used in derived classes to access the current <see cref="AsyncQueryT"/> type session.
        /// </summary>
        private AsyncQueryT CurrentSession
        {
            get
            {
                return currentSession;
            }
            set
            {
                currentSession = value;
            }
        }
        /// <summary>
        /// Returns the current <see cref="AsyncQueryT"/> session if one exists.
        /// </summary>
        /// <returns><value>True</value> if a session exists; <value>false</value> otherwise.</returns>
        protected bool QuoteTextFile(out AsyncQueryT session)
        {
            session = CurrentSession;
            if (session != null)
            { return true; }
            // Callers get both a trace entry and an error message event when no session exists;
            // the out value is then null.
            JoinComponent.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
            UpdateAssembly(new ErrorMessageEventArgs("Service has no current session.", 15));
            return false;
        }
        #endregion


        #region Service methods
        /// <summary>
        /// Cancels the current <see cref="AsyncQueryT"/> session and starts a new one.
        /// </summary>
        /// <returns><value>True</value> if session successfully started; <value>false</value> otherwise.</returns>
        public bool StartSession(SubjectCollection subjects)
        {
            JoinComponent.TraceEvent(TraceEventType.Start, 0, "StartSession");
            try
            {
                lock (this.sessionLock)
                {
                    // The previous session is torn down before Subjects is replaced, so its
                    // cleanup still sees the old subjects.
                    EndCurrentSession();

                    Subjects = subjects;
                    InitNewSession();
                    // A session that fails to begin is ended by InitNewSession, so no current
                    // session means the start failed.
                    return CurrentSession != null;
                }
            }
            finally
            {
                // The Stop trace is written even when session setup throws.
                JoinComponent.TraceEvent(TraceEventType.Stop, 0, "StartSession");
            }
        }

        /// <summary>
        /// Cancels the current <see cref="AsyncQueryT"/> session.
        /// </summary>
        public void StopSession()
        {
            JoinComponent.TraceEvent(TraceEventType.Start, 0, "StopSession");
            try
            {
                lock (this.sessionLock)
                {
                    EndCurrentSession();

                    // Clearing Subjects makes a later RestartSession return false until
                    // StartSession is called again.
                    Subjects = null;
                }
            }
            finally
            {
                JoinComponent.TraceEvent(TraceEventType.Stop, 0, "StopSession");
            }
        }

        /// <summary>
        /// Cancels the current <see cref="AsyncQueryT"/> session and starts a new one with the current <see cref="Subjects"/>.
        /// </summary>
        /// <returns><value>True</value> if session successfully started; <value>false</value> otherwise.</returns>
        public bool RestartSession()
        {
            JoinComponent.TraceEvent(TraceEventType.Information, 0, "RestartSession");
            lock (this.sessionLock)
            {
                // New session can only be initialised if we have subjects
                if (Subjects == null)
                {
                    JoinComponent.TraceEvent(TraceEventType.Verbose, 0, "RestartSession failed: no subjects");
                    return false;
                }

                // The old session is only ended after the subjects check, so a failed restart
                // leaves the current session running.
                EndCurrentSession();

                InitNewSession();
                return CurrentSession != null;
            }
        }

        /// <summary>
        /// Initialises a new <see cref="AsyncQueryT"/> session.
        /// </summary>
        private void InitNewSession()
        {
            JoinComponent.TraceEvent(TraceEventType.Start, 0, "InitNewSession");
            try
            {
                var param = this.Subjects;
                if (param == null)
                {
                    // Start and Restart guarantee Subjects is set before calling, so this only
                    // fires if a null collection was passed to StartSession.
                    throw new InvalidOperationException("New session can not be initialised because no subjects are specified");
                }

                CurrentSession = FindPlugin(param.Style);
                // The publish hook runs before the session begins, so derived classes can attach
                // to it first.
                PublishForm(CurrentSession);

                // A session that fails to begin is ended and disposed at once, so it never
                // remains as CurrentSession.
                if (CurrentSession.DetachBuilderAndTestStream(param))
                {
                    CleanAddin(CurrentSession);

                    JoinComponent.TraceEvent(TraceEventType.Verbose, 0, "InitNewSession: session has begun successfully");
                }
                else
                {
                    JoinComponent.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                    EndCurrentSession();
                }
            }
            finally
            {
                JoinComponent.TraceEvent(TraceEventType.Stop, 0, "InitNewSession");
            }
        }

        /// <summary>
        /// Ends a <see cref="FunctionScopeRegistryTree"/> <see cref="AsyncQueryT"/> and sets the
        /// current session to <c>null</c> if it has ended.
        /// </summary>
        private void EndCurrentSession()
        {
            JoinComponent.TraceEvent(TraceEventType.Start, 0, "EndCurrentSession");
            try
            {
                if (CurrentSession != null)
                {
                    // Order matters: derived classes detach first, then the session is stopped,
                    // then disposed, and only then cleared.
                    CleanOptions(CurrentSession);
                    CurrentSession.SearchConfigAndTestStream();
                    CurrentSession.Dispose();
                    // Cleared after disposal so QuoteTextFile reports no session rather than
                    // handing out a disposed one.
                    CurrentSession = null;
                }
            }
            finally
            {
                JoinComponent.TraceEvent(TraceEventType.Stop, 0, "EndCurrentSession");
            }
        }
        #endregion


        #region Protected virtual methods
        protected virtual void PublishForm(AsyncQueryT session) { }

        protected virtual void CleanAddin(AsyncQueryT session) { }

        protected virtual void CleanOptions(AsyncQueryT session) { }
        #endregion


        #region IService
        protected override void DeleteAssembly(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // This ends the session without taking sessionLock.
                    EndCurrentSession();
                }
            }
            finally
            {
                base.DeleteAssembly(disposing);
            }
        }

        #endregion
    }
}
