/*
 * WCF service for explicit routing requests in a client session: making routes to given addresses,
 * replaying the last addresses used for a signal kind, and removing routes. Each public operation
 * finds the session's FormDesignerOutlineAttribute through HideDrive and delegates to it. It
 * traces any exception and returns false or nothing instead of throwing, and it names the thread
 * while it runs. Successful MakeRoutes calls record their addresses in mostRecentAddresses, which
 * MakeRoutesToMostRecentAddresses reads later. With per-session instances and single concurrency,
 * that dictionary belongs to one session and sees one call at a time.
 */
using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.Linq;
using System.ServiceModel;
using PRIRORA.RoutingEngine;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Routing.Remote;
using PRIRORA.RemotingFramework;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RoutingEngine.ClientServices
{
    /// <summary>
    /// Route subjects to domains.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    sealed class PartitionResolverOutlineAttribute : AssistantTokenOutlineAttribute, IManualRoutingService
    {
        /// <summary>
        /// Last successfully routed address list for each signal kind; the shown code only adds or
        /// overwrites entries.
        /// </summary>
        private readonly Dictionary<Signals, Address[]> mostRecentAddresses;
        private const FailurePolicy DefaultFailurePolicy = FailurePolicy.SilentFailure;

        public PartitionResolverOutlineAttribute() : base("ManualRoutingService", traceSource)
        {
            this.mostRecentAddresses = new Dictionary<Signals, Address[]>();
        }

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("ManualRoutingService");

        [Export(typeof(IDescribesService))]
        private class ServiceDescription : ServiceDescriptor<PartitionResolverOutlineAttribute, IManualRoutingService>
        {
        }

        protected override FormDesignerOutlineAttribute ExtractDeployment(SubjectStyle subjectStyle, int sessionId)
        {
            // The mapper comes from BuilderFactoryOutlineAttribute.SearchActivity given
            // subjectStyle and this service, so the session's subject-to-domain mapping can differ
            // by subject style.
            return new FormDesignerOutlineAttribute(this, sessionId, BuilderFactoryOutlineAttribute.SearchActivity(subjectStyle, this));
        }

        /// <summary>
        /// Returns true only when HideDrive finds the session and SplitPluginAndReplacePage reports
        /// success; every other path, an exception included, ends in false.
        /// </summary>
        public bool MakeRoutes(Address[] addresses, bool replace, int operationId, bool makeAffinityRoute,
            int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutes");

                FormDesignerOutlineAttribute session;
                if (this.HideDrive(sessionId, out session))
                {
                    // replace maps to ReplaceMode.Replace or ReplaceMode.None, makeAffinityRoute
                    // passes through unchanged, and the failure policy is always SilentFailure.
                    var succeeded = session.SplitPluginAndReplacePage(addresses,
                        new RoutingBehaviour(FailurePolicy.SilentFailure, replace ? ReplaceMode.Replace : ReplaceMode.None, makeAffinityRoute));

                    if (succeeded)
                    {
                        // Only batches the session reports as successful are recorded for later
                        // replay.
                        this.RememberAddresses(addresses);
                    }

                    return succeeded;
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("MakeRoutes: Encountered exception: {0}", ex));
            }
            finally
            {
                // Runs on every exit, including the return inside the try, so the debug name set
                // above is always cleared.
                ThreadManager.ClearDebugName();
            }

            // Reached when HideDrive finds no session or when an exception was caught.
            return false;
        }

        /// <summary>
        /// Replays the remembered addresses for the signal kind carried by the domain of the
        /// session's first subject. It returns false when there are no subjects, when the subject
        /// has no domain, when the domain does not carry signals, or when nothing is stored for
        /// those signals.
        /// </summary>
        public bool MakeRoutesToMostRecentAddresses(int operationId, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.MakeRoutesToMostRecentAddresses");

                FormDesignerOutlineAttribute session;
                if (this.HideDrive(sessionId, out session))
                {
                    if (session.DeletePluginAndReplacePage.Count == 0)
                    {
                        return false;
                    }

                    // Only the first subject decides the signal kind. For example, if its domain
                    // carries signals S and mostRecentAddresses holds [a1, a2] under S, routes are
                    // made to a1 and a2.
                    var subject = ComponentStreamOutlineAttribute.RegisterTreeNode<Subject>(session.DeletePluginAndReplacePage)[0];

                    // ProjectLoaderOutlineAttribute.Instance must be composed by now; if it is
                    // null, the resulting NullReferenceException is caught and traced below.
                    var domain = ProjectLoaderOutlineAttribute.Instance.ExitToolbox(subject);
                    if (domain == null)
                    {
                        return false;
                    }

                    var carrier = domain as ICarriesSignals;
                    if (carrier != null)
                    {
                        var signals = carrier.CarriedSignals;
                        Address[] addresses;
                        if (this.mostRecentAddresses.TryGetValue(signals, out addresses))
                        {
                            // The replay always uses no replace and no affinity routes, whatever
                            // the original call asked for, and on success MakeRoutes stores the
                            // same list again.
                            return this.MakeRoutes(addresses, false, operationId, false, sessionId);
                        }
                    }
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("MakeRoutesToMostRecentAddresses: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }

            return false;
        }

        public void UnmakeAllSubjectRoutes(int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeAllSubjectRoutes");

                FormDesignerOutlineAttribute session;
                if (this.HideDrive(sessionId, out session))
                {
                    // Removes the session's routes through AttachFunctionAndReplacePage; the
                    // client gets no result, and errors are only traced.
                    session.AttachFunctionAndReplacePage();
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("UnmakeAllSubjectRoutes: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void UnmakeSubjectRoutes(Address[] addresses, bool unmakeAffinityRoutes, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeSubjectRoutes");

                FormDesignerOutlineAttribute session;
                if (this.HideDrive(sessionId, out session))
                {
                    session.SearchBuilderAndReplacePage(addresses, unmakeAffinityRoutes);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("UnmakeSubjectRoutes: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        public void UnmakeRoutes(Address[] addresses, int sessionId)
        {
            try
            {
                ThreadManager.AddAndSetDebugName("ManualRoutingService.UnmakeRoutes");

                FormDesignerOutlineAttribute session;
                if (this.HideDrive(sessionId, out session))
                {
                    session.InsertBuilderAndReplacePage(addresses);
                }
            }
            catch (Exception ex)
            {
                traceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, string.Format("UnmakeRoutes: Encountered exception: {0}", ex));
            }
            finally
            {
                ThreadManager.ClearDebugName();
            }
        }

        /// <summary>
        /// Empty lists are ignored, and so are lists whose first address has Signals.Indeterminate.
        /// The first address's signal kind stands for the whole list, and a later list with the
        /// same kind replaces the earlier one.
        /// </summary>
        private void RememberAddresses(Address[] addresses)
        {
            if (addresses.Length == 0)
            {
                return;
            }

            var signals = addresses[0].SignalOfAddress();
            if (signals != Signals.Indeterminate)
            {
                this.mostRecentAddresses[signals] = addresses;
            }
        }
    }
}
