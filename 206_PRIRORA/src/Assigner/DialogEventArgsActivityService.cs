/*
 * Stands in on the server for a control that lives on a subscriber, passing Display,
 * DisplayMessage, AllDisplayMessage and Prepare calls to the assigner service, addressed by the
 * subscriber's info and this control's function handle. The display and prepare data that come
 * back by reference are kept so that Show and CopyEditorAndClonePane can report them. Send records
 * whether the last switch event was a press or prepress and whether touch is on, so that
 * ProcessDisconnection can send a release and a touch off before the base disconnection runs.
 * MenuLayoutActivityService calls ConnectAddinAndClonePane and then ReduceDiskAndClonePane to
 * expire the control, which sets both handles to -2 and drops the subscriber and the cached data.
 */
using System;
using System.Diagnostics;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Proxy for a control on a subscriber. Displays and prepares are passed on to the subscriber
    /// through the assigner service.
    /// </summary>
    internal class DialogEventArgsActivityService : AssignableControl
    {
        /// <summary>
        /// Value of the function handle and control handle once the proxy control is expired.
        /// </summary>
        public const int nameLengthAndversionAvailable = -2;

        /// <summary>
        /// For tracing
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerControl");

        /// <summary>
        /// Name, regularity, regular and index go to the base control, and this class keeps the two
        /// handles and the owning subscriber.
        /// </summary>
        public DialogEventArgsActivityService(string name, AssignerRegularity regularity, int regular, int index, int controlHandle, int functionHandle, MenuLayoutActivityService subscriber)
            : base(name, regularity, regular, index)
        {
            this.functionHandle = functionHandle;
            this.subscriber = subscriber;
            this.controlHandle = controlHandle;
        }

        /// <summary>
        /// These hold the arguments as they stand after the service call, which may have replaced
        /// them through the ref parameter.
        /// </summary>
        private ValueEventArgs lastDisplay;
        private PrepareEventArgs lastPrepare;


        #region Object specific to this class
        /// <summary>
        /// Control handle for live controls, -2 for controls not valid.
        /// </summary>
        public int RebuildTeltanexAndClonePane
        {
            // This reads -2 once ReduceDiskAndClonePane has run.
            get { return controlHandle; }
        }

        /// <summary>
        /// Function handle for live controls, -2 for controls not valid.
        /// </summary>
        public int CopyToolboxAndClonePane
        {
            get { return functionHandle; }
        }

        /// <summary>
        /// After this, ToString prints "Null subscriber!", both handles read -2 and
        /// CopyEditorAndClonePane returns true.
        /// </summary>
        public void ReduceDiskAndClonePane()
        {
            functionHandle = nameLengthAndversionAvailable;
            controlHandle = nameLengthAndversionAvailable;
            subscriber = null;
            lastDisplay = null;
            lastPrepare = null;
        }
        #endregion

        #region Fixed method overrides

        /// <summary>
        /// Pass a Display message on to the subscriber.
        /// </summary>
        /// <param name="e"></param>
        public override void Display(ValueEventArgs e)
        {
            if (CleanFunctionAndClonePane)
            {
                // The arguments are passed by ref, so lastDisplay records whatever the service
                // wrote back rather than the caller's original object.
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay(
                    subscriber.CloneWindow, functionHandle, ref e);
                lastDisplay = e;
            }
            else
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!");
        }

        /// <summary>
        /// This returns true until both a display and a prepare have come back from the service,
        /// and again after expiry clears them.
        /// </summary>
        internal bool CopyEditorAndClonePane()
        {
            return lastDisplay == null || lastPrepare == null;
        }

        /// <summary>
        /// Pass a display message on to the subscriber.
        /// </summary>
        /// <param name="m"></param>
        public override void DisplayMessage(MsgEventArgs m)
        {
            // Unlike the other forwarding methods, nothing is traced here when the condition is
            // false.
            if (CleanFunctionAndClonePane)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(
                subscriber.CloneWindow, functionHandle, m);
            }
        }

        public override void AllDisplayMessage(MsgEventArgs m)
        {
            if (CleanFunctionAndClonePane)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(
                    subscriber.CloneWindow, functionHandle, m);
            }
            else
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
        }

        /// <summary>
        /// Pass a Prepare message on to the subscriber.
        /// </summary>
        /// <param name="e"></param>
        public override void Prepare(PrepareEventArgs e)
        {
            if (CleanFunctionAndClonePane)
            {
                // Prepare is the only forwarded call that also sends the control handle.
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle(
                    subscriber.CloneWindow, functionHandle, controlHandle, ref e);
                lastPrepare = e;
            }
            else
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!");
        }

        protected override void ProcessDisconnection()
        {
            // A release is sent only when the last switch event sent was a press or prepress, so
            // the subscriber is not left with a switch held down. The surface id is narrowed to
            // short.
            if (lastSendPressOrPrePress && subscriber != null)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0,
                                  "ProcessDisconnection: Send release from proxy control {0}", this);
                // This goes through this class's Send, which sees a Release and so clears
                // lastSendPressOrPrePress.
                Send(new SwitchValueEventArgs(SwitchEventType.Release, (short)subscriber.CloneWindow.SurfaceId));
            }
            if (touched && subscriber != null)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Information, 0,
                                  "ProcessDisconnection: Send touch off from proxy control {0}", this);
                // Sending Off through Send clears touched in the same way.
                Send(new TouchValueEventArgs(TouchEventType.Off, (short)subscriber.CloneWindow.SurfaceId));
            }
            // Base disconnection processing runs only after the release and touch off have been
            // sent.
            base.ProcessDisconnection();
        }

        public override void Send(ValueEventArgs e)
        {
            SwitchValueEventArgs sw = e as SwitchValueEventArgs;
            if (sw != null)
            {
                // Any other switch value, for example Release, clears the flag.
                lastSendPressOrPrePress = sw.SwitchValue == SwitchEventType.PrePress || sw.SwitchValue == SwitchEventType.Press;
                if (((TraceSource)trace).Switch.ShouldTrace(TraceEventType.Information))
                    Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}", lastSendPressOrPrePress,
                                  this);
            }
            else
            {
                TouchValueEventArgs tv = e as TouchValueEventArgs;
                if (tv != null)
                {
                    // Any touch value other than On clears touched.
                    touched = tv.TouchValue == TouchEventType.On;
                    if (((TraceSource)trace).Switch.ShouldTrace(TraceEventType.Information))
                        Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", touched, this);
                }
            }
            // Every event is passed on to the base, whatever its type, after the flags are
            // updated.
            base.Send(e);
        }

        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
            if (lastPrepare == null)
                Console.WriteLine("{0}Last returned prepare is NULL.", preamble);
            else
            {
                Console.WriteLine("{0}Last returned prepare data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, lastPrepare);
            }
            if (lastDisplay == null)
                Console.WriteLine("{0}Last returned display is NULL.", preamble);
            else
            {
                Console.WriteLine("{0}Last returned display data:", preamble);
                Console.WriteLine("{0}  {1}", preamble, lastDisplay);
            }
            Console.WriteLine("{0}Subscriber: {1}", preamble, subscriber);
        }

        #endregion

        #region Var
        /// <summary>
        /// Only Send writes these flags, and ProcessDisconnection reads them.
        /// </summary>
        private bool lastSendPressOrPrePress;
        private bool touched;
        #endregion


        private int functionHandle;
        private int controlHandle;
        private MenuLayoutActivityService subscriber;

        public override string ToString()
        {
            return base.ToString() + " Subscriber:[" +
                  (subscriber != null ? subscriber.CloneWindow.DiagName : "Null subscriber!") +
                  "] FunHan: " + functionHandle +
                  " ConHan: " + controlHandle;
        }
    }
}
