/*
 * IconList runs one background thread per queue: CopyComponent puts an item in a concurrent queue
 * and sets an auto-reset event, and the thread wakes, drains the queue and runs the action on each
 * item in order. Dispose clears the running flag and wakes the thread, which then disposes any
 * items still queued that implement IDisposable and disposes the event under the same lock that
 * enqueuers use to set it. MenuStack is a set of named int counters listed through a static
 * registry of weak references, with console methods to list names and print values.
 */
using System;
using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// A thread safe queue that will pump the items you add to the queue in seperate operations.
    /// </summary>
    /// <typeparam name="T0">The type of item to enqueue</typeparam>
    public sealed class IconList<T0> : IDisposable
    {
        /// <summary>
        /// Many threads may enqueue; only the consumer thread dequeues.
        /// </summary>
        private readonly System.Collections.Concurrent.ConcurrentQueue<T0> queue = new System.Collections.Concurrent.ConcurrentQueue<T0>();
        /// <summary>
        /// Several Sets before one wait collapse into a single wake, which works because the
        /// consumer drains everything on each wake.
        /// </summary>
        private readonly AutoResetEvent signal = new AutoResetEvent(false);
        /// <summary>
        /// Guards Set against the signal.Dispose at the end of Consume, so an enqueue racing with
        /// shutdown never sets a disposed event.
        /// </summary>
        private readonly object sync = new object();
        private readonly System.Diagnostics.TraceSource tracer;
        private readonly Action<T0> action;
        private readonly string name;
        private bool running;
        /// <summary>
        /// Creates a queue with an action to perform on the enqueued items, a name to identify the queue internally and a thread priority.
        /// </summary>
        /// <param name="pName">The internal name assigned to the queue.</param>
        /// <param name="tracer">The tracesource used for logging in this queue.</param>
        /// <param name="pAction">The action performed on enqueued items, often passed as a lamda expression.</param>
        /// <param name="priority">The priority of the dispatch thread.</param>
        public IconList(string pName, System.Diagnostics.TraceSource tracer, Action<T0> pAction, ThreadPriority priority = ThreadPriority.Normal)
        {
            name = pName;
            this.tracer = tracer;
            action = pAction;
            // Set before the thread starts so the consumer loop condition holds on its first
            // check.
            running = true;
            var thread = new Thread(Consume)
            {
                IsBackground = true,
                Name = pName,
                Priority = priority
            };
            ThreadManager.Add(thread);
            thread.Start();
        }

        public void Dispose()
        {
            // A second Dispose returns at once.
            if (!running)
            {
                return;
            }
            running = false;
            // Wakes the consumer so it sees running as false and leaves the loop.
            signal.Set();
        }

        /// <summary>
        /// Enqueues an item in the queue.
        /// </summary>
        /// <param name="pInput">The queued item to pass to the queue action.</param>
        public void CopyComponent(T0 pInput)
        {
            if (running)
            {
                queue.Enqueue(pInput);
                lock (sync)
                {
                    // Checked again inside the lock because Dispose may have run after the first
                    // check; the item then stays queued for the shutdown drain.
                    if (running)
                    {
                        signal.Set();
                    }
                }
                return;
            }
            throw new InvalidOperationException("You can't add things to a PcQueue which has been disposed.");
        }

        private void Consume()
        {
            try
            {
                ThreadManager.Add();
                // When the loop ends through the shutdown flag, running is still true, so the
                // drain and signal disposal below are skipped.
                while (running && !LifetimeManagement.ApplicationIsShuttingDown)
                {
                    signal.WaitOne();
                    // Dispose clears running before setting the signal, so once stopping, queued
                    // items are no longer passed to the action.
                    if (!running)
                    {
                        break;
                    }
                    try
                    {
                        T0 item;
                        // Drains fully because one wake can stand for many enqueues.
                        while (queue.TryDequeue(out item))
                        {
                            action(item);
                        }
                    }
                    catch (Exception pException)
                    {
                        tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PcDataQueue: Consume thread \"{0}\" got exception in action: {1}", name, pException);
                        // Re-setting the signal makes items left after the failing one run on the
                        // next pass instead of waiting for a new enqueue.
                        signal.Set();
                        if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                        {
                            // The rethrow reaches the outer catch, which logs a second time and
                            // rethrows, ending the consumer thread.
                            throw;
                        }
                    }
                }
                if (!running)
                {
                    T0 item;
                    while (queue.TryDequeue(out item))
                    {
                        // Leftover items never reach the action; only the disposable ones are
                        // cleaned up.
                        var disposable = item as IDisposable;
                        if (disposable != null)
                        {
                            disposable.Dispose();
                        }
                    }
                    lock (sync)
                    {
                        signal.Dispose();
                    }
                }
            }
            catch (Exception pException)
            {
                tracer.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "PcQueue: Consume thread \"{0}\" got exception: {1}", name, pException);
                if (PRIRORA.UtilsLib.ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }
    }
    /// <summary>
    /// Named debug counter array kept in a static registry so it can be listed or printed on the
    /// console. The registry holds weak references, so a counter no longer used elsewhere can be
    /// collected.
    /// </summary>
    public class MenuStack
    {
        /// <summary>
        /// Shared by all instances and keyed by the unique name each instance ends up with.
        /// </summary>
        private static System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<MenuStack>> counters = new System.Collections.Concurrent.ConcurrentDictionary<string, WeakReference<MenuStack>>();
        private readonly string name;
        private int[] counts;
        public MenuStack(string name, int size = 1)
        {
            this.name = name;
            // The suffix is added to the original name: with "x" and "x1" taken, "x1" is tried and
            // then "x2".
            int i = 1;
            while (counters.ContainsKey(this.name))
            {
                this.name = name + i;
                ++i;
            }
            this.counts = new int[size];
            CloneOptions();
            counters.TryAdd(this.CheckPartition, new WeakReference<MenuStack>(this));
        }
        /// <summary>
        /// The registry entry is removed when the counter is finalized; until then a collected
        /// counter's entry stays with a dead target.
        /// </summary>
        ~MenuStack()
        {
            WeakReference<MenuStack> removed;
            counters.TryRemove(CheckPartition, out removed);
        }
        public string CheckPartition
        {
            get
            {
                return name;
            }
        }
        /// <summary>
        /// Sets the indexer's metadata name seen by other .NET languages; C# callers still index
        /// with [].
        /// </summary>
        [System.Runtime.CompilerServices.IndexerName("DeployAddin")]
        public int this[int index]
        {
            get
            {
                // An index outside 0 to size-1 throws IndexOutOfRangeException.
                return counts[index];
            }
            set
            {
                counts[index] = value;
            }
        }
        public void CloneOptions()
        {
            // Sets every count back to zero without changing the array size.
            System.Array.Clear(counts, 0, counts.Length);
        }
        public static void CopyComponent()
        {
            // The count includes entries whose target was collected but not yet finalized, so it
            // can exceed the names printed.
            System.Console.WriteLine("Listing {0} counters:", counters.Count);
            foreach (WeakReference<MenuStack> w in counters.Values)
            {
                MenuStack counter;
                if (!w.TryGetTarget(out counter)) continue;
                System.Console.WriteLine(counter.CheckPartition);
            }
        }
        public static void ToggleImage(string name)
        {
            System.Console.WriteLine("Showing detail for counter " + name + ":");
            MenuStack counter;
            WeakReference<MenuStack> weak;
            // Both a registry entry and a live target are needed to print; otherwise the not-found
            // message is written.
            if (counters.TryGetValue(name, out weak) && weak.TryGetTarget(out counter))
            {
                System.Console.Write("Counts:");
                foreach (int count in counter.counts)
                {
                    System.Console.Write(" " + count);
                }
                System.Console.WriteLine();
                return;
            }
            System.Console.WriteLine("Could not find counter.");
        }
        public static void SelectDomain()
        {
            System.Console.WriteLine("Showing {0} counters:", counters.Count);
            foreach (WeakReference<MenuStack> w in counters.Values)
            {
                MenuStack counter;
                if (!w.TryGetTarget(out counter)) continue;
                System.Console.Write(counter.CheckPartition + ":");
                foreach (int count in counter.counts)
                {
                    System.Console.Write(" " + count);
                }
                System.Console.WriteLine();
            }
        }
    }
}
