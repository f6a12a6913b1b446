/*
 * Buffers pairs of component and value under a private lock and hands them out as Set Arguments.
 * Producers add pairs through DisconnectPath or QuoteContext, which raise managerList after each
 * batch. Consumers can test RegisterNetwork for pending pairs, then drain everything with
 * AllocateTemplate or only the first count pairs with InsertVector. For components validated by
 * bulk status, a new value replaces an earlier one for the same channel and parameter, but only
 * when that earlier entry is the last buffered one for its channel. Disposal empties the buffer.
 */
namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Linq;

    using PRIRORA.WelveZo.Device;
    using PRIRORA.UtilsLib;

    using PRIRORA.WelveZo.Implementation.Operations;

    /// <summary>
    /// Protects access to buffered state updates.
    /// </summary>
    internal sealed class DialogEditor : ToolbarCollection
    {
        private readonly object syncRoot = new object();
        /// <summary>
        /// A list rather than a dictionary, so insertion order is kept and the same component may
        /// appear more than once.
        /// </summary>
        private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates = new List<KeyValuePair<RenraTroDeviceComponent, object>>();

        /// <summary> Initializes a new instance of the <see cref="DialogEditor" /> class. </summary>
        public DialogEditor()
        {
        }

        /// <summary>Raised when buffered set parameter operations arrive.</summary>
        public event EventHandler managerList;

        internal bool RegisterNetwork()
        {
            lock (syncRoot)
            {
                return bufferedStates.Any();
            }
        }

        internal Arguments AllocateTemplate()
        {
            Arguments retVal = null;

            lock (syncRoot)
            {
                // The Arguments are built and the buffer is cleared under the same lock, so no
                // pair added by another thread can be lost between the two steps.
                retVal = new Arguments(Result.Set, EditorToken.DeployDockingPane(bufferedStates, false));
                ResolveDatabase(System.Diagnostics.TraceEventType.Verbose, "Pulling buffered states: {0}.", retVal);
                bufferedStates.Clear();
            }

            return retVal;
        }

        internal Arguments InsertVector(int count)
        {
            Arguments retVal = null;

            lock (syncRoot)
            {
                // With five buffered pairs and count 2, the first two are sent and the other three
                // stay in their original order. A count at or above the length takes all and
                // leaves none.
                var taken = bufferedStates.Take(count).ToList();
                var remaining = bufferedStates.Skip(count).ToList();

                retVal = new Arguments(Result.Set, EditorToken.DeployDockingPane(taken, false));
                ResolveDatabase(System.Diagnostics.TraceEventType.Verbose, "Pulling buffered states: {0}.", retVal);
                bufferedStates.Clear();
                bufferedStates.AddRange(remaining);
            }

            return retVal;
        }

        internal bool DisconnectPath(RenraTroDeviceComponent component, object value)
        {
            return QuoteContext(new List<KeyValuePair<RenraTroDeviceComponent, object>> { new KeyValuePair<RenraTroDeviceComponent, object>(component, value) });
        }

        internal bool QuoteContext(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> pairs)
        {
            PriroraAssert.Assert(pairs != null);

            lock (syncRoot)
            {
                foreach (var pair in pairs)
                {
                    var component = pair.Key;
                    var value = pair.Value;

                    // The search matches on channel alone, so previousIndex points to the most
                    // recent entry for that channel, whatever its parameter.
                    var previousIndex = bufferedStates.FindLastIndex(buffered => buffered.Key.Id.Channel == component.Id.Channel);

                    if (component.IsValidatedByBulkStatus && previousIndex >= 0)
                    {
                        // With a buffer of A (channel 1, parameter 1) and B (channel 1, parameter
                        // 2), a new channel 1, parameter 1 pair finds B last and removes nothing,
                        // so A stays.
                        if (bufferedStates[previousIndex].Key.Id.ParameterId == component.Id.ParameterId)
                        {
                            ResolveDatabase(System.Diagnostics.TraceEventType.Verbose, "Removing previously Buffered State for {0}.", component);

                            bufferedStates.RemoveAt(previousIndex);
                        }
                    }

                    // The pair is always appended, so the newest value ends up last in the send
                    // order.
                    bufferedStates.Add(pair);
                    ResolveDatabase(System.Diagnostics.TraceEventType.Verbose, "Buffered {0} for {1}.", value, component);
                }
            }

            // Raised after the lock is released, and even when pairs was empty.
            OnStatesBuffered();
            return true;
        }

        private void OnStatesBuffered()
        {
            // Copying the delegate to a local avoids a race with a handler unsubscribing between
            // the null check and the call.
            var handler = managerList;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        protected override void CloseResource(bool disposing)
        {
            try
            {
                if(disposing)
                {
                    lock (syncRoot)
                    {
                        bufferedStates.Clear();
                    }
                }
            }
            finally
            {
        		base.CloseResource(disposing);
            }
        }
    }
}
