namespace RoutingEngine.ClientServices {
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using PRIRORA.UtilsLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;
    using PRIRORA.NetworkUtils.Platform;
    using PRIRORA.Routing.Remote;
    using PRIRORA.RemotingFramework;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;

    /// <summary>
    ///     Base class for arbitrary subjects-to-domains mapping service, based on ServiceWithCallback
    /// </summary>
    /// <typeparam name="T">Class representing a session.</typeparam>
    /// <typeparam name="TCallback">Interface for the callback.</typeparam>
    internal abstract class ServicesWithCallback<T, TCallback>
          : ServiceWithCallback<TCallback>
          , IMultipleSessionService, IKeepAlive, ISessionContext where T : Session where TCallback : class {
        /// <summary>
        /// The layer this family of services registers under.
        /// </summary>
        public const Layers ServiceLayer = Layers.Model;

        /// <summary>
        ///     Creates a subject-to-domains mapping service with given trace source.
        /// </summary>
        /// <param name="name">Service name.</param>
        /// <param name="trace">Service trace.</param>
        protected ServicesWithCallback(string name, SeverityTraceSource trace)
              : base(name, trace) {
            Trace = trace;
        }

        public SeverityTraceSource Trace { get; }
        public Router RoutingContext => Router.Instance;

        public abstract void SendMessage(MsgEventArgs message);

        /// <param name="subject"> Subject to map onto its domain.</param>
        /// <returns>
        ///     Domain representing the subject if any, otherwise null.
        /// </returns>
        public Domain ConvertSubjectToDomain(Subject subject) {
            // Returns null when the subject has no domain.
            return DatabaseSettingsActivityQueue.Instance.ViewOptions(subject);
        }

        /// <summary>
        ///     Sessions dictionary
        /// </summary>
        private Dictionary<int, T> CurrentSessions { get; } = new Dictionary<int, T>();

        /// <summary>
        ///     Sessions subject collection dictionary.
        /// </summary>
        private Dictionary<int, SubjectCollection> Subjects { get; } = new Dictionary<int, SubjectCollection>();

        /// <summary>
        ///     Syncing variable
        /// </summary>
        private readonly object _locker = new object();

        /// <summary>
        /// Sets true is sessionCounter was found successfully.
        /// </summary>
        /// <param name="id">Session ID.</param>
        /// <param name="sessionCounter">Output session</param>
        /// <returns></returns>
        protected bool CheckReference(int id, out T sessionCounter) {
            lock (_locker) {
                if (!CurrentSessions.TryGetValue(id, out sessionCounter)) {
                    return false;
                }
            }

            if (sessionCounter != null) {
                return true;
            }

            Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
            SendMessage(new ErrorMsgEventArgs("Service has no current session.", PRIRORA.NetworkTypes.MsgAssignerArgs.StatusMessageDuration.Short));
            return false;
        }

        /// <summary>
        /// Replaces any existing session with the same id. The subjects are stored before the
        /// session is initialised because InitNewSession reads them from Subjects. Exceptions and
        /// a session that fails to begin are logged and reported as false.
        /// </summary>
        public bool StartSession(SubjectCollection subjects, int sessionId) {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"StartSession called with sessionId {sessionId}");

            try {
                ThreadManager.AddAndSetDebugName("Service.StartSession");

                lock (_locker) {
                    DestroySessionIfExists(sessionId);
                    Subjects[sessionId] = subjects;
                    return InitNewSession(sessionId);
                }
            } catch (Exception exception) {
                Trace.TraceEvent(TraceEventType.Error, 0, $"StartSession: Encountered exception: {exception}");
            } finally {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Destroys the session and forgets its subjects, so a later RestartSession for this id
        /// returns false.
        /// </summary>
        public void StopSession(int sessionId) {
            try {
                ThreadManager.AddAndSetDebugName("Service.StopSession");

                lock (_locker) {
                    DestroySessionIfExists(sessionId);

                    if (!Subjects.Remove(sessionId)) {
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                              $"{nameof(StopSession)}: could not remove subject for ID {sessionId} as it does not exist.");
                    }
                }
            } catch (Exception exception) {
                Trace.TraceEvent(TraceEventType.Error, 0, $"StopSession: Encountered exception: {exception}");
            } finally {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Rebuilds the session from the subjects stored by StartSession. Returns false when the id
        /// was never started or has been stopped.
        /// </summary>
        public bool RestartSession(int sessionId) {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"RestartSession called with sessionId {sessionId}");
            try {
                ThreadManager.AddAndSetDebugName("Service.RestartSession");

                lock (_locker) {
                    if (!Subjects.ContainsKey(sessionId)) {
                        return false;
                    }

                    DestroySessionIfExists(sessionId);
                    InitNewSession(sessionId);
                    return true;
                }
            } catch (Exception exception) {
                Trace.TraceEvent(TraceEventType.Error, 0, $"RestartSession: Encountered exception: {exception}");
            } finally {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// The session is registered before Begin runs. If Begin fails, the session stays
        /// registered without input subjects, DoNewSessionInitialization is skipped and false is
        /// returned.
        /// </summary>
        private bool InitNewSession(int id) {
            Trace.TraceEvent(TraceEventType.Verbose, 0, $"InitNewSession called with sessionId {id}.");

            if (!Subjects.TryGetValue(id, out var subjects) || subjects == null) {
                throw new InvalidOperationException(
                      "New session can not be initialised because no subjects are specified");
            }

            // Must be called with _locker held.
            var session = CreateUnitializedSession(subjects.Style, id);
            CurrentSessions[id] = session;

            InitUninitializedSession(session);
            if (!session.Begin(subjects)) {
                Trace.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                return false;
            }

            DoNewSessionInitialization(session);
            return true;
        }

        /// <summary>
        ///     Destroys all the current sessions.
        /// </summary>
        private void DestroySessions() {
            // Snapshot of the keys, because DestroySessionIfExists removes entries while
            // iterating.
            lock (_locker) {
                foreach (var sessionId in CurrentSessions.Keys.ToArray()) {
                    DestroySessionIfExists(sessionId);
                }
            }
        }

        /// <summary>
        ///     Destroys the current session with the specified id.
        /// </summary>
        /// <param name="id">The ID of the session to destroy.</param>
        /// <remarks>
        ///     Does nothing if no session with the specified ID exists.
        /// </remarks>
        private void DestroySessionIfExists(int id) {
            if (!CurrentSessions.TryGetValue(id, out var session)) {
                return;
            }

            // Derived classes get the still-registered session before it is removed, ended and
            // disposed.
            DoSessionDoomsday(session);
            CurrentSessions.Remove(id);
            session.End();
            session.Dispose();
        }

        /// <summary>
        ///     Inits a session uninitialized by base class.
        /// </summary>
        /// <param name="session">The session to init.</param>
        /// <remarks>
        ///     The caller must guarantee the session is not null.
        /// </remarks>
        protected virtual void InitUninitializedSession(T session) {
            // Base implementation leaves this empty.
        }

        /// <summary>
        ///     Performs new session initialization after it is fully ready for use.
        /// </summary>
        /// <param name="session">The session to work with.</param>
        /// <remarks>
        ///     The caller must guarantee the session is not null.
        /// </remarks>
        protected virtual void DoNewSessionInitialization(T session) {
            // Base implementation leaves this empty.
        }

        /// <summary>
        ///     Creates a unitialized session.
        /// </summary>
        /// <param name="style">The style of the session's subjects.</param>
        /// <param name="id">The ID to use for the new session.</param>
        protected abstract T CreateUnitializedSession(SubjectStyle style, int id);

        /// <summary>
        ///     Performs necessary preparations to destroy the session, if possible before freeing its resources.
        /// </summary>
        /// <param name="session">The session to perform preparations for.</param>
        /// <remarks>
        ///     The caller must guarantee the session is not null.
        /// </remarks>
        protected virtual void DoSessionDoomsday(T session) {
            // Base implementation leaves this empty.
        }

        protected override void Dispose(bool disposing) {
            try {
                if (disposing) {
                    // Managed sessions are torn down only on explicit disposal. The base class is
                    // disposed even if that teardown throws.
                    DestroySessions();
                }
            } finally {
                base.Dispose(disposing);
            }
        }
    }
}
