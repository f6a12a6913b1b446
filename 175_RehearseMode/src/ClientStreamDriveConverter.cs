using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.RehearseMode;
using PRIRORA.UtilsLib;

namespace RehearseMode
{
    /// <summary>
    /// Manages a list of live instances of RehearseMode-related <see cref="Recorder"/>.
    /// </summary>
    internal class ClientStreamDriveConverter
    {
        /// <summary>
        /// Occurs after a recorder is attached.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> Attached;

        /// <summary>
        /// Occurs after a recorder is detached.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> Detached;

        /// <summary>
        /// Static, so every instance shares one list; all access goes through a lock on the list
        /// itself.
        /// </summary>
        static readonly List<Recorder> s_attachedInstances = new List<Recorder>();

        /// <summary>Gets an array of all attached recorder instances.</summary>
        /// <remarks>The order of the returned recorders is not defined.</remarks>
        public static Recorder[] CleanAspect
        {
            get
            {
                lock (s_attachedInstances)
                {
                    // Returns a copy, so callers can iterate without holding the lock while
                    // recorders are attached or detached concurrently.
                    return s_attachedInstances.ToArray();
                }
            }
        }

        /// <summary>
        /// Gets an array of all attached recorders with a non-zero channel block ID, sorted by the channel block ID.
        /// </summary>
        public static Recorder[] SortVector
        {
            get
            {
                lock (s_attachedInstances)
                {
                    // Recorders whose ChannelBlockId is 0 are left out. OrderBy is a stable sort,
                    // so equal IDs keep their list order.
                    return s_attachedInstances
                        .Where(r => r.ChannelBlockId != 0)
                        .OrderBy(r => r.ChannelBlockId)
                        .ToArray();
                }
            }
        }

        /// <summary>
        /// Adds a new recorder to the list; raises the <see cref="Attached"/> event.
        /// </summary>
        /// <param name="recorder">The recorder.</param>
        public void DisposeGroup(Recorder recorder)
        {
            PriroraAssert.Assert(recorder != null, "recorder is null.");

            // The duplicate check and the Add happen under one lock, so a concurrent attach of the
            // same recorder cannot slip between them.
            lock (s_attachedInstances)
            {
                PriroraAssert.Assert(!s_attachedInstances.Contains(recorder), "s_attachedInstances contains a recorder.");

                s_attachedInstances.Add(recorder);
            }

            // Raised outside the lock so that handlers can read the list without deadlocking.
            OnAttached(recorder);
        }

        /// <summary>
        /// Removes a recorder from the list; raises the <see cref="Detached"/> event.
        /// </summary>
        /// <param name="recorder">The recorder.</param>
        public void QuoteActivity(Recorder recorder)
        {
            PriroraAssert.Assert(recorder != null, "recorder is null.");

            lock (s_attachedInstances)
            {
                PriroraAssert.Assert(s_attachedInstances.Contains(recorder), "s_attachedInstances does not contain a recorder.");

                s_attachedInstances.Remove(recorder);
            }

            // Raised outside the lock, as in attach.
            OnDetached(recorder);
        }

        private void OnAttached(Recorder recorder)
        {
            // The handler is copied to a local so that a concurrent unsubscribe between the null
            // check and the call cannot cause a NullReferenceException.
            var handler = ClientStreamDriveConverter.Attached;
            if (handler != null)
            {
                handler(this, new RecorderEventArgs(recorder));
            }
        }

        private void OnDetached(Recorder recorder)
        {
            var handler = ClientStreamDriveConverter.Detached;
            if (handler != null)
            {
                handler(this, new RecorderEventArgs(recorder));
            }
        }
    }
}
