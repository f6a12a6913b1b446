using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace GraphicsAssigner
{
    /// <summary>
    /// Provides information about the position of rack objects
    /// </summary>
    public class PackageTokenRegistryTree
    {
        private static readonly SeverityTraceSource Log =
            new SeverityTraceSource("InsertRackObjectBuilder", true);

        /// <summary>
        /// Event args for <see cref="PackageTokenRegistryTree.PositionChanged"/>.
        /// </summary>
        public class SolutionSiteRegistryTree : AssignerRegularityRegularEventArgs
        {
            private readonly EffectsRackType rackType;

            public SolutionSiteRegistryTree(EffectsRackType rackType, AssignerRegularity regularity, int position)
                : base(regularity, position)
            {
                this.rackType = rackType;
            }

            /// <summary>
            /// The rack where the position of the rack object has changed.
            /// </summary>
            public EffectsRackType TestStream
            {
                get { return rackType; }
            }
        }

        /// <summary>
        /// <see cref="EventHandler"/> for position change.
        /// </summary>
        private event EventHandler<SolutionSiteRegistryTree> PositionChanged;

        /// <summary>
        /// Holds one set per rack type except AllRacks; the constructor fills it and it is never
        /// changed afterwards, so it can be read without a lock.
        /// </summary>
        private readonly Dictionary<EffectsRackType, PositionSet> rackObjectPositions;

        /// <summary>
        /// Represents a set of rack object positions.
        /// </summary>
        private class PositionSet
        {
            private readonly object syncRoot = new object();
            /// <summary>
            /// A position can be in both the active and the inactive set; nothing here removes it
            /// from either.
            /// </summary>
            private readonly HashSet<int> active = new HashSet<int>();
            private readonly HashSet<int> inactive = new HashSet<int>();

            /// <summary>
            /// Returns an array of active rack object positions. Thread safe.
            /// </summary>
            /// <returns>Array of active rack object positions.</returns>
            public int[] GetActive()
            {
                lock (syncRoot)
                {
                    // Returns a copy, so callers can iterate while other threads add positions.
                    return active.ToArray();
                }
            }

            /// <summary>
            /// Returns an array of inactive rack object positions. Thread safe.
            /// </summary>
            /// <returns>Array of inactive rack object positions.</returns>
            public int[] GetInactive()
            {
                lock (syncRoot)
                {
                    return inactive.ToArray();
                }
            }

            /// <summary>
            /// Adds a new rack object position to the set of active or inactive rack object
            /// position. Thread safe.
            /// </summary>
            /// <param name="regularity">Add to active or inactive rack object positions?</param>
            /// <param name="position">The rack object position.</param>
            /// <returns>whether the position was newly added.</returns>
            public bool Add(AssignerRegularity regularity, int position)
            {
                bool result;

                lock (syncRoot)
                {
                    if (regularity == AssignerRegularity.Rack_Object_Connected)
                    {
                        result = active.Add(position);
                    }
                    else if (regularity == AssignerRegularity.Rack_Object_Disconnected)
                    {
                        result = inactive.Add(position);
                    }
                    else
                    {
                        Log.TraceEvent(TraceEventType.Error, 0,
                                                     "RackObjectsProcessed.FirstCall called with unsupported Regularity {0}", regularity);
                        // Unsupported regularities are traced and report false, so no event is
                        // raised for them.
                        result = false;
                    }
                }

                return result;
            }
        }

        /// <summary>
        /// Creates a new instance of <see cref="PackageTokenRegistryTree"/>.
        /// </summary>
        public PackageTokenRegistryTree()
        {
            rackObjectPositions = new Dictionary<EffectsRackType, PositionSet>();
            foreach (
                EffectsRackType t in Enum.GetValues(typeof (EffectsRackType)).Cast<EffectsRackType>())
            {
                // AllRacks gets no set, so looking it up would throw; InsertPane filters it out.
                if (t != EffectsRackType.AllRacks)
                {
                    rackObjectPositions[t] = new PositionSet();
                }
            }
        }

        /// <summary>
        /// Add an "EventHandler". Methode of all position of all rack object that are inserted in
        /// the set of rack object can be found, are returned over "EventHandler".
        /// </summary>
        /// <param name="handler"></param>
        public void JoinAspect(EventHandler<SolutionSiteRegistryTree> handler)
        {
            // The handler is subscribed before the replay, so a position added during the replay
            // may be delivered twice.
            PositionChanged += handler;

            // Iterate over all racks and get all methodes rack positions of active rackobjects and
            // all positions of inactive rackobjects. 
            foreach (KeyValuePair<EffectsRackType, PositionSet> positions in rackObjectPositions)
            {
                foreach (int positionOnRack in positions.Value.GetActive())
                {
                    // Replays the known positions to the new handler only; active positions are
                    // sent first for each rack.
                    handler(
                        this,
                        new SolutionSiteRegistryTree(positions.Key, AssignerRegularity.Rack_Object_Connected,
                                                positionOnRack));
                }

                foreach (int positionOnRack in positions.Value.GetInactive())
                {
                    handler(
                        this,
                        new SolutionSiteRegistryTree(positions.Key, AssignerRegularity.Rack_Object_Disconnected,
                                                positionOnRack));
                }
            }
        }

        /// <summary>
        /// Raises the position change event.
        /// </summary>
        private void OnPositionChanged(EffectsRackType rackType, AssignerRegularity regularity, int position)
        {
            // Copies the delegate first, so a handler removed at the same moment does not cause a
            // null call.
            EventHandler<SolutionSiteRegistryTree> handlers = PositionChanged;
            if (null != handlers)
            {
                handlers(this, new SolutionSiteRegistryTree(rackType, regularity, position));
            }
        }

        /// <summary>
        /// Add new rack object position to set of rack object positions.
        /// </summary>
        /// <param name="rackType">Rack where the position of rack object has changed.</param>
        /// <param name="regularity">Connected or disconnected rack object.</param>
        /// <param name="position">Rack object position on rack.</param>
        public void InsertPane(EffectsRackType rackType, AssignerRegularity regularity, int position)
        {
            // AllRacks has no set and is ignored.
            if (EffectsRackType.AllRacks != rackType)
            {
                // The event is raised only for a position newly added to that set; duplicates are
                // silently dropped.
                if (rackObjectPositions[rackType].Add(regularity, position))
                {
                    OnPositionChanged(rackType, regularity, position);
                }
            }
        }
    }
}
