/*
 * Holds a single routing session for a routing function and relays its resources to the routing
 * engine. ShowDevice builds a session through the abstract ReplaceToolbar, hooks its domain add
 * and remove events and starts it. On success it sends a Route request with the session's subjects
 * and domains. SaveStub unhooks, clears and disposes the session. While hooked, SelectIcon and
 * ShowDatabase forward each domain change through SortVector as an AddDomains or RemoveDomains
 * request.
 */
using System;
using System.Linq;
using PRIRORA.RoutingEngine;
using PRIRORA.AudioServer;
using PRIRORA.NetworkTypes.Routing;
using PRIRORA.NetworkTypes.RoutingAssignerArgs;

namespace AudioServer
{
    // Base class for functions that have routing equality
    internal abstract class MethodScope<TProjectManager> : MethodInfo
        where TProjectManager: FormProviderAspectToken
    {
        private TProjectManager uriHandle;

        protected MethodScope(TreeNodeSet e)
            : base(e)
        {
        }

        protected TProjectManager CurrentSession
        {
            get { return uriHandle; }
            private set { uriHandle = value; }
        }

        /// <summary>
        /// Sealed, so every derived class keeps this start sequence; the finally block writes the
        /// Stop trace even when an exception escapes.
        /// </summary>
        protected sealed override void ShowDevice(SubjectCollection subjects)
        {
            #region Contract
            if(subjects == null)
            {
                throw new ArgumentNullException("subjects");
            }

            #endregion

            SortPlugin.TraceEvent(
                System.Diagnostics.TraceEventType.Start,
                0,
                "InitNewSession");
            try
            {
                CurrentSession = ReplaceToolbar(subjects.Style);
                // Handlers are attached before ReduceAssembly, so domain events raised while the
                // session starts are already forwarded.
                CurrentSession.uriCache += SelectIcon;
                CurrentSession.previousHandler += ShowDatabase;
                if (!CurrentSession.ReduceAssembly(subjects))
                {
                    // Failed to start the routing session
                    SortPlugin.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitNewSession failed: session failed to begin");
                    // On this early return and the next one, CurrentSession stays assigned with
                    // its handlers attached, so SaveStub still detaches and disposes it.
                    return;
                }

                WindowConverterAspectToken pRMO = CurrentSession.ListPane;
                if(pRMO == null)
                {
                    SortPlugin.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "InitNewSession failed: session began but has no resources");
                    return;
                }


                SortPlugin.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "InitNewSession: sending session resources");

                // The request's subjects copy the incoming collection with its style plus
                // pRMO.SearchComponent(), and its domains come from UncheckRegistry.
                SortVector.UncheckQueue(
                    new RoutingValueEventArgs
                        {
                            Request = RoutingRequest.Route, 
                            Subjects = new SubjectCollection(subjects, subjects.Style, pRMO.SearchComponent()), 
                            Domains = pRMO.UncheckRegistry
                        });

                SortPlugin.TraceEvent(
                    System.Diagnostics.TraceEventType.Verbose,
                    0,
                    "InitNewSession: session has begun successfully");
            }
            finally
            {
                SortPlugin.TraceEvent(
                    System.Diagnostics.TraceEventType.Stop,
                    0,
                    "InitNewSession");
            }
        }

        /// <summary>
        /// With no session held, this only writes the Start and Stop traces.
        /// </summary>
        protected sealed override void SaveStub()
        {
            SortPlugin.TraceEvent(
                System.Diagnostics.TraceEventType.Start,
                0,
                "EndCurrentSession()");

            if (CurrentSession != null)
            {
                // Handlers are removed before ClearStore and Dispose, so domain events raised by
                // those calls are not forwarded to the routing engine.
                CurrentSession.uriCache -= SelectIcon;
                CurrentSession.previousHandler -= ShowDatabase;
                CurrentSession.ClearStore();
                CurrentSession.Dispose();
                CurrentSession = default(TProjectManager);
            }

            SortPlugin.TraceEvent(
                System.Diagnostics.TraceEventType.Stop,
                0,
                "EndCurrentSession()");
        }

        protected abstract TProjectManager ReplaceToolbar(SubjectStyle style);

        /// <summary>
        /// Forwards added domains as an AddDomains request; ToArray takes a new array of the
        /// domains at the moment of the event.
        /// </summary>
        private void SelectIcon(Object subject, RegistryStreamAspectToken argv)
        {
            SortVector.UncheckQueue(
                new RoutingValueEventArgs
                    {
                        Request = RoutingRequest.AddDomains,
                        Domains = argv.AttachFile.ToArray()
                    });
        }

        private void ShowDatabase(Object subject, RegistryStreamAspectToken argv)
        {
            SortVector.UncheckQueue(
                new RoutingValueEventArgs
                    {
                        Request = RoutingRequest.RemoveDomains,
                        Domains = argv.AttachFile.ToArray()
                    });
        }
    }
}
