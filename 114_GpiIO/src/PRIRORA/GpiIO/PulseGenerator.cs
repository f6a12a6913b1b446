using System;
using System.Collections.Generic;
using System.Threading;
using System.Diagnostics;
using PRIRORA.UtilsLib;
using PRIRORA.Severity;



namespace PRIRORA.GpiIO
{
    public class PulseEventArgs : EventArgs
    {
        private readonly int _index;
        private readonly bool _state;

        public PulseEventArgs(int index, bool state)
        {
            _index = index;
            _state = state;
        }

        public int Index { get { return _index; } }
        public bool State { get { return _state; } }
    }

    /// <summary>
    /// Singleton class used to pulse the mechanical relays we 
    /// have on the GPI and GPO outputs.  
    /// </summary>
    public sealed class PulseGenerator : Singleton<PulseGenerator>
    {
        private bool RunThread
        {
            get { return _runThread; }
            set { _runThread = value; }
        }
        /// <summary>
        /// Length of every pulse; it cannot be set per call.
        /// </summary>
        private const int PulseTimeInMilliseconds = 500;
        private readonly Queue<PulseData> _pendingPulse;
        private readonly object _pendingPulseLock;
        private bool _runThread;
        private readonly AutoResetEvent _event = new AutoResetEvent(false);

        // Used to emit trace message from this class 
        static readonly SeverityTraceSource Trace = new SeverityTraceSource("PRIRORA.GpiIO.PulseGenerator");

        /// <summary>
        /// Default constructor - called automatically
        /// </summary>
        public PulseGenerator()
        {
            _pendingPulse = new Queue<PulseData>();
            _pendingPulseLock = new object();
            StartThread();
        }

        /// <summary>
        /// Start the thread
        /// </summary> 
        private void StartThread()
        {
            RunThread = true;

            var th = new Thread(ThreadCallback) 
            {
                Name = "GPI Signal Pulse",
                IsBackground = true,
                Priority = ThreadPriority.BelowNormal
            };
            th.Start();

            ThreadManager.Add(th);
        }

        /// <summary>
        /// Configures the pulse immediatly - this function is thread-safe
        /// </summary>
        /// <param name="index">GPIO index</param>
        /// <param name="pulseState">GPIO pulse state - empty/full</param>
        /// <param name="callback">Function that will be called back 
        /// with the appropriate GPIO index and output state</param>
        public void ConfigurePulse(int index, bool pulseState, Action<PulseEventArgs> callback)
        {
            var pulse = new PulseData { Index = index, Callback = callback };
            pulse.SetState(pulseState);
            lock (_pendingPulseLock)
            {
                _pendingPulse.Enqueue(pulse);
                // Set inside the lock so the worker cannot reset the event between this enqueue
                // and its own snapshot.
                _event.Set();
            }
        }
        /// <summary>
        /// Thread callback method
        /// </summary>
        private void ThreadCallback()
        {
            // Registers the worker thread itself, in addition to the Thread object added by
            // StartThread.
            ThreadManager.Add((string)null);
			
            while (RunThread && !LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                    // Blocks until ConfigurePulse adds work; no timeout, so a stop request only
                    // takes effect once the event is set.
                    _event.WaitOne();
                    if (!RunThread)
                        continue;
                    Queue<PulseData> eventsCopy;
                    lock (_pendingPulseLock)
                    {
                        // Takes the whole batch and empties the shared queue under the lock, so
                        // callers are not blocked while pulses wait out their time.
                        eventsCopy = new Queue<PulseData>(_pendingPulse);
                        _pendingPulse.Clear();
                        _event.Reset();
                    }
                    do
                    {
						// Pulses are finished in queue order; one pending pulse holds back every
						// later one, polled every 100 ms. Pulses queued meanwhile wait until this
						// batch is done.
						if (eventsCopy.Peek().IsCompletePulse)
						{
							var p = eventsCopy.Dequeue();
							// The callback runs on this worker thread; an exception from it is
							// traced and the rest of the batch still runs.
							try
							{
								p.Callback(new PulseEventArgs(p.Index, p.State));
							}
							catch (Exception ex)
							{
								Trace.TraceEvent(TraceEventType.Error, 0, "PRIRORA.GpiIO.PulseGenerator.ThreadCallback exception {0}", ex);
							}
						}
						else
							Thread.Sleep(100);
						
                    } while (eventsCopy.Count > 0);
                }
                catch (Exception ex)
                {
                    Trace.TraceEvent(TraceEventType.Error, 0, "PRIRORA.GpiIO.PulseGenerator.ThreadCallback exception {0}", ex);
                }
            }
        }

        private struct PulseData
        {
            public int Index { get; set; }
            public Action<PulseEventArgs> Callback { get; set; }
			public bool State { get; private set; }

			/// <summary>
			/// The tick count at which the pulse time has elapsed
			/// </summary>
			private int Time { get; set; }

			/// <summary>
			/// Compares the difference of tick counts, so the test stays right when
			/// Environment.TickCount wraps past int.MaxValue.
			/// </summary>
			public bool IsCompletePulse { get { return unchecked(Environment.TickCount - Time) >= 0; } }

			public void SetState(bool state)
			{
				// Expiry is stamped when the pulse is configured, not when the worker first sees
				// it.
				Time = Environment.TickCount + PulseTimeInMilliseconds;
				State = state;
			}
        }
    }
}
