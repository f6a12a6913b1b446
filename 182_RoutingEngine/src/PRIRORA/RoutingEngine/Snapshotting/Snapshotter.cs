/*
 * Loads router snapshots and tracks whether there is unsaved data. LoadSnapshot picks the loader
 * registered for the requested mode, keeps it as the current loader and throws if none exists or
 * its load reports failure. DataChanged combines the route database's own flag with the current
 * loader's "changed by load" flag. Those two flags are cleared separately, by ResetDataChanged and
 * MarkAsSaved, so DataChanged becomes false only after both have been called.
 */
using System;
using System.ComponentModel.Composition;
using System.Diagnostics;
using PRIRORA.SolraLor;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.Snapshotting
{
    [Export]
    [PartCreationPolicy(CreationPolicy.Shared)]
    public sealed class Snapshotter
    {
        [ImportingConstructor]
        private Snapshotter(SnapshotLoaderRegistry snapshotLoaderRegistry)
        {
            _snapshotLoaderRegistry = snapshotLoaderRegistry;
            // The local host provider is read once here and used for every snapshot taken later.
            _localHostProvider = Singleton<LocalHostProviderManager>.Instance.LocalHostProvider;
        }

        private static readonly TraceSource Trace = RoutingTraceSource.Trace;

        /// <summary>
        /// Set by the last LoadSnapshot call, before its checks, so a failed load still replaces or
        /// clears it; it stays null until the first load.
        /// </summary>
        private SnapshotLoader _currentSnapshotLoader;
        private readonly IProvidesLocalHost _localHostProvider;
        private readonly SnapshotLoaderRegistry _snapshotLoaderRegistry;

        private SnapshotLoaderRegistry LoaderRegistry => _snapshotLoaderRegistry;

        public void LoadSnapshot(Router.Snapshot snapshot, SnapshotLoadMode loadMode, Action<Route> reportFailureAction)
        {
            _currentSnapshotLoader = LoaderRegistry.GetSnapshotLoader(loadMode);
            if (_currentSnapshotLoader == null)
            {
                throw new InvalidOperationException($"Failed to find {nameof(SnapshotLoader)} for {nameof(SnapshotLoadMode)} {loadMode}");
            }
            if (!_currentSnapshotLoader.LoadSnapshot(snapshot, reportFailureAction))
            {
                throw new InvalidOperationException("Failed to load routingMemento.Snapshot.");
            }
        }

        public bool DataChanged
        {
            get
            {
                // Example: a load that altered data makes SaveRequiredAfterLoad true, so this is
                // true even when the database flag is false.
                bool returnValue = RouteDatabase.Instance.DataChanged || SaveRequiredAfterLoad;
                Trace.TraceEvent(TraceEventType.Verbose, 0, returnValue ? "Router detected unsaved data." : "Router detects no unsaved data.");
                return returnValue;
            }

        }

        public bool SaveRequiredAfterLoad => _currentSnapshotLoader != null && _currentSnapshotLoader.DataChangedByLoad;

        /// <summary>
        /// This clears only the database flag; the loader's flag is cleared by MarkAsSaved.
        /// </summary>
        public void ResetDataChanged()
        {
            RouteDatabase.Instance.ResetDataChanged();
        }

        public void MarkAsSaved()
        {
            _currentSnapshotLoader?.ResetDataChanged();
        }

        /// <summary>
        /// Every read builds a new snapshot from the local host provider, so repeated reads are not
        /// cached and each is traced.
        /// </summary>
        public Router.Snapshot CurrentSnapshot
        {
            get
            {
                Trace.TraceEvent(TraceEventType.Verbose, 0, "Router taking new snapshot of data.");
                return new Router.Snapshot(_localHostProvider);
            }
        }

    }

}
