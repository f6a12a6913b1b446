/*
 * Defines two types. NullAssignerFunction sits under the no-function id and discards every input.
 * ProxyAssignerControl forwards display, message and prepare calls through the assigner's service
 * to a subscriber, tagging each call with a remote function handle and, for prepare, a control
 * handle. The proxy keeps the last display and prepare results that came back. It also tracks
 * whether the last switch sent was a press or prepress and whether the last touch was on, so that
 * on disconnection it can send a matching release and touch-off. ResetRemoteHandles expires both
 * handles, saves the subscriber's surface id and drops the subscriber.
 */
using System;
using System.Diagnostics;
using System.Globalization;

using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// An assigner function with no function id that ignores its input.
    /// </summary>
    class NullAssignerFunction : AssignerFunction
    {
        /// <summary>
        /// Construct the function with no function id.
        /// </summary>
        internal NullAssignerFunction():base(CommonFunctionIds.NoFunctionId, DisplayAs.Push)
        {
        }
        /// <summary>
        /// The body is empty, so any input value is discarded.
        /// </summary>
        protected internal override void Input(ValueEventArgs e)
        {
            /* ProxyAssignerFunctions don't have backing variables to change. */
        }
    }

    /// <summary>
    /// Link controls here with those in the assigner.
    /// </summary>
    class ProxyAssignerControl : AssignableControl
    {
        /// <summary>
        /// Both handles take this value in ResetRemoteHandles; ProxyAssignerFunction uses the same
        /// value, -2, for its expired handle.
        /// </summary>
        public const int ExpiredHandle = -2;

        /// <summary>
        /// The handles and subscriber are stored as given; nothing checks them here.
        /// </summary>
        public ProxyAssignerControl(string name, AssignerRegularity regularity, int regular, int index, int remoteControlHandle, int remoteFunctionHandle, DriveTokenBuilderType subscriber) : base(name, regularity, regular, index)
        {
            m_remoteFunctionHandle = remoteFunctionHandle;
            m_subscriber = subscriber;
            m_remoteControlHandle = remoteControlHandle;
        }
        private int m_remoteFunctionHandle;
        private int m_remoteControlHandle;
        private DriveTokenBuilderType m_subscriber;
        /// <summary>
        /// Holds the value as it stood after the service call in Display; ResetRemoteHandles clears
        /// it.
        /// </summary>
        private ValueEventArgs m_lastDisplayed;
        private PrepareEventArgs m_lastReturnedPrepare;
        /// <summary>
        /// True after a SwitchOn or SwitchOnPrepressed is sent, and false after any other switch
        /// value, so ProcessDisconnection knows whether a release is owed.
        /// </summary>
        private bool m_lastSendPressOrPrePress;
        private bool m_lastTouched;
        /// <summary>
        /// Filled only by ResetRemoteHandles so that ProcessDisconnection still has a surface id
        /// after the subscriber is gone.
        /// </summary>
        private Int16 m_lastSurfaceId;
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProxyAssignerControl", true);
        public int RemoteControlHandle
        {
            get
            {
                return m_remoteControlHandle;
            }
        }
        public int RemoteFunctionHandle
        {
            get
            {
                return m_remoteFunctionHandle;
            }
        }
        public void ResetRemoteHandles()
        {
            m_remoteFunctionHandle = ExpiredHandle;
            m_remoteControlHandle = ExpiredHandle;
            // Because the subscriber is set to null just after, a second reset leaves the saved
            // surface id as it was.
            if (m_subscriber != null)
                m_lastSurfaceId = (Int16)m_subscriber.BuildImage.SurfaceId;
            m_subscriber = null;
            m_lastDisplayed = null;
            m_lastReturnedPrepare = null;
        }
        /// <summary>
        /// e is passed by ref, so the service may replace it, and the stored value is whatever e
        /// holds once the call returns.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            if (SearchMemoryAndClearCommand)
            {
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay(m_subscriber.BuildImage, m_remoteFunctionHandle, ref e);
                m_lastDisplayed = e;
            }
            else { s_trace.TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!"); }
        }
        /// <summary>
        /// Returns true until both Display and Prepare have forwarded at least once since
        /// construction or the last reset.
        /// </summary>
        internal bool IsMissingPrepareOrDisplay()
        {
            return m_lastDisplayed == null || m_lastReturnedPrepare == null;
        }
        /// <summary>
        /// Unlike the other forwarding methods, this one writes no trace entry when the guard is
        /// false; the message is simply dropped.
        /// </summary>
        public override void DisplayMessage(MsgEventArgs m)
        {
            if (SearchMemoryAndClearCommand)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(m_subscriber.BuildImage, m_remoteFunctionHandle, m);
            }
        }
        public override void AllDisplayMessage(MsgEventArgs m)
        {
            if (SearchMemoryAndClearCommand)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(m_subscriber.BuildImage, m_remoteFunctionHandle, m);
            }
            else { s_trace.TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!"); }
        }
        /// <summary>
        /// Prepare is the only forwarding call that also passes the control handle; the returned e
        /// is kept for IsMissingPrepareOrDisplay and Show.
        /// </summary>
        public override void Prepare(PrepareEventArgs e)
        {
            if (SearchMemoryAndClearCommand)
            {
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle(m_subscriber.BuildImage, m_remoteFunctionHandle, m_remoteControlHandle, ref e);
                m_lastReturnedPrepare = e;
            }
            else { s_trace.TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!"); }
        }
        protected override void ProcessDisconnection()
        {
            // Prefers the live subscriber's surface id and falls back to the one saved at reset.
            Int16 surfaceId = m_subscriber != null ? (Int16)m_subscriber.BuildImage.SurfaceId : m_lastSurfaceId;
            if (m_lastSendPressOrPrePress)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "ProcessDisconnection: Send release from proxy control {0}", this);
                // The surface id is narrowed to Int16 for the event; after ResetRemoteHandles the
                // id saved at reset is used.
                Send(new SwitchValueEventArgs(SwitchEventType.SwitchOff, surfaceId));
            }
            // The touch check is independent of the switch check, so both events may be sent, with
            // the release first.
            if (m_lastTouched)
            {
                s_trace.TraceEvent(TraceEventType.Information, 0, "ProcessDisconnection: Send touch off from proxy control {0}", this);
                Send(new TouchValueEventArgs(TouchEventType.TouchOff, surfaceId));
            }
            // The base handling runs only after the release and touch-off have gone through Send.
            base.ProcessDisconnection();
        }
        public override void Send(ValueEventArgs e)
        {
            // Only switch and touch values update the flags; any other value type passes through
            // to base.Send with both flags unchanged. For example, SwitchOnPrepressed sets the
            // press flag true, and a later SwitchOff sets it false.
            SwitchValueEventArgs sw = e as SwitchValueEventArgs;
            if (sw != null)
            {
                m_lastSendPressOrPrePress = sw.SwitchValue == SwitchEventType.SwitchOnPrepressed || sw.SwitchValue == SwitchEventType.SwitchOn;
                // The message goes straight to the console, but only when the trace source is
                // enabled at Information level.
                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}", m_lastSendPressOrPrePress, this);
                }
            }
            else
            {
                TouchValueEventArgs tv = e as TouchValueEventArgs;
                if (tv != null)
                {
                    m_lastTouched = tv.TouchValue == TouchEventType.TouchOn;
                    if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", m_lastTouched, this);
                    }
                }
            }
            base.Send(e);
        }
        /// <summary>
        /// Show the proxy assigner control.
        /// </summary>
        /// <param name="preamble">String to show at the front of each output line.</param>
        public override void Show(string preamble)
        {
            // The base details are printed first, then the handles, the last prepare and display
            // results, and the subscriber.
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, m_remoteFunctionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, m_remoteControlHandle);
            if (m_lastReturnedPrepare == null)
                Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
            else
            {
                Console.WriteLine("{0}Last returned prepare data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, m_lastReturnedPrepare);
            }
            if (m_lastDisplayed == null)
                Console.WriteLine("{0}Last returned display is NULL.", preamble);
            else
            {
                Console.WriteLine("{0}Last returned display data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, m_lastDisplayed);
            }
            Console.WriteLine("{0}Subscriber: {1}", preamble, m_subscriber);
        }
        /// <summary>
        /// Get a friendly name for this object.
        /// </summary>
        /// <returns>A string to represent the object.</returns>
        public override string ToString()
        {
            // After a reset this shows "Null subscriber!" and -2 for both handles; the instance id
            // is formatted with the invariant culture.
            return base.ToString() +
                " Instance: " +
                ( m_subscriber != null ? m_subscriber.BuildImage.ClientInstanceId.ToString( CultureInfo.InvariantCulture ) : "Null subscriber!" ) +
                " FunHan: " +
                m_remoteFunctionHandle +
                " ConHan: " +
                m_remoteControlHandle;
        }
    }
}
