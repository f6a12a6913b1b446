/*
 * Switches the process garbage-collector latency between Interactive and SustainedLowLatency
 * according to a configured AssignerLatencyMode. Callers report activity through LowLatency, which
 * enters SustainedLowLatency in switchable modes and records when and from whom. A background
 * thread, started once application initialisation ends, returns to Interactive after five idle
 * seconds unless the mode is AlwaysSustainedLow. Memory events share the highMemoryUse flag: while
 * it is set, SetGCLatencyMode changes nothing, and the high-memory handler forces Interactive
 * directly. Fields are shared by caller threads, event handlers and the polling thread without
 * locks.
 */
using System;
using System.Diagnostics;
using System.Runtime;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.Diagnostics;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.AssignerLatencyManagerLib
{
    public class AssignerLatencyManager : IAssignerLatencyManager
    {
        private const           int                     CheckIntervalMs      = 5000;
        private static readonly SeverityTraceSource     trace = new SeverityTraceSource("AssignerLatencyManager");
        private                 long                   lastLowLatencyRequestTicks        = 0;
        private                 string                  lastLowLatencyRequester = null;
        private                 AssignerLatencyMode    latencyMode   = AssignerLatencyMode.Normal;
        private                 bool                    highMemoryUse    = false;

        /// <summary>
        /// Only stores the mode; the GC setting is not applied until SetAssignerLatencyMode or a
        /// memory event runs.
        /// </summary>
        public AssignerLatencyManager(AssignerLatencyMode defaultLatencyMode = AssignerLatencyMode.Normal)
        {
            latencyMode = defaultLatencyMode;

            GarbageTest.HighMemoryUse            += OnHighMemoryUse;
            GarbageTest.ReturnedToNormalMemoryUse += OnReturnedToNormalMemoryUse;
            LifetimeManagement.OnEndInit          += OnEndInit;
        }

        /// <summary>
        /// Normal is excluded, so LowLatency requests have no effect in that mode.
        /// </summary>
        private bool IsSwitchable { get { return latencyMode == AssignerLatencyMode.SustainedLowWhenThingsChange ||
                                                 latencyMode == AssignerLatencyMode.AlwaysSustainedLow; } } 


        /// <summary>
        /// While memory use is high, requested modes are dropped, not queued;
        /// OnReturnedToNormalMemoryUse reapplies the configured mode afterwards.
        /// </summary>
        private void SetGCLatencyMode(GCLatencyMode mode)
        {
            if (! highMemoryUse)
            {
                GCSettings.LatencyMode = mode;
            }
        }


        public void SetAssignerLatencyMode (AssignerLatencyMode defaultLatencyMode)
        {
            latencyMode = defaultLatencyMode;

            // SustainedLowWhenThingsChange starts at Interactive and only enters low latency when
            // LowLatency is called. An unrecognised value is still stored but leaves the GC
            // setting as it was.
            switch (defaultLatencyMode)
            {
                case AssignerLatencyMode.Normal:
                        SetGCLatencyMode( GCLatencyMode.Interactive );
                        break;
                case AssignerLatencyMode.AlwaysSustainedLow:
                        SetGCLatencyMode( GCLatencyMode.SustainedLowLatency );
                        break;
                case AssignerLatencyMode.SustainedLowWhenThingsChange: 
                        SetGCLatencyMode( GCLatencyMode.Interactive         );
                        break;
                default:
                    return;
            }
        }

        public AssignerLatencyMode GetAssignerLatencyMode()
        {
            return latencyMode;
        }



        /// <summary>
        /// Ignored during initialisation and in Normal mode. The timestamp is refreshed on every
        /// call, even when already in low latency, so each request extends the idle window:
        /// requests at ticks 1000 and 4000 mean no switch-back before tick 9000.
        /// </summary>
        void IAssignerLatencyManager.LowLatency(string requester)
        {
            if (IsSwitchable && ! LifetimeManagement.ApplicationIsInitialising)
            {
                if (GCSettings.LatencyMode != GCLatencyMode.SustainedLowLatency)
                {
                    SetGCLatencyMode(GCLatencyMode.SustainedLowLatency);
                    trace.TraceEvent(TraceEventType.Information, 0, "Enter low latency mode...");
                } 

                // TickCount is an int kept in a long; the poller casts it back to int before its
                // unchecked subtraction, so the elapsed time stays correct across TickCount
                // wraparound.
                lastLowLatencyRequestTicks        = Environment.TickCount;
                lastLowLatencyRequester = requester;
            }
        }


        private void SwitchOffLowLatencyThread()
        {
            ThreadManager.Add( (string)null );

            try
            {
                while ( ! LifetimeManagement.ApplicationIsShuttingDown )
                {
                    // Environment.TickCount is in milliseconds, so 5000 is the five-second idle
                    // window; it matches CheckIntervalMs, so a switch-back can come up to about
                    // ten seconds after the last request. Modes that are not AlwaysSustainedLow
                    // are returned to Interactive here.
                    if ( latencyMode != AssignerLatencyMode.AlwaysSustainedLow &&
                         unchecked(Environment.TickCount - (int)lastLowLatencyRequestTicks) >= 5000 &&
                         GCSettings.LatencyMode != GCLatencyMode.Interactive )
                    {
                        SetGCLatencyMode(GCLatencyMode.Interactive);
                        trace.TraceEvent(TraceEventType.Information, 0, "Leave low latency mode...");
                    }

                    // Sleeping a full interval between checks means the thread notices shutdown
                    // only after its current sleep ends.
                    Thread.Sleep(CheckIntervalMs);
                }
            }
            catch (Exception e)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Switch off low latency thread exits with error {0}", e);

                // When the flag is not set, the exception is swallowed and the thread ends, after
                // which no automatic return to Interactive happens.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }


        private void OnEndInit(object sender, EventArgs e)
        {
            // Starting the poller only at end of initialisation keeps it from reverting modes
            // during startup. As a background thread it does not keep the process alive, and each
            // OnEndInit event starts another thread.
            Thread t = new Thread(SwitchOffLowLatencyThread)
            {
                IsBackground = true, 
                Name = "Switch off low latency",
                Priority = ThreadPriority.Lowest
            };

            t.Start();
            ThreadManager.Add(t);
        }

        private void OnHighMemoryUse(object sender, EventArgs e)
        {
            // The flag is set first so that concurrent SetGCLatencyMode calls stop changing the
            // mode; the assignment below bypasses that guard on purpose.
            highMemoryUse    = true;
            GCSettings.LatencyMode = GCLatencyMode.Interactive;
        }

        private void OnReturnedToNormalMemoryUse(object sender, EventArgs e)
        {
            // Clearing the flag before reapplying lets the guarded calls in SetAssignerLatencyMode
            // take effect; in SustainedLowWhenThingsChange this resets to Interactive even if a
            // request just arrived.
            highMemoryUse    = false;
            SetAssignerLatencyMode(latencyMode);
        }

        void IAssignerLatencyManager.Show(string indent)
        {
            Console.WriteLine( indent + "Latency Manager Settings:" );
            Console.WriteLine( $"{indent}  Default Latency Mode: [{latencyMode}]");
            Console.WriteLine( $"{indent}  High Memory Use: {highMemoryUse}");

            if (IsSwitchable)
            {
                // The difference is TickCount arithmetic, so the value printed is in milliseconds.
                Console.WriteLine($"{indent}  Last Low Latency Request: {Environment.TickCount - lastLowLatencyRequestTicks} Ticks ago from \"{lastLowLatencyRequester}\"");
            }
            else { Console.WriteLine( indent + "  Latency Mode Not Switchable (we won't automatically switch to SustainedLowLatency on user input).");  }

            Console.WriteLine($"{indent}Current GC Latency Mode {GCSettings.LatencyMode}");
        }
    }
}
