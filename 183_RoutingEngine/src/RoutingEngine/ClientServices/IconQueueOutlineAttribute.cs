/*
 * Base for a service that runs several independent sessions, keyed by an integer id. It keeps two
 * maps: the subjects last given for each id, and the live session object built from them.
 * StartSession, StopSession and RestartSession each take syncRoot, tag the thread with a debug
 * name, and trace any exception instead of throwing. The concrete service creates sessions through
 * ExtractDeployment and can hook in at three points: after creation, after a successful begin, and
 * before unload. Disposing the service unloads every session that is still live.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Remote.Querying;
using PRIRORA.RoutingEngine;
using PRIRORA.RoutingEngine.ClientServices;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    internal abstract class IconQueueOutlineAttribute<TSession, TCallback>
        : ServiceWithCallback<TCallback>, IMultipleSessionService, IKeepAlive, ISessionContext
        where TSession : ProcessEditorOutlineAttribute
        where TCallback : class
    {
        public const PRIRORA.SolraLor.Layers versionCount = PRIRORA.SolraLor.Layers.Layer2;
        private readonly SeverityTraceSource trace;

        protected IconQueueOutlineAttribute(string name, SeverityTraceSource traceChannel) : base(name, traceChannel)
        {
            trace = traceChannel;
        }

        public SeverityTraceSource Trace => trace;
        public Router RoutingContext => Router.Instance;

        public Domain ConvertSubjectToDomain(Subject subject)
        {
            // Lets sessions use this service as their ISessionContext for subject lookup, by
            // delegating to the shared ProjectLoaderOutlineAttribute instance.
            return ProjectLoaderOutlineAttribute.Instance.ExitToolbox(subject);
        }

        /// <summary>
        /// syncRoot guards both maps. Subjects outlive a session, so RestartSession can rebuild it,
        /// while CurrentSessions holds only sessions that are live.
        /// </summary>
        private readonly object syncRoot = new object();
        private readonly Dictionary<int, TSession> currentSessions = new Dictionary<int, TSession>();
        private readonly Dictionary<int, SubjectCollection> sessionSubjects = new Dictionary<int, SubjectCollection>();

        private Dictionary<int, TSession> CurrentSessions => currentSessions;
        private Dictionary<int, SubjectCollection> Subjects => sessionSubjects;

        protected bool HideDrive(int sessionId, out TSession ctx)
        {
            // Returns false for an unknown id without side effects. An id mapped to a null session
            // also returns false, but first reports an error to the trace and to the client.
            if (!CurrentSessions.TryGetValue(sessionId, out ctx)) { return false; }
            if (ctx != null) { return true; }
            Trace.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
            SendMessage(new ErrorMsgEventArgs("Service has no current session.",
                MsgAssignerArgs.StatusMessageDuration.FourSeconds));
            return false;
        }

        public bool StartSession(SubjectCollection subjects, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"Service.{nameof(StartSession)}");

                lock (syncRoot)
                {
                    // Any session already running under this id is stopped and disposed first. Its
                    // subjects are then replaced.
                    UnloadSession(sessionId);
                    // The subjects are stored before initialisation. A null collection stays
                    // stored even though InitNewSession then throws and this method returns false.
                    Subjects[sessionId] = subjects;
                    InitNewSession(sessionId);
                    return true;
                }
            }
            catch (Exception e) { Trace.TraceEvent(TraceEventType.Error, 0, $"StartSession: Encountered exception: {e}"); }
            finally { ThreadManager.ClearDebugName(); }

            return false;
        }

        public void StopSession(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"Service.{nameof(StopSession)}");

                lock (syncRoot)
                {
                    // The session is unloaded before its subjects are dropped. A missing subjects
                    // entry is only worth a verbose trace, so stopping an unknown id is harmless.
                    UnloadSession(sessionId);

                    if (!Subjects.Remove(sessionId))
                    {
                        Trace.TraceEvent(TraceEventType.Verbose, 0,
                            $"{nameof(StopSession)}: could not remove subject for ID {sessionId} as it does not exist.");
                    }
                }
            }
            catch (Exception e) { Trace.TraceEvent(TraceEventType.Error, 0, $"StopSession: Encountered exception: {e}"); }
            finally { ThreadManager.ClearDebugName(); }
        }

        public bool RestartSession(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName($"Service.{nameof(RestartSession)}");

                lock (syncRoot)
                {
                    // Restart reuses the stored subjects, so it fails for an id that was never
                    // started or has been stopped.
                    if (!Subjects.ContainsKey(sessionId)) { return false; }

                    UnloadSession(sessionId);
                    InitNewSession(sessionId);
                    return true;
                }
            }
            catch (Exception e) { Trace.TraceEvent(TraceEventType.Error, 0, $"RestartSession: Encountered exception: {e}"); }
            finally { ThreadManager.ClearDebugName(); }

            return false;
        }

        /// <summary>
        /// Must run under syncRoot. A missing or null subjects entry throws; the public callers
        /// catch this and return false.
        /// </summary>
        private void InitNewSession(int sessionId)
        {
            if (!Subjects.TryGetValue(sessionId, out SubjectCollection subjects) || (subjects == null))
            {
                throw new InvalidOperationException("New session can not be initialised because no subjects are specified");
            }

            TSession ctx = ExtractDeployment(subjects.Style, sessionId);
            // The session is registered before it begins. If Begin fails, it stays in
            // CurrentSessions, so a later unload still stops and disposes it.
            CurrentSessions[sessionId] = ctx;

            FreeMenu(ctx);

            // A failed begin is only traced. PublishMenuItem is skipped, and the caller is not
            // told.
            if (!ctx.DeployMemoryAndReplacePage(subjects))
            {
                Trace.TraceEvent(TraceEventType.Error, 0,
                    $"{nameof(InitNewSession)} failed: session failed to begin");
                return;
            }

            PublishMenuItem(ctx);
        }

        protected abstract TSession ExtractDeployment(SubjectStyle subjectStyle,
            int sessionId);

        private void UnloadAllSessions()
        {
            lock (syncRoot)
            {
                // UnloadSession removes entries from CurrentSessions. Enumerating the live Keys
                // collection directly would therefore throw on modification, so the loop runs over
                // the result of RegisterTreeNode instead.
                foreach (int key in CurrentSessions.Keys.RegisterTreeNode())
                {
                    UnloadSession(key);
                }
            }
        }

        private void UnloadSession(int sessionId)
        {
            if (!CurrentSessions.TryGetValue(sessionId, out TSession ctx)) { return; }
            // The pre-unload hook runs while the session is still registered and not yet stopped.
            ListFunction(ctx);
            // The entry is removed before the session is stopped and disposed, so lookups such as
            // HideDrive no longer find a session that is being torn down.
            CurrentSessions.Remove(sessionId);

            // Order of operations is important here. Unloading should happen before the session is
            // disposed of.
            ctx.UncheckAssemblyAndReplacePage();
            ctx.Dispose();
        }

        public abstract void SendMessage(MsgEventArgs message);

        /// <summary>
        /// Function to execute after a new session is created, before it begins. Does nothing by default but can be
        /// overridden.
        /// </summary>
        /// <param name="inputSession">The newly-created session.</param>
        protected virtual void FreeMenu(TSession inputSession) { }

        /// <summary>
        /// Function to execute after a session has begun successfully. Does nothing by default but can be
        /// overridden.
        /// </summary>
        /// <param name="outputSession">The session that has begun.</param>
        protected virtual void PublishMenuItem(TSession outputSession) { }

        /// <summary>
        /// Function to execute before a session is unloaded. Does nothing by default but can be
        /// overridden.
        /// </summary>
        /// <param name="outputSession">The session to be unloaded.</param>
        protected virtual void ListFunction(TSession outputSession) { }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Sessions are unloaded only on explicit disposal; the base class is disposed in
                // every case.
                if (disposing) { UnloadAllSessions(); }
            }
            finally { base.Dispose(disposing); }
        }
    }
}
