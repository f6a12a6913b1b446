using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using System.Linq;
using System.ServiceModel;
using PRIRORA.SolraLor;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkUtils.Platform;
using PRIRORA.RehearseMode;
using PRIRORA.RehearseMode.RemoteClientSupport;
using PRIRORA.RemotingFramework;
using PRIRORA.Routing.Remote.Routing;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using Route = PRIRORA.RoutingEngine.Route;

namespace RehearseMode
{
    /// <summary>
    /// Provides the recording server with information about the data communications network: i.e., the availability of routes between
    /// recorder channel blocks and recorders.
    /// </summary>
    [ServiceBehavior(InstanceContextMode = InstanceContextMode.PerSession, ConcurrencyMode = ConcurrencyMode.Single)]
    internal sealed class ServerSiteActivityQueue :
        ServiceWithCallback<IRecorderRoutingServiceCallback>, IRecorderRoutingService, ISubscribesServiceCallbacks, IKeepAlive
    {
        [Export(typeof (IDescribesService))]
        private class RecorderRoutingServiceDescriptor :
            ServiceDescriptor<ServerSiteActivityQueue, IRecorderRoutingService>
        {
        }

        private const string ServiceName = "RecorderRoutingService";
        public const int nodePosition = 1;
        private readonly RecorderRoutabilityMonitor routabilityMonitor;
        private readonly ServerHelperActivityQueue routeNamesMonitor;

        private int[] channelBlockIds = Array.Empty<int>();

        private RecorderHostId recorderHostId = RecorderHostId.None;

        private object syncRoot = new object();

        private static readonly SeverityTraceSource trace =
            new SeverityTraceSource("RecorderRoutingService", SourceLevels.Information);

        /// <summary>
        /// Constructor.
        /// </summary>
        public ServerSiteActivityQueue() : base("RecorderRoutingService", trace)
        {
            Singleton<RecorderRoutingManager>.Instance.RecorderNameChanged += OnRecorderNameChanged;
            Singleton<RecorderRoutingManager>.Instance.PerChannelBlockCountChanged += OnPerChannelBlockCountChanged;
            // The monitor subscribes to rootPropStore on this instance, so it has to be created in
            // the constructor. Client calls only reach this session once construction is done.
            routabilityMonitor = new RecorderRoutabilityMonitor(this);
            routabilityMonitor.RoutabilityChanged += OnRoutabilityChanged;
            routeNamesMonitor = new ServerHelperActivityQueue(this);
            routeNamesMonitor.nextReason += OnSendRouteNamesChanged;
            routeNamesMonitor.parentQuery += OnReturnRouteNamesChanged;
            // Sends the current send and return route names straight away, so a new session gets
            // them without waiting for a change event.
            AnnounceRouteNames();
        }

        /// <summary>
        /// Retrieves the id of the recorder which is part of the connection-port pair pair returned by <see cref="RecorderRoutabilityMonitor.PairedIoCollection" />.
        /// </summary>
        public RecorderHostId SearchDisk
        {
            get
            {
                lock (syncRoot)
                {
                    // A copy is returned under the lock so callers never hold the field that
                    // SetSelectedRecorder replaces.
                    return new RecorderHostId(recorderHostId);
                }
            }
        }

        /// <summary>
        /// Retrieves the ids of channel blocks with routes to recorders in the connection-port pair returned by <see cref="RecorderRoutabilityMonitor.PairedIoCollection" />.
        /// </summary>
        public int[] BatchBuildNetwork
        {
            get
            {
                lock (syncRoot)
                {
                    // A copy is returned, so callers cannot change the stored ids and always see
                    // either the old set or the new set, never a partly written array.
                    return channelBlockIds.ToArray();
                }
            }
        }

        /// <summary>
        /// Fired by the batcher, bundled route notifications come to here and are sent to the clients.
        /// </summary>
        /// <param name="sender">message sender</param>
        /// <param name="e">message args</param>
        private void OnRoutabilityChanged(object sender, EventArgs e)
        {
            // Routes and pairs are read in two separate calls, so a route change that lands
            // between them can make the two disagree for a moment. The next batched notification
            // corrects this.
            Route[] routes = routabilityMonitor.RecorderRoutes;
            Tuple<PairedIO, PairedIO>[] pairedIoCollection = routabilityMonitor.PairedIoCollection;
            bool isDestinationRouted = false;
            bool isSourceRouted = false;
            // True only when at least one pair includes a channel-block side; pairs that have only
            // the recorder side leave it false.
            bool hasChannelBlockPairs = pairedIoCollection.Any(pair => pair.Item2 != null);
            foreach (Tuple<PairedIO, PairedIO> ac in pairedIoCollection)
            {
                // Item1 is dereferenced below with no null check, unlike the monitor, which tests
                // it. This method depends on every pair carrying a recorder side.
                PairedIO t = ac.Item1;
                PairedIO u = ac.Item2;
                foreach (Route v in routes)
                {
                    isSourceRouted = isSourceRouted || Recorder.ResolveComponents(t.Input).Any(x =>
                        x.Address.EqualsOrNests(v.Source.Address));
                    isDestinationRouted = isDestinationRouted || Recorder.ResolveComponents(t.Output).Any(x =>
                        x.Address.EqualsOrNests(v.Destination.Address));
                    if (u != null)
                    {
                        isSourceRouted = isSourceRouted || u.Output.Equals(v.Source.Address);
                        isDestinationRouted = isDestinationRouted || u.Input.Equals(v.Destination.Address);
                    }
                    // The scan stops at the first routed destination. isSourceRouted can then stay
                    // false, but it does not matter, because the third flag already comes out true
                    // through isDestinationRouted.
                    if (isDestinationRouted)
                    {
                        break;
                    }
                }
                if (isDestinationRouted)
                {
                    break;
                }
            }
            MakeAnnouncement(callback =>
                callback.HandleHasRecorderRoutabilityChanged(hasChannelBlockPairs && (pairedIoCollection.Length > 0) && !isDestinationRouted, isDestinationRouted, isDestinationRouted || isSourceRouted));
        }

        /// <summary>
        /// Notify clients that the send route names of the channel blocks have changed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnSendRouteNamesChanged(object sender, EventArgs e)
        {
            MakeAnnouncement(NotifySendRouteNamesChanged);
        }

        /// <summary>
        /// Notify clients that the return route names of the channel blocks have changed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnReturnRouteNamesChanged(object sender, EventArgs e)
        {
            MakeAnnouncement(NotifyReturnRouteNamesChanged);
        }

        /// <summary>
        /// Notify clients about the current send and return route names of the channel blocks.
        /// </summary>
        private void AnnounceRouteNames()
        {
            MakeAnnouncement(SendInitialSendRouteNames);
            MakeAnnouncement(SendInitialReturnRouteNames);
        }

        /// <summary>
        /// Respond to a change in the per-channel-block count by notifying the clients.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnPerChannelBlockCountChanged(object sender, IntValueEventArgs e)
        {
            // A null argument is ignored so that one bad event cannot throw inside the manager's
            // invocation list.
            if (e == null)
            {
                return;
            }
            MakeAnnouncement(callback => callback.HandleChannelCountPerBlockChanged(e.IntValue));
        }

        /// <summary>
        /// Propagate the management service's report that the name for a channel block changed.
        /// </summary>
        /// <param name="sender">event sender</param>
        /// <param name="e">event args</param>
        private void OnRecorderNameChanged(object sender, RecorderRoutingManager.ChannelBlockNameEventArgs e)
        {
            if (e == null)
            {
                return;
            }
            MakeAnnouncement(callback => callback.HandleChannelBlockOwnerNameChanged(e.ChannelBlockId, e.Name));
        }

        /// <summary>
        /// Retrieves the version of <see cref="IRecorderRoutingService" /> that has been implemented
        /// by this service.
        /// </summary>
        /// <returns>The specified version.</returns>
        public int GetCurrentServiceVersion()
        {
            return 1;
        }

        /// <summary>
        /// Retrieve the server's current state information.
        /// </summary>
        public void GetInitialState()
        {
            // The count is sent before the owner names, so a client knows the block layout before
            // per-block names arrive.
            MakeAnnouncement(callback =>
                callback.HandleChannelCountPerBlockChanged((int)Singleton<RecorderRoutingManager>.Instance.PerChannelBlockCount));
            Singleton<RecorderRoutingManager>.Instance.GetChannelBlockOwners().ForEach(AnnounceChannelBlockOwner);
        }

        /// <summary>
        /// Give the selected recorder ownership of the specified channel blocks and notify the clients.
        /// </summary>
        /// <param name="newChannelBlockIds">ids of the channel blocks to own</param>
        public void SetChannelBlockId(int[] newChannelBlockIds)
        {
            PriroraAssert.Assert(newChannelBlockIds != null, "newChannelBlockIds is null.");
            // These checks come before any state is changed, so invalid ids never reach the stored
            // array or the manager.
            PriroraAssert.Assert(newChannelBlockIds.All(RecorderRoutingManager.IsValidChannelBlockId),
                "Not all newChannelBlockIds are valid.");
            RecorderHostId selectedRecorderHostId;
            lock (syncRoot)
            {
                // The ids and the recorder are captured in one lock so ownership is assigned to
                // the recorder that was selected together with these ids.
                channelBlockIds = newChannelBlockIds.ToArray();
                selectedRecorderHostId = new RecorderHostId(recorderHostId);
            }
            // The manager call runs outside the lock so its own events, which can call back into
            // this service, cannot deadlock on syncRoot.
            Singleton<RecorderRoutingManager>.Instance.SetChannelBlocksOwnership(newChannelBlockIds, selectedRecorderHostId);
            MakeAnnouncement(callback => callback.HandleSelectedChannelBlockIdsChanged(newChannelBlockIds));
            // Raised last so the monitor's batched routability check sees the ownership that has
            // already been set.
            RaiseServiceChanged();
        }

        /// <summary>
        /// Select the recorder included in
        /// the connection/port pair pairs returned by <see cref="RecorderRoutabilityMonitor.PairedIoCollection" />
        /// and notify the clients of the channel blocks it owns.
        /// </summary>
        /// <param name="recorderRegularity">recorder regularity</param>
        /// <param name="recorderRegular">recorder regular</param>
        /// <param name="recorderIndex">recorder index</param>
        public void SetSelectedRecorder(AssignerRegularity recorderRegularity, int recorderRegular, int recorderIndex)
        {
            trace.TraceEvent(TraceEventType.Verbose, 0,
                string.Format("{0} called with recorderRegularity {1}, recorderRegular {2}, recorderIndex {3}.", "SetSelectedRecorder",
                    recorderRegularity, recorderRegular, recorderIndex));

            RecorderHostId selectedRecorderHostId;
            // A sentinel or an out-of-range regular number clears the selection (None), and
            // GetChannelBlockIds is then asked for None's blocks instead of an error being raised.
            if (recorderRegularity == AssignerRegularity.SentinelRecorder ||
                !recorderRegularity.IsRegularValid(recorderRegular))
            {
                selectedRecorderHostId = RecorderHostId.None;
            }
            else
            {
                selectedRecorderHostId = new RecorderHostId(recorderRegularity, recorderRegular, recorderIndex);
            }
            // The owned ids are fetched before the lock is taken, so the manager is never called
            // while syncRoot is held. The id and the blocks are then swapped together.
            int[] ownedChannelBlockIds = Singleton<RecorderRoutingManager>.Instance.GetChannelBlockIds(selectedRecorderHostId);
            lock (syncRoot)
            {
                recorderHostId = selectedRecorderHostId;
                channelBlockIds = ownedChannelBlockIds.ToArray();
            }
            MakeAnnouncement(callback => callback.HandleSelectedChannelBlockIdsChanged(ownedChannelBlockIds));
            RaiseServiceChanged();
        }

        /// <summary>
        /// Update the subscribers with a new routing configuration where every channel block is routable
        /// from the recorder in the last connection/port pair pair returned by <see cref="RecorderRoutabilityMonitor.PairedIoCollection" />
        /// that has a id recorder hardware id.
        /// </summary>
        public void MakeRecorderRoutes()
        {
            // The id is read once through SearchDisk, so a selection change that happens during
            // the call does not split the work across two recorders.
            Singleton<RecorderRoutingManager>.Instance.MakeRecorderRoutes(SearchDisk);
        }

        /// <summary>
        /// Update the subscribers with a new routing configuration where no channel block has any destinations
        /// routable from the recorder in the last connection/port pair pair returned by <see cref="RecorderRoutabilityMonitor.PairedIoCollection" />
        /// that has a id recorder hardware id.
        /// </summary>
        public void ClearDestinations()
        {
            Singleton<RecorderRoutingManager>.Instance.ClearDestinations(SearchDisk);
        }

        /// <summary>
        /// Update the subscribers with a new routing configuration where no channel block is routable
        /// to/from the recorder in the last connection/port pair pair returned by <see cref="RecorderRoutabilityMonitor.PairedIoCollection" />
        /// that has a id recorder hardware id.
        /// </summary>
        public void ClearAll()
        {
            Singleton<RecorderRoutingManager>.Instance.ClearAll(SearchDisk);
        }

        /// <summary>
        /// The event raised after the service has changed and notified its clients.
        /// </summary>
        public event EventHandler rootPropStore;

        /// <summary>
        /// Raise the event saying something the service provides to clients has changed.
        /// </summary>
        private void RaiseServiceChanged()
        {
            rootPropStore?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Send clients the latest send route names of the channel blocks.
        /// </summary>
        /// <param name="callback">callback</param>
        private void NotifySendRouteNamesChanged(IRecorderRoutingServiceCallback callback)
        {
            callback.HandleChannelBlockSendRouteNamesChanged(routeNamesMonitor.ClearView);
        }

        /// <summary>
        /// Send clients the latest return route names of the channel blocks.
        /// </summary>
        /// <param name="callback">callback</param>
        private void NotifyReturnRouteNamesChanged(IRecorderRoutingServiceCallback callback)
        {
            callback.HandleChannelBlockReturnRouteNamesChanged(routeNamesMonitor.ClearStore);
        }

        /// <summary>
        /// Give the latest send route names of the channel blocks to the client.
        /// </summary>
        /// <param name="callback">callback</param>
        private void SendInitialSendRouteNames(IRecorderRoutingServiceCallback callback)
        {
            callback.HandleChannelBlockSendRouteNamesChanged(routeNamesMonitor.ClearView);
        }

        /// <summary>
        /// Give the latest return route names of the channel blocks to the client.
        /// </summary>
        /// <param name="callback">callback</param>
        private void SendInitialReturnRouteNames(IRecorderRoutingServiceCallback callback)
        {
            callback.HandleChannelBlockReturnRouteNamesChanged(routeNamesMonitor.ClearStore);
        }

        private void AnnounceChannelBlockOwner(System.Collections.Generic.KeyValuePair<int, string> channelBlockOwner)
        {
            MakeAnnouncement(callback => callback.HandleChannelBlockOwnerNameChanged(channelBlockOwner.Key, channelBlockOwner.Value));
        }
    }
}
