using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.UtilsLib;

namespace PRIRORA.RoutingEngine.IO
{
    /// <summary>
    /// Sums the activity of the trigger sources routed to one destination. Each destination leg
    /// holds the source legs that feed it; when a source generates activity, every held leg of that
    /// source whose number (leg + 1) the activity's data names raises <see cref="DetectedActivity"/>
    /// once for each destination leg it feeds. A source is subscribed to once, while any of its legs
    /// is held.
    /// </summary>
    /// <typeparam name="TSource">Type of the feeding trigger sources.</typeparam>
    /// <typeparam name="TArgs">Type of the activity the sources generate.</typeparam>
    public abstract class SourceSummer<TSource, TArgs> : IDisposable
        where TSource : ITriggerSelriFen<TArgs>
        where TArgs : EventArgs, ISpecifiesInputActionData
    {
        private readonly ReaderWriterLockSlim legsLock = new ReaderWriterLockSlim(LockRecursionPolicy.NoRecursion);
        private readonly RoutesByLegCollection<CloneableHashSet<RoutableLeg<TSource>>> sourcesByDestLeg =
            new RoutesByLegCollection<CloneableHashSet<RoutableLeg<TSource>>>();
        private bool disposed;

        protected SourceSummer()
        {
        }

        ~SourceSummer()
        {
            Dispose(false);
        }

        /// <summary>
        /// Raised, outside the lock, for each source leg and destination leg an activity reaches.
        /// </summary>
        public event EventHandler<LegActivityEventArgs<TArgs>> DetectedActivity;

        /// <summary>
        /// Feeds a destination leg from a source leg.
        /// </summary>
        /// <returns>False when the source leg already feeds that destination leg.</returns>
        public bool AddSource(RoutableLeg<TSource> sourceLeg, int destLeg)
        {
            if (sourceLeg == null)
                throw new ArgumentNullException("sourceLeg");

            using (legsLock.Write())
            {
                // Checked before the add, so the source is subscribed only when its first leg
                // comes in.
                bool subscribed = IsFeeding(sourceLeg.Routable);
                if (sourcesByDestLeg.ContainsLeg(destLeg))
                {
                    CloneableHashSet<RoutableLeg<TSource>> sourceLegs = sourcesByDestLeg[destLeg];
                    if (sourceLegs.Contains(sourceLeg))
                        return false;
                    sourceLegs.Add(sourceLeg);
                }
                else
                {
                    sourcesByDestLeg[destLeg] = new CloneableHashSet<RoutableLeg<TSource>> { sourceLeg };
                }

                if (!subscribed)
                    sourceLeg.Routable.GeneratedActivity += OnSourceActivity;
                return true;
            }
        }

        /// <summary>
        /// Stops a source leg feeding a destination leg.
        /// </summary>
        /// <returns>False when the source leg does not feed that destination leg.</returns>
        public bool RemoveSource(RoutableLeg<TSource> sourceLeg, int destLeg)
        {
            if (Equals(sourceLeg.Routable, null))
                throw new ArgumentException("Routable source is null", "sourceLeg");

            using (legsLock.Write())
            {
                if (!sourcesByDestLeg.ContainsLeg(destLeg))
                    return false;
                CloneableHashSet<RoutableLeg<TSource>> sourceLegs = sourcesByDestLeg[destLeg];
                if (!sourceLegs.Contains(sourceLeg))
                    return false;
                sourceLegs.Remove(sourceLeg);
                // An emptied destination leg is dropped, so only fed legs stay held.
                if (sourceLegs.Count == 0)
                    sourcesByDestLeg.Remove(destLeg);

                // The source is unsubscribed only once its last leg anywhere has gone.
                if (!IsFeeding(sourceLeg.Routable))
                    sourceLeg.Routable.GeneratedActivity -= OnSourceActivity;
                return true;
            }
        }

        /// <summary>
        /// Stops every source feeding this summer.
        /// </summary>
        public void RemoveAllSources()
        {
            using (legsLock.Write())
            {
                if (sourcesByDestLeg.Count == 0)
                    return;
                // Unsubscribed before the legs are cleared, as the sources are found from them.
                foreach (TSource source in Sources)
                    source.GeneratedActivity -= OnSourceActivity;
                sourcesByDestLeg.Clear();
            }
        }

        public void Dispose()
        {
            Dispose(true);
            GC.SuppressFinalize(this);
        }

        private void Dispose(bool disposing)
        {
            // From the finalizer the sources may be gone already, so nothing is unsubscribed.
            if (!disposing || disposed)
                return;
            RemoveAllSources();
            DetectedActivity = null;
            legsLock.Dispose();
            disposed = true;
        }

        private IEnumerable<TSource> Sources
        {
            get { return sourcesByDestLeg.Routes.SelectMany(sourceLegs => sourceLegs.Select(leg => leg.Routable)).Distinct(); }
        }

        private bool IsFeeding(TSource source)
        {
            return sourcesByDestLeg.Routes.Any(sourceLegs => sourceLegs.Any(leg => leg.Routable.Equals(source)));
        }

        private void OnSourceActivity(object sender, TArgs args)
        {
            LegActivityEventArgs<TArgs>[] activities;
            // Gathered under the lock and raised after it, so a handler may add or remove sources.
            using (legsLock.Read())
            {
                activities = sourcesByDestLeg
                    .SelectMany(destLeg => destLeg.Value
                        .Where(leg => leg.Routable.Equals(sender) && args.Data.Numbers.Contains(leg.Leg + 1))
                        .Select(leg => new LegActivityEventArgs<TArgs>(leg.Leg, destLeg.Key, args)))
                    .ToArray();
            }

            foreach (LegActivityEventArgs<TArgs> activity in activities)
                DetectedActivity?.Invoke(this, activity);
        }
    }
}
