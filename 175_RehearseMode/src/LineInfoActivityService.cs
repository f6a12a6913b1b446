/*
 * Keeps an ordered set of SymbolInvokerActivityService objects, each connected to the recorder
 * connection chosen by its position in the array last assigned. Assigning DeployDockingPane
 * detaches the old set and then attaches the new one. Detaching switches each invoker off,
 * unsubscribes it and disconnects its path. Attaching subscribes, connects and applies the current
 * rehearsal state. When an invoker reports a path change, its old path is disconnected and its new
 * path connected at the same index. Every change runs under syncRoot, and Dispose detaches
 * everything and drops both providers.
 */
namespace RehearseMode
{
    using System;
    using System.Collections.Generic;
    using System.Diagnostics;
    using System.Linq;
    using PRIRORA.RehearseMode;
    using PRIRORA.NetworkTypes;

    /// <summary>
    /// Provides a run context for <see cref="SymbolInvokerActivityService"/>s in RehearseMode. 
    /// Every time the path of one of them changes, it is disconnected from its old recorder input and connected to the new one.
    /// </summary>
    internal sealed class LineInfoActivityService : IDisposable
    {
        /// <summary>
        /// Volatile so OnPathChanged can check it before taking the lock.
        /// </summary>
        private volatile bool disposed;
        private IProvidesRecorderIO recorderIO;
        private IProvidesRehearsalState rehearsalState;
        private readonly object syncRoot = new object();
        /// <summary>
        /// Maps each invoker to its zero-based position in the last assigned array; that position
        /// picks its recorder connection. It starts empty.
        /// </summary>
        private Dictionary<SymbolInvokerActivityService, int> indexedInvokers = IndexItems(NoInvokers);

        static readonly SymbolInvokerActivityService[] NoInvokers = { };

        /// <summary>
        /// Create a <see cref="LineInfoActivityService"/> which will connect paths to the recorder I/O provided by the IProvidesRecorderIO interface.
        /// </summary>
        /// <param name="recorderIO">Provides the recorder I/O to connect to.</param>
        /// <param name="rehearsalState">Tells whether rehearse mode is engaged.</param>
        public LineInfoActivityService(IProvidesRecorderIO recorderIO, IProvidesRehearsalState rehearsalState)
        {
            this.recorderIO = recorderIO;
            this.rehearsalState = rehearsalState;
        }

        /// <summary>
        /// Pairs each item with its position, e.g. [a, b, c] gives {a:0, b:1, c:2}; ToDictionary
        /// throws on a duplicate or null item, so an invoker can appear only once.
        /// </summary>
        private static Dictionary<T, int> IndexItems<T>(IEnumerable<T> e) { return e.Select((item, index) => new { s = item, i = index }).ToDictionary(pair => pair.s, pair => pair.i); }

        public SymbolInvokerActivityService[] DeployDockingPane
        {
            get
            {
                lock (syncRoot)
                {
                    // Sorting by the stored index returns the invokers in the order they were
                    // assigned, as a fresh array the caller may change freely.
                    return indexedInvokers.OrderBy(pair => pair.Value).Select(pair => pair.Key).ToArray();
                }
            }

            set
            {
                lock (syncRoot)
                {
                    ThrowIfDisposed();
                    // Detach must run first so the old invokers are unsubscribed and disconnected
                    // at their old indices before the dictionary is replaced; if Attach then
                    // throws, the set is left empty.
                    Detach();
                    Attach(value);
                }
            }
        }

        private void Attach(SymbolInvokerActivityService[] invokers)
        {
            indexedInvokers = IndexItems(invokers);

            foreach (var q in indexedInvokers)
            {
                q.Key.optionsInstance += OnPathChanged;
                // Connects the invoker's current path; a null path is skipped inside Connect.
                Connect(q.Value, q.Key.PathSendReturnComponentPair);
            }

            IProvidesRehearsalState e;
            // Newly attached invokers take the engaged state read from the provider, which
            // overrides any value earlier passed to EnableTeltanex; without a provider their state
            // is not touched.
            if ((e = rehearsalState) != null)
            {
                ApplyRehearsalState(e.RehearseModeEngaged);
            }
        }

        private void Detach()
        {
            if (rehearsalState != null)
            {
                // Switches invokers off before they leave the set; this is skipped once Dispose
                // has nulled rehearsalState.
                ApplyRehearsalState(false);
            }

            foreach (var i in indexedInvokers)
            {
                i.Key.optionsInstance -= OnPathChanged;
                Disconnect(i.Value, i.Key.PathSendReturnComponentPair);
            }

            indexedInvokers = IndexItems(NoInvokers);
        }

        /// <summary>
        /// Applies the state only to the current invokers and does not store it, so the next
        /// assignment of DeployDockingPane reapplies the provider's value instead.
        /// </summary>
        public void EnableTeltanex(bool engaged)
        {
            lock (syncRoot)
            {
                ThrowIfDisposed();
                ApplyRehearsalState(engaged);
            }
        }

        private void ApplyRehearsalState(bool engaged)
        {
            // Maps the flag to the shared On/Off arguments passed to every invoker.
            var e = engaged ? SwitchValueEventArgs.On : SwitchValueEventArgs.Off;

            foreach (var r in indexedInvokers.Keys)
            {
                r.CloneWindow(e);
            }
        }

        /// <summary>
        /// Does nothing if the path or the recorder connection for this index is null; otherwise it
        /// builds a command for the pair, and the using block disposes it right after
        /// IncreaseAction.
        /// </summary>
        private void Connect(int index, ConnectionCollectionActivityService target)
        {
            if (target == null)
            {
                return;
            }

            var e = GetRecorderConnection(index);

            if (e == null)
            {
                return;
            }

            using (var command = new CommandQueueActivityService(e, target))
            {
                command.IncreaseAction();
            }
        }

        /// <summary>
        /// Mirror of Connect, issuing CloseStub for the same recorder connection and path pair.
        /// </summary>
        private void Disconnect(int index, ConnectionCollectionActivityService target)
        {
            if (target == null)
            {
                return;
            }

            var e = GetRecorderConnection(index);

            if (e == null)
            {
                return;
            }

            using (var command = new CommandQueueActivityService(e, target))
            {
                command.CloseStub();
            }
        }

        /// <summary>
        /// Throws ObjectDisposedException once Dispose has nulled recorderIO. The index is cast to
        /// ushort, so 65536 would become 0.
        /// </summary>
        private ConnectionCollectionActivityService GetRecorderConnection(int index)
        {
            var e = recorderIO;

            if (e == null)
            {
                throw new ObjectDisposedException(typeof(LineInfoActivityService) + " has been disposed");
            }

            return OptionsScopeActivityService.ClonePane(e, (ushort)index);
        }

        private void OnPathChanged(object sender, BitmapStreamActivityService args)
        {
            // Returns early after Dispose without locking; the dictionary lookup below also
            // ignores invokers removed in the meantime.
            if (this.disposed)
            {
                return;
            }

            // A sender that is not a SymbolInvokerActivityService throws InvalidCastException
            // here.
            var e = (SymbolInvokerActivityService)sender;

            lock (syncRoot)
            {
                int r;
                // An invoker that is no longer in the set, for example one replaced by a
                // concurrent assignment, is ignored.
                if (!indexedInvokers.TryGetValue(e, out r))
                {
                    return;
                }

                // Disconnects the old path before connecting the new one, both at the invoker's
                // unchanged index.
                Disconnect(r, args.OldPathIO);
                Connect(r, args.NewPathIO);
            }
        }

        [DebuggerStepThrough]
        private void ThrowIfDisposed()
        {
            if (disposed)
            {
                throw new ObjectDisposedException(typeof(LineInfoActivityService).ToString());
            }
        }

        public void Dispose()
        {
            Dispose(true);
        }

        /// <summary>
        /// Detach runs before the providers are nulled, because it needs rehearsalState to switch
        /// invokers off. A second call finds an empty set and null providers, so it changes nothing
        /// more.
        /// </summary>
        private void Dispose(bool disposing)
        {
            if (disposing)
            {
                lock (syncRoot)
                {
                    Detach();
                    recorderIO = null;
                    rehearsalState = null;
                    disposed = true;
                }
            }
        }
    }
}
