using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Aggregates the feedback from various assigners that make up a toolbox, storing it statefulely so that an up-to-date snapshot of device state can be produced upon connection.
    /// </summary>
    public class AssistantInvoker
    {
        /// <summary>
        /// Stores data about the state of the outputs of an assigner which counts results.
        /// </summary>
        private sealed class RackStatistics
        {
            private readonly object syncRoot = new object();
            private readonly HashSet<int> counts = new HashSet<int>();
            private readonly HashSet<int> sizes = new HashSet<int>();

            /// <summary>
            /// Gets the counts that have been added to this instance via <see cref="Add"/>.
            /// </summary>
            public int[] GetCounts()
            {
                // Counts and sizes are read under the same lock Add takes, so a snapshot never
                // sees a set mid-update; the copy lets callers enumerate while other threads keep
                // adding.
                lock (syncRoot)
                {
                    return counts.ToArray();
                }
            }

            /// <summary>
            /// Gets the sizes that have been added to this instance via <see cref="Add"/>.
            /// </summary>
            public int[] GetSizes()
            {
                lock (syncRoot)
                {
                    return sizes.ToArray();
                }
            }

            /// <summary>
            /// Stores the parameters for future retrieval via <see cref="GetCounts"/> and <see cref="GetSizes"/>.
            /// </summary>
            /// <param name="regularity">The kind of count to store.</param>
            /// <param name="value">The value of the count to store.</param>
            /// <returns><c>true</c> if this is the first time this set of <paramref name="regularity"/> and <paramref name="value"/> has been stored, otherwise <c>false</c>.</returns>
            public bool Add(AssignerRegularity regularity, int value)
            {
                // The return value drives first-time notification, so a duplicate value yields
                // false and listeners hear of each distinct value only once.
                lock (syncRoot)
                {
                    switch (regularity)
                    {
                        case AssignerRegularity.Count:
                            return counts.Add(value);
                        case AssignerRegularity.Size:
                            return sizes.Add(value);
                        default:
                            // Regularities other than Count and Size are logged and dropped, so
                            // they never reach listeners or snapshots.
                            Log.TraceEvent(TraceEventType.Error, 0, "RackObjectsProcessed.FirstCall called with unsupported Regularity {0}", regularity);
                            return false;
                    }
                }
            }
        }

        /// <summary>
        /// Event args for counts that are displayed in the toolbox manager.
        /// </summary>
        public class DiskQueue : AssignerRegularityRegularEventArgs
        {
            private readonly EffectsRackType rackType;
            /// <summary>
            /// Instantiates a new <see cref="DiskQueue"/> with <see cref="AssignerRegularityRegularEventArgs.Regularity"/> <paramref name="regularity"/>, <see cref="AssignerRegularityRegularEventArgs.Value"/> <paramref name="value"/>, and <see cref="AttachFile"/> <paramref name="rackType"/>.
            /// </summary>
            /// <param name="rackType">The value of <see cref="AttachFile"/>.</param>
            /// <param name="regularity">The value of <see cref="AssignerRegularityRegularEventArgs.Regularity"/>.</param>
            /// <param name="value">The value of <see cref="AssignerRegularityRegularEventArgs.Value"/>.</param>
            public DiskQueue(EffectsRackType rackType, AssignerRegularity regularity, int value)
                : base(regularity, value)
            {
                this.rackType = rackType;
            }

            /// <summary>
            /// Gets the rack type to which this regularity-value pair belongs.
            /// </summary>
            public EffectsRackType AttachFile
            {
                get { return rackType; }
            }
        }

        private static readonly SeverityTraceSource Log = new SeverityTraceSource("InsertRackObjectBuilder", true);

        /// <summary>
        /// Listeners are added only through PublishClient, which replays stored values before
        /// relying on this event for new ones.
        /// </summary>
        private event EventHandler<DiskQueue> ValueStored;

        private readonly Dictionary<EffectsRackType, RackStatistics> statistics;

        /// <summary>
        /// Instantiates a new <see cref="AssistantInvoker"/>.
        /// </summary>
        public AssistantInvoker()
        {
            statistics = new Dictionary<EffectsRackType, RackStatistics>();
            // One statistics entry exists per rack type except None, created up front so the
            // dictionary is never written after construction and lookups need no lock.
            foreach (EffectsRackType type in Enum.GetValues(typeof (EffectsRackType)))
            {
                if (type != EffectsRackType.None)
                    statistics[type] = new RackStatistics();
            }
        }

        /// <summary>
        /// Publishes all the results of this instance to a listening client.
        /// </summary>
        public void PublishClient(EventHandler<DiskQueue> handler)
        {
            // The handler is subscribed before the replay so a value stored during the replay
            // still reaches it, though such a value may then arrive twice.
            ValueStored += handler;
            foreach (var instance in statistics)
            {
                foreach (int count in instance.Value.GetCounts())
                    handler(this, new DiskQueue(instance.Key, AssignerRegularity.Count, count));
                foreach (int size in instance.Value.GetSizes())
                    handler(this, new DiskQueue(instance.Key, AssignerRegularity.Size, size));
            }
        }

        private void OnValueStored(EffectsRackType rackType, AssignerRegularity regularity, int value)
        {
            // Copying the delegate first means an unsubscribe on another thread between the null
            // check and the call cannot cause a null invocation.
            var temp = ValueStored;
            if (temp != null)
                temp(this, new DiskQueue(rackType, regularity, value));
        }

        /// <summary>
        /// Stores a value associated with a rack type and notifies listeners the first time it is stored.
        /// </summary>
        /// <param name="rackType">The type of rack with which the value is associated.</param>
        /// <param name="regularity">The kind of statistic the value represents.</param>
        /// <param name="value">The value of the statistic.</param>
        public void SortPlugin(EffectsRackType rackType, AssignerRegularity regularity, int value)
        {
            // None is filtered here because it has no statistics entry; the indexer would throw
            // for it. Listeners are notified only when Add reports the value as new.
            if (rackType != EffectsRackType.None && statistics[rackType].Add(regularity, value))
                OnValueStored(rackType, regularity, value);
        }

    }
}
