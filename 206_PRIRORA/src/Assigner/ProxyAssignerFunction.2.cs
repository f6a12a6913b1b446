/*
 * Stands in for a function served by a remote client. Input reaching it is forwarded through the
 * client's GenerateImage using the control handle, and prepare and display data from the client
 * are sequence-checked before use. The control handle is -1 until assigned and otherwise at least
 * 101; Expire sets it and the function handle to -2 and drops the client. Displays are refused
 * until SetPrepareData has stored prepare data, which also prepares the attached controls once a
 * control handle is known.
 */
namespace PRIRORA.Assigner
{
    internal class ProxyAssignerFunction : PRIRORA.AssignerLib.AssignableFunction
    {

        /// <summary>
        /// Control handle value before one is assigned; ClearControlHandle returns to it.
        /// </summary>
        public const int NoControlHandle = -1;

        public const int ExpiredHandle = -2;

        private ConfigTableConditionInfo client;

        private int functionHandle;

        /// <summary>
        /// Set by Retire and not cleared anywhere in this class.
        /// </summary>
        private bool retired;

        private int controlHandle = -1;

        private static readonly PRIRORA.Severity.SeverityTraceSource trace = new PRIRORA.Severity.SeverityTraceSource("ProxyAssignerFunction");

        public ProxyAssignerFunction(PRIRORA.NetworkTypes.FunctionId functionId, int functionHandle, ConfigTableConditionInfo client) : base(functionId, null)
        {
            this.client = client;
            this.functionHandle = functionHandle;
        }

        public void Retire()
        {
            retired = true;
        }

        public bool IsRetired()
        {
            return retired;
        }

        public void Expire()
        {
            controlHandle = -2;
            functionHandle = -2;
            client = null;
        }

        /// <summary>
        /// Checks both handles without stopping at the first mismatch, so each difference is
        /// traced; returns false if either differs.
        /// </summary>
        public bool CheckHadTheseFunctionAndControlHandles(int expectedFunctionHandle, int expectedControlHandle)
        {
            bool result = true;
            if (functionHandle != expectedFunctionHandle)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Function handle different. Had {0} not {1}", new object[]{
                    this.functionHandle,
                    expectedFunctionHandle
                });
                result = false;
            }
            if (controlHandle != expectedControlHandle)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "CheckHadTheseFunctionAndControlHandles: Control handle different. Had {0} not {1}", new object[]{
                    this.controlHandle,
                    expectedControlHandle
                });
                result = false;
            }
            return result;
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
            get
            {
                return controlHandle;
            }
            set
            {
                // Accepts 101 and above, the first handle AssignerSubscriberInfo issues, or -1.
                // Example: with 103 held, setting 105 traces an unexpected change but still stores
                // 105, while setting 50 or -2 is traced and ignored.
                if (value >= 101 || value == -1)
                {
                    if (controlHandle != -1 && value != controlHandle)
                    {
                        trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Unexpected change of control handle to {0} for {1}", new object[]{
                            value,
                            this
                        });
                    }
                    controlHandle = value;
                }
                else
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Attempt to set control handle to an invalid value {0} for control {1}", new object[]{
                        value,
                        this
                    });
                }
            }
        }

        internal void ClearControlHandle()
        {
            // Unlike the setter, returns to -1 without tracing a change.
            controlHandle = -1;
        }

        public bool HasNoControlHandle()
        {
            return controlHandle == -1;
        }

        internal void SetFunctionHandle(int newFunctionHandle)
        {
            functionHandle = newFunctionHandle;
        }

        public override void Show(string preamble)
        {
            base.Show(preamble);
            System.Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            System.Console.WriteLine("{0}Control handle: {1}", preamble, controlHandle);
            if (client == null)
            {
                System.Console.WriteLine("{0}Client is NULL!", preamble);
                return;
            }
            System.Console.WriteLine("{0}Client: {1}", preamble, client);
        }

        private void SendInput(PRIRORA.NetworkTypes.ValueEventArgs value)
        {
            try
            {
                // With no control handle there is nowhere to route the input, so it is dropped
                // with a warning.
                if (controlHandle != -1)
                {
                    client.GenerateImage.SendProxyInputBatch(controlHandle, value);
                }
                else
                {
                    trace.TraceEvent(System.Diagnostics.TraceEventType.Warning, 0, "Can't input for function [{0}]", new object[]{
                        this
                    });
                }
            }
            catch (System.Exception)
            {
                // Exceptions from the client are traced and swallowed, so Input does not throw.
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "ProxyAssignerFunction cannot send!");
            }
        }

        protected internal override void Input(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            SendInput(e);
        }

        public override string ToString()
        {
            System.Text.StringBuilder stringBuilder = new System.Text.StringBuilder(base.ToString());
            stringBuilder.Append(" Server:[");
            stringBuilder.Append((client != null) ? client.GenerateImage.DiagName : "Expired");
            stringBuilder.Append("] CH:").Append(controlHandle).Append(" FH:").Append(functionHandle);
            stringBuilder.Append(" PrD:").Append((PrepareData == null) ? "N" : "Y");
            stringBuilder.Append(" LDV:").Append((LastDisplayedValue == null) ? "N" : "Y");
            return stringBuilder.ToString();
        }

        public void SetPrepareData(PRIRORA.NetworkTypes.PrepareEventArgs prepare, bool checkSequence = true)
        {
            // The sequence check is skipped when checkSequence is false.
            if (checkSequence)
            {
                client.GenerateImage.CheckSequence(prepare.SequenceNo);
            }
            // Prepare data is stored even without a control handle, so FunctionReady becomes true;
            // only preparing the controls waits for a handle.
            PrepareData = prepare;
            if (controlHandle == -1)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Got prepare data but no control handle for {0}", new object[]{
                    this
                });
                return;
            }
            // Controls are prepared without the base calling display.
            PrepareAllControls(PRIRORA.AssignerLib.AssignableFunction.PrepareDisplayAction.DontCallDisplay);
        }

        /// <summary>
        /// Ready once any prepare data has been stored; NeedsPrepare is its inverse.
        /// </summary>
        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        public override void SendToDisplays(PRIRORA.NetworkTypes.ValueEventArgs e)
        {
            // The sequence is checked even when the call is then refused for missing prepare data.
            client.GenerateImage.CheckSequence(e.SequenceNo);
            if (PrepareData == null)
            {
                trace.TraceEvent(System.Diagnostics.TraceEventType.Error, 0, "Call to display but never prepared for {0}", new object[]{
                    this
                });
                return;
            }
            base.SendToDisplays(e);
        }

        public void CheckSequence(PRIRORA.NetworkTypes.AssignerArgs args)
        {
            client.GenerateImage.CheckSequence(args.SequenceNo);
        }

        public bool NeedsPrepare()
        {
            return PrepareData == null;
        }

        internal override void DisconnectStubAndDisconnectNetwork()
        {
            // NavigateClient is called only when the base's ChangeMemoryAndDisconnectNetwork value
            // is exactly 1.
            if (ChangeMemoryAndDisconnectNetwork == 1)
            {
                client.NavigateClient(this);
            }
        }

        internal override void ListFileAndDisconnectNetwork()
        {
            // ConnectFunction is called only when that value is exactly 0.
            if (ChangeMemoryAndDisconnectNetwork == 0)
            {
                client.ConnectFunction(this);
            }
        }

    }
}
