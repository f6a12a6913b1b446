/*
 * Serves manual routing requests for client sessions. Each public method sets a thread debug name,
 * resolves the session id to a WindowLoaderActivityQueue context through CheckReference, and hands
 * the addresses to one method of that context. Exceptions are traced rather than passed on, and
 * the bool methods then report false. A successful MakeRoutes records its address list in
 * mostRecentAddresses, keyed by the signals of its first address. MakeRoutesToMostRecentAddresses
 * looks that list up again by the signals carried by the domain of the session's first subject,
 * and replays it as an additive route. The dictionary belongs to this service instance, which the
 * PerSession behaviour ties to one channel session.
 */
namespace RoutingEngine.ClientServices
{
    using System;
    using System.Collections.Generic;
    using System.ComponentModel.Composition;
    using System.Diagnostics;
    using System.ServiceModel;
    using PRIRORA.SolraLor;
    using PRIRORA.SolraLor.Domains;
    using PRIRORA.NetworkTypes;
    using PRIRORA.RemotingFramework;
    using PRIRORA.Routing.Remote;
    using PRIRORA.Routing.Remote.Routing;
    using PRIRORA.RoutingEngine;
    using PRIRORA.RoutingEngine.ClientServices.Subjects;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Manual-routing service.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class AspectStreamActivityQueue : BuilderServiceActivityQueue, IManualRoutingService
    {
        #region Constants

        private const FailurePolicy DefaultFailurePolicy = FailurePolicy.Reassign;

        private const bool DefaultNotify = false;

        #endregion Constants

        #region Fields

        /// <summary>
        /// The trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ManualRoutingService");

        /// <summary>
        /// The most valid address lists for subject signals.
        /// </summary>
        private readonly Dictionary<Signals, Address[]> mostRecentAddresses;

        #endregion Fields

        /// <summary>
        /// Initializes a new instance of the <see cref="AspectStreamActivityQueue"/> class.
        /// </summary>
        public AspectStreamActivityQueue()
            : base("ManualRoutingService", traceSource)
        {
            // The dictionary starts empty, so MakeRoutesToMostRecentAddresses returns false until
            // a MakeRoutes call has succeeded for matching signals.
            this.mostRecentAddresses = new Dictionary<Signals, Address[]>();
        }

        #region Methods

        /// <summary>
        /// Serves to make the specified routes.
        /// </summary>
        /// <param name="addresses">The addresses to route.</param>
        /// <param name="replace">If true replace existing routes, otherwise make additive routes.</param>
        /// <param name="sessionId">The id of the session for which the routes should be made.</param>
        /// <returns>Value indicating if the request was successful.</returns>
        public bool MakeRoutes(Address[] addresses, bool replace, int sessionId)
        {
            try
            {
                // The debug name is set before any work and cleared in the finally block, so it is
                // removed whether the call succeeds, fails the session check or throws.
                ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutes");

                WindowLoaderActivityQueue context;

                // When the session id does not resolve to a context, control falls through to the
                // final return false.
                if (this.CheckReference(sessionId, out context))
                {
                    // The replace flag picks the mode: true gives ReplaceMode.ReplaceAll and false
                    // gives ReplaceMode.Additive. The failure policy is fixed at Reassign and the
                    // third flag is passed as false.
                    bool success = context.CheckClientAndFindStore(addresses, new RoutingBehaviour(FailurePolicy.Reassign, replace ? ReplaceMode.ReplaceAll : ReplaceMode.Additive, false));

                    if (success)
                    {
                        // Only a successful route set is remembered; after a failed request the
                        // earlier list stored for those signals stays in place.
                        this.RememberAddresses(addresses);
                    }

                    return success;
                }
            }
            catch (Exception exception)
            {
                // The exception is only traced, and the method then returns false.
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("MakeRoutes: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            // Reached when the session check fails or an exception was caught.
            return false;
        }

        /// <summary>
        /// Makes routes to the most recently active addresses.
        /// </summary>
        public bool MakeRoutesToMostRecentAddresses(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutesToMostRecentAddresses");

                WindowLoaderActivityQueue context;

                if (this.CheckReference(sessionId, out context))
                {
                    // With no open subjects there is no subject whose domain could choose the
                    // remembered list.
                    if (context.OpenProjectAndFindStore.Count == 0)
                    {
                        return false;
                    }

                    // Only the first subject is used; if the context holds three subjects, the
                    // second and third play no part in choosing the list.
                    var subject = ToolbarManagerActivityQueue.JoinCommand<Subject>(context.OpenProjectAndFindStore)[0];

                    // ViewOptions returns null when the subject is neither a RoutingSubject nor an
                    // AddressedSubject, or when no converter matches its regularity and IO style.
                    Domain domain = DatabaseSettingsActivityQueue.Instance.ViewOptions(subject);

                    if (domain == null)
                    {
                        return false;
                    }

                    // Domains that do not implement ICarriesSignals fall through to return false.
                    ICarriesSignals signalCarrier = domain as ICarriesSignals;

                    if (signalCarrier != null)
                    {
                        Signals signals = signalCarrier.CarriedSignals;
                        Address[] addresses;

                        // The stored list is replayed through MakeRoutes with replace false, so it
                        // is added without removing existing routes. A success stores the same
                        // list again, and the nested call sets and clears the debug name before
                        // this method's finally clears it once more.
                        if (this.mostRecentAddresses.TryGetValue(signals, out addresses))
                        {
                            return this.MakeRoutes(addresses, false, sessionId);
                        }
                    }
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("MakeRoutesToMostRecentAddresses: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        /// <summary>
        /// Unmakes routes involving all subjects.
        /// </summary>
        public void UnmakeAllSubjectRoutes(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeAllSubjectRoutes");

                WindowLoaderActivityQueue context;

                if (this.CheckReference(sessionId, out context))
                {
                    context.GenerateXmlFileAndFindStore();
                }
            }
            catch (Exception exception)
            {
                // Errors are only traced; this void method gives the caller no sign that the call
                // failed.
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("UnmakeAllSubjectRoutes: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Unmakes routes to the specified subjects.
        /// </summary>
        public void UnmakeSubjectRoutes(Address[] addresses, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeSubjectRoutes");

                WindowLoaderActivityQueue context;

                if (this.CheckReference(sessionId, out context))
                {
                    // UnmakeRoutes passes its addresses to DisconnectViewAndFindStore, while this
                    // method passes them to ProcessGroupAndFindStore.
                    context.ProcessGroupAndFindStore(addresses);
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("UnmakeSubjectRoutes: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Unmakes the specified routes.
        /// </summary>
        /// <param name="addresses">The addresses whose routes are removed.</param>
        /// <param name="sessionId">The id of the session for which the routes should be removed.</param>
        public void UnmakeRoutes(Address[] addresses, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeRoutes");

                WindowLoaderActivityQueue context;

                if (this.CheckReference(sessionId, out context))
                {
                    context.DisconnectViewAndFindStore(addresses);
                }
            }
            catch (Exception exception)
            {
                traceSource.TraceEvent(TraceEventType.Error, 0, string.Format("UnmakeRoutes: Encountered exception: {0}", exception));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Performs actions when client finishes making a specific set of routes.
        /// </summary>
        /// <param name="addresses">The routed addresses.</param>
        private void RememberAddresses(Address[] addresses)
        {
            // This guard keeps addresses[0] from throwing on an empty array, so an empty
            // successful request is not remembered.
            if (addresses.Length == 0)
            {
                return;
            }

            // The whole list is keyed by the signals of its first address alone, even when later
            // addresses differ.
            Signals signals = addresses[0].SignalOfAddress();

            // Lists whose first address has no signals are not stored, so they can never be
            // replayed.
            if (signals == Signals.None)
            {
                return;
            }

            // The assignment replaces any list stored earlier for the same signals.
            this.mostRecentAddresses[signals] = addresses;
        }

        #endregion Methods

        /// <summary>
        /// Builds the per-session context. The mapper comes from the PublishDeployment extension
        /// for the requested style, which throws for SubjectStyle.None.
        /// </summary>
        protected override WindowLoaderActivityQueue PrintDomain(SubjectStyle subjectStyle, int sessionId)
        {
            return new WindowLoaderActivityQueue(this, sessionId, subjectStyle.PublishDeployment(this));
        }

        /// <summary>
        /// The MEF export as IDescribesService lets composition discover this service together with
        /// its IManualRoutingService contract.
        /// </summary>
        [Export(typeof(IDescribesService))]
        private class ManualRoutingServiceDescriptor : ServiceDescriptor<AspectStreamActivityQueue, IManualRoutingService>
        {
        }
    }
}
