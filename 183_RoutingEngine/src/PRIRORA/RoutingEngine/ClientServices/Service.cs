namespace PRIRORA.RoutingEngine.ClientServices
{
    using PRIRORA.SolraLor;
    using PRIRORA.NetworkTypes;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.Routing.Remote;
    using PRIRORA.NetworkTypes.Routing;
    using PRIRORA.NetworkTypes.RoutingAssignerArgs;
    using MsgAssignerArgs = PRIRORA.NetworkTypes.MsgAssignerArgs;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;
    using System;
    using System.Diagnostics;

    /// <summary>
    /// Abstract class for services. Service receives requests from remote clients and invokes
    /// appropriate methods for them
    /// </summary>
    /// <typeparam name="TSession">Type of session that service uses for getting arguments to commands </typeparam>
    /// <typeparam name="TServiceCallback">Derived callback contract that will be used for this service.</typeparam>
    public abstract class Service<TSession, TServiceCallback> : PRIRORA.RemotingFramework.ServiceWithCallback<TServiceCallback>, PRIRORA.Routing.Remote.IService, PRIRORA.NetworkUtils.Platform.IKeepAlive, global::PRIRORA.RoutingEngine.ClientServices.ISessionContext
        where TSession : global::PRIRORA.RoutingEngine.ClientServices.Session
        where TServiceCallback : class
    {
        /// <summary>
        /// Layers that service will listen to by default.
        /// </summary>
        public const PRIRORA.SolraLor.Layers DefaultLayers = Layers.Application;

        #region Fields

        /// <summary>
        /// Guards the subjects and the current session so that start, stop and restart never
        /// interleave; session begin, end and the start and ending hooks all run while it is held.
        /// </summary>
        private readonly object m_dataLock = new object();

        private readonly SeverityTraceSource m_traceSource;
        /// <summary>
        /// Null when no session was ever started or after StopSession; RestartSession relies on
        /// this to refuse a restart.
        /// </summary>
        private SubjectCollection m_subjects;
        private TSession m_currentSession;
        private PRIRORA.SolraLor.Layers m_layers = Layers.Application;

        #endregion // Fields

        #region Constructors

        /// <summary>
        /// Default constructor.
        /// </summary>
        /// <param name="name">Name of service</param>
        /// <param name="traceSource">Source to trace information.</param>
        protected Service(string name, SeverityTraceSource traceSource)
            : base(name, traceSource)
        {
            m_traceSource = traceSource;
        }

        #endregion //Constructors

        #region Properties

        /// <summary>
        /// Gets the trace source of the service.
        /// </summary>
        public SeverityTraceSource Trace
        {
            get
            {
                return m_traceSource;
            }
        }

        /// <summary>
        /// Subjects user is subscribed to.
        /// </summary>
        public SubjectCollection Subjects
        {
            get
            {
                return m_subjects;
            }
            private set
            {
                m_subjects = value;
            }
        }

        /// <summary>
        /// Gets or sets the current session.
        /// </summary>
        private TSession CurrentSession
        {
            get
            {
                return m_currentSession;
            }
            set
            {
                m_currentSession = value;
            }
        }

        /// <summary>
        /// Gets and sets routing layers.
        /// </summary>
        public PRIRORA.SolraLor.Layers RoutingLayers
        {
            get
            {
                return m_layers;
            }
            set
            {
                m_layers = value;
            }
        }

        /// <summary>
        /// Gets routing context associated with service.
        /// </summary>
        public IRoutingContext RoutingContext
        {
            get
            {
                // Always the process-wide router, so every service shares one routing context.
                return Router.Instance;
            }
        }
        #endregion //Properties

        #region Methods

        /// <summary>
        /// Converts a subject to its domain.
        /// </summary>
        /// <param name="subject">Subject to convert.</param>
        /// <returns>Domain of the subject or null.</returns>
        public PRIRORA.SolraLor.Domains.Domain ConvertSubjectToDomain(Subject subject)
        {
            // Delegates to the single converter built by composition; if that component was never
            // composed, Instance is null and this throws.
            return PRIRORA.RoutingEngine.ClientServices.Subjects.RoutingSubjectToDomainConverter.Instance.ConvertSubjectToDomain(subject);
        }


        /// <summary>
        /// This is a centralised method for checking the current session and raising the
        /// correct exception/notifications in the case of invalid operation. This method
        /// is intended for use when a service requires a current session before
        /// it can fulfil a client's request.
        /// </summary>
        /// <param name="session">Current session.</param>
        /// <returns>True if there is a current session.</returns>
        protected bool GetCurrentSession(out TSession session)
        {
            // Reads the field without taking the data lock, so the returned session may be ended
            // by a concurrent stop right after this check.
            session = CurrentSession;
            if (session == null)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
                // The client is told as well as the trace, since a remote caller cannot see the
                // server trace.
                SendMessage(new ErrorMsgEventArgs("Service has no current session.", MsgAssignerArgs.StatusMessageDuration.Long));
                return false;
            }

            return true;
        }

        /// <summary>
        /// Starts a new session for the given subjects.
        /// </summary>
        /// <param name="subjects">Subjects of the session.</param>
        /// <returns>False if the new session failed to begin.</returns>
        public bool StartSession(SubjectCollection subjects)
        {
            // The whole replace sequence runs under one lock so a second start cannot see the old
            // session half torn down.
            lock (m_dataLock)
            {
                // check if no other session exist. If exist, terminate it first.
                EndExistingSession();

                // store arguments.
                Subjects = subjects;

                // create new session
                InitNewSession();

                // A session that failed to begin stays current but has no data, so the result
                // reports that failure.
                return CurrentSession.CanGetData;
            }
        }

        /// <summary>
        /// Stops the current session.
        /// </summary>
        public void StopSession()
        {
            lock (m_dataLock)
            {
                // check if no other session exist. If exist, terminate it first.
                EndExistingSession();

                // clear subjects. no session
                Subjects = null;
            }
        }

        /// <summary>
        /// Restarts the session with the stored subjects.
        /// </summary>
        /// <returns>False if no subjects are stored or the new session failed to begin.</returns>
        public bool RestartSession()
        {
            lock (m_dataLock)
            {
                // Without stored subjects InitNewSession would throw, so this returns false
                // instead.
                if (Subjects == null)
                {
                    return false;
                }

                // check if no other session exist. If exist, terminate it first.
                EndExistingSession();

                // create new session
                InitNewSession();

                return CurrentSession.CanGetData;
            }
        }

        /// <summary>
        /// Requires stored subjects and no current session; callers end the old session first to
        /// satisfy the assertion below.
        /// </summary>
        private void InitNewSession()
        {
            SubjectCollection subjects = Subjects;
            if (subjects == null)
            {
                throw new System.InvalidOperationException("New session can not be initialised because no subjects are specified");
            }

            PriroraAssert.Assert(CurrentSession == null, "CurrentSession == null");

            // The session type depends on the subject style of the stored collection.
            CurrentSession = BuildSession(subjects.Style);

            // configure session
            ConfigureSession(CurrentSession);

            // try to begin session with given domain and 
            // if succeed then create event handler  
            if (!CurrentSession.Begin(subjects))
            {
                // The session stays current even though Begin failed, so the next start or stop
                // still ends and disposes it; HandleSessionStarted is skipped.
                Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                return;
            }

            HandleSessionStarted(CurrentSession);
        }

        private void EndExistingSession()
        {
            if (CurrentSession == null)
            {
                return;
            }

            // The hook runs before End so overrides still see the session's subjects and mappings.
            HandleSessionEnding(CurrentSession);

            CurrentSession.End();
            CurrentSession.Dispose();
            // Clearing the field last keeps later calls from ending or disposing the same session
            // twice.
            CurrentSession = null;
        }

        /// <summary>
        /// This method is called before trying to begin a session. This allows
        /// configuring a session before pulling data from it.
        /// </summary>
        /// <param name="session">Session that will be configured for use.</param>
        protected virtual void ConfigureSession(TSession session)
        {
        }

        /// <summary>
        /// Called after a session has begun.
        /// </summary>
        /// <param name="session">Session that has begun.</param>
        protected virtual void HandleSessionStarted(TSession session)
        {
        }

        /// <summary>
        /// Called before a session ends.
        /// </summary>
        /// <param name="session">Session that is ending.</param>
        protected virtual void HandleSessionEnding(TSession session)
        {
        }

        /// <summary>
        /// Directly sends message without awaiting. User of this overriden method should be
        /// aware that it will be used in callback thread.
        /// </summary>
        /// <param name="message">Message to send.</param>
        public abstract void SendMessage(PRIRORA.NetworkTypes.MsgEventArgs message);

        /// <summary>
        /// Builds a session for the given subject style.
        /// </summary>
        /// <param name="style">Style of the subjects.</param>
        /// <returns>New session.</returns>
        protected abstract TSession BuildSession(SubjectStyle style);

        /// <summary>
        /// Only a managed dispose ends the session; the base dispose runs even if ending throws.
        /// </summary>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    // Takes the data lock, so disposal cannot interleave with a start, stop or
                    // restart.
                    lock (m_dataLock)
                    {
                        EndExistingSession();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        #endregion //Methods

    }

}
