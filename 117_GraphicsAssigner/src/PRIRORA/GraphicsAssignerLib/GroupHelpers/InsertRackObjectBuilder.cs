namespace PRIRORA.GraphicsAssignerLib.GroupHelpers
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.AssignerLib;
    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Helper object that tracks which emulator insert racks and rack slots have been built.
    /// Registered callbacks are told when a rack or a slot is used for the first time, and on registration
    /// they are told about the racks and slots that have already been built.
    /// </summary>
    public class InsertRackObjectBuilder
    {
        /// <summary>
        /// All the different functional blocks (rackType, Slot/Rack, number) that have been processed
        /// </summary>
        private readonly Dictionary<EffectsRackType, RackObjectsProcessed> _racks;

        /// <summary>
        /// Shared by every builder instance and used by the nested RackObjectsProcessed class.
        /// </summary>
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("InsertRackObjectBuilder");

        /// <summary>
        /// Any object interested in the emulator being built will subscribe to this event.
        /// </summary>
        private event EventHandler<InsertRackObjectBuilderEventArgs> CompleteBuild;

        public InsertRackObjectBuilder()
        {
            _racks = new Dictionary<EffectsRackType, RackObjectsProcessed>();

            // Every rack type except None gets its own tracker up front, so the lookup in
            // EnsureRackObjectBuilt finds any type that is not None.
            foreach (var rackType in Enum.GetValues(typeof(EffectsRackType)).OfType<EffectsRackType>().Where(rt => rt != EffectsRackType.NoType))
            {
                _racks[rackType] = new RackObjectsProcessed();
            }
        }

        /// <summary>
        /// The new callback hears about earlier builds only through the replay below; later first
        /// uses reach it through the event. Slots are replayed before racks.
        /// </summary>
        public void RegisterCallbackWhenRackObjectUsedForFirstTime(EventHandler<InsertRackObjectBuilderEventArgs> callback)
        {
            // add the registrant as a callback
            CompleteBuild += callback;

            foreach (var rack in _racks)
            {
                // Report each slot object already built for this rack
                foreach (var objectCreatedForThisSlot in rack.Value.GetRackObjectsRegistered())
                {
                    // The replay goes to this callback alone, so registrants that were already
                    // subscribed are not told twice.
                    callback.Invoke(this, new InsertRackObjectBuilderEventArgs(rack.Key, AssignerRegularity.PerRackSlot, objectCreatedForThisSlot));
                }

                // If a Rack object has been created for this rack then report the event to signify that the object is ready for use 
                foreach (var objectCreatedForThisRack in rack.Value.GetRackObjectsAllreadyRegistered())
                {
                    callback.Invoke(this, new InsertRackObjectBuilderEventArgs(rack.Key, AssignerRegularity.PerRackObject, objectCreatedForThisRack));
                }
            }
        }

        /// <summary>
        /// This will trigger an event to all registered callback that this rack has been used for the first time.
        /// </summary>
        /// <param name="rackType"></param>
        /// <param name="regularity"> Either A rack or a slot in a rack </param>
        /// <param name="regular"></param>
        private void OnFirstTime(EffectsRackType rackType, AssignerRegularity regularity, int regular)
        {
            // The delegate is copied to a local first, so an unsubscribe between the null check
            // and the call cannot leave a null to invoke.
            var capturedEvent = CompleteBuild;
            if (capturedEvent != null)
            {
                capturedEvent(this, new InsertRackObjectBuilderEventArgs(rackType, regularity, regular));
            }
        }

        /// <summary>
        /// Specialised event for this class that indicates the type and number of insert rack we are describing.
        /// </summary>
        public class InsertRackObjectBuilderEventArgs : AssignerRegularityRegularEventArgs
        {
            private readonly EffectsRackType _rackType;

            public InsertRackObjectBuilderEventArgs(EffectsRackType rackType, AssignerRegularity regularity, int regular)
                : base(regularity, regular)
            {
                _rackType = rackType;
            }

            public EffectsRackType RackType
            {
                get
                {
                    return _rackType;
                }
            }
        }

        /// <summary>
        /// Records which rack objects and rack slots of a single rack type have been built.
        /// </summary>
        private class RackObjectsProcessed
        {
            private readonly object _lockObject = new object();
            private readonly HashSet<int> _rackObjectsRegistered = new HashSet<int>();
            /// <summary>
            /// Slot numbers and rack object numbers are kept in separate sets, so slot 1 and rack 1
            /// are each reported once on their own.
            /// </summary>
            private readonly HashSet<int> _rackObjectAlreadyRegistered = new HashSet<int>();

            public int[] GetRackObjectsRegistered()
            {
                lock (_lockObject)
                {
                    // A copy is returned so callers can enumerate it outside the lock.
                    return _rackObjectsRegistered.ToArray();
                }
            }

            public int[] GetRackObjectsAllreadyRegistered()
            {
                lock (_lockObject)
                {
                    return _rackObjectAlreadyRegistered.ToArray();
                }
            }

            /// <summary>
            /// Building a specific rack object or rack slot object. This will return true if the element is built for the first time
            /// </summary>
            /// <param name="regularity"></param>
            /// <param name="regular"></param>
            /// <returns></returns>
            public bool FirstCall(AssignerRegularity regularity, int regular)
            {
                lock (_lockObject)
                {
                    if (regularity == AssignerRegularity.PerRackSlot)
                    {
                        // HashSet.Add returns false for a number already seen, so repeat calls for
                        // the same slot report nothing.
                        return _rackObjectsRegistered.Add(regular);
                    }

                    if (regularity == AssignerRegularity.PerRackObject)
                    {
                        return _rackObjectAlreadyRegistered.Add(regular);
                    }

                    Trace.TraceEvent(TraceEventType.Error, 0, "RackObjectsProcessed.FirstCall called with unsupported Regularity {0}", regularity);
                    // Any other regularity is refused and traced, and it is never reported as a
                    // first use.
                    return false;
                }
            }
        }

        /// <summary>
        /// This will register the rack type, and the slot number.  It would be overkill to build all slots immediately
        /// for all emulators if only one slot/emulator is being used so this function will build on first call.
        /// The first call will trigger the callback for all registered callbacks.
        /// </summary>
        /// <param name="rackType"></param>
        /// <param name="rackObjectRegularity"> Either A rack or a slot in a rack</param>
        /// <param name="regular"></param>
        public void EnsureRackObjectBuilt(EffectsRackType rackType, AssignerRegularity rackObjectRegularity, int regular)
        {
            // None has no tracker, so returning here also avoids a KeyNotFoundException in the
            // lookup below.
            if (rackType == EffectsRackType.NoType)
            {
                // uses None when there is no rackslotid because its not set up yet
                return;
            }

            // The check-and-record step is atomic under the tracker's lock, but the event is
            // raised after the lock is released.
            var x = _racks[rackType].FirstCall(rackObjectRegularity, regular);

            // if this is the first time the rack or the slot has been used then report it
            if (x)
            {
                OnFirstTime(rackType, rackObjectRegularity, regular);
            }
        }
    }
}
