using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Stack dumps of the threads the program has registered with ThreadManager.
    /// </summary>
    public static class ListThreads
    {
        /// <summary>
        /// Registers the thread that starts the program with ThreadManager, so that the thread
        /// commands know it from the first line of the start-up.
        /// </summary>
        public static void Init()
        {
            ThreadManager.Add();
        }

        /// <summary>
        /// Adds the thread commands to the thread tester's level of the command interpreter: List
        /// (the registered threads that are alive) and Stack (their stack dumps).
        /// </summary>
        public static void AddCommands()
        {
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel("Threadtest", "The Thread Tester.");
            level.AddCmd(new Cmd("List", "List all known threads", ShowThreads));
            level.AddCmd(new Cmd("Stack", "Stack dump to the terminal", ShowStackdump));
        }

        /// <summary>
        /// Writes each live registered thread to the console: its id, name and state.
        /// </summary>
        public static void ShowThreads()
        {
            foreach (KeyValuePair<Thread, string> entry in ThreadManager.GetLiveThreads())
            {
                Thread thread = entry.Key;
                Console.WriteLine("Thread {0} \"{1}\" ({2}{3})", thread.ManagedThreadId, entry.Value ?? thread.Name,
                    thread.ThreadState, thread.IsBackground ? ", background" : "");
            }
        }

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
