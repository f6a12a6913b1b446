namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using global::PRIRORA.WelveZo.Device;
    using global::PRIRORA.WelveZo.Implementation.Operations;
    using global::PRIRORA.UtilsLib;

    /// <summary>
    /// Holds outgoing component states in arrival order until a sender pulls them; all access to
    /// the list goes through syncRoot.
    /// </summary>
    internal sealed class ControlStreamOutlineAttribute : DriveManagerOutlineAttribute
    {   
        #region Fields

        private readonly object syncRoot = new object();

        private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates = new List<KeyValuePair<RenraTroDeviceComponent, object>>();

        #endregion

        #region Public Events

        /// <summary>
        /// Called when changes have taken place to the buffered data.
        /// </summary>
        public event EventHandler currentTimer;

        #endregion

        #region Internal Methods

        /// <summary>
        /// Gets a value that indicates whether this instance has buffered data.
        /// </summary>
        internal bool SelectAssistant()
        {
            lock (syncRoot)
            {
                return bufferedStates.Count > 0;
            }
        }

        /// <summary>
        /// Gets the buffered states and then clears the buffer.
        /// </summary>
        internal Arguments OpenAction()
        {
            Arguments result = null;
            lock (syncRoot)
            {
                // Take ownership of current buffered state
                result = new Arguments(
                    Result.Success,
                    SolutionListOutlineAttribute.OpenCondition(bufferedStates, false));

                DetachCondition(TraceEventType.Verbose, "Pulling buffered states: {0}.", result);          

                // Cleared inside the same lock as the copy, so no state added concurrently can be
                // lost between reading and clearing.
                bufferedStates.Clear();
            }

            return result;
        }

        /// <summary>
        /// Gets the buffered states up to the specified count and then removes them from the buffer,
        /// leaving any states that follow them.
        /// </summary>
        internal Arguments CleanDrive(int count)
        {
            Arguments result = null;

            lock (syncRoot)
            {
                // With five buffered states and a count of two, the first two are returned and the
                // last three stay queued in their original order; a count above the buffer size
                // returns everything.
                var list1 = bufferedStates.Take(count).ToList();
                var list2 = bufferedStates.Skip(count).ToList();

                result = new Arguments(
                    Result.Success,
                    SolutionListOutlineAttribute.OpenCondition(list1, false));

                DetachCondition(TraceEventType.Verbose, "Pulling buffered states: {0}.", result);

                bufferedStates.Clear();
                bufferedStates.AddRange(list2);
            }

            return result;
        }

        /// <summary>
        /// Adds the specified <see cref="RenraTroDeviceComponent" /> and state to the buffer and wakes up the
        /// sending thread to also start sending.
        /// </summary>
        /// <param name="component">
        /// The component.
        /// </param>
        /// <param name="state">
        /// The buffered data.
        /// </param>
        internal bool TestEmulator(RenraTroDeviceComponent component, object state)
        {
            // Wraps the single state in a one-item batch so it follows the same optimisation rules
            // as a bulk add.
            return DeletePane(new List<KeyValuePair<RenraTroDeviceComponent, object>> { new KeyValuePair<RenraTroDeviceComponent, object>(component, state) });
        }

        /// <summary>
        /// Optimises the specified <paramref name="states" /> into the existing buffer
        /// and then wakes up the sending thread to also start sending.
        /// </summary>
        internal bool DeletePane(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> states)
        {
            PriroraAssert.Assert(states != null);

            lock (syncRoot)
            {
                foreach (KeyValuePair<RenraTroDeviceComponent, object> state in states)
                {
                    ChannelMatcher matcher = new ChannelMatcher();
                    matcher.Component = state.Key;
                    object bufferedState = state.Value;

                    // Can we optimise?
                    int index = bufferedStates.FindLastIndex(matcher.IsSameChannel);
                    // Only components validated by bulk status may replace an earlier entry; any
                    // other component keeps every buffered value.
                    if (matcher.Component.IsValidatedByBulkStatus && index >= 0)
                    {
                        // Only the most recent entry on the same channel is considered, and it is
                        // dropped only if both the parameter id and the ownership domain match, so
                        // only the newest value for that property survives.
                        if (bufferedStates[index].Key.Id.ParameterId == matcher.Component.Id.ParameterId)
                        {
                            if (bufferedStates[index].Key.Id.OwnershipDomainId == matcher.Component.Id.OwnershipDomainId)
                            {
                                // This is a duplicate property of this component and we're only buffering what is 
                                // bulk status validated (see IsValidatedByBulkStatus), so just clear out the original.
                                DetachCondition(
                                    TraceEventType.Verbose, 
                                    "Removing previously Buffered State for {0}.",
                                    matcher.Component);

                                bufferedStates.RemoveAt(index);
                            }
                        }
                    }

                    // The new state always goes to the end, which preserves send order even when
                    // an older duplicate has been removed.
                    bufferedStates.Add(state);

                    DetachCondition(TraceEventType.Verbose, "Buffered {0} for {1}.", bufferedState, matcher.Component);
                }
            }

            // Raised outside the lock so handlers can call back into the buffer without
            // deadlocking.
            RaiseChanged();
            return true;
        }

        #endregion

        #region Methods

        private void RaiseChanged()
        {
            // Copied to a local so that a handler unsubscribing on another thread cannot null the
            // field between the check and the call.
            EventHandler handler = currentTimer;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void CleanOutline(bool disposing)
        {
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
                base.CleanOutline(disposing);
            }
        }

        #endregion

        private sealed class ChannelMatcher
        {
            public RenraTroDeviceComponent Component;

            internal bool IsSameChannel(KeyValuePair<RenraTroDeviceComponent, object> state)
            {
                return state.Key.Id.Channel == Component.Id.Channel;
            }
        }
    }
}
