/*
 * Drives the Dante library's runtime from a managed loop and profiles its timing. DanteEventLoop
 * calls RuntimeStep repeatedly. Each step gives the subclass a 10 ms budget to submit external
 * requests, asks the library for its sockets and timeout, waits on the sockets for what is left of
 * the budget, then lets the library process them. Each phase feeds a TimingStats series, and
 * crossing a threshold traces a warning and calls a virtual hook. Loop errors are traced through a
 * HotThrottler, and PrintProfileData reports all five series.
 */
using System;
using System.Diagnostics;
using System.Runtime.InteropServices;
using System.Text;
using System.Threading;

namespace SolteRen.Runtime
{
    /// <summary>
    /// Min reads ulong.MaxValue and Av reads 0 until the first reading arrives.
    /// </summary>
    internal class TimingStats
    {
        ulong m_readingCount = 0UL;
        ulong m_readingTotal = 0UL;
        ulong m_readingMin;
        ulong m_readingMax = 0UL;

        public TimingStats()
        {
            m_readingCount = 0UL;
            m_readingTotal = 0UL;
            m_readingMin = ulong.MaxValue;
            m_readingMax = 0UL;
        }

        public ulong Min { get { return m_readingMin; } }
        public ulong Max { get { return m_readingMax; } }
        public ulong Av
        {
            get
            {
                ulong count = m_readingCount;

                if (count > 0UL)
                {
                    // Math.Round's default rounds halves to even: readings 1, 2 and 4 give 7 / 3 ≈
                    // 2.33, reported as 2, and readings 2 and 3 give 2.5, also reported as 2.
                    return (ulong)Math.Round((double)m_readingTotal / (double)count);
                }
                else
                {
                    return 0UL;
                }
            }
        }

        public void AddReading(ulong reading)
        {
            m_readingTotal += reading;
            m_readingMin = Math.Min(m_readingMin, reading);
            m_readingMax = Math.Max(m_readingMax, reading);
            m_readingCount++;
        }
    }

    public abstract unsafe partial class DanteRuntime
    {
        public DanteRuntime(DapiEnvironment dapiEnvironment, TraceSource traceSource)
        {
            if (dapiEnvironment == null)
            {
                throw new ArgumentNullException("dapiEnvironment");
            }
            if (traceSource == null)
            {
                throw new ArgumentNullException("traceSource");
            }

            m_trace = traceSource;

            // Each call adds 0.01 heat, capped at 1.0, and calls more than 500 ms apart cool by
            // 1.0 per second past that delay. Roughly a hundred closely spaced calls are therefore
            // needed before the throttler reports hot.
            m_hotThrottler = new HotThrottler(0.01, 500UL, 1.0);

            dapi* nativeDapi = (dapi*)dapiEnvironment.Id.ToPointer();
            // The runtime pointer comes from the environment's native context and is passed to
            // every RuntimeStep.
            m_runtime = Module1.dapi_get_runtime(nativeDapi);

            GC.KeepAlive(this);
        }


        public uint DanteEventLoop(Func<bool> RunLoop)
        {
            m_trace.TraceEvent(TraceEventType.Information, 0, "Dante Event Loop starting.");
            try
            {
                // A failing or throwing step is traced and the loop continues. Only RunLoop
                // returning false, or an exception from RunLoop itself, ends the loop, and the
                // finally block traces the exit either way.
                while (RunLoop())
                {
                    try
                    {
                        uint result = RuntimeStep(m_runtime);
                        if (result != 0 && Module1.ShouldNotThrottle(m_hotThrottler))
                        {
                            object[] messageArgs = { Module1.ResultToString((Result)result) };
                            m_trace.TraceEvent(TraceEventType.Error, 0, "RuntimeStep returned: {0}", messageArgs);
                        }
                    }
                    catch (Exception e)
                    {
                        if (Module1.ShouldNotThrottle(m_hotThrottler))
                        {
                            object[] messageArgs = new object[] { e };
                            m_trace.TraceEvent(TraceEventType.Error, 0, "Dante Event Loop: failed with {0}", messageArgs);
                        }
                    }
                }
            }
            finally
            {
                m_trace.TraceEvent(TraceEventType.Information, 0, "Dante Event Loop exiting.");
            }

            GC.KeepAlive(this);
            // Returns 0 whenever the loop ends normally, whatever the steps returned.
            return 0;
        }

        [return: MarshalAs(UnmanagedType.U1)]
        public static bool IsOnRuntimeThread()
        {
            // s_runtimeThreadId starts at 0 and managed thread ids are positive, so this is false
            // on every thread until a subclass calls SetRuntimeThreadId. The id is static and
            // shared by all instances.
            return Thread.CurrentThread.ManagedThreadId == s_runtimeThreadId;
        }

        public static void DebugAssertRuntimeThread()
        {
        }

        protected static void SetRuntimeThreadId(int runtimeThreadId)
        {
            s_runtimeThreadId = runtimeThreadId;
        }

        /// <summary>
        /// Called after the warning is traced, with the interval that exceeded 3000 ms; the base
        /// does nothing.
        /// </summary>
        protected virtual void OnRuntimeStepPunctualityWarning(ulong runtimeStepIntervalMs)
        {
        }

        /// <summary>
        /// Called with the overrun past the 10 ms allowance once it exceeds 50 ms; the base does
        /// nothing.
        /// </summary>
        protected virtual void OnSubmitExternalRequestsOverrunWarning(ulong submitExternalRequestsOverrunMs)
        {
        }

        protected void PrintProfileData()
        {
            StringBuilder stats = new StringBuilder();
            stats.AppendLine();
            // A series with no readings prints min as ulong.MaxValue and av as 0.
            stats.AppendFormat("Runtime step interval: min {0,3}, max {1,5}, av {2,4}", m_runtimeStepIntervalStats.Min, m_runtimeStepIntervalStats.Max, m_runtimeStepIntervalStats.Av).AppendLine();
            stats.AppendFormat("Submit duration:       min {0,3}, max {1,5}, av {2,4}", m_submitDurationStats.Min, m_submitDurationStats.Max, m_submitDurationStats.Av).AppendLine();
            stats.AppendFormat("Submit overrun:        min {0,3}, max {1,5}, av {2,4}", m_submitOverrunStats.Min, m_submitOverrunStats.Max, m_submitOverrunStats.Av).AppendLine();
            stats.AppendFormat("Process interval:      min {0,3}, max {1,5}, av {2,4}", m_processIntervalStats.Min, m_processIntervalStats.Max, m_processIntervalStats.Av).AppendLine();
            stats.AppendFormat("Process duration:      min {0,3}, max {1,5}, av {2,4}", m_processDurationStats.Min, m_processDurationStats.Max, m_processDurationStats.Av).AppendLine();
            stats.Append("(interval = time between calls, duration = call duration, overrun = excess time taken)");
            m_trace.TraceInformation(stats.ToString());
        }

        private static int s_runtimeThreadId = 0;

        private dante_runtime* m_runtime;

        private void InitRuntime(dapi* dapi)
        {
            m_runtime = Module1.dapi_get_runtime(dapi);

            GC.KeepAlive(this);
        }

        /// <summary>
        /// RuntimeStep calls RuntimeSubmitExternalRequests only when this returns true, and passes
        /// the 10 ms step budget as the allowed duration.
        /// </summary>
        [return: MarshalAs(UnmanagedType.U1)]
        protected abstract bool RuntimeWorkIsAvailable();
        protected abstract void RuntimeSubmitExternalRequests(uint allowedDurationMs);

        private TraceSource m_trace;

        private static ulong RuntimeStepPunctualityWarningThresholdMs = 3000UL;

        private static ulong SubmitExternalRequestsOverrunWarningThreadsholdMs = 50UL;



        // Checks how punctual (or otherwise) the calls to dapi_runtime_step() are.

        // The previous tick count.
        private ulong m_runtimeStepTickPrev = 0UL;

        // Interval stats.
        private TimingStats m_runtimeStepIntervalStats = new TimingStats();

        private void CheckRuntimeStepPunctuality()
        {
            ulong currTickCount = Win32.GetTickCount64();

            // Wait to make sure we've got the previous tick count.
            ulong prevTickCount = m_runtimeStepTickPrev;
            // The first call has no previous tick and only records one. After that each interval
            // is recorded: ticks 1000 then 4500 give 3500 ms, which exceeds 3000 and warns.
            if (prevTickCount != 0UL)
            {
                ulong callInterval = currTickCount - prevTickCount;

                m_runtimeStepIntervalStats.AddReading(callInterval);

                if (callInterval > RuntimeStepPunctualityWarningThresholdMs)
                {
                    object[] messageArgs = { callInterval, m_runtimeStepIntervalStats.Max };
                    m_trace.TraceEvent(TraceEventType.Warning, 0, "runtime step interval took {0} ms (max {1} ms).", messageArgs);
                    OnRuntimeStepPunctualityWarning(callInterval);
                }
            }
            m_runtimeStepTickPrev = currTickCount;
        }

        // One pass of the event loop: submits the owner's queued requests, waits for socket
        // activity for what is left of the step, then lets the library process it.
        private uint RuntimeStep(dante_runtime* runtime)
        {
            CheckRuntimeStepPunctuality();

            timeval startTimeval;
            Module1.aud_utime_get_for_timing(&startTimeval);

            if (RuntimeWorkIsAvailable())
            {
                ulong preSubmitTickCount = Win32.GetTickCount64();
                // Submission counts against the same 10 ms budget as the socket wait. A 75 ms
                // submission records a 65 ms overrun and warns, while a 55 ms one records 45 ms
                // with no warning.
                RuntimeSubmitExternalRequests(MaxDanteTimeoutMs);
                ulong submitDurationMs = Win32.GetTickCount64() - preSubmitTickCount;
                m_submitDurationStats.AddReading(submitDurationMs);

                if (submitDurationMs > MaxDanteTimeoutMs)
                {
                    ulong overrunMs = submitDurationMs - MaxDanteTimeoutMs;
                    m_submitOverrunStats.AddReading(overrunMs);
                    if (overrunMs > SubmitExternalRequestsOverrunWarningThreadsholdMs)
                    {
                        object[] messageArgs = { overrunMs, m_submitOverrunStats.Max };
                        m_trace.TraceEvent(TraceEventType.Warning, 0, "submitting external requests overran by {0} ms (max {1} ms).", messageArgs);
                        OnSubmitExternalRequestsOverrunWarning(overrunMs);
                    }
                }
            }

            dante_sockets sockets;
            timeval timeout;
            // On failure the step ends here, skipping the wait, the processing and its profiling.
            uint result = Module1.dante_runtime_get_sockets_and_timeout(runtime, &sockets, &timeout);
            if (result != 0)
            {
                return result;
            }

            // Wait no longer than the library asks, nor than is left of this step, but at least the
            // minimum.
            uint timeoutMs = (uint)(timeout.tv_sec * 1000 + timeout.tv_usec / 1000);
            // A library timeout of 0 s 250000 us is 250 ms; with 4 ms of the step used, the
            // remaining 6 ms is smaller, giving tv_sec 0 and tv_usec 6000. If submission used the
            // whole budget, or the library asks for 0, the 1 ms minimum applies.
            timeoutMs = Math.Max(Math.Min(timeoutMs, GetRemainingTimeMs(MaxDanteTimeoutMs, startTimeval)), MinDanteTimeoutMs);
            timeout.tv_sec = (int)(timeoutMs / 1000);
            timeout.tv_usec = (int)(timeoutMs % 1000 * 1000);

            // With no sockets to watch, the step sleeps for the timeout instead of calling select.
            if (sockets.n == 0)
            {
                Module1.SleepEx(timeoutMs, 1);
            }
            else if (Module1.select(sockets.n, &sockets.read_fds, null, null, &timeout) < 0)
            {
                // A select error becomes a library result and processing is skipped. A select that
                // times out with nothing ready still goes on to processing.
                return Module1.aud_error_from_system_error(Module1.aud_system_error_get_last());
            }

            ulong preProcessTickCount = Win32.GetTickCount64();
            // Process duration and interval are measured around this call alone.
            result = Module1.dante_runtime_process_with_sockets(runtime, &sockets);
            CheckProcessPunctuality(preProcessTickCount);

            return result;
        }

        // Milliseconds since the given start time.
        private uint GetElapsedMs(timeval startTimeval)
        {
            timeval nowTimeval;
            Module1.aud_utime_get_for_timing(&nowTimeval);
            // Seconds and microseconds are differenced separately, so a negative microsecond part
            // is absorbed: from 1.900000 s to 2.100000 s gives 1 * 1000 + (-800000) / 1000 = 200
            // ms. A negative total is reported as 0.
            long elapsedMs = (long)(nowTimeval.tv_sec - startTimeval.tv_sec) * 1000 + (nowTimeval.tv_usec - startTimeval.tv_usec) / 1000;
            return elapsedMs > 0 ? (uint)elapsedMs : 0;
        }

        // Checks that the captured time does not exceed the permitted.
        private uint GetRemainingTimeMs(uint totalTimeMs, timeval startTimeval)
        {
            // Calc our overall elapsed time for the loop.
            uint elapsedTime = GetElapsedMs(startTimeval);

            // Check we've not overrun.
            return elapsedTime > totalTimeMs ? 0 : (totalTimeMs - elapsedTime);
        }

        // Submit external requests profiling.
        private TimingStats m_submitDurationStats = new TimingStats();
        private TimingStats m_submitOverrunStats = new TimingStats();

        // Process profiling.
        private ulong m_processTickPrev = 0UL;
        private TimingStats m_processIntervalStats = new TimingStats();
        private TimingStats m_processDurationStats = new TimingStats();

        /// <summary>
        /// Per-step budget shared by request submission and the socket wait; MinDanteTimeoutMs
        /// keeps every wait at 1 ms or more.
        /// </summary>
        private static uint MaxDanteTimeoutMs = 10;
        private static uint MinDanteTimeoutMs = 1;


        private void CheckProcessPunctuality(ulong preProcessTickCount)
        {
            ulong currTickCount = Win32.GetTickCount64();

            // Record how long it took for the processing.
            m_processDurationStats.AddReading(currTickCount - preProcessTickCount);

            // Record the interval - only if we have stored the previous processing tick-count.
            ulong prevTickCount = m_processTickPrev;
            // Duration is recorded on every call, but the interval only from the second call on.
            if (prevTickCount != 0UL)
            {
                m_processIntervalStats.AddReading(currTickCount - prevTickCount);
            }

            // Save the current tick-count for the next processing.
            m_processTickPrev = currTickCount;
        }

        /// <summary>
        /// Heat state that the event loop passes to Module1.ShouldNotThrottle before each error
        /// trace.
        /// </summary>
        private HotThrottler m_hotThrottler;
    }
}
