namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;

    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.UtilsLib;

    /// <summary>
    /// Collector for state changes while waiting to push 'Bulk Store Commit' request towards board.
    /// </summary>
    sealed class StateChangeBuffer : DeviceActivity
    {
        /// <summary>
        /// Thread-safety control.
        /// </summary>
        readonly object syncRoot = new object();

        /// <summary>
        /// State-changes go here.
        /// </summary>
        readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates =
            new List<KeyValuePair<RenraTroDeviceComponent, object>>();

        public StateChangeBuffer() { }

        /// <summary>
        /// Takes the lock so the count is consistent with concurrent buffering and pulls.
        /// </summary>
        internal bool HasBufferedStates()
        {
            lock (syncRoot)
            {
                return bufferedStates.Count > 0;
            }
        }

        /// <summary>
        /// Remove all items from buffer.
        /// </summary>
        internal Arguments PullAll()
        {
            // Converts everything ungrouped and empties the buffer under one lock, so no state is
            // lost or sent twice between the two steps.
            Arguments outp = null;

            lock (syncRoot)
            {
                outp = new Arguments(
                    Result.Changed,
                    ParameterStateExtensions.ToStateCollections(bufferedStates, false));

                // Removing anticipates successful commit at end of bulk store transaction.
                TraceEvent(TraceEventType.Verbose, "Pulling buffered states: {0}.", outp);
                // States are gone even if the later commit fails; the caller must re-buffer on
                // failure.
                bufferedStates.Clear();
            }
            return outp;
        }

        /// <summary>
        /// Pulls the oldest count entries and keeps the rest in order, e.g. 5 buffered with count 2
        /// sends 2 and leaves 3; a count beyond the buffer size pulls everything.
        /// </summary>
        internal Arguments Pull(int count)
        {
            Arguments outp = null;

            lock (syncRoot)
            {
                // Both slices are copied before Clear, because deferred Take/Skip would otherwise
                // read the emptied list.
                List<KeyValuePair<RenraTroDeviceComponent, object>> t1 = bufferedStates.Take(count).ToList();
                List<KeyValuePair<RenraTroDeviceComponent, object>> t2 = bufferedStates.Skip(count).ToList();

                outp = new Arguments(
                    Result.Changed,
                    ParameterStateExtensions.ToStateCollections(t1, false));

                // Removing anticipates successful commit at end of bulk store transaction.
                TraceEvent(TraceEventType.Verbose, "Pulling buffered states: {0}.", outp);
                bufferedStates.Clear();
                bufferedStates.AddRange(t2);
            }
            return outp;
        }

        /// <summary>
        /// Always returns true, via BufferStates.
        /// </summary>
        internal bool Buffer(RenraTroDeviceComponent component, object value)
        {
            return BufferStates(
                new List<KeyValuePair<RenraTroDeviceComponent, object>>()
                {
                    new KeyValuePair<RenraTroDeviceComponent, object>(component, value)
                });
        }

        internal bool BufferStates(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> states)
        {
            // A null sequence fails this assertion before the lock is taken.
            PriroraAssert.Assert(states != null);
            lock (syncRoot)
            {
                foreach (KeyValuePair<RenraTroDeviceComponent, object> k in states)
                {
                    ChannelMatcher k2 = new ChannelMatcher
                                         {
                                             component = k.Key
                                         };
                    object value = k.Value;

                    // remove any previously buffered states for this ParameterId/Channel if this State can
                    // coalesce (opportunistically "remove old+insert new") known redundant pairs of State
                    // changes; not always same pairings of States for all ParameterIds.
                    int i = bufferedStates.FindLastIndex(k2.MatchesChannel);

                    // Only bulk-status-validated components replace earlier entries; others
                    // accumulate every change in order.
                    if (k2.component.IsValidatedByBulkStatus && i >= 0)
                    {
                        // only Parameters that use consolidated status can be collapsed
                        if (bufferedStates[i].Key.Id.ParameterId == k2.component.Id.ParameterId
                            && bufferedStates[i].Key.Id.OwnershipDomainId == k2.component.Id.OwnershipDomainId)
                        {
                            TraceEvent(TraceEventType.Verbose, "Removing previously Buffered State for {0}.", k2.component);
                            // Dropping the superseded entry and appending the new one moves that
                            // state to the end of the send order.
                            bufferedStates.RemoveAt(i);
                        }
                    }

                    // Add new one.
                    bufferedStates.Add(k);
                    TraceEvent(TraceEventType.Verbose, "Buffered {0} for {1}.", value, k2.component);
                }
            }

            // Send event to notify watchers that a change is buffered.
            OnStateBuffered();

            return true;
        }

        /// <summary>
        /// Notification that a change has been buffered on the current device.
        /// </summary>
        public event EventHandler StateBuffered;

        void OnStateBuffered()
        {
            // Copying the delegate avoids a race with unsubscription between the null check and
            // the call.
            EventHandler e = StateBuffered;
            e?.Invoke(this, EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            // The finally ensures base cleanup of the tracing context runs even if clearing
            // throws.
            try
            {
                if (disposing)
                {
                    lock (syncRoot)
                    {
                        bufferedStates.Clear();
                    }
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }

        private sealed class ChannelMatcher
        {
            public RenraTroDeviceComponent component;

            internal bool MatchesChannel(KeyValuePair<RenraTroDeviceComponent, object> entry)
            {
                return entry.Key.Id.Channel == this.component.Id.Channel;
            }
        }
    }
}
