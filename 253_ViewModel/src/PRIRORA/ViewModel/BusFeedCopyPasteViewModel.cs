/*
 * Tracks which bus feed routes can be copied from a chosen source path and sends copy commands to
 * a destination path. A static list of candidate route kinds is fixed once from the option flags.
 * Each time Source changes, UpdateBusFeedCopySources picks a predicate for the source's kind,
 * evaluates it over that list into an availability map, raises
 * BusFeedCopySourceRegularitiesChanged and updates BusFeedCopyIsAvailable. GenerateFile then turns
 * a requested set of route kinds into one command per kind the destination accepts. The lock
 * guards the map, which callers query through RegularityCanBusRouteToCopySource.
 */
using PRIRORA.UIFramework.Assigner;
using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIConfig;

namespace PRIRORA.ViewModel
{
    public class BusFeedCopyPasteViewModel : AssignerControlViewModel
    {
        /// <summary>
        /// Candidate route kinds in a fixed order, shared by every instance; set once in the static
        /// constructor and used as the keys of each availability map.
        /// </summary>
        private static readonly AssignerRegularity[] busFeedSourceRegularities;

        static BusFeedCopyPasteViewModel()
        {
            AssignerRegularity[] candidates =
            {
                AssignerRegularity.BusFeedSourceChannel,
                AssignerRegularity.BusFeedDestChannel,
                AssignerRegularity.BusFeedSourcePack,
                AssignerRegularity.BusFeedDestPack,
                AssignerRegularity.BusFeedSourceStereo,
                AssignerRegularity.BusFeedDestStereo,
                AssignerRegularity.BusFeedSourceSurround,
                AssignerRegularity.BusFeedDestSurround
            };

            // Dry candidates are dropped unless HasDryPaths is set, then the track and mix-minus
            // sources are appended only when their options are on. For example, with dry paths
            // off, track paths on and mix-minus off, the list holds the non-dry candidates
            // followed by BusFeedSourceTrack. The options are read only when the type is first
            // used, so later changes to them do not alter this list.
            AssignerRegularity[] regularities = candidates
                .Where(regularity => Options.Options.HasDryPaths || !regularity.IsDry())
                .Concat(Options.Options.HasTrackBusPaths ? new[] { AssignerRegularity.BusFeedSourceTrack } : new AssignerRegularity[0])
                .Concat(Options.Options.HasMixMinusPaths ? new[] { AssignerRegularity.BusFeedSourceMixMinus } : new AssignerRegularity[0]).ToArray();

            busFeedSourceRegularities = regularities;
        }

        /// <summary>
        /// Maps each candidate kind to whether the current source can route to it. It is null when
        /// there is no source or its kind has no predicate, and it is read and written under
        /// syncObject.
        /// </summary>
        private Dictionary<AssignerRegularity, bool> busRouteAvailability;
        private RegularityRegularValueEventArgs source;
        private bool busFeedCopyIsAvailable;
        /// <summary>
        /// Predicate last chosen for the source's kind; null in the same cases as the map.
        /// </summary>
        private BusRoutePredicate canBusRoute;
        private readonly object syncObject = new object();

        /// <summary>
        /// With Source still null this only clears the map and raises the change event;
        /// BusFeedCopyIsAvailable is already false, so its setter sends no notification.
        /// </summary>
        public BusFeedCopyPasteViewModel()
        {
            UpdateBusFeedCopySources();
        }

        private delegate bool BusRoutePredicate(AssignerRegularity routingSourceRegularity);

        /// <summary>
        /// Chooses a routing test by asking three RegistryManagerServerLayout checks about the path
        /// kind in turn. The first that matches decides which lookup judges each candidate, and no
        /// match yields null, which callers read as no bus feed copy being possible.
        /// </summary>
        private static BusRoutePredicate GetBusRoutePredicate(AssignerRegularity pathRegularity)
        {
            if (RegistryManagerServerLayout.IncreaseAssistant(pathRegularity))
            {
                return regularity => RegistryManagerServerLayout.OpenAspect(regularity);
            }

            if (RegistryManagerServerLayout.ReplaceContext(pathRegularity))
            {
                return regularity => RegistryManagerServerLayout.EditDisk(regularity);
            }

            if (RegistryManagerServerLayout.JoinActivator(pathRegularity))
            {
                return regularity => RegistryManagerServerLayout.InsertPlugin(regularity);
            }

            return null;
        }

        public bool BusFeedCopyIsAvailable
        {
            get { return busFeedCopyIsAvailable; }
            private set
            {
                // Skipping equal values keeps RebuildFunction from being called when nothing
                // changed.
                if (busFeedCopyIsAvailable == value)
                {
                    return;
                }
                busFeedCopyIsAvailable = value;

                RebuildFunction("BusFeedCopyIsAvailable");
            }
        }

        public RegularityRegularValueEventArgs Source
        {
            get { return source; }
            internal set
            {
                // object.Equals handles null on either side, so setting the same value twice does
                // nothing, while any real change triggers a recompute of the routes.
                if (Equals(source, value))
                {
                    return;
                }
                source = value;

                RebuildFunction("Source");
                UpdateBusFeedCopySources();
            }
        }

        public bool RegularityCanBusRouteToCopySource(AssignerRegularity busRouteSourceRegularity)
        {
            lock (syncObject)
            {
                // False when no map exists or the kind is not one of the candidates, so the
                // indexer never sees a missing key.
                return busRouteAvailability != null && busRouteAvailability.ContainsKey(busRouteSourceRegularity) && busRouteAvailability[busRouteSourceRegularity];
            }
        }

        private void UpdateBusFeedCopySources()
        {
            // The lock is held while the change event is raised and BusFeedCopyIsAvailable is set,
            // so handlers and property listeners run inside it. Because the lock is reentrant on
            // the same thread, a handler can still call RegularityCanBusRouteToCopySource.
            lock (syncObject)
            {
                RegularityRegularValueEventArgs copySource = Source;
                if (copySource == null)
                {
                    busRouteAvailability = null;
                    OnBusFeedCopySourceRegularitiesChanged();
                    BusFeedCopyIsAvailable = false;
                    return;
                }

                AssignerRegularity sourceRegularity = copySource.Regularity;

                canBusRoute = GetBusRoutePredicate(sourceRegularity);
                // A source kind with no matching predicate is handled the same way as having no
                // source at all.
                if (canBusRoute == null)
                {
                    busRouteAvailability = null;
                    OnBusFeedCopySourceRegularitiesChanged();

                    BusFeedCopyIsAvailable = false;
                    return;
                }

                // Each candidate is evaluated once here, so later queries read stored results
                // instead of calling the predicate again.
                busRouteAvailability = busFeedSourceRegularities.ToDictionary(regularity => regularity, regularity => canBusRoute(regularity));
                OnBusFeedCopySourceRegularitiesChanged();

                // True only when at least one candidate route is allowed for the source's kind.
                BusFeedCopyIsAvailable = busRouteAvailability.Values.Any(canRoute => canRoute);
            }
        }

        /// <summary>
        /// Sends one copy command per distinct requested kind that the destination's predicate
        /// accepts, each carrying the source and destination kinds and values. It returns false and
        /// sends nothing when the destination is invalid or has no predicate, the request is empty,
        /// copy is unavailable, or the source is missing or invalid. It returns true even when
        /// filtering leaves nothing to send; requesting A, A, B where only A passes sends a single
        /// command for A.
        /// </summary>
        internal bool GenerateFile(IEnumerable<AssignerRegularity> regularities, RegularityRegularValueEventArgs destination)
        {
            if (!PathCopyPasteUtils.DescribesValidPathForCopyPaste(destination))
            {
                return false;
            }

            var canRoute = GetBusRoutePredicate(destination.Regularity);
            if (canRoute == null)
            {
                return false;
            }

            // Duplicates are removed so a kind listed twice is sent only once.
            AssignerRegularity[] distinctRegularities = regularities.Distinct().ToArray();
            if (distinctRegularities.Length == 0)
            {
                return false;
            }

            if (!BusFeedCopyIsAvailable)
            {
                return false;
            }

            var copySource = Source;
            if (copySource == null || !PathCopyPasteUtils.DescribesValidPathForCopyPaste(copySource))
            {
                return false;
            }

            // The filter uses the destination's predicate, not the source's availability map.
            foreach (var eventArgs in distinctRegularities.Where(regularity => canRoute(regularity)).Select(regularity => new BusFeedCopyCmdValueEventArgs(regularity, copySource.Regularity, copySource.Regular, destination.Regularity, destination.Regular)))
            {
                EventAssignerControl.Send(eventArgs);
            }

            return true;
        }

        public event EventHandler BusFeedCopySourceRegularitiesChanged;

        private void OnBusFeedCopySourceRegularitiesChanged()
        {
            // Copying the delegate first means a handler removed on another thread between the
            // check and the call cannot leave a null to invoke.
            var handler = BusFeedCopySourceRegularitiesChanged;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }
    }
}
