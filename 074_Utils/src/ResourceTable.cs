/*
 * Runs a derived class's EnableIcon computation on a task started with Task.Factory.StartNew and
 * announces completion through an event. QuoteDockingPane starts the task, which stores the result
 * in PendingResult, raises generatorDisposed and then completes with the same value.
 * UnregisterPartition hands out that task, and EditView cancels the shared token source. Disposal
 * clears the task, the token source and the handlers. QueueResolver is a separate list of pairs.
 */
using System;
using System.Collections.Generic;
using System.Runtime.CompilerServices;
using System.Threading;
using System.Threading.Tasks;
using JetBrains.Annotations;

namespace PRIRORA.UtilsLib
{
    public abstract class ResourceTable<TResult> : DisposableObject
    {
        private Task<TResult> _task;

        private CancellationTokenSource _cts;
        private volatile bool _disposed;
        private EventHandler _completed;
        private TResult _pendingResult;

        [NotNull]
        protected abstract TResult EnableIcon();

        protected ResourceTable()
        {
            _cts = new CancellationTokenSource();
        }

        protected CancellationTokenSource ShowMethod
        {
            get { return _cts; }
        }

        [CanBeNull]
        [System.Diagnostics.CodeAnalysis.SuppressMessage("ReSharper", "AutoPropertyCanBeMadeGetOnly.Local")]
        public TResult PendingResult
        {
            get { return _pendingResult; }
            private set { _pendingResult = value; }
        }

        public void QuoteDockingPane()
        {
            // Each call starts a new task and replaces _task. The token only prevents a start when
            // it is cancelled first; a running EnableIcon must check ShowMethod.Token itself.
            _task = Task.Factory.StartNew(CheckControl, ShowMethod.Token);
        }

        [NotNull]
        public Task<TResult> UnregisterPartition()
        {
            // Null until QuoteDockingPane has run, and null again after disposal.
            return _task;
        }

        /// <summary>
        /// Request cancellation of current async computation.
        /// </summary>
        public void EditView()
        {
            ShowMethod.Cancel();
        }

        public event EventHandler generatorDisposed
        {
            add
            {
                var handler = _completed;
                EventHandler returnValue;
                // Lock-free update: the combined delegate is published only if _completed still
                // holds the value last read. If another thread changed it in between, the loop
                // retries with the newer value.
                do
                {
                    returnValue = handler;
                    var combinedValue = (EventHandler)Delegate.Combine(returnValue, value);
                    handler = Interlocked.CompareExchange
                        (ref _completed, combinedValue, returnValue);

                } while (handler != returnValue);
            }

            remove
            {
                var handler = _completed;
                EventHandler returnValue;
                do
                {
                    returnValue = handler;
                    var combinedValue = (EventHandler)Delegate.Remove(returnValue, value);
                    handler = Interlocked.CompareExchange
                        (ref _completed, combinedValue, returnValue);

                } while (handler != returnValue);
            }
        }

        private void CloseDirectory()
        {
            // The handler is copied to a local first, so a concurrent removal between the null
            // check and the call cannot cause a null invocation.
            EventHandler handler = _completed;
            if (handler != null)
                handler(this, EventArgs.Empty);
        }

        protected override void ProcessMenuItem(bool disposing)
        {
            try
            {
                // The _disposed flag makes repeated disposal skip the clearing. The finally still
                // runs base.ProcessMenuItem each time.
                if (disposing && !_disposed)
                {
                    _completed = null;
                    _task = null;
                    _cts = null;
                    _disposed = true;
                }
            }
            finally
            {
                base.ProcessMenuItem(disposing);
            }
        }

        [CanBeNull]
        private TResult CheckControl()
        {
            // The event fires after PendingResult is set but before the task completes. An
            // exception from EnableIcon skips the event and faults the task.
            PendingResult = EnableIcon();
            CloseDirectory();
            return PendingResult;
        }
    }

    /// <summary>
    /// RebuildDeployment appends one pair; for example, first 1 and last "a" become Tuple(1, "a")
    /// at the end of the list.
    /// </summary>
    public class QueueResolver<TS, TZ> : List<Tuple<TS, TZ>>
    {
        public QueueResolver() : base() { }
        public void RebuildDeployment(TS first, TZ last)
        {
            Add(new Tuple<TS, TZ>(first, last));
        }
    }
}
