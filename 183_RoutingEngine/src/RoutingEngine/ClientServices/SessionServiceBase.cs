using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.RoutingEngine.ClientServices.Subjects;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices {
    /// <summary>
    /// Base class for remoting services that keep one routing session per session identifier.
    /// </summary>
    /// <typeparam name="TSession">The type of session created for each session identifier.</typeparam>
    /// <typeparam name="TCallback">Callback interface for this service.</typeparam>
    internal abstract class SessionServiceBase<TSession, TCallback> :
        ServiceWithCallback<TCallback>,
        ISessionContext
        where TSession : RoutingSessionBase where TCallback : class {
        /// <summary>The default routing layers.</summary>
        public const Layers DefaultRoutingLayers = Layers.Two;

        /// <summary>
        /// The object used for sync.
        /// </summary>
        private readonly object syncObject = new object();
        /// <summary>
        /// Collection of sessions
        /// </summary>
        private readonly Dictionary<int, TSession> sessions = new Dictionary<int, TSession>();
        private readonly SeverityTraceSource trace;
        private Layers routingLayers = Layers.Two;
        private SubjectCollection subjects;
        private bool lastBeginSucceeded;

        /// <summary>
        /// Sends a message over to the client.
        /// </summary>
        /// <param name="message">msg.</param>
        public abstract void SendMessage(MsgEventArgs message);
        /// <summary>
        /// Creates the session object used by <see cref="StartSession"/> and <see cref="RestartSession"/>.
        /// </summary>
        /// <param name="style">The style of the subjects for the session.</param>
        /// <param name="sessionId">The session identifier.</param>
        /// <returns>The new session.</returns>
        protected abstract TSession CreateSession(SubjectStyle style, int sessionId);

        /// <summary>Initializes a new instance of the <see cref="SessionServiceBase{TSession,TCallback}" /> class.</summary>
        /// <param name="serviceName">The name for the service.</param>
        /// <param name="traceSource">Object that provides a <see cref="SeverityTraceSource"/> instance for diagnostics/logging.</param>
        protected SessionServiceBase(string serviceName, SeverityTraceSource traceSource)
            : base(serviceName, traceSource) {
            trace = traceSource;
        }

        public SeverityTraceSource Trace {
            get { return trace; }
        }

        /// <summary>
        /// Gets the set of subjects for the session.
        /// </summary>
        public SubjectCollection Subjects {
            get { return subjects; }
            private set { subjects = value; }
        }

        public Layers RoutingLayers {
            get { return routingLayers; }
            set { routingLayers = value; }
        }

        public Router RoutingContext {
            get { return Router.Instance; }
        }

        public Domain ConvertSubjectToDomain(Subject subject) {
            return SubjectToDomainConverter.Instance.GetDomain(subject);
        }

        /// <summary>
        /// Gets the sessions keyed by their session identifier.
        /// </summary>
        private Dictionary<int, TSession> CurrentSessions {
            get { return sessions; }
        }

        /// <summary>
        /// Helper method to try to access the current session for a remoting method call.
        /// </summary>
        /// <param name="sessionId">The id of the session for the method call to be accessed.</param>
        /// <param name="session">The session, if one was found.</param>
        /// <returns>Whether the session was able to be obtained for accessing from this method call.</returns>
        protected bool TryGetSession(int sessionId, out TSession session) {
            // A missing entry is a normal miss and is reported silently; only a stored null entry
            // is traced and sent back to the client as an error.
            lock (syncObject) {
                if (!CurrentSessions.TryGetValue(sessionId, out session)) {
                    return false;
                }
            }

			if (session != null) {
                return true;
            }

			Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
			SendMessage(new ErrorMsgEventArgs("Service has no current session.", MsgAssignerArgs.StatusMessageDuration.Long));
			return false;
        }

        /// <summary>
        /// Remote method to start a new session.
        /// </summary>
        /// <param name="subjects">The desired set of subjects for the session.</param>
        /// <param name="sessionId">The identifier for the new session</param>
        /// <returns><c>true</c> if the session was successfully initialized; <c>false</c> otherwise.</returns>
        public bool StartSession(SubjectCollection subjects, int sessionId) {
            lock (syncObject) {
                    // Ending the old session first lets it see the previous Subjects while it
                    // ends; assigning Subjects before this would end the old session against the
                    // new set.
                    SaveSessionNoLock(sessionId); // can remove preceding session if one exists. Call before mutating Subjects
                    Subjects = subjects;
                    // Every new session takes its subjects from the single shared Subjects field,
                    // so all session identifiers in this service share one subject set.
                    InitNewSessionNoLock(sessionId);
                    return lastBeginSucceeded;
            }
        }

        /// <summary>
        /// Remote method to stop the session.
        /// </summary>
        /// <param name="sessionId">The identifier of the session to stop.</param>
        public void StopSession(int sessionId) {
            lock (syncObject) {
                    SaveSessionNoLock(sessionId);
                    Subjects = null;
            }
        }

        /// <summary>
        /// Remote method for supporting sub session changes.
        /// </summary>
        /// <param name="sessionId">The new identifier for the session.</param>
        /// <returns><c>true</c> if there was a previous session initialized that could be shifted, <c>false</c> otherwise.</returns>
        public bool RestartSession(int sessionId) {
            lock (syncObject) {
                    // A restart is only possible after StartSession has set Subjects and before
                    // StopSession clears them.
                    if (Subjects == null) {
                        return false;
                    }
                    // Ending an existing session under the same identifier before creating its
                    // replacement keeps at most one session per identifier.
                    SaveSessionNoLock(sessionId); // save any operations on the current session
                    InitNewSessionNoLock(sessionId); // create new session
                    return true;
            }
        }

        // Init new session - this may be a restart and not always a 'brand new' session
        private void InitNewSessionNoLock(int sessionId) {
            var subjects = Subjects;
            if (subjects == null) {
                throw new InvalidOperationException("New session can not be initialised because no subjects are specified");
            }

            var session = CreateSession(subjects.Style, sessionId);
            // The session is stored before Begin runs, so a session whose Begin fails stays in the
            // dictionary and is ended and disposed by the next save for that identifier.
            CurrentSessions[sessionId] = session;

            // OnSessionCreated runs for every created session, while OnSessionBegun runs only when
            // Begin succeeds.
            OnSessionCreated(session);

            lastBeginSucceeded = session.Begin(subjects);
            if (!lastBeginSucceeded) {
                Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                return;
            }

            OnSessionBegun(session);
        }

        private void SaveAllSessionsNoLock() {
            // The keys are copied first because SaveSessionNoLock removes entries, and removing
            // while enumerating the live key collection would throw.
            foreach (int sessionId in new List<int>(CurrentSessions.Keys)) {
                SaveSessionNoLock(sessionId);
            }
        }

        // Ends and disposes the session with the given identifier, if there is one
        private void SaveSessionNoLock(int sessionId) {
            TSession session;
            if (!CurrentSessions.TryGetValue(sessionId, out session)) {
                return;
            }

            // OnSessionEnding sees the session while it is still registered and not yet ended.
            OnSessionEnding(session);
            CurrentSessions.Remove(sessionId);

			// End runs before Dispose because Dispose clears the context and mapper that End may
			// still need.
			session.End();
			session.Dispose();
		}

        protected virtual void OnSessionCreated(TSession session) { }

        protected virtual void OnSessionBegun(TSession session) { }

        protected virtual void OnSessionEnding(TSession session) { }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // Sessions are only ended on explicit disposal, and the finally block makes
                    // sure base disposal runs even if ending a session throws. The lock keeps
                    // disposal from interleaving with a start, stop or restart.
                    lock (syncObject) {
                        SaveAllSessionsNoLock();
                    }
                }
            }
            finally {
                base.Dispose(disposing);
            }
        }
    }
}
