using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.UtilsLib.Ranges;

namespace AudioServer {
    class PartitionFactory:AssignerControl
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("AfvFaderControl");

        private RealPrepareEventArgs m_PrepareEvent;
        // The position we're going to, set while a glide is in progress
        private double? m_GlideTarget;
        // The position currently being sent to the hardware
        private double? m_OverlayPosition;
        // The glide end point as linear gain
        private double m_GlideEndLinear;
        // The glide start point as linear gain
        private double m_GlideStartLinear;
        // The number of the current glide step
        private int m_Step;
        // The total number of steps
        private int m_Steps;
        // The number of steps to wait before the glide starts
        private int m_DelaySteps;
        // The last position the hardware sent us
        private double? m_storedPosition;
        // Step-time in milliseconds
        private const int Millisecondslist = 20;
        // We are in the touch state
        private bool m_Touched;

        // Keep track of all AFV faders currently gliding
        private static readonly HashSet<PartitionFactory> Allfaders = new HashSet<PartitionFactory>();
        private static readonly object FadersLock = new object();
        private static readonly AutoResetEvent FaderAdded = new AutoResetEvent(false);
        /// <summary>
        /// Static constructor to start the worker thread
        /// </summary>
        static PartitionFactory()
        {
            // One shared background thread steps every gliding fader of this type. Being a
            // background thread, it doesn't keep the process alive at shutdown.
            var thd = new Thread(FaderWork) { IsBackground = true, Name = "AFV Fader Glide Thread" };
            ThreadManager.Add(thd);
            thd.Start();
        }

        private readonly object _currentEntryLock = new object();
        public PartitionFactory (string name, AssignerRegularity address, int port, int tag = 0)
            : base (name, address, port, tag) {
        }

        private bool InGlide
        {
            get
            {
                // A glide is in progress exactly while m_GlideTarget has a value. Every glide
                // field is read and written under _currentEntryLock.
                lock (_currentEntryLock) return m_GlideTarget.HasValue;
            }
        }

        public bool LoadWindow {
            get {
                   return m_Touched;
            }
            private set {
                if (value != m_Touched) {
                    m_Touched = value;
                    // Touching the fader cancels any glide in progress so the automation doesn't
                    // fight the operator. A glide started later will begin from the latest
                    // hardware value.
                    if (value) ResetGlide();
                }
            }
        }
        /// <summary>
        /// Handle value events from the RealAssigner
        /// </summary>
        /// <param name="e"></param>
        public override void Display(ValueEventArgs e) {
            var realValueEvent = e as RealValueEventArgs;
            if (realValueEvent != null)
                // We just keep track of the last value the hardware sent us.
                // The user might resume movement, so we always have a known place to move from
                m_storedPosition = realValueEvent.RealValue;
            else { PriroraAssert.Assert (false); }
        }

        /// <summary>
        /// Handle a prepare, keeping track of the touched state
        /// </summary>
        /// <param name="e"></param>
        public override void Prepare (PrepareEventArgs e) {
            var realPrepareEvent = e as RealPrepareEventArgs;
            m_PrepareEvent = realPrepareEvent;
            // A null or non-real prepare counts as untouched, and it also blocks new glides
            // because m_PrepareEvent is then null.
            LoadWindow = (realPrepareEvent != null) && realPrepareEvent.IsTouched;
        }

        /// <summary>
        /// When the assigner disconnects, we can also reset our state. 
        /// We don't need to move, the next value message should update the position
        /// </summary>
        protected override void ProcessDisconnection () {
            base.ProcessDisconnection ();

            // Clean up 
            lock (_currentEntryLock) {
                ResetGlide ();
                m_PrepareEvent = null;
                LoadWindow = false;
                m_storedPosition = null;
            }
        }

        /// <summary>
        /// Public external method for initiating a glide towards the target
        /// </summary>
        /// <param name="targetDb"></param>
        /// <param name="delayTime">The time, in milliseconds, to wait before the glide starts</param>
        /// <param name="glideTime">The time, in milliseconds, that the glide should take</param>
        internal void ClearStream(double targetDb, int delayTime, int glideTime)
        {
            lock (_currentEntryLock)
            {
                ResetGlide();
                // A glide needs both a start position from the hardware and the scale limits from
                // the prepare. Without either, the call only cancels any running glide.
                if ((m_PrepareEvent != null) && m_storedPosition != null)
                {
                    m_GlideTarget = targetDb;
                    // Both ends are clamped to the fader's scaled range, but m_GlideTarget keeps
                    // the unclamped value. That unclamped value is what the final step sends and
                    // what FindTextFile reports.
                    double startDb = RangeLimitHelper.RangeLimit(m_storedPosition.Value, m_PrepareEvent.ScaledMin, m_PrepareEvent.ScaledMax);
                    double endDb = RangeLimitHelper.RangeLimit(m_GlideTarget.Value, m_PrepareEvent.ScaledMin, m_PrepareEvent.ScaledMax);

                    // Convert from dB to linear gain, the glide curve is calculated in linear space
                    m_GlideStartLinear = Math.Pow(10d, startDb / 20d);
                    m_GlideEndLinear = Math.Pow(10d, endDb / 20d);

                    // Integer division, so any remainder is dropped: 1000 ms gives 50 steps and 30
                    // ms gives 1. If glideTime is under 20 ms, m_Steps is 0 and the first step
                    // after the delay sends the target directly.
                    m_Steps = glideTime / Millisecondslist;
                    m_Step = 0;
                    // 100 ms gives 5 worker ticks spent only counting down before any movement is
                    // sent.
                    m_DelaySteps = delayTime / Millisecondslist;
                }
            }
            // Registered even when no glide was set up. In that case the worker runs one step that
            // sends nothing, then drops this fader.
            SendGlideStep ();
        }

        // Get the position we're heading to, or the last known position
        internal double? FindTextFile ()
        {
            lock (_currentEntryLock)
            {
                if (InGlide) return m_GlideTarget.Value;
                if (m_OverlayPosition.HasValue) return m_OverlayPosition.Value;
                return m_storedPosition;
            }
        }
        
        //Move the AFV fader closer to the destination
        private void ProcessGlideStep()
        {
            var newPosition = default(double?);
            
            lock (_currentEntryLock)
            {
                if (InGlide)
                {
                    if (m_DelaySteps > 0)
                    {
                        m_DelaySteps--;
                    }
                    else if (m_Step >= m_Steps)
                    {
                        // The last step sends the exact target, not a computed curve point, so
                        // rounding can't leave the fader slightly short.
                        newPosition = m_GlideTarget;
                        m_GlideTarget = null;
                    }
                    else
                    {
                        // Quarter-sine curve: angle runs from 0 toward pi/2, reaching pi/2 only
                        // when the final step lands on the exact target.
                        double angle = Math.PI * m_Step / (2d * m_Steps);
                        // Rising glides follow sin (fast start, slow finish) and falling ones
                        // follow 1 - cos (slow start, fast finish). With 4 steps the rising
                        // factors are 0, 0.38, 0.71, 0.92, then the target itself.
                        double factor = m_GlideEndLinear > m_GlideStartLinear ? Math.Sin(angle) : 1d - Math.Cos(angle);
                        double linear = m_GlideStartLinear + (m_GlideEndLinear - m_GlideStartLinear) * factor;
                        // Back to dB for sending. A linear value of 0 would give negative infinity
                        // here, but the start and end points come from Math.Pow and are always
                        // greater than zero.
                        newPosition = 20d * Math.Log10(linear);
                        m_Step++;
                    }
                }

                // Holds the position being sent while the send runs, so FindTextFile has a value
                // between the glide ending and the send finishing.
                m_OverlayPosition = newPosition;
            } //lock (current)

            // send. We do the sending outside of the lock because we don't want the update to be blocked by comms stalls
            // we don't know that the value gets through anyway
            var prepareEvent = m_PrepareEvent;
            if (newPosition.HasValue && prepareEvent != null && prepareEvent.InputValid == InputValidity.InputValid)
            {
                this.Send(new RealValueEventArgs (newPosition.Value));
            }

            // Cleared after the send, so the overlay value only exists for the
            // length of one step.
            lock (_currentEntryLock) m_OverlayPosition = null;
        }

        private void ResetGlide()
        {
            lock (_currentEntryLock)
            {
                if (InGlide)
                {
                    m_GlideTarget = null;
                    m_Step = 0;
                    m_Steps = 0;
                    m_DelaySteps = 0;
                    m_GlideStartLinear = 0;
                    m_GlideEndLinear = 0;
                }
            }
        }

        private void SendGlideStep ()
        {
            // Keep track of currently active AFV faders
            lock (FadersLock) {
                Allfaders.Add (this);
            }
            // Wakes the worker if it is blocked waiting for an empty set to gain a fader.
            FaderAdded.Set ();
        }
        static void FaderWork()
        {
            ThreadManager.Add ((string) null);

            while (!LifetimeManagement.ApplicationHasBegunShuttingDown)
            {
                try
                {
                        // Grab a copy of the currently active faders, so that we don't have to hog the work lock
                        PartitionFactory[] workfaders;
                    lock (FadersLock)
                    {
                        // A snapshot, so faders added during this pass wait for the next pass and
                        // the set isn't changed while being enumerated.
                        workfaders = Allfaders.ToArray();
                    }

                    // Update all the currently active faders. faders that have finished gliding are removed
                    foreach (var fader in workfaders)
                    {
                        fader.ProcessGlideStep();
                        // A fader that got a new glide after its step could be removed here.
                        // ClearStream adds it again afterwards, so it is not lost.
                        lock(FadersLock)
                        {
                            if(!fader.InGlide)
                            {
                                Allfaders.Remove(fader);
                            }
                        }
                    }

                    // If there's no currently active faders, pause the thread until one is added
                    if (workfaders.Length == 0)
                    {
                        FaderAdded.WaitOne();
                    }
                    else
                    {
                        // Otherwise, sleep until the next iteration
                        Thread.Sleep(Millisecondslist);
                    }
                }
                catch(Exception e)
                {
                    // Unless the process is set to die on unhandled exceptions, errors are logged
                    // and the loop carries on so one fader can't stop all glides.
                    if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                    {
                        throw;
                    }
                    Trace.TraceEvent(TraceEventType.Error, 0, "Unhandled exception on AFV Fader Glide thread: {0}", e);
                }
            }
        }
    } // glidethread
    class FunctionConverter:RealGenericFunction
    {
        public FunctionConverter (string name, AssignerRegularity address, int port, int tag, RealValueEventArgs arg, string[] units, PageLayout owner)
            : base (arg,-10000,10,-85,Double.NaN,false) {
            SetFunctions (new KnobGenericAssignerFunction (name, address, port, tag,
                DisplayAs.DisplayAsGain, units,
                this,
                false, /* changeable */
                ScaleType.Linear,
                Double.NaN,  /* Min */
                Double.NaN,  /* Max */
                1,
                DisplayUnits.DisplayUnitsUnknown,
                KnobGenericAssignerFunction.LinkBehaviour.Independent,
                false,
                false,
            1),
                          new OffsetRealSnapshotStorageGenericStorage (this, owner.AutoSection, null),
                          new NoGenericGrouping (this));
        }

        /// <summary>
        /// Empty on purpose: this knob only holds a value and drives no hardware of its own.
        /// </summary>
        protected override void UpdateHardware () {
        }
    }
}
