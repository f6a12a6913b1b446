using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Text;
using PRIRORA.NetworkTypes;
using PRIRORA.AssignerLib;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// ProxyAssignerFunction is the object for which the TheAssigner assigner function (on the client) is a proxy.
    /// </summary>
    class ProxyAssignerFunction : AssignableFunction
    {
        private MethodSettingsMemoryResolver client;  // Server's client cache
        private int functionHandle;             // Server's function handle
        /// <summary>
        /// Stays NoControlHandle (-1) until the client reports a handle. Input and prepare need a
        /// real handle before they reach the client.
        /// </summary>
        private int controlHandle = NoControlHandle;        // Control handle in the client where it calls Display, PlaceAndConnect, and GetSetup
        private bool handleReleased;      // Set to true when an assigner function handle is released on the client.
        public const int NoControlHandle = -1;
        /// <summary>
        /// Value for function handle when function is not in the Active Function List
        /// </summary>
        public const int ExpiredHandle = -2;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction");

        /// <summary>
        /// Constructor for a proxy assigner function. To be used when a new assigner function
        /// handle is returned from the client
        /// </summary>
        /// <param name="functionId">Function ID of the function</param>
        /// <param name="functionHandle">Function handle on the client. -1 means either initialising or will be soon mapped</param>
        /// <param name="client">Server's client cache</param>
        public ProxyAssignerFunction(FunctionId functionId, int functionHandle, MethodSettingsMemoryResolver client)
            : base(functionId, null)
        {
            this.client = client;
            this.functionHandle = functionHandle;
        }

        // Called by ADS_Server when the entry in the active function list is removed by a client freeing an assigner function
        // handle
        public void MarkHandleReleased()
        {
            handleReleased = true;
        }

        // Called by ADS_Server 
        public bool IsHandleReleased()
        {
            return handleReleased;
        }

        public void Expire()
        {
            // After this, client is null, and SendToDisplays, SetPrepareData with checking on,
            // CheckSequence and the directory hooks would throw.
            controlHandle = ExpiredHandle;                             // Make this available for debugging
            functionHandle = ExpiredHandle;                             // Make this available for debugging
            client = null;                       // Get rid of reference to ADS_Subscriber
        }

        // Handle IDs may have been allocated before the subscriber connected, so this is to 
        // reset them and attempt sychronisation
        public bool CheckHadTheseFunctionAndControlHandles(int otherFunctionHandle, int otherControlHandle)
        {
            bool wellMatched = true;

            if (functionHandle != otherFunctionHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}",
                    functionHandle, otherFunctionHandle);
                wellMatched = false;
            }
            // Both handles are compared and traced, even if the first one already differed, so the
            // log shows both mismatches.
            if (controlHandle != otherControlHandle)  // even if they didn't match, send them back extra info
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}",
                    controlHandle, otherControlHandle);
                wellMatched = false;
            }

            return wellMatched;
        }

        internal int FunctionHandle
        {
            get
            {
                return functionHandle;
            }
        }

        internal int ControlHandle
        {
            get { return controlHandle; }
            set
            {
                // Accepts only real handles, which are at least 101, or NoControlHandle. For
                // example, 50 or ExpiredHandle (-2) is traced and ignored.
                if (value >= TheSubscriber.ControlHandleOffset ||
                    value == NoControlHandle)
                {
                    // Re-assigning the same handle is silent. Changing one real handle to another
                    // is traced but still applied.
                    if (controlHandle != NoControlHandle && value != controlHandle)
                    {
                        trace.TraceEvent(TraceEventType.Error, 0,
                            "Unexpected change of control handle to {0} for {1}", value, this);
                    }
                    controlHandle = value;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                        "Attempt to set control handle to an invalid value {0} for control {1}", value, this);
                }
            }
        }

        internal void ClearControlHandle()
        {
            controlHandle = NoControlHandle;
        }

        public bool HasNoControlHandle()
        {
            return controlHandle == NoControlHandle;
        }

        internal void SetFunctionHandle(int newFunctionHandle)
        {
            functionHandle = newFunctionHandle;
        }


        /// <summary>
        /// For debug use. Show the function contents on the diagnostic output
        /// </summary>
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

        private void SendInput(ValueEventArgs value)
        {

            try
            {
                if (controlHandle != NoControlHandle)
                {
                    client.ViewAction.SendProxyInputBatch(controlHandle, value);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                        "Can't input for function [{0}]", this);
                }
            }
            catch (Exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "ProxyAssignerFunction cannot send!");
            }
        }

        /// <summary>
        /// This is called when the assigner calls m_function.Input
        /// </summary>
        /// <param name="e">contains the value</param>
        protected internal override void Input(ValueEventArgs e)
        {
            SendInput(e);
        }

        /// <summary>
        /// Produce output for diagnostic use for this object
        /// </summary>
        /// <returns>The description of the function</returns>
        public override string ToString()
        {
            var outputString = new StringBuilder(base.ToString());
            outputString.Append(" Server:[");
            outputString.Append(client != null ? client.ViewAction.DiagName : "Expired");
            outputString.Append("] CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);
            outputString.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
            outputString.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");
            return outputString.ToString();
        }

        public void SetPrepareData(PrepareEventArgs prepareData, bool checkSequence = true)
        {
            if (checkSequence)
            {
                // The sequence is checked before the data is stored, and the data is kept even
                // when there is no control handle to prepare.
                client.ViewAction.CheckSequence(prepareData.SequenceNo);
            }
            PrepareData = prepareData;
            if (controlHandle == NoControlHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "Got prepare data but no control handle for {0}", this);
                return;
            }
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        public override void SendToDisplays(ValueEventArgs e)
        {
            client.ViewAction.CheckSequence(e.SequenceNo);
            // A display that arrives before any prepare is dropped, matching FunctionReady.
            if (PrepareData == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                        "Call to display but never prepared for {0}", this);
                return;
            }
            base.SendToDisplays(e);
        }

        public void CheckSequence(AssignerArgs args)
        {
            client.ViewAction.CheckSequence(args.SequenceNo);
        }

        public bool IsUnprepared()
        {
            return PrepareData == null;
        }

        internal override void FindAspectAndJoinDirectory()
        {
            // Reacts only when the counter is exactly 1, and 0 in HideNodeAndJoinDirectory. Other
            // values do nothing.
            if (UpdatePartitionAndJoinDirectory == 1)
            {
                client.DeleteAction(this);
            }
        }

        internal override void HideNodeAndJoinDirectory()
        {
            if (UpdatePartitionAndJoinDirectory == 0)
            {
                // Put back on run list and start timer running
                client.ShowPackage(this);
            }
        }
    }
}
