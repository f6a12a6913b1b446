/*
 * Represents a function reached through an AssignerClient, identified by a function handle and a
 * control handle. Input is forwarded to the client with the control handle and is dropped while no
 * handle is assigned. Prepare data from SetPrepareData is stored and, once a control handle
 * exists, used to prepare all controls. Display updates are sequence-checked by the client and
 * ignored until prepare data has arrived, so the control handle should be set before prepare data
 * is delivered.
 */
using System;
using System.Linq;
using System.Xml.Serialization;
using System.Text;
using System.Diagnostics;

using PRIRORA.Utils;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.AssignerLib;

namespace PRIRORA.Assigner
{
    internal class ProxyAssignerFunction : AssignableFunction
    {
        static readonly SeverityTraceSource trace = new SeverityTraceSource("ProxyAssignerFunction", true);

        private readonly AssignerClient client;
        /// <summary>
        /// -1 means no control handle is assigned; SendInput and SetPrepareData test for it.
        /// </summary>
        private int controlHandle = -1;
        private int functionHandle;

        /// <summary>
        /// Passes a null ValueEventArgs to the base, so the function starts with no value.
        /// </summary>
        public ProxyAssignerFunction(FunctionId functionId, int functionHandle, AssignerClient client)
            : base(functionId, (ValueEventArgs)null)
        {
            this.client = client;
            this.functionHandle = functionHandle;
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
                // Only -1 (clear) or 101 and above are accepted; for example 50 is rejected with a
                // warning and the current handle is kept, while 101 is stored.
                if (value >= 101 || value == -1)
                {
                    // Replacing one assigned handle with a different one still succeeds but logs a
                    // warning; repeating the same value or assigning from -1 is silent.
                    if (controlHandle != -1 && value != controlHandle)
                        trace.TraceEvent(TraceEventType.Warning, 0,
                                         "Unexpected change of control handle to {0} for {1}",
                                         value, this);

                    controlHandle = value;
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Warning, 0,
                                     "Attempt to set control handle to an invalid value {0} for control {1}",
                                     value, this);
                }
            }
        }

        /// <summary>
        /// Unlike the ControlHandle setter, this skips validation and the change warning.
        /// </summary>
        internal void ClearControlHandle()
        {
            controlHandle = -1;
        }
        internal void SetFunctionHandle(int handle)
        {
            functionHandle = handle;
        }

        public override void Show(string preamble)
        {
            base.Show(preamble);

            Console.WriteLine("{0}Function handle: {1}", preamble, functionHandle);
            Console.WriteLine("{0}Control handle: {1}" , preamble, controlHandle);

            if (client == null)
                Console.WriteLine("{0}Client is NULL!", preamble);
            else
                Console.WriteLine("{0}Client: {1}", preamble, client);
        }

        /// <summary>
        /// Send failures are logged and swallowed, so callers of Input never see an exception, and
        /// input without a control handle is discarded.
        /// </summary>
        private void SendInput(ValueEventArgs e)
        {
            try
            {
                if (controlHandle != -1)
                {
                    client.SendProxyInputBatch(controlHandle, e);
                }
                else
                {
                    trace.TraceEvent(TraceEventType.Error, 0,
                                     "Can't input for function [{0}]",
                                     this);
                }
            }
            catch (Exception)
            {
                trace.TraceEvent(TraceEventType.Error, 0,
                                 "ProxyAssignerFunction cannot send!");
            }
        }

        protected internal override void Input(ValueEventArgs e)
        {
            SendInput(e);
        }

        public override string ToString()
        {
            StringBuilder builder = new StringBuilder(base.ToString());
            builder.Append(" ")
                .Append(client.ServerLocationFromClient)
                .Append(" CH:").Append(ControlHandle).Append(" FH:").Append(functionHandle);
            // PrepareData and LastDisplayedValue are shown only as Y/N presence flags.
            builder.Append(" PrD:").Append(PrepareData == null ? "N" : "Y");
            builder.Append(" LDV:").Append(LastDisplayedValue == null ? "N" : "Y");

            return builder.ToString();
        }

        public void SetPrepareData(PrepareEventArgs prepareData, bool checkSequence = true)
        {
            // Passing false stores the data without the client's sequence check.
            if (checkSequence)
                client.CheckSequence(prepareData.SequenceNo);

            // Data is stored before the control-handle check, so NeedsPrepare returns false even
            // when controls were not prepared.
            PrepareData = prepareData;

            if (controlHandle == -1)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                 "Got prepare data but no control handle for {0}", this);
                return;
            }

            // Prepares the controls without pushing a display update.
            PrepareAllControls(PrepareDisplayAction.DontCallDisplay);
        }

        protected override bool FunctionReady()
        {
            return PrepareData != null;
        }

        public override void SendToDisplays(ValueEventArgs e)
        {
            // The sequence is checked before the prepared test, so even updates that get dropped
            // pass through CheckSequence.
            client.CheckSequence(e.SequenceNo);

            if (PrepareData == null)
            {
                trace.TraceEvent(TraceEventType.Warning, 0,
                                 "Call to display but never prepared for {0}", this);
                return;
            }

            base.SendToDisplays(e);
        }
        public bool NeedsPrepare()
        {
            // Always the inverse of FunctionReady.
            return PrepareData == null;
        }
    }
}
