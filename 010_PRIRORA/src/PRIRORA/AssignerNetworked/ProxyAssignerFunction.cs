using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerNetworked
{
    /// <summary>
    /// Function that acts a proxy to a remote client.
    /// Because of the proxy nature, it does not run the whole assigner process to check it is valid as values
    /// are prepared by the remote machine and just input and displayed as messages come and go.
    /// Special handling is needed to manage displaying the result when the control gets a new function.
    /// </summary>
    public class ProxyAssignerFunction : AssignableFunction
    {
        #region Constants
        /// <summary>
        /// Control handle meaning no control is displaying this function; valid real handles start
        /// at ProxyControlHandleOffset.
        /// </summary>
        internal const int namesAvailable = -1;
        /// <summary>
        /// Set on both handles once the remote source is gone, so later handle checks in
        /// FreeBuilder fail.
        /// </summary>
        private const int ExpiredHandle = -2;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction");
        #endregion

        #region Member Fields
        private AssignerRemoteServerInfo remoteServer;
        private int currentFunctionHandle;
        /// <summary>
        /// Starts as namesAvailable, so input is not forwarded and prepare data is not shown until
        /// a control handle is set.
        /// </summary>
        private int currentControlHandle = -1;
        private bool hardwareValueSettable;
        #endregion

        #region Constructors
        /// <summary>
        /// Construct a ProxyAssignerFunction 
        /// </summary>
        /// <param name="functionId">Name, regularity and index of this function.</param>
        /// <param name="functionHandle">The function handle for the remote function and local server.</param>
        /// <param name="remoteServer">The client that talks to the corresponding remote system.</param>
        internal ProxyAssignerFunction(FunctionId functionId, int functionHandle, AssignerRemoteServerInfo remoteServer) : base(functionId, null)
        {
            this.remoteServer = remoteServer;
            // This handle is the one the server knows, and FreeBuilder compares against it before
            // removal.
            currentFunctionHandle = functionHandle;
        }
        #endregion

        #region Methods

        /// <summary>
        /// Enable this function to get messages.
        /// Called when normal value found for this function.
        /// </summary>
        internal void EnableDevice()
        {
            // Set only, never cleared here; a function stays settable once a normal value has been
            // seen.
            hardwareValueSettable = true;
        }

        /// <summary>
        /// Used to check whether this function allows setting a hardware value
        /// </summary>
        /// <returns>True if hardware value settable.</returns>
        internal bool AllocateSolution()
        {
            return hardwareValueSettable;
        }

        /// <summary>
        /// Deactivate this object when the remote source producing the proxy function goes away.
        /// </summary>
        internal void ProcessSymbol()
        {
            // Both handles are set to ExpiredHandle and the server reference is dropped, which
            // disables later sends and makes ToString print Expired.
            currentControlHandle = ExpiredHandle;
            currentFunctionHandle = ExpiredHandle;
            // After this, methods that dereference remoteServer, such as PublishControl,
            // SendToDisplays, CheckPlugin and the control hooks, throw a NullReferenceException,
            // so callers must not reach them.
            remoteServer = null;
        }

        /// <summary>
        /// Do a function handle check, needed for removing the function from its client.
        /// </summary>
        /// <param name="functionHandle">The FunctionHandle rom the server to check against the clients handle.</param>
        /// <param name="controlHandle">The control handle to check against the clients handle.</param>
        /// <returns>True if given FunctionHandle matches, indicating it is OK to remove the function.</returns>
        internal bool FreeBuilder(int functionHandle, int controlHandle)
        {
            // Both handles are checked and logged, so one call reports every mismatch instead of
            // stopping at the first.
            bool result = true;
            if (currentFunctionHandle != functionHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    @"CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}",
                    currentFunctionHandle, functionHandle);
                result = false;
            }

            if (currentControlHandle != controlHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    @"CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}",
                    currentControlHandle, controlHandle);
                result = false;
            }
            return result;
        }

        /// <summary>
        /// Get the Store Handle.
        /// </summary>
        internal int FindStore => currentFunctionHandle;

        /// <summary>
        /// Get / Set the Control Handle of the referring server.
        /// </summary>
        internal int FindDialog
        {
            get => currentControlHandle;
            set
            {
                // Accepts only real handles (at or above ProxyControlHandleOffset) or
                // namesAvailable; any other value is logged and ignored, so the old handle is
                // kept.
                if (value >= AssignerSubscriberInfo.ProxyControlHandleOffset || value == namesAvailable)
                {
                    // Replacing one real handle with another is logged but still applied; a change
                    // from namesAvailable, or to the same value, is silent.
                    if(currentControlHandle != namesAvailable && value != currentControlHandle) trace.TraceEvent(TraceEventType.Error, 0, @"Unexpected change of control handle to {0} for {1}", value, this);
                    currentControlHandle = value;
                    return;
                }

                trace.TraceEvent(TraceEventType.Error, 0, @"Attempt to set control handle to an invalid value {0} for control {1}", value, this);
            }
        }

        /// <summary>
        /// Set the control handle to indicate not currently displaying.
        /// </summary>
        internal void FormatServer()
        {
            // Marks the function as not displaying, so SendInput drops input and PublishControl
            // stores data without showing it.
            currentControlHandle = namesAvailable;
        }

        /// <summary>
        /// True while no control handle is assigned, for example before the first assignment or
        /// after FormatServer.
        /// </summary>
        internal bool DisablePlugin()
        {
            return currentControlHandle == namesAvailable;
        }

        /// <summary>
        /// Set the ProxyAssignerFunction FunctionHandle.
        /// </summary>
        /// <param name="newValue">The new FunctionHandle (as known at the server, not locally).</param>
        internal void DetachXmlFile(int newValue)
        {
            // Only the function handle changes; the control handle is left as it is.
            currentFunctionHandle = newValue;
        }

        /// <summary>
        /// Indented display for diagnostics
        /// </summary>
        /// <param name="preamble">What to put before the display</param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine(@"{0}Function handle: {1}", preamble, currentFunctionHandle);
            Console.WriteLine(@"{0}Control handle: {1}", preamble, currentControlHandle);
            if (remoteServer == null)
            {
                Console.WriteLine(@"{0}Client is NULL!", preamble);
            }
            else
            {
                Console.WriteLine(@"{0}Client: {1}", preamble, remoteServer);// call ToString
            }
        }

        /// <summary>
        /// Sends the given input event arguments to the client, to which this proxy function is assigned.
        /// </summary>
        /// <param name="e">The event arguments to send.</param>
        private void SendInput(ValueEventArgs e)
        {
            // Send failures, including a null remoteServer after expiry, are caught and traced so
            // that local input handling is not interrupted.
            try
            {
                // Without a control handle the remote side cannot route the input, so the event is
                // dropped with a warning.
                if (currentControlHandle != namesAvailable)
                {
                    remoteServer.DisconnectFunction.SendProxyInputBatch(currentControlHandle, e);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0, @"Can't input for function [{0}]", this);
                }
            }
            catch (Exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0, @"ProxyAssignerFunction cannot send!");
            }
        }

        /// <summary>
        /// Sends the given input event arguments to the client, to which this proxy function is assigned.
        /// <para>Method is used to send this proxy function input, for all its assigned controls.</para>
        /// </summary>
        /// <param name="e">The event arguments to send.</param>
        protected override void Input(ValueEventArgs e)
        {
            SendInput(e);
        }

        /// <summary>
        /// Shows info on this object as a string.
        /// </summary>
        /// <returns>A string of info on this object as a string.</returns>
        public override string ToString()
        {
            StringBuilder s = new StringBuilder(base.ToString());
            // Falls back to Expired when the server reference was cleared, so the diagnostic
            // string still works after ProcessSymbol.
            _ = s.Append(@" Server:[").Append(remoteServer != null ? remoteServer.DisconnectFunction.DiagName : @"Expired").Append(@"] CH:").Append(currentControlHandle).Append(@" FH:").
                Append(currentFunctionHandle);
            _ = s.Append(@" PrD:").Append(PrepareData == null ? @"N" : @"Y");
            _ = s.Append(@" LDV:").Append(LastDisplayedValue == null ? @"N" : @"Y");
            return s.ToString();
        }

        /// <summary>
        /// Set the data object obtained when this function gets the prepare message.
        /// Must be called on the server thread to avoid blocking problems!
        /// </summary>
        /// <param name="data">The prepare arguments.</param>
        /// <param name="checkSequenceNo">Whether to check the sequence number,should always be <code>true</code> except in testing.</param>
        internal void PublishControl(PrepareEventArgs data, bool checkSequenceNo = true)
        {
            // The sequence check runs before the data is stored, so an out-of-sequence message is
            // checked even when it cannot be displayed.
            if (checkSequenceNo)
            {
                remoteServer.DisconnectFunction.CheckSequence(data.SequenceNo);
            }

            PrepareData = data;
            // The data is still kept, so FunctionReady becomes true, and it can be shown once a
            // control handle is assigned.
            if (currentControlHandle == namesAvailable)
            {
                trace.TraceEvent(TraceEventType.Error, 0, @"Got prepare data but no control handle for {0}", this);
                return;
            }

            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        /// <summary>
        /// Indicates whether the FunctionReady state is set (regardless of whether its controls are set).
        /// </summary>
        /// <returns>True if prepare data has been received.</returns>
        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        /// <summary>
        /// Sends the given value event arguments to the displays this proxy function is assigned to.
        /// </summary>
        /// <param name="e">The event arguments to send (instructing how this proxy function's controls are displayed).</param>
        public override void SendToDisplays(ValueEventArgs e)
        {
            // The sequence number is checked even when the call is rejected below, so the counter
            // stays in step with the messages received.
            remoteServer.DisconnectFunction.CheckSequence(e.SequenceNo);
            // Display values are meaningless without the prepare data they depend on, so they are
            // dropped until it arrives.
            if (PrepareData == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, @"Call to display but never prepared for {0}", this);
                return;
            }

            base.SendToDisplays(e);
        }

        /// <summary>
        /// Check sequence number.
        /// Called when it is known the function is not assigned.
        /// </summary>
        /// <param name="e">The arguments to check</param>
        internal void CheckPlugin(AssignerArgs e)
        {
            remoteServer.DisconnectFunction.CheckSequence(e.SequenceNo);
        }

        /// <summary>
        /// Are we in an OK state to retire this control, currently just means we are not prepared.
        /// </summary>
        /// <returns>True if we'd like to retire the proxy function</returns>
        internal bool IncreaseDatabase()
        {
            return PrepareData == null;
        }

        /// <summary>
        /// Change affecting control!
        /// </summary>
        protected override void ControlAdded()
        {
            // Reacts only to the change from zero controls to one, so the server is told once and
            // not for each later control.
            if (NumControls == 1)
            {
                remoteServer.CloseBookmark(this);
            }
        }

        /// <summary>
        /// Remove a control from this function.
        /// <para>NOTE: This function must be called on the server thread due to being blocking.</para>
        /// </summary>
        protected override void ControlRemoved()
        {
            // Reacts only when the last control is removed, which pairs with the zero-to-one step
            // in ControlAdded.
            if (NumControls == 0)
            {
                remoteServer.HideTreeNode(this);
            }
        }
        #endregion
    }
}
