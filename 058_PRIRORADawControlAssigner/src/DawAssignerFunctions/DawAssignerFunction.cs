/*
 * Base class that ties an assigner function to one or more DAW control messages, each served by
 * its own DawControlMessageHandler. Values from the assigner leave through SendToDaw, which looks
 * up the handler registered for a message and passes the value to it. DAW feedback arrives through
 * a handler's InputReceived event and is forwarded to ProcessDawInput, which subclasses override.
 * Until the first DAW input arrives, the default value from GetDefaultValue is what gets shown on
 * the displays.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using System.Collections.Generic;
using System.Diagnostics;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl.Assigner.DawAssignerFunctions
{
    public abstract class DawAssignerFunction : DisableableAssignerFunction
    {
        private readonly DawControlMessage dawControlMessage;
        private readonly OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour;
        private readonly IncomingMessagePortBehaviour? incomingMessagePortBehaviour;

        /// <summary>
        /// Starts as the constructor's receivesFromDaw and becomes true if any additional handler
        /// receives; once true it stays true.
        /// </summary>
        private bool receivesFromDaw;
        /// <summary>
        /// Set true on the first DAW input and cleared by ResetToDefaultValue; while false, the
        /// displays show the default value.
        /// </summary>
        private bool isInputValid;

        /// <summary>
        /// Only handlers that send to the DAW are stored, keyed by message; receive-only handlers
        /// are reached only through their InputReceived subscription.
        /// </summary>
        private readonly Dictionary<DawControlMessage, DawControlMessageHandler> dawControlMessageHandlers =
            new Dictionary<DawControlMessage, DawControlMessageHandler>();

        /// <summary>
        /// The base validity flags come from the two booleans: sending makes input valid, receiving
        /// makes output valid.
        /// </summary>
        protected DawAssignerFunction(FunctionId functionId, string[] legends, DisplayAs displayAs,
            DawControlMessage dawControlMessage,
            bool sendsToDaw, bool receivesFromDaw,
            OutgoingMessagePortBehaviour? outgoingMessagePortBehaviour = null,
            IncomingMessagePortBehaviour? incomingMessagePortBehaviour = null)
            : base(functionId, displayAs,
                null,
                sendsToDaw ? InputValidity.InputValid : InputValidity.InputInvalid,
                receivesFromDaw ? OutputValidity.OutputValid : OutputValidity.OutputInvalid)
        {
            AddLegends(legends);

            this.dawControlMessage = dawControlMessage;
            this.outgoingMessagePortBehaviour = outgoingMessagePortBehaviour;
            this.incomingMessagePortBehaviour = incomingMessagePortBehaviour;
            this.receivesFromDaw = receivesFromDaw;
            isInputValid = false;

            // The primary message is registered last, after the port behaviours it passes to the
            // handler have been stored.
            RegisterMessageHandler(dawControlMessage, sendsToDaw, receivesFromDaw);
        }

        protected static readonly SeverityTraceSource s_trace = new SeverityTraceSource("DawAssignerFunction");

        /// <summary>
        /// Additional handlers reuse the port behaviours given to the constructor.
        /// </summary>
        public void AddAdditionalMessageHandler(DawControlMessage dawControlMessage,
            bool sendsToDaw, bool receivesFromDaw)
        {
            this.receivesFromDaw |= receivesFromDaw;
            RegisterMessageHandler(dawControlMessage, sendsToDaw, receivesFromDaw);
        }

        /// <summary>
        /// The handler is built from this function's Regularity and Regular, which decide its DAW
        /// port and channel.
        /// </summary>
        private void RegisterMessageHandler(DawControlMessage dawControlMessage, bool sendsToDaw, bool receivesFromDaw)
        {
            var handler = new DawControlMessageHandler(dawControlMessage, Regularity, Regular,
                outgoingMessagePortBehaviour, incomingMessagePortBehaviour);

            if (receivesFromDaw)
            {
                handler.InputReceived += InputReceived;
            }

            if (sendsToDaw)
            {
                // Registering the same message twice for sending makes Dictionary.Add throw
                // ArgumentException.
                dawControlMessageHandlers.Add(dawControlMessage, handler);
            }
        }

        /// <summary>
        /// Pushes the default to the displays only when some handler receives from the DAW.
        /// </summary>
        public virtual void ResetToDefaultValue()
        {
            isInputValid = false;
            if (receivesFromDaw)
            {
                UnregisterControl();
            }
        }

        /// <summary>
        /// Refreshes the displays with the new default only while no DAW input has been received
        /// since the last reset.
        /// </summary>
        protected void UpdateOnDefaultValueChange()
        {
            if (!isInputValid)
                UnregisterControl();
        }

        /// <summary>
        /// Subclasses that reset, or that change their default, must override this, because the
        /// base only asserts.
        /// </summary>
        protected virtual ValueEventArgs GetDefaultValue()
        {
            PriroraAssert.Assert(false, "DawAssignerFunction.GetDefaultValue() must be overridden for objects which call it.");
            return null;
        }

        private void UnregisterControl()
        {
            SendToDisplays(GetDefaultValue());
        }

        private void InputReceived(object sender, DawInputEventArgs e)
        {
            isInputValid = true;
            // The message type is passed on, so one override can tell apart the primary message
            // and any additional messages.
            ProcessDawInput(e.DawControlMessageType, e.Value);
        }

        protected virtual void ProcessDawInput(DawControlMessage dawControlMessage, DawControlValue valueToProcess)
        {
            PriroraAssert.Assert(false, "DawAssignerFunction.ProcessDawInput() must be overridden for objects which accept DAW input.");
        }

        protected override void Input(ValueEventArgs e)
        {
            PriroraAssert.Assert(false, "DawAssignerFunction.Input() must be overridden for objects which accept input from the assigner.");
        }

        /// <summary>
        /// These two overloads always use the primary message from the constructor.
        /// </summary>
        protected void SendToDaw(DawControlValue newDawValue, out bool? tallyExpected)
        {
            SendToDaw(dawControlMessage, newDawValue, out tallyExpected);
        }

        protected void SendToDaw(DawControlValue newDawValue)
        {
            SendToDaw(newDawValue, out bool? _);
        }

        /// <summary>
        /// tallyExpected is three-state: true, false, or null, as combined by DawControlManager; an
        /// unregistered message yields false.
        /// </summary>
        protected void SendToDaw(DawControlMessage dawControlMessage, DawControlValue newDawValue,
            out bool? tallyExpected)
        {
            if (dawControlMessageHandlers.TryGetValue(dawControlMessage, out DawControlMessageHandler handler))
            {
                handler.SendMessage(newDawValue, out tallyExpected);
            }
            else
            {
                tallyExpected = false;
                s_trace.TraceEvent(TraceEventType.Error, 0, "SendToDaw Requested for {0} but {1} hasn't been registered for sending.", Id, dawControlMessage);
            }
        }
    }
}
