using System.Collections.Generic;
using System.Threading;

namespace PRIRORA.UtilsLib
{
    /// <summary>
    /// Registry of the program's threads, for diagnostics: each registered thread is known by its name,
    /// and each thread may carry the debug name of the work it is doing.
    /// </summary>
    public static class ThreadManager
    {
        private static readonly object sync = new object();
        private static readonly Dictionary<int, string> threadNames = new Dictionary<int, string>();
        private static readonly Dictionary<int, System.WeakReference<Thread>> threads = new Dictionary<int, System.WeakReference<Thread>>();
        private static int lastThreadId;

        [System.ThreadStatic]
        private static string debugName;

        /// <summary>
        /// Registers a thread, typically one that has been created but not yet started.
        /// </summary>
        public static void Add(Thread thread)
        {
            if (thread == null)
            {
                return;
            }
            lock (sync)
            {
                threadNames[thread.ManagedThreadId] = thread.Name;
                threads[thread.ManagedThreadId] = new System.WeakReference<Thread>(thread);
            }
        }

        /// <summary>
        /// The registered threads that are still alive, with the names they were registered with.
        /// </summary>
        public static List<KeyValuePair<Thread, string>> GetLiveThreads()
        {
            var live = new List<KeyValuePair<Thread, string>>();
            lock (sync)
            {
                foreach (KeyValuePair<int, System.WeakReference<Thread>> entry in threads)
                {
                    if (entry.Value.TryGetTarget(out Thread thread) && thread.IsAlive)
                    {
                        live.Add(new KeyValuePair<Thread, string>(thread, threadNames[entry.Key]));
                    }
                }
            }
            return live;
        }

        /// <summary>
        /// Registers the calling thread; a non-null name becomes its debug name.
        /// </summary>
        public static void Add(string name)
        {
            Add(Thread.CurrentThread);
            if (name != null)
            {
                debugName = name;
            }
        }

        /// <summary>
        /// Registers the calling thread.
        /// </summary>
        public static void Add()
        {
            Add((string)null);
        }

        /// <summary>
        /// Registers the calling thread and names the work it is about to do.
        /// </summary>
        public static void AddAndSetDebugName(string name)
        {
            Add(name);
        }

        /// <summary>
        /// Forgets the debug name of the calling thread, when its work is done.
        /// </summary>
        public static void ClearDebugName()
        {
            debugName = null;
        }

        /// <summary>
        /// The debug name of the calling thread, else the name it was registered with, else its
        /// managed id.
        /// </summary>
        public static string GetCurrentThreadDebugName()
        {
            if (debugName != null)
            {
                return debugName;
            }
            Thread current = Thread.CurrentThread;
            lock (sync)
            {
                if (threadNames.TryGetValue(current.ManagedThreadId, out string registered) && registered != null)
                {
                    return registered;
                }
            }
            return current.Name ?? current.ManagedThreadId.ToString();
        }

        /// <summary>
        /// A new id, unique in this process.
        /// </summary>
        public static int AssignNextThreadId()
        {
            return Interlocked.Increment(ref lastThreadId);
        }
    }
}
