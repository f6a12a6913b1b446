using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Stack dumps of the threads the program has registered with ThreadManager.
    /// </summary>
    public static class ListThreads
    {
        /// <summary>
        /// Writes the stack trace of every live registered thread to the console (the log file of an
        /// application whose console output is logged). Another thread is suspended just long enough
        /// to take its trace; where the runtime cannot trace it, that is written instead.
        /// </summary>
        public static void ShowStackdump()
        {
            foreach (KeyValuePair<Thread, string> entry in ThreadManager.GetLiveThreads())
            {
                Thread thread = entry.Key;
                Console.WriteLine("Thread {0} \"{1}\" ({2}):", thread.ManagedThreadId, entry.Value ?? thread.Name, thread.ThreadState);
                try
                {
                    Console.WriteLine(GetStackTrace(thread));
                }
                catch (Exception e)
                {
                    Console.WriteLine("  no stack trace: {0}", e.Message);
                }
            }
        }

#pragma warning disable 618 // Suspend/Resume and StackTrace(Thread, bool) are the only way to trace another thread
        private static StackTrace GetStackTrace(Thread thread)
        {
            if (thread == Thread.CurrentThread)
            {
                return new StackTrace(true);
            }
            thread.Suspend();
            try
            {
                return new StackTrace(thread, true);
            }
            finally
            {
                thread.Resume();
            }
        }
#pragma warning restore 618
    }
}
