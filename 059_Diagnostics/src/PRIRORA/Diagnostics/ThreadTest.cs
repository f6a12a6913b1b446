/*
 * Measures how late threads wake up, with one background thread per ThreadPriority value, each
 * repeatedly waiting 1 ms and timing the real gap with Stopwatch. The constructor registers
 * interpreter commands under a "Threadtest" level and can start the checker threads at once. Each
 * priority has a LatencyStats entry in _threadMaxMin that holds its samples and a state:
 * StartThreads moves STOP to NOT_RUNNING, the checker thread moves NOT_RUNNING to RUNNING after
 * its delay, StopThreads moves it to STOPPING, and the checker thread finishes with STOP. Wake-ups
 * later than 100 ms raise a trace warning and ThreadTestLatencyEvent, and those later than 40 ms
 * are traced, with Normal priority ones also forwarded as messages when enabled.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.Diagnostics
{
    /// <summary>
    /// Monitoring for thread scheduling latency.
    /// </summary>
    public class ThreadTest
    {
        /// <summary>
        /// Static, so every ThreadTest instance shares one trace source; the checker threads write
        /// their latency warnings and information lines here.
        /// </summary>
        private static readonly SeverityTraceSource TestTrace = new SeverityTraceSource("ThreadTest");
        /// <summary>
        /// Holds one entry per priority, filled by StartThreads; nothing in this class removes
        /// entries, so once filled the dictionary keeps all priorities even after the threads stop.
        /// </summary>
        private readonly Dictionary<ThreadPriority, LatencyStats> _threadMaxMin = new Dictionary<ThreadPriority, LatencyStats>();

        /// <summary>
        /// Message Event. 
        /// Posted for high latencies of the normal priority thread when latency messages are switched on with the "Message" command.
        /// </summary>
        public event EventHandler<ThreadTestEventArgs> ThreadTestMessageEvent;

        /// <summary>
        /// Latency Event. 
        /// Posted whenever a latency checking thread runs more than 100ms late.
        /// </summary>
        public event EventHandler<ThreadTestLatencyEventArgs> ThreadTestLatencyEvent;

        /// <summary>
        /// Read once by each checker thread as it begins; the constructor sets it only when it
        /// starts threads, and StartCommand sets it to zero, so otherwise it keeps the default of
        /// zero.
        /// </summary>
        private int delaySeconds;
        /// <summary>
        /// Switched by the Message command and checked by MessageEvent, so it only gates the
        /// message event, not tracing or ThreadTestLatencyEvent.
        /// </summary>
        private bool doMessageCalls;

        /// <summary>
        /// Create a ThreadTest
        /// </summary>
        /// <param name="startDelaySeconds">Time to wait after starting threads before starting monitoring.</param>
        /// <param name="startThreads">true to start threads immediately, false otherwise.</param>
        public ThreadTest(int startDelaySeconds = 0, bool startThreads = true)
        {
            var level = Singleton<Interp>.Instance.FindOrAddLevel("Threadtest", "The Thread Tester.");
            level.AddCmd(new Cmd("RUntimes", "Show minimum and maximum run times", ShowRunTimes));
            level.AddCmd(new Cmd("REset", "Reset minimum and maximum runtimes", ResetRunTimes));
            level.AddCmd(new Cmd("Chaos", "Try and cause an unhandled exception", CauseChaos));
            level.AddCmd(new Cmd("POol", "Show available Threadpool threads", ShowPool));
            // SetPoolMin reads these arguments back by the exact names given here, so renaming one
            // means renaming it in both places.
            level.AddCmd(new Cmd("POolMIn", "Set the minimum number of Threadpool threads <worker> <completion port>", SetPoolMin,
                new MandatoryArgument("worker min", "Min Number of worker threads"), new MandatoryArgument("completion port min", "Min number of completion port threads")));
            level.AddCmd(new Cmd("POolMAx", "Set the maximum number of Threadpool threads <worker> <completion port>", SetPoolMax,
                new MandatoryArgument("worker max", "Max Number of worker threads"), new MandatoryArgument("completion port max", "Max number of completion port threads")));

            level.AddCmd(new Cmd("Message", "Toggles showing of latency messages by calling the message callback", ToggleMessages));
            level.AddCmd(new Cmd("Start", "Start the latency checking threads if they're not already running", StartCommand));
            level.AddCmd(new Cmd("STop", "Stop the latency checking threads if they're running", StopCommand));

            // With startThreads false no entries exist and nothing samples until the Start command
            // runs.
            if (startThreads)
            {
                delaySeconds = startDelaySeconds;
                StartThreads();
            }
        }

        /// <summary>
        /// The lifecycle of one checker thread; StopCommand waits for STOP and StartCommand waits
        /// for the state to leave NOT_RUNNING.
        /// </summary>
        private enum LatencyThreadState
        {
            NOT_RUNNING,
            RUNNING,
            STOPPING,
            STOP
        } ;

        /// <summary>
        /// Accumulates latency samples in Stopwatch ticks for one priority; every change to the
        /// numbers and ChangeState run under the sync lock, so checker threads and console commands
        /// can touch the same entry.
        /// </summary>
        private class LatencyStats
        {
            private long timeStampSum;
            private long count;
            /// <summary>
            /// Min and maximum start at the opposite extremes so that the first sample replaces
            /// both.
            /// </summary>
            private long timeStampMin = long.MaxValue;
            private long timeStampMaximum = long.MinValue;
            /// <summary>
            /// Starts as STOP so that StartThreads treats a fresh entry as one it may start.
            /// </summary>
            private LatencyThreadState threadState = LatencyThreadState.STOP;
            private readonly object sync = new object();

            public long Maximum => timeStampMaximum;

            /// <summary>
            /// The plain getter and setter take no lock; unconditional moves use the setter, while
            /// moves that depend on the current state go through ChangeState.
            /// </summary>
            public LatencyThreadState ThreadState { get => threadState;
                set => threadState = value;
            }

            /// <summary>
            /// Moves to the new state only from one of the given states, in one step under the lock.
            /// </summary>
            public bool ChangeState(LatencyThreadState newState, params LatencyThreadState[] fromStates)
            {
                lock (sync)
                {
                    // When the current state is not among fromStates nothing changes and false is
                    // returned, for example StopThreads on an entry already in STOP leaves it in
                    // STOP.
                    if (!threadState.IsIn(fromStates))
                    {
                        return false;
                    }

                    threadState = newState;
                    return true;
                }
            }

            /// <summary>
            /// The value is the number of Stopwatch ticks between two timestamps taken by the
            /// checker thread.
            /// </summary>
            public void AddSample(long value)
            {
                lock (sync)
                {
                    if (value < timeStampMin)
                    {
                        timeStampMin = value;
                    }

                    if (value > timeStampMaximum)
                    {
                        timeStampMaximum = value;
                    }

                    timeStampSum += value;
                    ++count;
                }
            }

            /// <summary>
            /// Clears only the statistics, not threadState, so a running checker thread keeps
            /// sampling into the cleared totals.
            /// </summary>
            public void Reset()
            {
                lock (sync)
                {
                    timeStampMin = long.MaxValue;
                    timeStampMaximum = long.MinValue;
                    timeStampSum = 0L;
                    count = 0;
                }
            }

            public override string ToString()
            {
                lock (sync)
                {
                    // With no samples min and maximum still hold their starting extremes, so only
                    // the state is shown.
                    if (count == 0)
                    {
                        return $"No data. (ThreadState: {ThreadState})";
                    }

                    // The average is an integer division of ticks done before the conversion to
                    // milliseconds, for example a sum of 30000 over 7 samples gives 4285 ticks.
                    return $"Min {timeStampMin.TimestampTicksToMilliseconds(),5:0.000}, " +
                           $"Max {timeStampMaximum.TimestampTicksToMilliseconds(),9:####0.000}, " +
                           $"Ave {(timeStampSum / count).TimestampTicksToMilliseconds(),5:0.000}, " +
                           $"Count {count}, " +
                           $"ThreadState {ThreadState}";
                }
            }
        }

        /// <summary>
        /// Start the latency checking threads, if they're not running.
        /// </summary>
        /// <remarks>Will start them running after the initial delay.</remarks>
        public void StartThreads()
        {
            // Enum.GetValues yields the five ThreadPriority values; this first pass makes sure
            // each has an entry, so the second loop can index the dictionary without a missing
            // key.
            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                if (!_threadMaxMin.ContainsKey(priority))
                {
                    _threadMaxMin.Add(priority, new LatencyStats());
                }
            }

            foreach (ThreadPriority priority in Enum.GetValues(typeof(ThreadPriority)))
            {
                // Only entries in STOP get a new thread, so calling StartThreads while threads run
                // logs a message for each running priority instead of starting a second thread.
                if (_threadMaxMin[priority].ThreadState == LatencyThreadState.STOP)
                {
                    // Was stopped, so start it running.
                    _threadMaxMin[priority].ThreadState = LatencyThreadState.NOT_RUNNING;
                    // Background threads do not keep the process alive at exit; the name carries
                    // the priority so the thread can be told apart.
                    var thread = new Thread(LatencyCheckerThread)
                    {
                        IsBackground = true,
                        Priority = priority,
                        Name = $"EventThreadtest {priority}"
                    };
                    // The priority is passed as the thread's start argument and cast back in
                    // LatencyCheckerThread.
                    thread.Start(priority);
                    ThreadManager.Add(thread);
                }
                else
                {
                    TestTrace.TraceEvent(TraceEventType.Information, 0, $"StartThreads: Not starting thread with priority {priority} as it is not stopped.");
                }
            }
        }

        private void StopThreads()
        {
            // Transition from STOPPING to STOP is done by the latency checker thread.
            foreach (var o in _threadMaxMin)
            {
                // Only RUNNING and NOT_RUNNING entries move to STOPPING; entries already in STOP
                // stay there, which lets StopCommand's wait end for them at once.
                o.Value.ChangeState(LatencyThreadState.STOPPING, LatencyThreadState.RUNNING, LatencyThreadState.NOT_RUNNING);
            }
        }

        private void StartCommand()
        {
            Console.Write("Starting event test threads.");
            // Zero delay lets the new threads reach RUNNING quickly, so the wait below finishes
            // after about a second.
            delaySeconds = 0;
            StartThreads();

            // Blocks until no priority is still in NOT_RUNNING. A thread that exits early, for
            // example during shutdown, moves to STOP and so also ends the wait.
            while (_threadMaxMin.Any(kvp => kvp.Value.ThreadState == LatencyThreadState.NOT_RUNNING))
            {
                Console.Write(".");
                Thread.Sleep(1000);
            }

            Console.WriteLine();
            Console.WriteLine("Threads started.");
        }

        private void StopCommand()
        {
            Console.Write("Stopping event test threads.");
            StopThreads();
            // Polls once a second until every entry is in STOP; a checker thread notices STOPPING
            // after its current 1 ms wait and sets STOP itself.
            while (_threadMaxMin.Where(kvp => kvp.Value.ThreadState != LatencyThreadState.STOP).ToList().Count > 0)
            {
                Console.Write(".");
                Thread.Sleep(1000);
            }

            Console.WriteLine();
            Console.WriteLine("Threads stopped.");
        }

        private void ToggleMessages()
        {
            doMessageCalls = !doMessageCalls;
            Console.WriteLine("{0} latency messages on status bar.", doMessageCalls ? "Show" : "Don't show");
        }

        /// <summary>
        /// Change the maximum size of the threadpool number of threads.
        /// </summary>
        /// <param name="arguments">The worker and completion port maximums.</param>
        private void SetPoolMax(UserArgumentValues arguments)
        {
            // Both values are read by the names registered in the constructor and passed together
            // to ThreadPool.SetMaxThreads.
            arguments.GetInt32ValueForArgument("worker max", out int maxWorkerThreads);
            arguments.GetInt32ValueForArgument("completion port max", out int maxCompletionPortThreads);
            ThreadPool.SetMaxThreads(maxWorkerThreads, maxCompletionPortThreads);
        }

        /// <summary>
        /// Change the minimum size of the threadpool number of threads.
        /// </summary>
        /// <param name="arguments">The worker and completion port minimums.</param>
        private void SetPoolMin(UserArgumentValues arguments)
        {
            // The return value of SetMinThreads is not checked.
            if (!arguments.GetInt32ValueForArgument("worker min", out int minWorkerThreads) ||
                !arguments.GetInt32ValueForArgument("completion port min", out int minCompletionPortThreads))
            {
                Console.WriteLine("Worker and completion port minimums must be whole numbers.");
                return;
            }
            // Reached only when both arguments parsed as integers.
            ThreadPool.SetMinThreads(minWorkerThreads, minCompletionPortThreads);
        }

        /// <summary>
        /// Shows the number and min and max of the threadpool size.
        /// </summary>
        private void ShowPool()
        {
            // The available counts are the threads free out of the current maximums, so they drop
            // while pool work runs.
            ThreadPool.GetAvailableThreads(out int workerThreads, out int completionPortThreads);
            ThreadPool.GetMinThreads(out int minWorkerThreads, out int minCompletionPortThreads);
            ThreadPool.GetMaxThreads(out int maxWorkerThreads, out int maxCompletionPortThreads);
            Console.WriteLine("Worker Threads ..........  Min:{0} Max{1} Available{2}", minWorkerThreads, maxWorkerThreads, workerThreads);
            Console.WriteLine("Completion Port Threads .. Min:{0} Max{1} Available{2}", minCompletionPortThreads, maxCompletionPortThreads, completionPortThreads);
        }

        private void ShowRunTimes()
        {
            Console.WriteLine("{0} High resolution timers", Stopwatch.IsHighResolution ? "Using" : "Not using");
            Console.WriteLine();
            // A non-empty dictionary means StartThreads has run at least once; after a stop the
            // entries remain, so their last figures are still shown with state STOP.
            if (_threadMaxMin.Count > 0)
            {
                Console.WriteLine("Event wait 1ms test data:");
                foreach (var kvp in _threadMaxMin)
                {
                    Console.WriteLine($"    {kvp.Key.ToString().PadRight(12)} {kvp.Value}");
                }
            }
            else
            {
                Console.WriteLine("Event wait threads not running - use the \"Start\" command to start them to get info here on thread latency...");
            }
        }

        private void ResetRunTimes()
        {
            // Resets every priority's figures; thread states are left as they are.
            foreach (var kvp in _threadMaxMin)
            {
                kvp.Value.Reset();
            }
        }

        private void CauseChaos()
        {
            // The exception from Kaboom is not caught anywhere on this new thread, so the
            // runtime's unhandled-exception handling runs, which by default ends the process.
            new Thread(Kaboom).Start();
        }

        private string MaxLatencyInLastSecondLabel(ThreadPriority priority)
        {
            return $"Max {priority} latency in last second";
        }

        private string MaxLatencyLabel(ThreadPriority priority)
        {
            return $"Max {priority} latency";
        }

        /// <summary>
        /// Sits in a timed loop waiting 1ms at a time and measuring how late it actually
        /// gets to run again.
        /// </summary>
        /// <param name="priority">The ThreadPriority this thread runs at and monitors.</param>
        private void LatencyCheckerThread(object priority)
        {
            ThreadManager.Add();
            var priorityThread = (ThreadPriority)priority;
            try
            {
                // While this sleep lasts the entry stays in NOT_RUNNING, which is what
                // StartCommand waits on.
                Thread.Sleep(delaySeconds * 1000);

                // The first reference point for measuring; from then on it is retaken at the end
                // of each pass, so time spent tracing and raising events is left out of the next
                // sample.
                var timestamp = Stopwatch.GetTimestamp();
                // Nothing ever signals this event, so each WaitOne(1) times out and acts as a 1 ms
                // sleep whose real length is what gets measured.
                using (var e = new AutoResetEvent(false))
                // If StopThreads moved the entry to STOPPING during the delay, the loop is skipped
                // and the state goes straight to STOP. The check and the move to RUNNING are one
                // step, so a stop issued meanwhile is not overwritten.
                if (_threadMaxMin[priorityThread].ChangeState(LatencyThreadState.RUNNING, LatencyThreadState.NOT_RUNNING))
                {
                    // The loop ends when shutdown begins or when the state leaves RUNNING, which
                    // happens when StopThreads sets STOPPING.
                    while (!LifetimeManagement.ApplicationHasBegunShuttingDown && _threadMaxMin[priorityThread].ThreadState == LatencyThreadState.RUNNING)
                    {
                        e.WaitOne(1);
                        var currentTimestamp = Stopwatch.GetTimestamp();
                        // The tick count depends on Stopwatch.Frequency; at 10,000,000 ticks a
                        // second an on-time 1 ms wait gives a sample of about 10,000 ticks.
                        _threadMaxMin[priorityThread].AddSample(currentTimestamp - timestamp);

                        var lt = (currentTimestamp - timestamp).TimestampTicksToMilliseconds();
                        // More than 100 ms gives a warning, the latency event and a Normal
                        // message; above 40 ms up to 100 ms gives an information trace and a
                        // Normal message; for example 57 ms takes the second branch, and 30 ms
                        // raises nothing.
                        if (lt > 100)
                        {
                            TestTrace.TraceEvent(TraceEventType.Warning, 0, "{0} priority thread ran after {1}ms", priorityThread, (currentTimestamp - timestamp).TimestampTicksToMilliseconds());
                            // Raised on the checker thread, so handlers run there and hold up the
                            // next sample until they return.
                            ThreadTestLatencyEvent?.Invoke(this, new ThreadTestLatencyEventArgs { Priority = priorityThread, Latency = lt });
                            
                            if (priorityThread == ThreadPriority.Normal)
                            {
                                // Passes through MessageEvent, which drops the message unless the
                                // Message command has turned messages on.
                                MessageEvent($"{ProcessUtil.ExecutableName} thread latency of {lt}");
                            }
                        }
                        else if (lt > 40)
                        {
                            TestTrace.TraceEvent(TraceEventType.Information, 0, "{0} priority thread ran after {1}ms", priorityThread, (currentTimestamp - timestamp).TimestampTicksToMilliseconds());
                            if (priorityThread == ThreadPriority.Normal)
                            {
                                MessageEvent($"{ProcessUtil.ExecutableName} thread latency of {lt}");
                            }
                        }

                        timestamp = Stopwatch.GetTimestamp();
                    }
                }

                // Reached after the loop or when the loop was skipped; setting STOP ends
                // StopCommand's wait and lets StartThreads start this priority again.
                _threadMaxMin[priorityThread].ThreadState = LatencyThreadState.STOP;
            }
            catch (Exception e)
            {
                // The exception is logged and not rethrown, so the thread ends without bringing
                // down the process, and the state is forced to STOP so the command waits still
                // end.
                TestTrace.TraceEvent(TraceEventType.Error, 0, "Latency checking thread exits due to {0}", e);
                try
                {
                    _threadMaxMin[priorityThread].ThreadState = LatencyThreadState.STOP;
                }
                catch (Exception exception)
                {
                    TestTrace.TraceEvent(TraceEventType.Error, 0, "Failed removing thread from dictionary because {0}", exception);
                }
            }
        }

        private void MessageEvent(string message)
        {
            if (!doMessageCalls)
            {
                return;
            }

            // Invoked on the calling checker thread.
            ThreadTestMessageEvent?.Invoke(this, new ThreadTestEventArgs(message));
        }

        private void Kaboom()
        {
            throw new Exception("Cause some unhandled exception chaos to see how the system copes with it.");
        }
    }
}
