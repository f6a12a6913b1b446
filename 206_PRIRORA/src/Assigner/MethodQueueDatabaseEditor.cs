/*
 * Represents on the assigner side a user function whose inputs are forwarded to a client through
 * ServerDesignerDatabaseEditor.GeneratePage. It holds a function handle and a control handle; the
 * control handle starts at -1 (none) until SortControl is set, and UncheckBookmark sets both
 * handles to -2 and drops the client. Prepare data comes in through FreeAssembly and display
 * values through SendToDisplays, and both check the client's sequence number first. ControlAdded
 * and ControlRemoved notify the client when NavigateStore reaches 1 or 0.
 */
using System;
using System.Diagnostics;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;

namespace PRIRORA.Assigner
{
    /// <summary>
    /// Assigner side representation of a user function
    /// </summary>
    internal class MethodQueueDatabaseEditor : AssignableFunction
    {
        /// <summary>
        /// Means no control handle is assigned yet. CloneServer writes it, ProcessFunction tests
        /// for it, and SendInput and FreeAssembly refuse to forward while it is set.
        /// </summary>
        public const int uriMapAndfirstLog = -1;
        /// <summary>
        /// Written to both handles by UncheckBookmark when the function is detached.
        /// </summary>
        public const int previousGeneratorAndfirstLog = -2;
        private static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction");
        private ServerDesignerDatabaseEditor client;
        private int functionHandle;
        /// <summary>
        /// Set by UncheckGroup and never cleared in this class. SelectMemory reports it.
        /// </summary>
        private bool marked;
        private int controlHandle = uriMapAndfirstLog;


        public MethodQueueDatabaseEditor(FunctionId functionId, int functionHandleValue, ServerDesignerDatabaseEditor clientInfo)
            : base(functionId, (ValueEventArgs)null)
        {
            client = clientInfo;
            functionHandle = functionHandleValue;
        }

        public void UncheckGroup()
        {
            marked = true;
        }

        public bool SelectMemory()
        {
            return marked;
        }

        /// <summary>
        /// After this, client is null, so ToString shows "Expired" and Show prints the null-client
        /// line.
        /// </summary>
        public void UncheckBookmark()
        {
            controlHandle = previousGeneratorAndfirstLog;
            functionHandle = previousGeneratorAndfirstLog;
            client = null;
        }

        /// <summary>
        /// Checks both handles without stopping early, so a double mismatch produces two error
        /// traces and still returns false.
        /// </summary>
        public bool LoadNode(int expectedFunctionHandle, int expectedControlHandle)
        {
            bool ok = true;
            if (functionHandle != expectedFunctionHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}",
                    functionHandle, expectedFunctionHandle);
                ok = false;
            }
            if (controlHandle != expectedControlHandle)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                    "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}",
                    controlHandle, expectedControlHandle);
                ok = false;
            }
            return ok;
        }

        internal int LoadDrive
        {
            get { return functionHandle; }
        }

        internal int SortControl
        {
            get { return controlHandle; }
            set
            {
                // The setter accepts only a real handle of at least 101 or the unassigned marker
                // -1. For example, 105 is stored, while 50 or -2 is rejected with a trace and the
                // field keeps its old value.
                if (value >= LineEditorDatabaseEditor.outputID || value == uriMapAndfirstLog)
                {
                    // A change from one real handle to another is traced but still applied.
                    if (controlHandle != uriMapAndfirstLog && value != controlHandle)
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

        internal void CloneServer()
        {
            controlHandle = uriMapAndfirstLog;
        }

        public bool ProcessFunction()
        {
            return controlHandle == uriMapAndfirstLog;
        }

        internal void DisableDevice(int newFunctionHandle)
        {
            functionHandle = newFunctionHandle;
        }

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
            // Exceptions from sending are caught and traced, so Input never throws to its caller.
            try
            {
                if (controlHandle != uriMapAndfirstLog)
                {
                    client.GeneratePage.SendProxyInputBatch(controlHandle, value);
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

        protected internal override void Input(ValueEventArgs e)
        {
            SendInput(e);
        }

        public override string ToString()
        {
            StringBuilder o = new StringBuilder(base.ToString());
            o.Append(" Server:[");
            o.Append(client != null ? client.GeneratePage.DiagName : "Expired");

            o.Append("] CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);
            o.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
            o.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");
            return o.ToString();
        }

        /// <summary>
        /// PrepareData is stored even when no control handle exists, but the controls are only
        /// prepared once a handle is present. Passing checkSequence as false skips the sequence
        /// check on the client.
        /// </summary>
        public void FreeAssembly(PrepareEventArgs prepareData, bool checkSequence = true)
        {
            if (checkSequence)
            {
                client.GeneratePage.CheckSequence(prepareData.SequenceNo);
            }

            PrepareData = prepareData;
            if (controlHandle == uriMapAndfirstLog)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", this);
            }
            else
            {
                PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
            }
        }

        /// <summary>
        /// The function counts as ready once any prepare data has been stored.
        /// </summary>
        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        public override void SendToDisplays(ValueEventArgs e)
        {
            client.GeneratePage.CheckSequence(e.SequenceNo);
            if (PrepareData == null)
            {
                trace.TraceEvent(TraceEventType.Error, 0, "Call to display but never prepared for {0}", this);
            }
            else
            {
                base.SendToDisplays(e);
            }
        }

        public void CopyQueue(AssignerArgs args)
        {
            client.GeneratePage.CheckSequence(args.SequenceNo);
        }

        /// <summary>
        /// Returns the opposite of FunctionReady.
        /// </summary>
        public bool AllocateBitmap()
        {
            return PrepareData == null;
        }

        protected override void ControlAdded()
        {
            // NavigateStore is 1 here only when the control just added is the only one.
            if (NavigateStore == 1)
            {
                client.ReplaceDeployment(this);
            }
        }

        protected override void ControlRemoved()
        {
            // NavigateStore is 0 here only when the last control has been removed.
            if (NavigateStore == 0)
            {
                client.ViewForm(this);
            }
        }
    }
}
