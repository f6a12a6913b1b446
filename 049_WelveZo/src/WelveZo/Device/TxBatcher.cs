/*
 * Buffers component state changes under one lock and lets a consumer drain them as Set-result
 * operation arguments, either all at once or in bounded chunks. Buffering raises StatesBuffered
 * after the lock is released; TxManager subscribes to that event to schedule transmission, then
 * drains through PullStates and HasPendingStates. For a component validated by bulk status, a new
 * state replaces the last buffered entry on the same channel when that entry has the same
 * parameter and ownership domain, so only the latest value is sent.
 */
using System;
using System.Collections.Concurrent;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;

using PRIRORA.WelveZo.Implementation;
using PRIRORA.UtilsLib;
using Impl = PRIRORA.WelveZo.Implementation;

namespace PRIRORA.WelveZo.Device
{
    using PRIRORA.WelveZo.Device;

    /// <summary>
    /// Handles device component dispatching.
    /// </summary>
    internal sealed class TxBatcher : TraceableComponent
    {
        public TxBatcher() : base()
        {
        }
        #region TX status interface for device emulators
        internal bool HasPendingStates()
        {
            lock (statesLock) { return bufferedStates.Count > 0; }
        }

        /// <summary>
        /// Builds the arguments and clears the buffer inside one lock, so no state buffered
        /// concurrently can be lost between the read and the clear.
        /// </summary>
        internal Impl.Operations.Arguments PullAllStates()
        {
            Impl.Operations.Arguments data = null;
            lock (statesLock)
            {
                data = new Impl.Operations.Arguments(Impl.Operations.Result.Set, ParameterStateFactory.CreateForComponents(bufferedStates, false));
                TraceEvent(TraceEventType.Verbose, "Pulling buffered states: {0}.", data);
                bufferedStates.Clear();
            }
            return data;
        }

        internal Impl.Operations.Arguments PullStates(int maxCount)
        {
            Impl.Operations.Arguments data = null;
            lock (statesLock)
            {
                // Order is kept: with 70 buffered states and maxCount 64, the first 64 are
                // returned and the remaining 6 become the whole buffer.
                var states = bufferedStates.Take(maxCount).ToList();
                var leftovers = bufferedStates.Skip(maxCount).ToList();

                data = new Impl.Operations.Arguments(Impl.Operations.Result.Set, ParameterStateFactory.CreateForComponents(states, false));
                TraceEvent(TraceEventType.Verbose, "Pulling buffered states: {0}.", data);

                bufferedStates.Clear();

                bufferedStates.AddRange(leftovers);
            }
            return data;
        }
        #endregion
        #region TX status interface for managed classes
        internal bool BufferState(RenraTroDeviceComponent component, object value)
        {
            return BufferStates(new List<KeyValuePair<RenraTroDeviceComponent, object>> { new KeyValuePair<RenraTroDeviceComponent, object>(component, value) });
        }

        internal bool BufferStates(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> states)
        {
            PriroraAssert.Assert(states != null);

            lock (statesLock)
            {
                foreach (var state in states)
                {
                    var component = state.Key;
                    var value = state.Value;

                    // Only the last buffered entry on the same channel is considered; if it
                    // concerns another parameter or domain, the new state is appended and any
                    // older match stays.
                    var previous = bufferedStates.FindLastIndex(buffered => buffered.Key.Id.Channel == component.Id.Channel);
                    // Replace a previous stored state if it concerns the same feature on this channel.
                    if (component.IsValidatedByBulkStatus && previous >= 0)
                    {
                        if (bufferedStates[previous].Key.Id.ParameterId == component.Id.ParameterId)
                        {
                            if (bufferedStates[previous].Key.Id.OwnershipDomainId == component.Id.OwnershipDomainId)
                            {
                                TraceEvent(TraceEventType.Verbose, "Removing previously Buffered State for {0}.", component);
                                bufferedStates.RemoveAt(previous);
                            }
                        }
                    }

                    // The new state always goes to the end, so a replaced value moves behind any
                    // states buffered after it.
                    bufferedStates.Add(state);
                    TraceEvent(TraceEventType.Verbose, "Buffered {0} for {1}.", value, component);
                }
            }
            // Raised after the lock is released, so subscribers never run while statesLock is
            // held; it fires even when the input was empty.
            OnStatesBuffered();

            return true;
        }

        public event EventHandler StatesBuffered;

        private void OnStatesBuffered() => StatesBuffered?.Invoke(this, EventArgs.Empty);

        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (statesLock) bufferedStates.Clear();
                }
            }
            finally
            {
                base.Dispose(disposing);
            }
        }
        #endregion
        #region Member fields
        private readonly object statesLock = new object();
        private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates = new List<KeyValuePair<RenraTroDeviceComponent, object>>();
        #endregion
    }
}
