using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    //A reverse implementation of AssignerControl
    internal class CommandDesignerConditionSet : AssignableControl
    {
        private int m_functionHandle;
        private int m_controlHandle;
        private MemoryOptionsConditionSet m_subscriberBwd;
        private ValueEventArgs m_lastReturnedDisplay;
        private PrepareEventArgs m_lastReturnedPrepare;
        private bool m_lastSendPressOrPrePress=false;
        private bool m_lastSendTouched=false;
        /// <summary>
        /// Handle value used after ListToolbar to mark a proxy control with no function or control
        /// handle.
        /// </summary>
        public const int NotSetHandle=-2;

        //declare the severity trace source with the appropriate name
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("ProxyAssignerControl");
        /// <summary>
        /// Stores the function and control handles and the subscriber that returned data is routed
        /// to.
        /// </summary>
        public CommandDesignerConditionSet(string name, AssignerRegularity regularity, int regular, int index, int controlHan, int funcHan, MemoryOptionsConditionSet subBwd):base(name, regularity, regular, index)
        {
            m_functionHandle = funcHan;
            m_subscriberBwd = subBwd;
            m_controlHandle = controlHan;
        }
        public int SplitBitmap
        {
            get { return m_functionHandle; }
        }

        public int CleanTeltanex
        {
            get { return m_controlHandle; }
        }

        /// <summary>
        /// Resets the handles, the subscriber and the last returned data.
        /// </summary>
        public void ListToolbar()
        {
            // After this the subscriber is null, so a later disconnection does not send a
            // release or touch off.
            m_functionHandle = NotSetHandle;
            m_controlHandle = NotSetHandle;
            m_subscriberBwd = null;
            m_lastReturnedDisplay = null;
            m_lastReturnedPrepare = null;
        }

        /// <summary>
        /// Returns the displayed data to the subscriber through the assigner service.
        /// </summary>
        /// <param name="e">Displayed data.</param>
        public override void Display(ValueEventArgs e)
        {
            if (this.ReplacePath)
            {
                // The service receives e by reference and may replace it, so the object kept is
                // the one returned by the call.
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay(m_subscriberBwd.ViewDialog, m_functionHandle, ref e);
                m_lastReturnedDisplay = e;
            }
            else
                s_trace.TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!");
        }

        //Check if subscribed or disconnected
        internal bool QuoteStub()
        {
            // True until both a display and a prepare have been returned, and again after
            // ListToolbar clears them.
            return m_lastReturnedDisplay == null || m_lastReturnedPrepare == null;
        }


        public override void DisplayMessage(MsgEventArgs m)
        {
            if (this.ReplacePath)
            {
                // Unlike the other return paths, this one does not trace when no function is
                // assigned.
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(m_subscriberBwd.ViewDialog, m_functionHandle, m);
            }
        }

        public override void AllDisplayMessage(MsgEventArgs m)
        {
            if (this.ReplacePath)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(m_subscriberBwd.ViewDialog, m_functionHandle, m);
            }
            else
                s_trace.TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (this.ReplacePath)
            {
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle(m_subscriberBwd.ViewDialog, m_functionHandle, m_controlHandle, ref e);
                m_lastReturnedPrepare = e;
            }
            else
                s_trace.TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!");
        }

        //Disconnects the surface from the function.
        protected override void ProcessDisconnection()
        {
            // Sends the matching release or touch off, so a surface left pressed or touched when
            // the link drops does not stay that way.
            if (m_lastSendPressOrPrePress && m_subscriberBwd != null)//if Press/PrePress is the last event sent to the surface that was pressing the function, then release the surface base on the throw-back information
            {
                s_trace.TraceInformation("ProcessDisconnection: Send release from proxy control {0}", this);
                // These sends go through the Send override, which clears the flags: a release is
                // neither a press nor a prepress.
                Send(new SwitchValueEventArgs(SwitchEventType.Released, (short)m_subscriberBwd.ViewDialog.SurfaceId));
            }
            if (m_lastSendTouched && m_subscriberBwd != null)
            {
                s_trace.TraceInformation("ProcessDisconnection: Send touch off from proxy control {0}", this);
                Send(new TouchValueEventArgs(TouchEventType.TouchedOff, (short)m_subscriberBwd.ViewDialog.SurfaceId));
            }

            // The base disconnection runs only after the compensating events have been sent.
            base.ProcessDisconnection();
        }
        /// <summary>
        /// Records whether the last switch value sent was a press or prepress in m_lastSendPressOrPrePress,
        /// and whether the last touch value sent was a touch on in m_lastSendTouched.
        /// </summary>
        /// <param name="e">Input value</param>
        public override void Send(ValueEventArgs e)
        {
            SwitchValueEventArgs se;
            TouchValueEventArgs te;
            if ((se = e as SwitchValueEventArgs) != null)
            {
                // Each switch event overwrites the flag, so only the most recent press state
                // counts.
                m_lastSendPressOrPrePress = se.SwitchValue == SwitchEventType.PrePress || se.SwitchValue == SwitchEventType.Pressed;
                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                    Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}", m_lastSendPressOrPrePress, this);
            }
            else if ((te = e as TouchValueEventArgs) != null)
            {
                m_lastSendTouched = te.TouchValue == TouchEventType.TouchedOn;
                if (s_trace.Switch.ShouldTrace(TraceEventType.Information))
                    Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", m_lastSendTouched, this);
            }

            // Flags are recorded before forwarding, so they reflect this event even if the base
            // send throws.
            base.Send(e);
        }

        /// <summary>
        /// Overrides the base show and shows some local properties as well.
        /// </summary>
        /// <param name="preamble">Begins each output line.</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, m_functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, m_controlHandle);
            if (m_lastReturnedPrepare == null)
                Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
            else
            {
                Console.WriteLine("{0}Last returned prepare data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, m_lastReturnedPrepare);
            }
            if (m_lastReturnedDisplay == null)
                Console.WriteLine("{0}Last returned display is NULL.", preamble);
            else
            {
                Console.WriteLine("{0}Last returned display data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, m_lastReturnedDisplay);
            }
            Console.WriteLine("{0}Subscriber: {1}", preamble, m_subscriberBwd);
        }

        public override string ToString()
        {
            //Subscriber might be null if the proxy has subscribed.
            return base.ToString() + " Subscriber:[" + ((m_subscriberBwd != null) ? m_subscriberBwd.ViewDialog.DiagName : "Null subscriber!") + "] FunHan: " + m_functionHandle + " ConHan: " + m_controlHandle ;
        }
    }
}
