/*
 * Proxy end of a control. It forwards display, message and prepare output from its assigned
 * function to the subscriber's connection through the assigner service, tagged with its function
 * handle. It remembers the last display and prepare it forwarded, and whether the last switch
 * input was a press or prepress and whether the control is touched. On disconnection it uses those
 * flags to send a release and a touch-off, so the function is not left pressed or touched. The
 * handles are fixed at construction, and UncheckBookmark replaces them with -2 and drops the
 * subscriber.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Represents the proxy (assigner service) end of a control which receives assignable functions from the user library.
    /// </summary>
    internal class OptionsSerializerDatabaseEditor : AssignableControl
    {
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerControl");
        /// <summary>
        /// Written to both handles by UncheckBookmark to mark a detached control.
        /// </summary>
        public const int pathCacheAndfirstLog = -2;
        private int functionHandle;
        private int controlHandle;
        private LineEditorDatabaseEditor subscriber;
        /// <summary>
        /// Records the last display value forwarded, as left in the variable after the by-ref
        /// service call. Show and RemoveComponent read it, and UncheckBookmark clears it.
        /// </summary>
        private ValueEventArgs lastDisplay;
        private PrepareEventArgs lastPrepare;
        /// <summary>
        /// Updated on every switch input by Send. It is true after Press or Prepress and false
        /// after any other switch value.
        /// </summary>
        private bool lastSendPressOrPrePress;
        private bool touched;


        public int SortControl
        {
            get { return controlHandle; }
        }

        public int LoadDrive
        {
            get { return functionHandle; }
        }

        /// <summary>
        /// Initialises a new instance of the <see cref="OptionsSerializerDatabaseEditor"/> class.
        /// </summary>
        /// <param name="name">Name of the function.</param>
        /// <param name="regularity">The regularity.</param>
        /// <param name="regular">The regular value.</param>
        /// <param name="index">The index.</param>
        /// <param name="controlHandleValue">The control handle.</param>
        /// <param name="functionHandleValue">The function handle.</param>
        /// <param name="subscriberInfo">The <see cref="LineEditorDatabaseEditor"/> for this subscriber.</param>
        public OptionsSerializerDatabaseEditor(string name, AssignerRegularity regularity, int regular, int index,
            int controlHandleValue, int functionHandleValue, LineEditorDatabaseEditor subscriberInfo)
            : base(name, regularity, regular, index)
        {
            functionHandle = functionHandleValue;
            subscriber = subscriberInfo;
            controlHandle = controlHandleValue;
        }

        /// <summary>
        /// Detach the control from its subscriber (when relevant subscriber is expired)
        /// </summary>
        public void UncheckBookmark()
        {
            functionHandle = pathCacheAndfirstLog;
            controlHandle = pathCacheAndfirstLog;
            subscriber = null;
            lastDisplay = null;
            lastPrepare = null;
        }

        ///<summary>
        ///Send off a display value (from a function into an assigner button) for display in user windows.
        ///</summary>
        public override void Display(ValueEventArgs e)
        {
            // Output is forwarded only while DisposePage is true. e is passed by reference and
            // stored after the call, so lastDisplay holds whatever the service leaves in it.
            if (DisposePage)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay(subscriber.UncheckConnection,
                    functionHandle, ref e);
                lastDisplay = e;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!");
            }
        }

        /// <summary>
        /// True until both a display and a prepare have been forwarded since construction or since
        /// the last UncheckBookmark.
        /// </summary>
        internal bool RemoveComponent()
        {
            return lastDisplay == null || lastPrepare == null;
        }

        public override void DisplayMessage(MsgEventArgs m)
        {
            // Unlike the other output methods, this one drops the message without a trace when
            // DisposePage is false.
            if (DisposePage)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(subscriber.UncheckConnection,
                    functionHandle, m);
            }
        }

        public override void AllDisplayMessage(MsgEventArgs m)
        {
            if (DisposePage)
            {
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(subscriber.UncheckConnection,
                    functionHandle, m);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
            }
        }

        public override void Prepare(PrepareEventArgs e)
        {
            if (DisposePage)
            {
                // Prepare output also carries the control handle, unlike display and message
                // output.
                PRIRORA.AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle(subscriber.UncheckConnection,
                    functionHandle, controlHandle, ref e);
                lastPrepare = e;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!");
            }
        }

        protected override void ProcessDisconnection()
        {
            // The subscriber check skips detached controls, which have no connection to take a
            // SurfaceId from. The release is sent before the touch-off, and the base handling runs
            // last.
            if (lastSendPressOrPrePress && subscriber != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ProcessDisconnection: Send release from proxy control {0}", this);
                // This goes through this class's Send, so it also resets lastSendPressOrPrePress
                // to false.
                Send(new SwitchValueEventArgs(SwitchEventType.Release, (short)subscriber.UncheckConnection.SurfaceId));
            }
            if (touched && subscriber != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ProcessDisconnection: Send touch off from proxy control {0}", this);
                // This also goes through Send, which sets touched to false because TouchOff is not
                // TouchOn.
                Send(new TouchValueEventArgs(TouchEventType.TouchOff, (short)subscriber.UncheckConnection.SurfaceId));
            }
            base.ProcessDisconnection();
        }

        ///<summary>
        ///Send an input to the assigned function
        ///<param name="e"></param>
        ///</summary>
        public override void Send(ValueEventArgs e)
        {
            // Only switch and touch inputs update the flags, and every input, of either kind or
            // any other, is still passed to base.Send.
            SwitchValueEventArgs se = e as SwitchValueEventArgs;
            if (se != null)
            {
                lastSendPressOrPrePress = se.SwitchValue == SwitchEventType.Press || se.SwitchValue == SwitchEventType.Prepress;
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    // Written to the console, not to the trace source, whenever Information
                    // tracing is enabled.
                    Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}", lastSendPressOrPrePress, this);
                }
            }
            else
            {
                TouchValueEventArgs te = e as TouchValueEventArgs;
                if (te != null)
                {
                    // Only TouchOn sets the flag; any other touch value clears it.
                    touched = te.TouchValue == TouchEventType.TouchOn;
                    if (trace.Switch.ShouldTrace(TraceEventType.Information))
                    {
                        Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", touched, this);
                    }
                }
            }
            base.Send(e);
        }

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

        public override string ToString()
        {
            // Prints "Null subscriber!" instead of dereferencing a detached control's subscriber.
            return base.ToString() +
                   " Subscriber:[" +
                   (subscriber != null
                       ? subscriber.UncheckConnection.DiagName
                       : "Null subscriber!") +
                   "] FunHan: " +
                   functionHandle +
                   " ConHan: " +
                   controlHandle;
        }
    }
}
