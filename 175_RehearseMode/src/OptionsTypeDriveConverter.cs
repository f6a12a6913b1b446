/*
 * A per-session WCF service that holds one client's selected recorder host and channel block ids
 * and pushes routing state to that client's callback. The constructor subscribes to the singleton
 * RecorderRoutingManager and to two monitors it builds around itself, and each handler turns an
 * event into a MakeAnnouncement call. The setter methods replace the selection under syncRoot,
 * hand it to the manager, announce the result and raise rootNames. The manager subscriptions are
 * removed when the session's instance context closes.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.RoutingEngine;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// PerSession gives each client session its own instance. Single concurrency handles that
    /// session's calls one at a time. The selection fields are still read and written only under
    /// syncRoot.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class OptionsTypeDriveConverter : ServiceWithCallback<IRecorderRoutingServiceCallback>,
        IRecorderRoutingService
    {
        /// <summary>
        /// Passed to the base constructor along with traceSource.
        /// </summary>
        private const string serviceName = "RecorderRoutingService";
        /// <summary>
        /// Returned by GetCurrentServiceVersion as the service version, so the value is 1.
        /// </summary>
        public const int urlID = 1;

        /// <summary>
        /// Exported through MEF as IDescribesService, pairing this service class with its
        /// IRecorderRoutingService contract.
        /// </summary>
        [Export(typeof (IDescribesService))]
        private class Descriptor : ServiceDescriptor<OptionsTypeDriveConverter, IRecorderRoutingService>
        {
        }

        /// <summary>
        /// Raised by OnChange after SetChannelBlockId or SetSelectedRecorder replaces the
        /// selection.
        /// </summary>
        public event EventHandler rootNames;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("RecorderRoutingService", SourceLevels.Information);

        private readonly RecorderRoutabilityMonitor routabilityMonitor;
        private readonly ChannelBlockRouteNamesMonitor routeNamesMonitor;

        /// <summary>
        /// Empty until one of the setters runs. It is replaced with a fresh array each time and
        /// never mutated in place.
        /// </summary>
        private int[] selectedChannelBlockIds = { };
        /// <summary>
        /// Stays None until SetSelectedRecorder picks a valid regularity.
        /// </summary>
        private RecorderHostId selectedRecorderHostId = RecorderHostId.None;
        private object syncRoot = new object();


        public OptionsTypeDriveConverter()
            : base(serviceName, traceSource)
        {
            // These handlers sit on a process-wide singleton. OnInstanceContextClosed detaches
            // them.
            Singleton<RecorderRoutingManager>.Instance.RecorderNameChanged += OnRecorderNameChanged;
            Singleton<RecorderRoutingManager>.Instance.PerChannelBlockCountChanged += OnPerChannelBlockCountChanged;
            // Current is null when the instance is built outside a WCF operation. In that case
            // Closed is not hooked and the manager subscriptions are never removed.
            var operationContext = OperationContext.Current;
            if (operationContext != null && operationContext.InstanceContext != null)
            {
                operationContext.InstanceContext.Closed += OnInstanceContextClosed;
            }

            // Both monitors receive this instance and report back only through the events wired
            // below.
            routabilityMonitor = new RecorderRoutabilityMonitor(this);
            routabilityMonitor.RoutabilityChanged += OnRoutabilityChanged;

            routeNamesMonitor = new ChannelBlockRouteNamesMonitor(this);
            routeNamesMonitor.SourceRouteNamesChanged += OnSendRouteNamesChanged;
            routeNamesMonitor.DestinationRouteNamesChanged += OnReturnRouteNamesChanged;

            // Pushes both route-name lists once so the client starts with current names.
            AnnounceRouteNames();
        }

        #region IRecorderRoutingService properties

        public RecorderHostId AddMethod
        {
            get
            {
                lock (syncRoot)
                {
                    return new RecorderHostId(selectedRecorderHostId);
                }
            }
        }

        public int[] InsertView
        {
            get
            {
                lock (syncRoot)
                {
                    // ToArray hands out a copy, so callers cannot alter the stored selection.
                    return selectedChannelBlockIds.ToArray();
                }
            }
        }
        #endregion

        #region Delegates to child objects

        /// <summary>
        /// Computes three flags from the monitor's routes and its response tuples, each tuple being
        /// a recorder paired IO plus an optional other paired IO. Routability means a route's
        /// source matches a recorder input domain or the other side's output. Configured means a
        /// route's destination matches a recorder output domain or the other side's input.
        /// </summary>
        private void OnRoutabilityChanged(object sender, EventArgs e)
        {
            var routes = routabilityMonitor.QuoteActivity;
            var responses = routabilityMonitor.DisposeStream;

            // Any is false on an empty array, so with no responses the first announced flag is
            // false.
            var someResponses = responses.Any(tuple => tuple.Item2 != null);

            var hasRoutability = false;
            var isConnectionConfigured = false;
            foreach (var tuple in responses)
            {
                var recorderPairedIO = tuple.Item1;
                var otherPairedIO = tuple.Item2;
                foreach (var route in routes)
                {
                    // The short-circuiting || skips ResolveComponents once the flag is already
                    // true.
                    hasRoutability = hasRoutability ||
                                     Recorder.ResolveComponents(recorderPairedIO.Input)
                                             .Any(domain => domain.Address.EqualsOrNests(route.Source.Address));
                    isConnectionConfigured = isConnectionConfigured ||
                                             Recorder.ResolveComponents(recorderPairedIO.Output)
                                                     .Any(domain => domain.Address.EqualsOrNests(route.Destination.Address));
                    if (otherPairedIO != null)
                    {
                        hasRoutability = hasRoutability || otherPairedIO.Output.Equals(route.Source.Address);
                        isConnectionConfigured = isConnectionConfigured || otherPairedIO.Input.Equals(route.Destination.Address);
                    }

                    // After isConnectionConfigured turns true, the announced values are fixed: the
                    // first is false and the other two are true. The remaining pairs therefore
                    // cannot change anything.
                    if (isConnectionConfigured)
                    {
                        break;
                    }
                }
                if (isConnectionConfigured)
                {
                    break;
                }
            }
            // Example: one tuple with a non-null other IO and a route whose source matches but
            // whose destination does not. This announces (true, false, true).
            MakeAnnouncement(recorderRoutingServiceCallback => recorderRoutingServiceCallback.HandleHasRecorderRoutabilityChanged(someResponses && responses.Length != 0 && !isConnectionConfigured, isConnectionConfigured, isConnectionConfigured || hasRoutability));
        }

        private void OnSendRouteNamesChanged(object sender, EventArgs e)
        {
            // Each callback receives the monitor's current ReplacePage value as the send route
            // names.
            MakeAnnouncement(AnnounceSendRouteNames);
        }

        private void OnReturnRouteNamesChanged(object sender, EventArgs e)
        {
            MakeAnnouncement(AnnounceReturnRouteNames);
        }

        /// <summary>
        /// Called only from the constructor.
        /// </summary>
        private void AnnounceRouteNames()
        {
            MakeAnnouncement(AnnounceInitialSendRouteNames);
            MakeAnnouncement(AnnounceInitialReturnRouteNames);
        }

        private void OnPerChannelBlockCountChanged(object sender, IntValueEventArgs e)
        {
            // A null argument is ignored, so nothing is announced.
            if (e == null)
            {
                return;
            }
            MakeAnnouncement(recorderRoutingServiceCallback => recorderRoutingServiceCallback.HandleChannelCountPerBlockChanged(e.IntValue));
        }

        /// <summary>
        /// Without this, the singleton keeps calling into a closed session's instance.
        /// </summary>
        private void OnInstanceContextClosed(object sender, EventArgs e)
        {
            Singleton<RecorderRoutingManager>.Instance.RecorderNameChanged -= OnRecorderNameChanged;
            Singleton<RecorderRoutingManager>.Instance.PerChannelBlockCountChanged -= OnPerChannelBlockCountChanged;
        }

        private void OnRecorderNameChanged(object sender,
            RecorderRoutingManager.ChannelBlockNameEventArgs e)
        {
            if (e == null)
            {
                return;
            }

            MakeAnnouncement(recorderRoutingServiceCallback =>
                {
                    recorderRoutingServiceCallback.HandleChannelBlockOwnerNameChanged(
                        e.ChannelBlockId, e.Name);
                });
        }

        #endregion

        #region IRecorderRoutingService methods

        public int GetCurrentServiceVersion()
        {
            return urlID;
        }

        /// <summary>
        /// Sends the per-block channel count, cast to int, and then one owner-name announcement for
        /// each entry GetChannelBlockOwners returns.
        /// </summary>
        public void GetInitialState()
        {
            MakeAnnouncement(recorderRoutingServiceCallback => recorderRoutingServiceCallback.HandleChannelCountPerBlockChanged((int)Singleton<RecorderRoutingManager>.Instance.PerChannelBlockCount));
            Singleton<RecorderRoutingManager>.Instance.GetChannelBlockOwners().ForEach(AnnounceChannelBlockOwner);
        }

        public void SetChannelBlockId(int[] newChannelBlockIds)
        {
            // The null check must come first, because the next assertion enumerates the array.
            PriroraAssert.Assert(newChannelBlockIds != null, "newChannelBlockIds is null.");

            PriroraAssert.Assert(newChannelBlockIds.All(RecorderRoutingManager.IsValidChannelBlockId),
                "Not all newChannelBlockIds are valid.");

            RecorderHostId recorderHostID;
            // The ids are stored and the host id is read under one lock, so ownership is set for a
            // host that matches the stored selection.
            lock (syncRoot)
            {
                selectedChannelBlockIds = newChannelBlockIds.ToArray();
                recorderHostID = new RecorderHostId(selectedRecorderHostId);
            }

            // The manager is called outside the lock, so syncRoot is never held across that call.
            Singleton<RecorderRoutingManager>.Instance.SetChannelBlocksOwnership(newChannelBlockIds,
                recorderHostID);
            // The callback receives the caller's array, not the stored copy.
            MakeAnnouncement(
                recorderRoutingServiceCallback =>
                    recorderRoutingServiceCallback.HandleSelectedChannelBlockIdsChanged(newChannelBlockIds));

            OnChange();
        }

        public void SetSelectedRecorder(AssignerRegularity recorderRegularity, int recorderRegular,
            int recorderIndex)
        {
            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("{0} called with recorderRegularity {1}, recorderRegular {2}, recorderIndex {3}.",
                    "SetSelectedRecorder", recorderRegularity, recorderRegular, recorderIndex));

            RecorderHostId recorderHostId;
            // NotSet, or a regular that IsRegularValid rejects, clears the selection to None
            // instead of building a host id.
            if (recorderRegularity == AssignerRegularity.NotSet ||
                !AssignerRegularityHelper.IsRegularValid(recorderRegularity, recorderRegular))
            {
                recorderHostId = RecorderHostId.None;
            }
            else
            {
                recorderHostId = new RecorderHostId(recorderRegularity, recorderRegular, recorderIndex);
            }
            
            // The manager is queried before the lock is taken. The lock then replaces both fields
            // together, so readers never see a host paired with another host's blocks.
            var channelBlockIds = Singleton<RecorderRoutingManager>.Instance.GetChannelBlockIds(recorderHostId);
            lock (syncRoot)
            {
                selectedRecorderHostId = recorderHostId;
                selectedChannelBlockIds = channelBlockIds.ToArray();
            }
            MakeAnnouncement(recorderRoutingServiceCallback =>
                recorderRoutingServiceCallback.HandleSelectedChannelBlockIdsChanged(channelBlockIds));

            OnChange();
        }

        public void MakeRecorderRoutes()
        {
            // AddMethod takes the lock to read the currently selected host. The same pattern
            // applies to ClearDestinations and ClearAll below.
            Singleton<RecorderRoutingManager>.Instance.MakeRecorderRoutes(AddMethod);
        }

        public void ClearDestinations()
        {
            Singleton<RecorderRoutingManager>.Instance.ClearDestinations(AddMethod);
        }

        public void ClearAll()
        {
            Singleton<RecorderRoutingManager>.Instance.ClearAll(AddMethod);
        }

        #endregion // IRecorderRoutingService methods

        private void OnChange()
        {
            // Copying the delegate to a local avoids a null call if the last subscriber leaves
            // between the check and the invoke.
            var handler = rootNames;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        private void AnnounceSendRouteNames(IRecorderRoutingServiceCallback recorderRoutingServiceCallback)
        {
            recorderRoutingServiceCallback.HandleChannelBlockSendRouteNamesChanged(routeNamesMonitor.ReplacePage);
        }

        private void AnnounceReturnRouteNames(IRecorderRoutingServiceCallback recorderRoutingServiceCallback)
        {
            // Each callback receives the monitor's current UpdateStub value as the return route
            // names.
            recorderRoutingServiceCallback.HandleChannelBlockReturnRouteNamesChanged(routeNamesMonitor.UpdateStub);
        }

        private void AnnounceInitialSendRouteNames(IRecorderRoutingServiceCallback recorderRoutingServiceCallback)
        {
            // Used by AnnounceRouteNames when the instance is constructed.
            recorderRoutingServiceCallback.HandleChannelBlockSendRouteNamesChanged(routeNamesMonitor.ReplacePage);
        }

        private void AnnounceInitialReturnRouteNames(IRecorderRoutingServiceCallback recorderRoutingServiceCallback)
        {
            recorderRoutingServiceCallback.HandleChannelBlockReturnRouteNamesChanged(routeNamesMonitor.UpdateStub);
        }

        private void AnnounceChannelBlockOwner(System.Collections.Generic.KeyValuePair<int, string> pair)
        {
            // Each pair's Key is a channel block id and its Value is the owner name sent with it.
            MakeAnnouncement(callback =>
            {
                callback.HandleChannelBlockOwnerNameChanged(pair.Key, pair.Value);
            });
        }
    }
}
