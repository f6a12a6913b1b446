/*
 * Stands in for a control owned by a remote subscriber. Display values, messages and prepare data
 * that reach it go back through the assigner service to that subscriber, tagged with the function
 * handle and, for prepare data, also the control handle. Send records whether the last switch
 * value was a press or pre-press and whether the control is touched, so ProcessDisconnection can
 * send the matching release or touch-off before the base disconnects. AssignerSubscriberInfo
 * creates each instance and calls Expire, which sets both handles to -2 and drops the subscriber
 * and the last returned values.
 */
namespace PRIRORA.Assigner
{
    internal class ProxyAssignerControl : PRIRORA.AssignerLib.AssignableControl
    {

        /// <summary>
        /// Both handles take this value on Expire; it is below 101, so FindProxyControl rejects it.
        /// </summary>
        public const int ExpiredHandle = -2;

        private int functionHandle;

        private int controlHandle;

        private AssignerSubscriberInfo subscriber;

        /// <summary>
        /// Last display and prepare values passed back to the subscriber; null until the first one
        /// and again after Expire.
        /// </summary>
        private PRIRORA.NetworkTypes.ValueEventArgs lastDisplay;

        private PRIRORA.NetworkTypes.PrepareEventArgs lastPrepare;

        /// <summary>
        /// Set by Send from the last switch value sent: true after Press or PrePress, false after
        /// any other switch value.
        /// </summary>
        private bool lastSendPressOrPrePress;

        private bool touched;

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("ProxyAssignerControl");

        public ProxyAssignerControl(string name, PRIRORA.NetworkTypes.AssignerRegularity regularity, int regular, int index, int controlHandle, int functionHandle, AssignerSubscriberInfo subscriber) : base(name, regularity, regular, index)
        {
            this.functionHandle = functionHandle;
            this.subscriber = subscriber;
            this.controlHandle = controlHandle;
        }

        public int ControlHandle
        {
            get
            {
                return controlHandle;
            }
        }

        public int FunctionHandle
        {
            get
            {
                return functionHandle;
            }
        }

        public void Expire()
        {
            functionHandle = -2;
            controlHandle = -2;
            subscriber = null;
            lastDisplay = null;
            lastPrepare = null;
        }

        public override void Display(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            if (RegisterMenuItemAndDisconnectNetwork)
            {
                // e is passed by ref, so lastDisplay keeps e as the service call left it.
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay(subscriber.ServiceInfo, functionHandle, ref e);
                lastDisplay = e;
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Display: No function assigned!");
            }
        }

        /// <summary>
        /// True until both a display and a prepare have been returned, and again once Expire clears
        /// them.
        /// </summary>
        internal bool HasMissingReturns()
        {
            return lastDisplay == null || lastPrepare == null;
        }

        public override void DisplayMessage(PRIRORA.NetworkTypes.MsgEventArgs m)
        {
            if (RegisterMenuItemAndDisconnectNetwork)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(subscriber.ServiceInfo, functionHandle, m);
            }
        }

        public override void AllDisplayMessage(PRIRORA.NetworkTypes.MsgEventArgs m)
        {
            if (RegisterMenuItemAndDisconnectNetwork)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(subscriber.ServiceInfo, functionHandle, m);
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
            }
        }

        public override void Prepare(PRIRORA.NetworkTypes.PrepareEventArgs e)
        {
            if (RegisterMenuItemAndDisconnectNetwork)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle(subscriber.ServiceInfo, functionHandle, controlHandle, ref e);
                // As with display, the stored value is e after the by-ref call.
                lastPrepare = e;
            }
            else
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Prepare: No function assigned!");
            }
        }

        protected override void ProcessDisconnection()
        {
            // subscriber is null after Expire, so an expired control sends nothing here. Each Send
            // below goes through the override, which clears the flag just acted on.
            if (lastSendPressOrPrePress && this.subscriber != null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ProcessDisconnection: Send release from proxy control {0}", new object[]{
                    this
                });
                // SurfaceId is narrowed to short for the event arguments.
                Send(new PRIRORA.NetworkTypes.SwitchValueEventArgs(PRIRORA.NetworkTypes.SwitchEventType.Release, (short)this.subscriber.ServiceInfo.SurfaceId));
            }
            if (touched && this.subscriber != null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Information, 0, "ProcessDisconnection: Send touch off from proxy control {0}", new object[]{
                    this
                });
                Send(new PRIRORA.NetworkTypes.TouchValueEventArgs(PRIRORA.NetworkTypes.TouchEventType.TouchOff, (short)this.subscriber.ServiceInfo.SurfaceId));
            }
            base.ProcessDisconnection();
        }

        public override void Send(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            PRIRORA.NetworkTypes.SwitchValueEventArgs switchValueEventArgs = e as PRIRORA.NetworkTypes.SwitchValueEventArgs;
            if (switchValueEventArgs != null)
            {
                // Any switch value other than Press or PrePress, such as Release, clears the flag;
                // touch events leave it unchanged.
                lastSendPressOrPrePress = (switchValueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.PrePress || switchValueEventArgs.SwitchValue == PRIRORA.NetworkTypes.SwitchEventType.Press);
                if (ProxyAssignerControl.trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                {
                    System.Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}", this.lastSendPressOrPrePress, this);
                }
            }
            else
            {
                PRIRORA.NetworkTypes.TouchValueEventArgs touchValueEventArgs = e as PRIRORA.NetworkTypes.TouchValueEventArgs;
                if (touchValueEventArgs != null)
                {
                    // Only TouchOn sets touched; any other touch value clears it. Events that are
                    // neither switch nor touch change no flag.
                    touched = (touchValueEventArgs.TouchValue == PRIRORA.NetworkTypes.TouchEventType.TouchOn);
                    if (ProxyAssignerControl.trace.Switch.ShouldTrace(System.Diagnostics.TraceEventType.Information))
                    {
                        System.Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", this.touched, this);
                    }
                }
            }
            // Forwarded in every case, after the flags are updated.
            base.Send(e);
        }

        public override void Show(string preamble)
        {
            base.Show(preamble);
            System.Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            System.Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
            if (this.lastPrepare == null)
            {
                System.Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
            }
            else
            {
                System.Console.WriteLine("{0}Last returned prepare data:", preamble);
                System.Console.WriteLine("{0}  {1}", preamble, lastPrepare);
            }
            if (lastDisplay == null)
            {
                System.Console.WriteLine("{0}Last returned display is NULL.", preamble);
            }
            else
            {
                System.Console.WriteLine("{0}Last returned display data:", preamble);
                System.Console.WriteLine("{0}  {1}", preamble, lastDisplay);
            }
            System.Console.WriteLine("{0}Subscriber: {1}", preamble, subscriber);
        }

        public override string ToString()
        {
            // After Expire the subscriber shows as null and both handles as -2.
            return base.ToString() + " Subscriber:[" + ((subscriber != null) ? subscriber.ServiceInfo.DiagName : "Null subscriber!") + "] FunHan: " + functionHandle + " ConHan: " + controlHandle;
        }

    }
}
