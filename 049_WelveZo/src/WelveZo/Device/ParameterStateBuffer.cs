using PRIRORA.WelveZo.Device;
using PRIRORA.WelveZo.Implementation.Operations;
using System.Diagnostics;
using System.Linq;

namespace PRIRORA.WelveZo.Device
{
	/// <summary>
	/// Holds buffered states of PRIRORA ConMon device components in the order in which they were buffered.
	/// </summary>
	internal sealed class ParameterStateBuffer : TracingContexted
	{
		private readonly object syncRoot = new object();
		/// <summary>
		/// Entries are kept in insertion order, and the same component may appear more than once;
		/// every access to this list goes through syncRoot.
		/// </summary>
		private readonly System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates = new System.Collections.Generic.List<System.Collections.Generic.KeyValuePair<RenraTroDeviceComponent, object>>();
        public ParameterStateBuffer() {}

        /// <summary>
        /// Determines whether any buffered states apply to a particular component.
        /// </summary>
        /// <param name="component">The component whose states should be looked for in the buffer.</param>
        /// <param name="traceMatches">Whether the matching buffered states should be traced.</param>
        /// <returns>
        /// <c>true</c> if the buffer holds entries corresponding to the given component, <c>false</c> otherwise.
        /// </returns>
        internal bool HasBufferedStates(RenraTroDeviceComponent component, bool traceMatches = false)
        {
            lock (syncRoot)
            {
                if (traceMatches)
                foreach (var item in bufferedStates)
                    if (item.Key.Equals(component))
                        TracingContext.TraceSource.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "HasComponentsStates: {0}", item.Value.ToString());

                // Matching uses the component's Equals, so several entries for one component all
                // count as one match; an empty buffer gives false.
                return bufferedStates.Any(item => item.Key.Equals(component));
            }
        }

        internal bool HasBufferedStates()
        {
            lock (syncRoot)
                return bufferedStates.Any();
        }

        /// <summary>
        /// Retrieves and removes all buffered states from this instance.
        /// </summary>
        internal Arguments PullAllStates()
        {
            Arguments argsToReturn;
            lock (syncRoot)
            {
                // The snapshot is built and the list cleared under one lock, so a state buffered
                // concurrently lands either in this result or in the next pull, never in neither.
                argsToReturn = new Arguments(Result.Success, TeltanexEventArgs.NavigateLine(bufferedStates, false));
                TraceEvent(System.Diagnostics.TraceEventType.Verbose, "Pulling buffered states: {0}.", argsToReturn);
                bufferedStates.Clear();
            }
            return argsToReturn;
        }

        /// <summary>
        /// Retrieves and removes the first buffered states from this instance.
        /// </summary>
        /// <param name="count">The number of buffered states to retrieve, counted from the earliest.</param>
        internal Arguments PullStates(int count)
        {
            Arguments argsToReturn;
            lock (syncRoot)
            {
                // Take and Skip clamp, so a count larger than the buffer returns everything and
                // leaves it empty, and a count of zero or less returns nothing and keeps all
                // entries.
                var newestInstances = bufferedStates.Take(count).ToList();
                var remainingInstances = bufferedStates.Skip(count).ToList();

                argsToReturn = new Arguments(Result.Success, TeltanexEventArgs.NavigateLine(newestInstances, false));
                TraceEvent(System.Diagnostics.TraceEventType.Verbose, "Pulling buffered states: {0}.", argsToReturn);
                // The list is rebuilt from the copied remainder rather than trimmed in place,
                // keeping the later entries in their original order.
                bufferedStates.Clear();
                bufferedStates.AddRange(remainingInstances);
            }
            return argsToReturn;
        }

        /// <summary>
        /// Buffers the given state of the component. If the component is validated by bulk status and
        /// the last state buffered on the same channel is for the same parameter, that state is replaced.
        /// </summary>
        /// <param name="component">The component changing state.</param>
        /// <param name="state">The state of the particular parameter.</param>
        internal bool BufferState(RenraTroDeviceComponent component, object state)
        {
            lock (syncRoot)
            {
                // Only the most recent entry on the same channel is considered, whatever its
                // parameter; an older entry for this parameter behind a different one on that
                // channel is kept.
                var lastIndex = bufferedStates.FindLastIndex(item => item.Key.Id.Channel == component.Id.Channel);

                // Replacement removes the old entry and appends the new one at the end, so the
                // replaced state moves to the newest position rather than keeping its slot.
                if (component.IsValidatedByBulkStatus && lastIndex >= 0)
                {
                    var lastItem = bufferedStates[lastIndex];
                    if (lastItem.Key.Id.ParameterId == component.Id.ParameterId)
                        bufferedStates.RemoveAt(lastIndex);
                }

                bufferedStates.Add(new System.Collections.Generic.KeyValuePair<RenraTroDeviceComponent, object>(component, state));
            }
            // Raised outside the lock so that handlers can call back into this buffer without
            // holding syncRoot.
            OnStateBuffered();
            TraceEvent(TraceEventType.Verbose, "Buffered {0} for {1}.", state, component);
            return true;
        }

        public event System.EventHandler StateBuffered;
        private void OnStateBuffered()
        {
            // Copying the delegate first avoids a race where the last handler unsubscribes between
            // the null check and the call.
            System.EventHandler temp = this.StateBuffered;

            if (temp != null)
                temp(this, System.EventArgs.Empty);
        }

        protected override void Dispose(bool disposing)
        {
            try
            {
                // Clearing runs before the base call, which drops the tracing context.
                if (disposing)
                    lock (syncRoot)
                        bufferedStates.Clear();
            }
            finally { base.Dispose(disposing); }
        }
    }
}
