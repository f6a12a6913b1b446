using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.AssignerLib
{
    /// <summary>
    /// Fixed function which represents a function created by a suscriber. Handles the interface with the client object.
    /// </summary>
    internal class DockingPaneHelperActivityService : AssignableFunction
    {
        /// <summary>
        /// For tracing.
        /// </summary>
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction");

        /// <summary>
        /// Represents an uninitialised control handle. 
        /// </summary>
        public const int nodeCountAndversionAvailable = -1;

        /// <summary>
        /// Represents an expired function handle and control handle.
        /// </summary>
        public const int nextOutputAndversionAvailable = -2;

        /// <summary>
        /// Constructor. The function handle is passed in; the control handle is set
        /// when that message is received.
        /// </summary>
        /// <param name="functionId"></param>
        /// <param name="functionHandle"></param>
        /// <param name="client"></param>
        public DockingPaneHelperActivityService(FunctionId functionId, int functionHandle, MemorySetActivityService client)
            : base(functionId, null)
        {
            this.client = client;
            this.functionHandle = functionHandle;
        }

        /// <summary>
        /// Marks this function as expired.
        /// </summary>
        public void TestClientAndClonePane()
        {
            expired = true;
        }

        /// <summary>
        /// Return expired state.
        /// </summary>
        /// <returns></returns>
        public bool SaveBookmarkAndClonePane()
        {
            return expired;
        }

        public void ReduceDiskAndClonePane()
        {
            // Expired handles are -2, distinct from -1, which means a control handle that is not
            // yet set.
            controlHandle = nextOutputAndversionAvailable;
            functionHandle = nextOutputAndversionAvailable;
            client = null;
        }

        #region Check
        public bool FreeGroupAndClonePane(int expectedFunctionHandle, int expectedControlHandle)
        {
            bool same = true;
            if (functionHandle != expectedFunctionHandle)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                                  "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", functionHandle, expectedFunctionHandle);
                same = false;
            }
            if (controlHandle != expectedControlHandle)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                                  "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", controlHandle,
                                  expectedControlHandle);
                same = false;
            }
            return same;
        }

        internal int CopyToolboxAndClonePane
        {
            get { return functionHandle; }
        }
        #endregion
        #region Control handle
        /// <summary>
        /// Control handle. Only values from the first control handle upward, or nodeCountAndversionAvailable
        /// which signifies an unset handle, are accepted.
        /// </summary>
        internal int RebuildTeltanexAndClonePane
        {
            get { return controlHandle; }
            set
            {
                // Values of 101 or more, or -1, are accepted. Anything else, including the expired
                // value -2, is logged and ignored.
                if (value >= PRIRORA.Assigner.MenuLayoutActivityService.categoryHeader || value == nodeCountAndversionAvailable)
                {
                    // Changing from one set handle to another is allowed but logged as an error.
                    // Changing from the unset state is not logged.
                    if (controlHandle != nodeCountAndversionAvailable && value != controlHandle)
                    {
                        ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                                          "Unexpected change of control handle to {0} for {1}", value, this);
                    }
                    controlHandle = value;
                }
                else
                    ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
            }
        }

        /// <summary>
        /// Unsets the control handle, so input for the old control handle is no longer sent.
        /// </summary>
        internal void ProcessTextFileAndClonePane()
        {
            controlHandle = nodeCountAndversionAvailable;
        }

        /// <summary>
        /// Return true if the control handle is unset, which means not allocated to any control.
        /// </summary>
        /// <returns></returns>
        public bool TestToolbarAndClonePane()
        {
            return controlHandle == nodeCountAndversionAvailable;
        }

        #endregion

        #region Function handle

        /// <summary>
        /// Sets the function handle.
        /// </summary>
        /// <param name="handle"></param>
        internal void DisableResourceAndClonePane(int handle)
        {
            functionHandle = handle;
        }

        /// <summary>
        /// Show information about this function!
        /// </summary>
        /// <param name="preamble"></param>
        public override void Show(string preamble)
        {
            base.Show(preamble);
            Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
            if (client == null)
            {
                Console.WriteLine("{0}Client is NULL!", preamble);
                return;
            }
            Console.WriteLine("{0}Client: {1}", preamble, client);
        }
        #endregion

        private void SendInput(ValueEventArgs e)
        {
            try
            {
                // Without a control handle there is no target on the subscriber, so the input is
                // dropped with a warning.
                if (controlHandle != nodeCountAndversionAvailable)
                    client.ConnectCondition.SendProxyInputBatch(controlHandle, e);
                else
                    ((TraceSource)trace).TraceEvent(TraceEventType.Warning, 0, "Can't input for function [{0}]", this);
            }
            catch (Exception)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                                  "ProxyAssignerFunction cannot send!");
            }
        }

        /// <summary>
        /// Forwards input to the subscriber through the client. Without a control handle a warning
        /// is logged, and a failure to send is logged as an error.
        /// </summary>
        /// <param name="e"></param>
        protected internal override void Input(ValueEventArgs e)
        {
            SendInput(e);
        }

        public override string ToString()
        {
            StringBuilder sb = new StringBuilder(base.ToString());

            sb.Append(" Server:[");
            sb.Append(client != null ? client.ConnectCondition.DiagName : "Expired");
            sb.Append("] CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);

            sb.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
            sb.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");

            return sb.ToString();
        }

        // Stores prepare data from the client and prepares all controls.
        public void HideDockingPaneAndClonePane(PrepareEventArgs prepare, bool checkSequence = true)
        {
            // The sequence check can be skipped, and it must be skipped when client is null, since
            // it dereferences client.
            if (checkSequence)
                client.ConnectCondition.CheckSequence(prepare.SequenceNo);
            // Prepare data is stored even without a control handle, so FunctionReady becomes true
            // before controls are prepared.
            PrepareData = prepare;
            if (controlHandle == nodeCountAndversionAvailable)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0,
                                  "Got prepare data but no control handle for {0}", this);
                return;
            }
            // Display is not called here because display data may come separately and out of order
            // with the prepare.
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        // Required since our prepare data can arrive out of order with the display data heading for one or more controls.
        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        public override void SendToDisplays(ValueEventArgs e)
        {
            client.ConnectCondition.CheckSequence(e.SequenceNo);
            // Display data is dropped if no prepare has been received yet, after the sequence has
            // already been checked.
            if (PrepareData == null)
            {
                ((TraceSource)trace).TraceEvent(TraceEventType.Error, 0, "Call to display but never prepared for {0}", this);
                return;
            }
            base.SendToDisplays(e);
        }

        // Checks the sequence number of a message from the client.
        public void UpdatePluginAndClonePane(AssignerArgs args)
        {
            client.ConnectCondition.CheckSequence(args.SequenceNo);
        }

        public bool LoadQueueAndClonePane()
        {
            return PrepareData == null;
        }

        internal override void ExtractSolutionAndClonePane()
        {
            // The client is told to unregister only when the count equals 1, and to resolve only
            // when it equals 0.
            if (ViewSymbolAndClonePane == 1)
                client.UnregisterResource(this);
        }

        internal override void ProcessProjectAndClonePane()
        {
            if (ViewSymbolAndClonePane == 0)
                client.ResolveDatabase(this);
        }

        #region Private data

        private MemorySetActivityService client;
        private int functionHandle;
        private int controlHandle = nodeCountAndversionAvailable;
        private bool expired;

        #endregion
    }
}
