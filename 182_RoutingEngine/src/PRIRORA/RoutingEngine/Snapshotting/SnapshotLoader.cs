using System;
using System.Diagnostics;
using System.Linq;
using PRIRORA.SolraLor.Snapshotting;
using PRIRORA.Severity;

namespace PRIRORA.RoutingEngine.Snapshotting
{
    /// <summary>
    /// Base of the snapshot loaders that the <see cref="SnapshotLoaderRegistry"/> holds, one per
    /// <see cref="SnapshotLoadMode"/>: remakes the routes of a routing snapshot on the hosts now
    /// registered under the snapshot's host names, and tells while it does so.
    /// </summary>
    public abstract class SnapshotLoader
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("RoutingEngine.Snapshotting.SnapshotLoader", SourceLevels.Information);

        private readonly SnapshottingContext context;
        private readonly SnapshottedRouteMaker routeMaker;
        private bool isLoadingSnapshot;

        protected SnapshotLoader(SnapshottingContext context, SnapshottedRouteMaker routeMaker)
        {
            this.context = context;
            this.routeMaker = routeMaker;
        }

        /// <summary>
        /// The mode this loader serves; the registry keeps one loader per mode.
        /// </summary>
        public abstract SnapshotLoadMode LoadMode { get; }

        /// <summary>
        /// True while a snapshot's routes are being made.
        /// </summary>
        public bool IsLoadingSnapshot
        {
            get { return isLoadingSnapshot; }
            private set
            {
                if (isLoadingSnapshot == value)
                {
                    return;
                }

                isLoadingSnapshot = value;
                IsLoadingSnapshotChanged?.Invoke(this, EventArgs.Empty);
            }
        }

        public event EventHandler IsLoadingSnapshotChanged;

        /// <summary>
        /// True when the last load moved a snapshot's host onto another registered host id, so the
        /// loaded data differs from what was saved.
        /// </summary>
        public bool DataChangedByLoad { get; private set; }

        public void ResetDataChanged()
        {
            DataChangedByLoad = false;
        }

        /// <summary>
        /// Makes every route of the snapshot, its hosts resolved by name to those registered now; a
        /// route that fails is handed to <paramref name="reportFailureAction"/>. The routes made by
        /// the load are not a change of the route database. False for a snapshot that is not valid.
        /// </summary>
        public bool LoadSnapshot(Router.Snapshot snapshot, Action<Route> reportFailureAction)
        {
            if (snapshot == null || !snapshot.IsValid)
            {
                Trace.TraceEvent(TraceEventType.Error, 0, "Snapshot is not valid for loading.");
                return false;
            }

            IsLoadingSnapshot = true;
            try
            {
                SnapshottedHost[] hosts = context.HostsResolver.ResolveHostsInSnapshot(snapshot.NetSnapshot);
                Trace.TraceEvent(TraceEventType.Information, 0, "Making snapshotted routes (count: {0}).", snapshot.Routes.Length);
                foreach (Route route in snapshot.Routes)
                {
                    routeMaker.MakeRoute(route, hosts, reportFailureAction ?? (failed => { }), RoutingBehaviour.DefaultBehaviour);
                }

                routeMaker.StatusMessageGenerator.SendStatusMessages();
                RouteDatabase.Instance.ResetDataChanged();
                DataChangedByLoad = hosts.Any(host => host.IsRegistered && host.RegisteredHostId != host.SnapshotHostId);
            }
            finally
            {
                IsLoadingSnapshot = false;
            }

            return true;
        }
    }
}
