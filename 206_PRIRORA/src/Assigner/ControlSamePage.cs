namespace PRIRORA.Assigner
{
    using AssignerLib;
    using Severity;
    using System;
    using System.Diagnostics;
    using System.Text;
    using NetworkMsgEventArgs = NetworkTypes.MsgEventArgs;
    using NetworkPrepareEventArgs = NetworkTypes.PrepareEventArgs;
    using NetworkValueEventArgs = NetworkTypes.ValueEventArgs;

    /// <summary>
    /// Function without a function identity that ignores input and resets touch in its prepare data.
    /// </summary>
    internal class TreeNodeManagerGroupAttribute : AssignerFunction
    {
        #region Construction and disposal

        /// <summary>
        /// Object construction and initialisation.
        /// </summary>
        internal TreeNodeManagerGroupAttribute()
          : base(AssignerLib.CommonFunctionIds.NoFunctionId, NetworkTypes.DisplayAs.DT_INTEGER, null,
            NetworkTypes.InputValidity.Ignored, NetworkTypes.OutputValidity.Normal, NetworkTypes.DisplayUnits.Plain,
            NetworkTypes.LedColourType.None, true)
        {
        }
        #endregion Construction and disposal

        /// <summary>
        /// Overload of our input entry point.
        /// </summary>
        /// <param name="e">Input event that we get from the assigner.</param>
        protected internal override void Input(NetworkValueEventArgs e)
        {
        }

        /// <summary>
        /// Overload of prepare data gathering
        /// </summary>
        protected override void CollatePrepareData()
        {
            base.CollatePrepareData();
            // Touch is reset after the base gathers the prepare data, so this function never shows
            // as touched.
            ResetTouch(PrepareData);
        }
    }

    /// <summary>
    /// Proxy control that returns display and prepare events from local functions to a remote function on a connected subscriber.
    /// </summary>
    /// <remarks>
    /// A proxy control is created for each remote function mapped by a subscriber and is owned by the subscriber info of that subscriber.
    /// </remarks>
    internal class MenuItemContextGroupAttribute : AssignerLib.AssignableControl
    {
        #region Access properties

        /// <summary>
        /// Special value of the handles that indicates that this control has expired.
        /// </summary>
        public const int outputDisposedAndrootUri = -2;

        /// <summary>
        /// Local run-time assigner diagnostics.
        /// </summary>
        private static readonly SeverityTraceSource trace =
          new SeverityTraceSource("ProxyAssignerControl");

        /// <summary>
        /// Control handle of the remote function that is mapped to by this proxy control instance.
        /// </summary>
        public int DeployDockingPaneAndAttachConnection => controlHandle;

        /// <summary>
        /// Function handle used when returning events to the subscriber.
        /// </summary>
        public int DeployToolbarAndAttachConnection => functionHandle;
        #endregion Access properties
        #region Public members

        /// <summary>
        /// Expire this instance so that it no longer refers to its subscriber.
        /// </summary>
        public void SortTemplateAndAttachConnection()
        {
            // Both handles become -2 so later handle matching and slot lookups cannot hit this
            // control again.
            functionHandle = outputDisposedAndrootUri;
            controlHandle = outputDisposedAndrootUri;
            // With the subscriber cleared, the display and prepare methods fall into their error
            // branches rather than sending.
            subscriberInfo = null;
            lastDisplay = null;
            lastPrepare = null;
        }

        /// <summary>
        /// Proxies the Display method.
        /// </summary>
        /// <param name="e">Display value from local model function to be mapped to remote subscriber.</param>
        public override void Display(NetworkValueEventArgs e)
        {
            if (EditTreeNodeAndAttachConnection)
            {
                // The event is passed by ref and stored after the call, so the stored display is
                // whatever the service left in it.
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyDisplay( subscriberInfo.CloseFile, functionHandle, ref e);
                lastDisplay = e;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Display: No function assigned!");
            }
        }

        /// <summary>
        /// Indicates whether a display or a prepare is still missing for this proxy control.
        /// </summary>
        /// <returns>True if no display or no prepare has been returned by the proxy control.</returns>
        internal bool ResolveImageAndAttachConnection()
        {
            // True until both a display and a prepare have been returned; expiry clears both, so
            // an expired control always reports true.
            return lastDisplay == null || lastPrepare == null;
        }

        /// <summary>
        /// Proxies the DisplayMessage method.
        /// </summary>
        /// <param name="m">Message Display value from local model function to be mapped to remote subscriber's local model function.</param>
        public override void DisplayMessage(NetworkMsgEventArgs m)
        {
            if (EditTreeNodeAndAttachConnection)
            {
                // Unlike the other return methods, a message display with no function assigned is
                // dropped without a trace.
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyDisplayMessage(subscriberInfo.CloseFile, functionHandle, m);
            }
        }

        /// <summary>
        /// Proxies the AllDisplayMessage method.
        /// </summary>
        /// <param name="m">AllDisplay value from local model function to be mapped to remote subscriber's local model function.</param>
        public override void AllDisplayMessage(NetworkMsgEventArgs m)
        {
            if (EditTreeNodeAndAttachConnection)
            {
                AssignerLib.Assigner.TheAssigner.Service.BackgroundSpecificReturnProxyAllDisplayMessage(subscriberInfo.CloseFile, functionHandle, m);
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "AllDisplayMessage: No function assigned!");
            }
        }

        /// <summary>
        /// Proxies the Prepare method.
        /// </summary>
        /// <param name="e">Prepare value from local model function to be mapped to remote subscriber.</param>
        public override void Prepare(NetworkPrepareEventArgs e)
        {
            if (EditTreeNodeAndAttachConnection)
            {
                // Prepare also carries the control handle, unlike display, which carries only the
                // function handle.
                AssignerLib.Assigner.TheAssigner.Service.BatchSpecificReturnProxyPrepareAndControlHandle( subscriberInfo.CloseFile,functionHandle,controlHandle, ref e);
                lastPrepare = e;
            }
            else
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Prepare: No function assigned!");
            }
        }

        /// <summary>
        /// Tidy up on disconnection: if the last event sent was a press or prepress a release is sent, and if the
        /// last event sent was a touch on a touch off is sent, so that nothing is left pressed or touched.
        /// </summary>
        protected override void ProcessDisconnection()
        {
            // The release and touch off go out before the base disconnection runs, while the
            // subscriber is still set, because both read its surface id.
            if (lastSendPressOrPrePress && subscriberInfo != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ProcessDisconnection: Send release from proxy control {0}", this);
                // The surface id is cast to short for the event, so values outside the short range
                // wrap.
                Send(new NetworkTypes.SwitchValueEventArgs(NetworkTypes.SwitchEventType.PT_RELEASE, (short)(subscriberInfo.CloseFile.SurfaceId)));
            }
            if (touched && subscriberInfo != null)
            {
                trace.TraceEvent(TraceEventType.Information, 0, "ProcessDisconnection: Send touch off from proxy control {0}", this);
                Send(new NetworkTypes.TouchValueEventArgs(NetworkTypes.TouchEventType.PT_TD_OFF, (short)(subscriberInfo.CloseFile.SurfaceId)));
            }
            base.ProcessDisconnection();
        }

        /// <summary>
        /// Send an event OUT to the network from an AssignableControl.
        /// </summary>
        /// <param name="e">The event to be sent out.</param>
        /// <remarks>
        /// Records whether the last switch event sent was a press or prepress, and whether the last touch event
        /// sent was a touch on, for use on disconnection.
        /// </remarks>
        public override void Send(NetworkValueEventArgs e)
        {
            if (e is NetworkTypes.SwitchValueEventArgs switchEvent)
            {
                // Any other switch value, including a release, clears the flag, so only the latest
                // switch event counts.
                lastSendPressOrPrePress = (switchEvent.SwitchValue == NetworkTypes.SwitchEventType.PT_PRESS) || (switchEvent.SwitchValue == NetworkTypes.SwitchEventType.PT_PREPRESS);
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Console.WriteLine("Send: Checking for press/prepress sets m_lastSendPressOrPrePress to {0} for control {1}",lastSendPressOrPrePress, this);
                }
            }
            else if (e is NetworkTypes.TouchValueEventArgs touchEvent)
            {
                // Any touch value other than touch on clears the flag.
                touched = touchEvent.TouchValue == NetworkTypes.TouchEventType.PT_TOUCH_ON;
                if (trace.Switch.ShouldTrace(TraceEventType.Information))
                {
                    Console.WriteLine("Send: Checking for touch on/off sets m_touched to {0} for control {1}", touched, this);
                }
            }
            // The flags are updated before the event goes out, so they describe what was sent even
            // if the base send fails.
            base.Send(e);
        }

        /// <summary>
        /// Detail the connection for diagnostics purposes.
        /// </summary>
        /// <param name="preamble">Preamble to put in front of the display.</param>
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
            Console.WriteLine("{0}Subscriber: {1}", preamble, subscriberInfo);
        }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>String describing this instance.</returns>
        public override string ToString()
        {
            // An expired control has a null subscriber and shows "Null subscriber!" with -2
            // handles.
            return base.ToString() + " Subscriber:[" + (subscriberInfo != null ? subscriberInfo.CloseFile.DiagName : "Null subscriber!") +
              "] FunHan: " + functionHandle + " ConHan: " + controlHandle;
        }
        #endregion Public members
        #region Internal members

        /// <summary>
        /// Create a new proxy control.
        /// </summary>
        /// <param name="diagName">Name used for diagnostics.</param>
        /// <param name="regularity">Regularity of remote function.</param>
        /// <param name="regular">Regular of remote function.</param>
        /// <param name="index">Index of remote function.</param>
        /// <param name="controlHandle">Control handle of this proxy control.</param>
        /// <param name="gotFunctionHandle">Function handle to be used when any event is returned to the subscriber.</param>
        /// <param name="subscriberInfo">Subscriber info managing the connection that uses this control.</param>
        public MenuItemContextGroupAttribute(string diagName, NetworkTypes.AssignerRegularity regularity, int regular, int index, int controlHandle, int gotFunctionHandle, MemoryAttributeGroupAttribute subscriberInfo)
          : base(diagName, regularity, regular, index)
        {
            functionHandle = gotFunctionHandle;
            this.subscriberInfo = subscriberInfo;
            this.controlHandle = controlHandle;
        }

        /// <summary>
        /// Function handle used when returning events to the subscriber.
        /// </summary>
        private int functionHandle;

        /// <summary>
        /// Control handle of this proxy control.
        /// </summary>
        private int controlHandle;

        /// <summary>
        /// MemoryAttributeGroupAttribute that owns this control and provides a convenient route to the service.
        /// </summary>
        private MemoryAttributeGroupAttribute subscriberInfo;

        /// <summary>
        /// Last display event returned to the subscriber.
        /// </summary>
        private NetworkValueEventArgs lastDisplay;

        /// <summary>
        /// Last prepare event returned to the subscriber.
        /// </summary>
        private NetworkPrepareEventArgs lastPrepare;

        /// <summary>
        /// Flag to indicate that the last switch event sent was a press or prepress.
        /// Used to determine if we need to send a release if we are disconnected from the subscriber.
        /// </summary>
        private bool lastSendPressOrPrePress;

        /// <summary>
        /// Flag to indicate that the last touch event sent was a touch on.
        /// Used to determine if we need to send a touch off if we are disconnected from the subscriber.
        /// </summary>
        private bool touched;
        #endregion Internal members
    }

    /// <summary>
    /// Proxy function that represents a remote function on a connected subscriber.
    /// </summary>
    /// <remarks>
    /// Input to this function is sent on to the subscriber, and prepare and display events received from the subscriber
    /// are passed on to the controls mapped to this function.
    /// </remarks>
    internal class PartitionStackGroupAttribute : AssignerLib.AssignableFunction
    {
        #region Public properties and functions

        /// <summary>
        /// Local run-time assigner diagnostics.
        /// </summary>
        private static readonly SeverityTraceSource trace =
          new SeverityTraceSource("ProxyAssignerFunction");

        /// <summary>
        /// Special value of control handle that indicates that a control handle has not been obtained.
        /// </summary>
        public const int previousLockAndrootUri = -1;

        /// <summary>
        /// Special value of control handle that indicates that a control handle has been taken back by an expiry.
        /// </summary>
        public const int valuesCountAndrootUri = -2;
        #endregion Public properties and functions
        #region Private / protected members

        /// <summary>
        /// Create a new proxy function.
        /// </summary>
        /// <param name="functionId">Function Identification for remote function.</param>
        /// <param name="functionHandle">Function handle of the remote function.</param>
        /// <param name="subscriberAssigner">Client that owns the remote function.</param>
        public PartitionStackGroupAttribute(NetworkTypes.FunctionId functionId, int functionHandle, MenuLayoutGroupAttribute subscriberAssigner) :
          base(functionId, null)
        {
            client = subscriberAssigner;
            this.functionHandle = functionHandle;
        }

        /// <summary>
        /// Mark this function as being cleared by prepare.
        /// </summary>
        public void ExtractServerAndAttachConnection()
        {
            preparedNull = true;
        }

        /// <summary>
        /// Indicates whether this function has been marked as cleared by prepare.
        /// </summary>
        /// <returns>If this proxy function has been prepared null.</returns>
        public bool SortConfigAndAttachConnection()
        {
            return preparedNull;
        }

        /// <summary>
        /// Used to blank out proxy functions which are retired.
        /// </summary>
        public void SortTemplateAndAttachConnection()
        {
            // -2 marks a handle taken back by expiry, set apart from -1, which means no control
            // handle has been obtained yet.
            controlHandle = valuesCountAndrootUri;
            functionHandle = valuesCountAndrootUri;
            // With the client cleared, any later input, prepare or display that reaches the client
            // throws; only input catches that.
            client = null;
        }

        /// <summary>
        /// Check this function still has the function and control handles we think it does.
        /// </summary>
        /// <param name="functionHandle">Function handle to check.</param>
        /// <param name="controlHandle">Control handle to check.</param>
        /// <returns>True if the handles do match.</returns>
        public bool AllocateDatabaseAndAttachConnection(int functionHandle, int controlHandle)
        {
            bool good = true;
            if (this.functionHandle != functionHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", this.functionHandle, functionHandle);
                good = false;
            }
            if (this.controlHandle != controlHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", this.controlHandle, controlHandle);
                good = false;
            }
            return good;
        }
        #endregion Private / protected members
        #region Internal members

        /// <summary>
        /// Function handle of the remote function.
        /// </summary>
        internal int DeployToolbarAndAttachConnection => functionHandle;

        /// <summary>
        /// Control handle of the remote function. Only values from the first proxy control handle upwards, or
        /// CH_NOT_RELATED, are accepted.
        /// </summary>
        internal int DeployDockingPaneAndAttachConnection
        {
            get
            {
                return controlHandle;
            }
            set
            {
                // Values from 101 upward are real proxy handles and -1 means not related; -2 and
                // other values below 101 are refused and only traced.
                if ((value >= MemoryAttributeGroupAttribute.handlerCount) || (value == previousLockAndrootUri)) // CH_NOT_RELATED
                {
                    // Changing from one real handle to another is traced but still applied;
                    // setting from -1 or to the same value is silent.
                    if ((controlHandle != previousLockAndrootUri) && (value != controlHandle))
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Unexpected change of control handle to {0} for {1}", value, this);
                    }
                    controlHandle = value;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
                }
            }
        }

        /// <summary>
        /// Clear the control handle of this remote function.
        /// </summary>
        internal void CleanNetworkAndAttachConnection()
        {
            controlHandle = previousLockAndrootUri;        // CH_NOT_RELATED
        }

        /// <summary>
        /// Check whether or not the control handle of this remote function is unset.
        /// </summary>
        /// <returns>True if the control handle has not been set.</returns>
        public bool UncheckReferenceAndAttachConnection()
        {
            return controlHandle == previousLockAndrootUri;       // CH_NOT_RELATED;
        }

        /// <summary>
        /// Set the function handle.
        /// </summary>
        /// <param name="functionHandle">Function handle to configure.</param>
        internal void CleanDirectoryAndAttachConnection(int functionHandle)
        {
            this.functionHandle = functionHandle;
        }

        /// <summary>
        /// Detail the connection for diagnostics purposes.
        /// </summary>
        /// <param name="preamble">Preamble to put in front of the display.</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
            if (client == null)
            {
                Console.WriteLine("{0}Client is NULL!", preamble);
            }
            else
            {
                Console.WriteLine("{0}Client: {1}", preamble, client);
            }
        }

        /// <summary>
        /// Sends proxy input to the subscriber.
        /// </summary>
        /// <param name="e">Input value to be send to the subscriber.</param>
        private void AllocateStoreAndAttachConnection(NetworkValueEventArgs e)
        {
            try
            {
                // With no control handle there is no remote target, so the input is only traced as
                // a warning.
                if (controlHandle != previousLockAndrootUri)
                {
                    client.BatchBuild.SendProxyInputBatch(controlHandle, e);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, "Can't input for function [{0}]", this);
                }
            }
            catch (Exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "ProxyAssignerFunction cannot send!");
            }
        }

        /// <summary>
        /// Input an event to this function.
        /// </summary>
        /// <param name="e">Event to be input.</param>
        protected internal override void Input(NetworkValueEventArgs e)
        {
            AllocateStoreAndAttachConnection(e);
        }

        /// <summary>
        /// ToString override.
        /// </summary>
        /// <returns>String describing this instance.</returns>
        public override string ToString()
        {
            StringBuilder subProxyString = new StringBuilder(base.ToString());

            subProxyString.Append(" Server:[");
            subProxyString.Append(client != null ? client.BatchBuild.DiagName : "Expired");
            subProxyString.Append("] CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);
            subProxyString.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
            subProxyString.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");
            return subProxyString.ToString();
        }

        /// <summary>
        /// Set up prepare data for the function proxy and prepare all controls mapping to this function.
        /// </summary>
        /// <param name="prepare">Prepare value to be mapped to all connected controls of this proxy function.</param>
        /// <param name="checkSequence">Whether to check the sequence number of the prepare.</param>
        public void SearchCommandAndAttachConnection(NetworkPrepareEventArgs prepare, bool checkSequence = true)
        {
            // The sequence check is skipped for null prepares, which is also the only case where a
            // null client is not reached here.
            if (checkSequence)
            { // Not for null prepares
                client.BatchBuild.CheckSequence(prepare.SequenceNo);
            }
            // Prepare data is kept even with no control handle, so the function still counts as
            // ready and a later display is not rejected.
            PrepareData = prepare;
            if (controlHandle == previousLockAndrootUri)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", this);
            }
            else
            {
                PrepareAllControls(AssignableFunction.PrepareDisplayAction.DontCallDisplay);
            }
        }

        /// <summary>
        /// Indicates if this proxy function is ready to take part in the prepare/display chain.
        /// </summary>
        protected override bool FunctionReady()
        {
            return PrepareData != null;     // event had been prepared
        }

        /// <summary>
        /// Called on receipt of a display event, which is passed on to all our connected controls once prepared.
        /// </summary>
        /// <param name="e">Value to be displayed.</param>
        public override void SendToDisplays(NetworkValueEventArgs e)
        {
            // The sequence is checked before the prepared test, so even a rejected display
            // advances the sequence check.
            client.BatchBuild.CheckSequence(e.SequenceNo);
            if (PrepareData == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                  "Call to display but never prepared for {0}", this);
            }
            else
            {
                base.SendToDisplays(e);
            }
        }

        /// <summary>
        /// Check the sequence number of an event with the client.
        /// </summary>
        /// <param name="args">Event holding the sequence number.</param>
        public void FormatDirectoryAndAttachConnection(NetworkTypes.AssignerArgs args)
        {
            client.BatchBuild.CheckSequence(args.SequenceNo);
        }

        /// <summary>
        /// Check whether the prepare is still missing.
        /// </summary>
        /// <returns>True if the prepare has not been done.</returns>
        public bool UncheckCommandAndAttachConnection()
        {
            return PrepareData == null;
        }
        #endregion Internal members
        #region Protected members

        /// <summary>
        /// Call-back to indicate that a new control has been registered.
        /// </summary>
        protected override void ControlAdded()
        {
            // The client is told only on the transition from zero to one control, not for every
            // control added.
            if (BatchBuildClientAndAttachConnection == 1)
            {
                client.ListDisk(this);
            }
        }

        /// <summary>
        /// Call-back immediately AFTER a control has been removed.
        /// </summary>
        protected override void ControlRemoved()
        {
            // This runs after removal, so a count of zero means the last control has just gone.
            if (BatchBuildClientAndAttachConnection == 0)
            {
                client.OpenIcon(this);
            }
        }
        #endregion Protected members

        /// <summary>
        /// Client that owns the remote function.
        /// </summary>
        private MenuLayoutGroupAttribute client;

        /// <summary>
        /// Function handle of the remote function.
        /// </summary>
        private int functionHandle;

        /// <summary>
        /// Set when this function has been marked as cleared by prepare.
        /// </summary>
        private bool preparedNull;

        /// <summary>
        /// Control handle of the remote function.
        /// </summary>
        private int controlHandle = previousLockAndrootUri;
    }
}
