using System;
using System.Diagnostics;
using System.ServiceModel;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// A proxy control is a server wrapper for a client control. This is the
    /// assigner function's representation of the client control, while the 
    /// client control manager has the client controls.
	/// Command levels do not know anything about this class.
    /// </summary>
    class ProxyAssignerControl : AssignableControl
    {
        /// <summary>
        /// Both handles are set to this value on expiry. It differs from
        /// ProxyAssignerFunction.NoControlHandle (-1), so an expired control can be told apart from
        /// an unassigned one.
        /// </summary>
        public const int ExpiredHandle = -2;
        private int functionHandle;                  // Server function handle
        private int controlHandle;                 // Control handle of client using the function.
        private TheSubscriber subscriber;
        private ValueEventArgs lastDisplay;           // Will be set by Display
        private PrepareEventArgs lastPrepare;		// Will be set by Prepare
        /// <summary>
        /// Remembers whether the last switch value sent was a press or pre-press, so a release can
        /// be sent on disconnection.
        /// </summary>
        private bool lastSendPressOrPrePress = false;
        private bool touched = false;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerControl");

        /// <summary>
        /// This constructor is used by the code to make a new control
        /// for a subscriber.
        /// </summary>
        /// <param name="name">The given assigner function name</param>
        /// <param name="regularity">The regularity specified in the client's XML file</param>
        /// <param name="regular">The regular value of the function ID</param>
        /// <param name="index">The function index</param>
        /// <param name="controlHandle">Client's allocated control handle.</param>
        /// <param name="functionHandle">Client's function handle under which it knows the assigner function</param>
        /// <param name="subscriber">The subscriber that owns this control</param>
        public ProxyAssignerControl(string name, AssignerRegularity regularity, int regular, int index, int controlHandle, int functionHandle,
            TheSubscriber subscriber)
            : base(name, regularity, regular, index)
        {
            this.functionHandle = functionHandle;
            this.subscriber = subscriber;
            this.controlHandle = controlHandle;
        }

        /// <summary>
        /// The control handle of this control
        /// </summary>
        public int ControlHandle
        {
            get { return controlHandle; }
        }

        /// <summary>
        /// The function handle of the function that this control is a proxy control for
        /// </summary>
        public int FunctionHandle
        {
            get { return functionHandle; }
        }

        /// <summary>
        /// This function is called when an assigner function is to be deleted.
        /// </summary>
        public void Expire()
        {
            functionHandle = ExpiredHandle;            // Make this available for debugging
            controlHandle = ExpiredHandle;           // Make this available for debugging
            subscriber = null;
            lastDisplay = null;
            lastPrepare = null;
        }

        /// <summary>
        /// This function is to call the appropriate client's DisplayDataHandler
        /// in order to display the data for this control.
        /// </summary>
        /// <param name="e">The data to be displayed. It will also have the regularity of the client's control as this control
        ///	is the only one that knows it.</param>
        public override void Display(ValueEventArgs e)
        {
            if (FindNodeAndJoinDirectory)
            {
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay(subscriber.SubscriberInfo, functionHandle, ref e);
                // Caches the data after the service call, so that call can change e by reference
                // first.
                lastDisplay = e;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Display: No function assigned!");
            }
        }

        /// <summary>
        /// True until both a display and a prepare have been returned through this control.
        /// </summary>
        internal bool LacksReturnedData()
        {
            return lastDisplay == null || lastPrepare == null;
        }

        /// <summary>
        /// Send an associated message to the specific client through this control
        /// </summary>
        /// <param name="m">The message to be sent</param>
        public override void DisplayMessage(MsgEventArgs m)
        {
            if (FindNodeAndJoinDirectory)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(subscriber.SubscriberInfo, functionHandle, m);
            }
        }

        /// <summary>
        /// Send an associated message to all subscribed clients through this control
        /// </summary>
        /// <param name="m">the Message to be sent</param>
        public override void AllDisplayMessage(MsgEventArgs m)
        {
            if (FindNodeAndJoinDirectory)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(subscriber.SubscriberInfo, functionHandle, m);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "AllDisplayMessage: No function assigned!");
            }
        }

        /// <summary>
        /// This function is called by the fuctionprepare just before calling the owner's PrepareDataHander
        /// to tell that client's proxy control the data to be associated with that control.
        /// </summary>
        /// <param name="e">the data to be associated </param>
        public override void Prepare(PrepareEventArgs e)
        {
            if (FindNodeAndJoinDirectory)
            {
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle(subscriber.SubscriberInfo, functionHandle, controlHandle, ref e);
                lastPrepare = e;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Prepare: No function assigned!");
            }
        }

        protected override void ProcessDisconnection()
        {
            // Sends a release or touch off for anything still logically on, so the function does
            // not stay pressed or touched once the client goes away.
            if (lastSendPressOrPrePress && subscriber != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "ProcessDisconnection: Send release from proxy control {0}", this);
                // If v3.0 then the following sends release for press or pre-press if still pressed ... unless client has now expired
                Send(new SwitchValueEventArgs(SwitchEventType.ReleaseOff, (short)subscriber.SubscriberInfo.SurfaceId));
            }
            if (touched && subscriber != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0,
                    "ProcessDisconnection: Send touch off from proxy control {0}", this);
                Send(new TouchValueEventArgs(TouchEventType.Off, (short)subscriber.SubscriberInfo.SurfaceId));
            }
            base.ProcessDisconnection();
        }

        // Used to make sure a releases is sent if a touch or press control is destroyed while it is logically on 
        public override void Send(ValueEventArgs e)
        {
            var v = e as SwitchValueEventArgs;
            if (v != null)
            {
                // Any other switch value, such as a release, clears the flag, so only the latest
                // state counts.
                lastSendPressOrPrePress = v.SwitchValue == SwitchEventType.PushOff || v.SwitchValue == SwitchEventType.PushOffDeferred;
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}", lastSendPressOrPrePress, this);
                }
            }
            else
            {
                var t = e as TouchValueEventArgs;
                if (t != null)
                {
                    touched = t.TouchValue == TouchEventType.On;
                    if (trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", touched, this);
                    }
                }
            }
            // The flags are set before forwarding, so they record the value even if base.Send
            // throws.
            base.Send(e);
        }

        /// <summary>
        /// For debug use. Show the function contents on the diagnostic output
        /// </summary>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
            if (lastPrepare == null)
            {
                Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
            }
            else
            {
                Console.WriteLine("{0}Last returned prepare data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, lastPrepare);
            }
            if (lastDisplay == null)
            {
                Console.WriteLine("{0}Last returned display is NULL.", preamble);
            }
            else
            {
                Console.WriteLine("{0}Last returned display data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, lastDisplay);
            }
            Console.WriteLine("{0}Subscriber: {1}", preamble, subscriber);
        }

        /// <summary>
        /// Produce output for diagnostic use for this object
        /// </summary>
        /// <returns>The description of the control</returns>
        public override string ToString()
        {
            return base.ToString()
                + " Subscriber:[" + (subscriber != null ? subscriber.SubscriberInfo.DiagName : "Null subscriber!")
                + "] FunHan: " + functionHandle
                + " ConHan: " + controlHandle;
        }
    }
}
