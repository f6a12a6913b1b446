/*
 * Holds at most one current session object of the generic type and replaces it under a lock.
 * StartSession, StopSession and RestartSession each end any current session before doing anything
 * else. A new session is built from the stored subjects' Style by the abstract
 * DisconnectDirectory, begun with UpdateActivity, and dropped at once if beginning fails.
 * Subclasses hook in through ConnectAddin before begin, FreeMenu after a successful begin and
 * LoadNode before a session is ended, while errors are traced on colorLength and forwarded to an
 * optional diagnostics handler.
 */
using System.Diagnostics;
using Routing.Remote;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;
using PRIRORA.NetworkUtils;
using PRIRORA.Routing.Remote;
using PRIRORA.Routing.Simulators;
using PRIRORA.RoutingEngine;

namespace RoutingEngine.ClientServices
{
    public abstract class ConnectionDictionaryServerLayout<nextPropStore> : KeepAliveService, IService, IKeepAlive,
        PaneListServerLayout where nextPropStore : ActionScopeServerLayout
    {
        public const Layers queryDisposed = Layers.ShowOptionsList;
        /// <summary>
        /// Guards the three public session methods, so one caller can't end a session while another
        /// is creating its replacement; the private helpers they call take no lock of their own and
        /// rely on being called inside it.
        /// </summary>
        private readonly object
            activeWindow = new object();

        private SubjectCollection userDataInitialized;
        private IHandlesServiceDiagnostics optionsList;
        private nextPropStore parentData;
        private Layers messageInitialized = Layers.ShowOptionsList;

        /// <summary>
        /// Trace sink for every Start/Stop pair and error in this class; it is used without a null
        /// check, so an override must not return null.
        /// </summary>
        public abstract TraceSource colorLength { get; }

        public SubjectCollection Subjects
        {
            get { return userDataInitialized; }
            private set { userDataInitialized = value; }
        }

        /// <summary>
        /// Factory for a new, not yet begun session for the given subject style; its result becomes
        /// the current session and is dereferenced right after, so it must not be null.
        /// </summary>
        protected abstract nextPropStore DisconnectDirectory(SubjectStyle subjectStyle);

        public virtual IHandlesServiceDiagnostics DiagnosticsHandler
        {
            get { return optionsList; }
            set { optionsList = value; }
        }

        public Layers AllocatePage
        {
            get { return messageInitialized; }
            set { messageInitialized = value; }
        }

        public TemplateListServerLayout AddPackage
        {
            get { return Router.CleanAddin; }
        }

        public void FormatSymbol(MsgEventArgs message)
        {
            // Read once into a local, so a handler swapped to null between the check and the call
            // can't cause a null dereference.
            var d = DiagnosticsHandler;
            if (d != null)
            {
                d.ProcessMessage(message);
            }
        }

        public Domain UnregisterFunction(Subject subject)
        {
            return PluginAttributeServerLayout.Instance.CleanXmlFile(subject);
        }

        private nextPropStore CurrentSession
        {
            get { return parentData; }
            set { parentData = value; }
        }

        /// <summary>
        /// Try-style access to the current session: returns true with d set, or traces an error,
        /// sends an ErrorMsgEventArgs with code 15 to the diagnostics handler and returns false
        /// with d null.
        /// </summary>
        protected bool BatchBuildDomain(out nextPropStore d)
        {
            d = CurrentSession;
            if (d != null)
            {
                return true;
            }

            colorLength.TraceEvent(TraceEventType.Error, 0, "Service has no current session.");
            FormatSymbol(new ErrorMsgEventArgs("Service has no current session.", 15));
            return false;
        }

        /// <summary>
        /// Any existing session is always ended before the new subjects are stored and the new
        /// session is created. Returns false if the session fails to begin.
        /// </summary>
        public bool StartSession(SubjectCollection subjects)
        {
            colorLength.TraceEvent(TraceEventType.Start, 0, "StartSession");
            try
            {
                lock (activeWindow)
                {
                    // Ending first disposes the old session before Subjects is overwritten; if
                    // subjects is null, QuoteBookmark throws InvalidOperationException after the
                    // old session is gone, and the finally still writes the Stop trace.
                    UnregisterQueue();
                    Subjects = subjects;
                    QuoteBookmark();
                    // False when begin failed, because QuoteBookmark then clears CurrentSession.
                    return CurrentSession != null;
                }
            }
            finally
            {
                colorLength.TraceEvent(TraceEventType.Stop, 0, "StartSession");
            }
        }

        public void StopSession()
        {
            colorLength.TraceEvent(TraceEventType.Start, 0, "StopSession");
            try
            {
                lock (activeWindow)
                {
                    UnregisterQueue();
                    // Clearing Subjects makes a later RestartSession return false until
                    // StartSession is called again.
                    Subjects = null;
                }
            }
            finally
            {
                colorLength.TraceEvent(TraceEventType.Stop, 0, "StopSession");
            }
        }

        public bool RestartSession()
        {
            colorLength.TraceEvent(TraceEventType.Information, 0, "RestartSession");
            lock (activeWindow)
            {
                // Checked here so a restart without subjects returns false instead of letting
                // QuoteBookmark throw.
                if (Subjects == null)
                {
                    colorLength.TraceEvent(TraceEventType.Verbose, 0, "RestartSession failed: no subjects");
                    return false;
                }

                UnregisterQueue();
                QuoteBookmark();
                return CurrentSession != null;
            }
        }

        private void QuoteBookmark()
        {
            colorLength.TraceEvent(TraceEventType.Start, 0, "InitNewSession");
            try
            {
                SubjectCollection d = Subjects;
                if (d == null)
                {
                    throw new System.InvalidOperationException(
                        "New session can not be initialised because no subjects are specified");
                }

                CurrentSession = DisconnectDirectory(d.Style);
                // ConnectAddin runs before UpdateActivity. If begin fails, FreeMenu is skipped and
                // the session is ended at once, so it never stays current.
                ConnectAddin(CurrentSession);
                nextPropStore e = CurrentSession;
                if (!e.UpdateActivity(d))
                {
                    colorLength.TraceEvent(TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                    // Ending the failed session runs LoadNode, TestDomain and Dispose on it, so
                    // subclasses get LoadNode even for a session whose begin failed.
                    UnregisterQueue();
                    return;
                }

                FreeMenu(CurrentSession);
                colorLength.TraceEvent(TraceEventType.Verbose, 0,
                    "InitNewSession: session has begun successfully");
            }
            finally
            {
                colorLength.TraceEvent(TraceEventType.Stop, 0, "InitNewSession");
            }
        }

        private void UnregisterQueue()
        {
            colorLength.TraceEvent(TraceEventType.Start, 0, "EndCurrentSession");
            try
            {
                // The null check makes ending idempotent, so with no session only the Start/Stop
                // trace is written; otherwise LoadNode sees the session before TestDomain and
                // Dispose, and the reference is cleared last.
                if (CurrentSession != null)
                {
                    LoadNode(CurrentSession);
                    CurrentSession.TestDomain();
                    CurrentSession.Dispose();
                    CurrentSession = null;
                }
            }
            finally
            {
                colorLength.TraceEvent(TraceEventType.Stop, 0, "EndCurrentSession");
            }
        }

        protected virtual void ConnectAddin(nextPropStore d)
        {
        }

        protected virtual void FreeMenu(nextPropStore d)
        {
        }

        protected virtual void LoadNode(nextPropStore d)
        {
        }
    }
}
