/*
 * Keeps one process-wide list of Recorder objects in static fields, guarded by locking the list
 * itself. ViewConnection adds a recorder and subscribes to its RecorderNumberChanged; SearchStream
 * unsubscribes and removes it. Each raises its specific event, then the general change event
 * previousNode. A number change raises containerSet first when the new number is 0, then
 * previousNode. ReduceBuilder returns a snapshot of every recorder, and ListBookmark returns only
 * those with a nonzero number, sorted ascending.
 */
namespace RehearseMode
{
    #region Using Directives

    using System;
    using System.Collections.Generic;
    using System.Linq;
    using System.Threading;

    using NetworkTypes;

    #endregion

    /// <summary>
    ///     Contains a list of registered <see cref="Recorder" /> instances.
    /// </summary>
    internal class StreamFactoryBuilderType
    {
        #region Static Fields

        /// <summary>
        /// Serves both as the shared data and as the lock object for every read and write of it.
        /// </summary>
        private static readonly List<Recorder> recorders
            = new List<Recorder>();

        /// <summary>
        /// Backing delegates: recorderAdded serves lastSyncObject, recorderRemoved serves
        /// nextWrapper, recorderNumberReset serves containerSet and recordersChanged serves
        /// previousNode.
        /// </summary>
        private static EventHandler<RecorderEventArgs> recorderAdded;

        private static EventHandler<RecorderEventArgs> recorderRemoved;

        private static EventHandler<RecorderEventArgs> recorderNumberReset;

        private static EventHandler recordersChanged;

        #endregion

        #region Events

        /// <summary>
        /// Lock-free add and remove: read, combine or remove, and swap with CompareExchange,
        /// retrying whenever another thread changed the delegate in between.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> lastSyncObject
        {
            add
            {
                EventHandler<RecorderEventArgs> handler = recorderAdded;
                EventHandler<RecorderEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RecorderEventArgs>)
                        Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref recorderAdded, handler3, handler2);
                }
                while (handler != handler2);
            }

            remove
            {
                EventHandler<RecorderEventArgs> handler = recorderAdded;
                EventHandler<RecorderEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RecorderEventArgs>)
                        Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref recorderAdded, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over recorderRemoved.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> nextWrapper
        {
            add
            {
                EventHandler<RecorderEventArgs> handler = recorderRemoved;
                EventHandler<RecorderEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RecorderEventArgs>)
                        Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref recorderRemoved, handler3, handler2);
                }
                while (handler != handler2);
            }

            remove
            {
                EventHandler<RecorderEventArgs> handler = recorderRemoved;
                EventHandler<RecorderEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RecorderEventArgs>)
                        Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref recorderRemoved, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern, over recorderNumberReset.
        /// </summary>
        public static event EventHandler<RecorderEventArgs> containerSet
        {
            add
            {
                EventHandler<RecorderEventArgs> handler = recorderNumberReset;
                EventHandler<RecorderEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RecorderEventArgs>)
                        Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref recorderNumberReset, handler3, handler2);
                }
                while (handler != handler2);
            }

            remove
            {
                EventHandler<RecorderEventArgs> handler = recorderNumberReset;
                EventHandler<RecorderEventArgs> handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler<RecorderEventArgs>)
                        Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref recorderNumberReset, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        /// <summary>
        /// Same compare-exchange pattern over recordersChanged, using the non-generic EventHandler.
        /// </summary>
        public static event EventHandler previousNode
        {
            add
            {
                EventHandler handler = recordersChanged;
                EventHandler handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler)Delegate.Combine(handler2, value);
                    handler = Interlocked.CompareExchange(ref recordersChanged, handler3, handler2);
                }
                while (handler != handler2);
            }

            remove
            {
                EventHandler handler = recordersChanged;
                EventHandler handler2;

                do
                {
                    handler2 = handler;
                    var handler3 = (EventHandler)Delegate.Remove(handler2, value);
                    handler = Interlocked.CompareExchange(ref recordersChanged, handler3, handler2);
                }
                while (handler != handler2);
            }
        }

        #endregion

        #region Public Properties

        public static Recorder[] ReduceBuilder
        {
            get
            {
                lock (recorders)
                {
                    // ToArray inside the lock hands the caller a copy it can enumerate while other
                    // threads add or remove recorders.
                    return recorders.ToArray();
                }
            }
        }

        #endregion

        #region Static Properties

        public static Recorder[] ListBookmark
        {
            get
            {
                lock (recorders)
                {
                    // Example: recorders numbered 3, 0 and 1 yield [1, 3]. OrderBy is stable, so
                    // equal numbers keep insertion order.
                    return
                        recorders.Where(recorder => recorder.RecorderNumber != 0).OrderBy(
                            recorder => recorder.RecorderNumber).ToArray();
                }
            }
        }

        #endregion

        #region Public Methods and Operators

        /// <summary>
        /// List.Add accepts the same recorder twice, which also subscribes the handler twice.
        /// </summary>
        public void ViewConnection(Recorder recorder)
        {
            lock (recorders)
            {
                recorders.Add(recorder);
                // Subscribing inside the lock keeps adding and subscribing together with respect
                // to SearchStream on another thread.
                recorder.RecorderNumberChanged += OnRecorderNumberChanged;
            }

            // Events are raised after the lock is released, so handler code runs without blocking
            // other threads waiting on the list.
            OnRecorderAdded(recorder);
            RegisterReference();
        }

        /// <summary>
        /// Removing a recorder that is not in the list changes nothing, but both events are still
        /// raised. For a recorder added twice, only one entry and one subscription go.
        /// </summary>
        public void SearchStream(Recorder recorder)
        {
            lock (recorders)
            {
                recorder.RecorderNumberChanged -= OnRecorderNumberChanged;
                recorders.Remove(recorder);
            }

            OnRecorderRemoved(recorder);
            RegisterReference();
        }

        #endregion

        #region Methods

        private void OnRecorderNumberChanged(object sender, IntValueEventArgs e)
        {
            // The sender is cast to Recorder, so a non-Recorder sender throws
            // InvalidCastException.
            var streamRecorder = (Recorder)sender;
            // Reads the recorder's current number rather than the event arguments to decide
            // whether it was reset to 0.
            if (streamRecorder.RecorderNumber == 0)
            {
                OnRecorderNumberReset(streamRecorder);
            }

            // Raised after every number change, including a reset to 0.
            RegisterReference();
        }

        private void OnRecorderAdded(Recorder recorder)
        {
            var handler = recorderAdded;
            // The sender passed to handlers is this StreamFactoryBuilderType instance, not the
            // recorder; the recorder travels in RecorderEventArgs.
            handler?.Invoke(this, new RecorderEventArgs(recorder));
        }

        private void OnRecorderRemoved(Recorder recorder)
        {
            var handler = recorderRemoved;
            handler?.Invoke(this, new RecorderEventArgs(recorder));
        }

        private void OnRecorderNumberReset(Recorder recorder)
        {
            var handler = recorderNumberReset;
            handler?.Invoke(this, new RecorderEventArgs(recorder));
        }

        public void RegisterReference()
        {
            var handler = recordersChanged;
            // Public, so callers can raise the general change notification directly without
            // changing the list.
            handler?.Invoke(this, EventArgs.Empty);
        }

        #endregion
    }
}
