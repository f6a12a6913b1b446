namespace PRIRORA.WelveZo.Device
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.WelveZo.Device;
    using PRIRORA.WelveZo.Implementation.Operations;
    using PRIRORA.UtilsLib;
    using Result = PRIRORA.WelveZo.Implementation.Operations.Result;

    /// <summary>
    ///   A class that buffers desired state and is dependent on outer buffering to handle sending desired
    ///   states appropriately. This class manages setting of desired State.
    /// </summary>
    internal sealed class DesiredStateBuffer : TraceContextDisposable
    {
        #region Constants and Fields

        /// <summary>
        ///   The queue lock object to prevent bad state.
        /// </summary>
        private readonly object queueLock = new object();

        /// <summary>
        ///   The queue of buffered desired states; this queue contains the Component and the value
        ///   of the desired state.
        /// </summary>
        private readonly List<KeyValuePair<RenraTroDeviceComponent, object>> bufferedStates =
            new List<KeyValuePair<RenraTroDeviceComponent, object>>();

        #endregion

        #region Constructors and Destructors

        /// <summary>
        ///   Initializes a new instance of the <see cref="DesiredStateBuffer" /> class.
        /// </summary>
        public DesiredStateBuffer()
        {
        }

        #endregion

        #region Methods

        /// <summary>
        ///   Gets a value indicating whether the Queue holds any buffered states.
        /// </summary>
        internal bool HasBufferedStates()
        {
            lock (this.queueLock)
            {
                return this.bufferedStates.Count > 0;
            }
        }

        /// <summary>
        ///   Dequeues all available buffered data and returns it in its entirety.
        /// </summary>
        /// <returns>
        ///   Returns a Array of Arguments that contains all the queued Parameter Data.
        /// </returns>
        internal Arguments PullAllBufferedStates()
        {
            Arguments arguments = null;
            lock (this.queueLock)
            {
                // The whole queue is handed over in order and then cleared under the same lock, so
                // a state buffered meanwhile is neither lost nor sent twice.
                arguments = new Arguments(Result.NetworkFailure, NodeResolverEditorSerializer.DisconnectPage(this.bufferedStates, false));
                this.TraceEvent(
                    TraceEventType.Verbose,
                    "Pulling buffered states: {0}.",
                    arguments);

                this.bufferedStates.Clear();
            }

            return arguments;
        }

        /// <summary>
        ///   Dequeues the first buffered states up to the count specified, leaving the rest of the queue intact.
        /// </summary>
        /// <param name="count">
        ///   The number of buffered states to dequeue.
        /// </param>
        /// <returns>
        ///   The Arguments that contain the dequeued Parameter Data.
        /// </returns>
        internal Arguments PullBufferedStates(int count)
        {
            Arguments arguments = null;
            lock (this.queueLock)
            {
                // Take and Skip accept a count above the queue length or of zero; with 5 queued
                // and a count of 8 all 5 are pulled and none remain, and a negative count pulls
                // nothing.
                var pulled = this.bufferedStates.Take(count).ToList();
                var remaining = this.bufferedStates.Skip(count).ToList();

                arguments = new Arguments(Result.NetworkFailure, NodeResolverEditorSerializer.DisconnectPage(pulled, false));
                this.TraceEvent(
                    TraceEventType.Verbose,
                    "Pulling buffered states: {0}.",
                    arguments);
                // The queue is rebuilt from the remainder rather than trimmed in place, keeping
                // the unsent states in their original order.
                this.bufferedStates.Clear();
                this.bufferedStates.AddRange(remaining);
            }

            return arguments;
        }

        /// <summary>
        ///   Singly queues a desired state change, identifying the Component to which it belongs.
        /// </summary>
        /// <param name="component">
        ///   The Component on which the State has changed.
        /// </param>
        /// <param name="value">
        ///   The new value of the Component's Desired State.
        /// </param>
        /// <returns>
        ///   A value indicating whether the State has been buffered.
        /// </returns>
        internal bool BufferState(RenraTroDeviceComponent component, object value)
        {
            return this.BufferStates(
                new List<KeyValuePair<RenraTroDeviceComponent, object>>
                    {
                        new KeyValuePair<RenraTroDeviceComponent, object>(component, value)
                    });
        }

        /// <summary>
        ///   Bulk queues one or more desired state changes.
        /// </summary>
        /// <param name="items">
        ///   The list of new desired state values for the various Components.
        /// </param>
        /// <returns>
        ///   A value indicating whether the States have been buffered.
        /// </returns>
        internal bool BufferStates(IEnumerable<KeyValuePair<RenraTroDeviceComponent, object>> items)
        {
            // Items are enumerated under the queue lock, so a lazy sequence that touches this
            // buffer would run while the lock is held.
            PriroraAssert.Assert(items != null);

            lock (this.queueLock)
            {
                foreach (var item in items)
                {
                    var component = item.Key;

                    var value = item.Value;

                    // Find the most recently buffered state on the same channel.
                    var index =
                        this.bufferedStates.FindLastIndex(buffered => buffered.Key.Id.Channel == component.Id.Channel);

                    // Only a Component validated by bulk status replaces its previously buffered state.
                    if (component.IsValidatedByBulkStatus)
                    {
                        // A match is only looked for at the latest entry on the same channel; an
                        // older entry with the same parameter and domain stays queued when a newer
                        // entry on that channel differs.
                        if (index >= 0)
                        {
                            if (this.bufferedStates[index].Key.Id.ParameterId ==
                                component.Id.ParameterId)
                            {
                                if (this.bufferedStates[index].Key.Id.OwnershipDomainId ==
                                    component.Id.OwnershipDomainId)
                                {
                                    this.TraceEvent(
                                        TraceEventType.Verbose,
                                        "Removing previously Buffered State for {0}.",
                                        component);
                                    // The older state for the same channel, parameter and
                                    // ownership domain is dropped so only the newest value is
                                    // sent, and the new one goes to the end of the queue.
                                    this.bufferedStates.RemoveAt(index);
                                }
                            }
                        }
                    }

                    // Components not validated by bulk status always append, so every change they
                    // make is queued, duplicates included.
                    this.bufferedStates.Add(item);
                    this.TraceEvent(
                        TraceEventType.Verbose,
                        "Buffered {0} for {1}.",
                        value,
                        component);
                }
            }

            // The event is raised outside the lock, so a handler can pull states without blocking;
            // it fires even when the items were empty.
            this.OnBuffered();
            return true;
        }

        /// <summary>
        ///   Raised when states have been buffered. Used to start sending packets. The data is passed to the
        ///   user synchronously, so it is OK to read the data from the queue in the event handler.
        /// </summary>
        public event EventHandler Buffered;

        /// <summary>
        ///   The code to raise the Buffered Event.
        /// </summary>
        private void OnBuffered()
        {
            // Copying the delegate first stops a handler removed on another thread from leaving a
            // null between the check and the call.
            var handler = this.Buffered;
            if (handler != null)
            {
                handler(this, EventArgs.Empty);
            }
        }

        /// <summary>
        ///   Removes all outside references set along with the Performance Context. Empties the Queue if disposing.
        /// </summary>
        /// <param name="disposing">
        ///   A value indicating whether the Object is being disposed or is in the process of
        ///   being finalised.
        /// </param>
        protected override void Dispose(bool disposing)
        {
            try
            {
                if (disposing)
                {
                    lock (this.queueLock)
                    {
                        // Buffered states not yet pulled are discarded on disposal and never sent.
                        this.bufferedStates.Clear();
                    }
                }
            }
            finally
            {
                // Call base class implementation, just in case.
                base.Dispose(disposing);
            }
        }

        #endregion
    }
}
