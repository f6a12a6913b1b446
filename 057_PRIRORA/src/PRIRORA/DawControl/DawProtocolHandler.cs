/*
 * Serves as the base for DAW protocol handlers, forwarding MIDI sequences to the attached
 * MidiHandler and routing DAW control messages to an installed action handler. Outgoing messages
 * pass from SendMessageToDaw into the virtual SendMessage. If a subclass reports no tally will
 * come back but supplies a value, that value is fed straight back through InvokeActionHandler as a
 * virtual tally. Incoming MIDI reaches the IMidiInterface receive methods, which do nothing until
 * a subclass overrides them. Callbacks can be registered only after
 * InstallCallbackDawActionHandler has set a handler.
 */
using System;
using System.Diagnostics;
using PRIRORA.MidiUtilsLib;
using PRIRORA.UtilsLib;
using Severity = PRIRORA.Severity;

namespace PRIRORA.DawControl
{
    public abstract class DawProtocolHandler : IMidiInterface
    {
        /// <summary>
        /// The source defaults to Warning, so the Information and Verbose traces below stay off
        /// unless the switch is raised.
        /// </summary>
        private static readonly PRIRORA.Severity.SeverityTraceSource Log =
            new PRIRORA.Severity.SeverityTraceSource("DawProtocolHandler", SourceLevels.Warning);

        /// <summary>
        /// Every handler uses the same fixed channel count per port.
        /// </summary>
        public static int NumPortChannels => 8;

        /// <summary>
        /// The event is raised each time InstallCallbackDawActionHandler stores a handler, after
        /// the store.
        /// </summary>
        public event EventHandler DawActionHandlerInstalled;

        public IDawControlInterface Controller { get; set; }

        public MidiHandler MidiHandler { get; set; }

        public bool IsMaster { get; protected set; }

        /// <summary>
        /// The handler is null until it is installed. InvokeActionHandler tolerates that, but the
        /// RegisterCallback overloads do not.
        /// </summary>
        private IDawActionHandler DawActionHandler { get; set; }

        /// <summary>
        /// The sequence is dropped silently when no MidiHandler is attached. The ShouldTrace check
        /// avoids formatting the message when Information is off.
        /// </summary>
        protected void SendMidiSequenceToPort(MidiSequence m)
        {
            if (Log.Switch.ShouldTrace(TraceEventType.Information))
            {
                Log.TraceEvent(TraceEventType.Information,
                    $"SendMidiSequenceToPort called with {m}");
            }

            MidiHandler?.TxMidiSequence(m);
        }

        #region Daw actions

        /// <summary>
        /// Subclasses send the message here and report whether the DAW will echo it and what value
        /// to show locally. The base sends nothing and requests no tally.
        /// </summary>
        protected virtual void SendMessage(
            int channel, DawControlMessage msg, DawControlValue value, out bool? tallyExpected,
            out DawControlValue valueForTally)
        {
            tallyExpected = false;
            valueForTally = null;
        }

        // This method should stay thread safe because it is called via MIDI Daw's core-thread
        // and MIDI's hmi-thread.
        public void SendMessageToDaw(
            int channel, DawControlMessage msg, DawControlValue value, out bool? tallyExpected)
        {
            SendMessage(channel, msg, value, out tallyExpected, out DawControlValue valueForTally);

            // Only an explicit false paired with a value triggers the tally, and null or true pass
            // through as the subclass set them. Afterwards the caller sees true, because the tally
            // has already been delivered.
            if (tallyExpected == false && valueForTally != null)
            {
                Log.TraceEvent(
                    TraceEventType.Verbose,
                    "SendMessageToDaw Generating virtual tally for msg {0}, chan {1}, value {2}",
                    msg, channel, valueForTally);
                tallyExpected = true;
                InvokeActionHandler(msg, channel, valueForTally);
            }
        }

        // This method should stay thread safe because it is called via MIDI Daw's core-thread
        // and MIDI's hmi-thread.
        public void SendMessageToDaw(
            int channel, DawControlMessage msg, DawControlValue value)
        {
            // For callers that ignore tallies; a virtual tally is still generated when the
            // subclass asks for one.
            bool? tallyExpected;
            SendMessageToDaw(channel, msg, value, out tallyExpected);
        }

        /// <summary>
        /// Both defaults return StraightThrough for every message. The incoming behaviour is looked
        /// up per message on each InvokeActionHandler call and handed to the action handler.
        /// </summary>
        public virtual OutgoingMessagePortBehaviour
            GetOutgoingMessagePortBehaviour(DawControlMessage msg) =>
                OutgoingMessagePortBehaviour.StraightThrough;

        public virtual IncomingMessagePortBehaviour
            GetIncomingMessagePortBehaviour(DawControlMessage msg) =>
                IncomingMessagePortBehaviour.StraightThrough;

        /// <summary>
        /// These receive hooks are empty, and a subclass overrides those its protocol uses.
        /// </summary>
        public virtual void ReceiveNoteOn(int channel, int note, int velocity)
        {
        }

        public virtual void ReceiveNoteOff(int channel, int note, int velocity)
        {
        }

        public virtual void ReceiveAfterTouch(int channel, int note, int pressure)
        {
        }

        public virtual void ReceiveController(int channel, int controller, int value)
        {
        }

        public virtual void ReceiveChannelPressure(int channel, int value)
        {
        }

        public virtual void ReceivePitchWheel(int channel, int controller, int value)
        {
        }

        public virtual void ReceiveQuarterFrame(byte[] data)
        {
        }

        public virtual void ReceiveRetransmit(byte[] data)
        {
        }

        public virtual void ReceiveRealtimeSystemExclusive(byte[] data)
        {
        }

        public virtual void ReceivePriroraSystemExclusive(byte[] data)
        {
        }

        public virtual void ReceiveDawSystemExclusive(byte[] data)
        {
        }
        #endregion

        #region Callbacks

        // This method should stay thread safe because it is called via MIDI Daw's
        // core-thread and MIDI's hmi-thread.
        public void InvokeActionHandler(DawControlMessage msg, int chan, DawControlValue value) =>
            DawActionHandler?.ExecuteAction(msg, chan, value, GetIncomingMessagePortBehaviour(msg));

        /// <summary>
        /// Callbacks stay with the handler they were registered on, so registrations made before a
        /// replacement are not moved to the new handler.
        /// </summary>
        public void InstallCallbackDawActionHandler(CallbackDawActionHandler handler)
        {
            this.DawActionHandler = handler;
            DawActionHandlerInstalled?.Invoke(this, EventArgs.Empty);
        }

        /// <summary>
        /// Both overloads throw NullReferenceException if no handler has been installed yet.
        /// </summary>
        public void RegisterCallback(
            DawControlMessage msg, int portChan, PortChanValueCallback portChanValueCallback,
            IncomingMessagePortBehaviour? incomingMessagePortBehaviour) =>
                DawActionHandler.RegisterCallback(
                    msg, portChan, portChanValueCallback, incomingMessagePortBehaviour);

        public void RegisterCallback(
            DawControlMessage msg, int portChan, ValueCallback valueCallback,
            IncomingMessagePortBehaviour? incomingMessagePortBehaviour) =>
                DawActionHandler.RegisterCallback(
                    msg, portChan, valueCallback, incomingMessagePortBehaviour);

        /// <summary>
        /// One V-Pot byte yields a ring value and a centre LED. Example: 0x5A gives ringVal 0x5A, a
        /// centre value of 1 from bit 6 (LED on), mode 1 from bits 4 and 5, and data 0xA. Only the
        /// first two are sent; mode and data appear only in the trace.
        /// </summary>
        public void
            UpdateVPotLeds(
                int index, byte ledValue, DawControlMessage ledRing, DawControlMessage centreLed)
        {
            // Trim off the top-bit for the LED ring which is actually used to control whether to
            // revert to MIDI or not.
            byte ringVal = (byte)(ledValue & 0x7f);

            // Bit 6 is the LED control (0=off,1=on)
            byte centreLedVal = (byte)((ledValue & 0x40) >> 6);

            if (Log.Switch.ShouldTrace(TraceEventType.Information))
            {
                // Bit 4,5 is the display mode (0,1,2,3)

                byte mode = (byte)((ledValue & 0x30) >> 4);
                // Bit 0-3 is the data
                byte data = (byte)((ledValue & 0x0f));

                Log.TraceEvent(TraceEventType.Information, 0,
                    "UpdateVPotLeds called with ch={0} mode={1} centre LED val={2:x} display pos val=0x{3:x}",
                    index, mode, centreLedVal, data);
            }

            // The ring value keeps bits 0 to 6, so the centre LED bit reaches the ring handler as
            // well.
            InvokeActionHandler(ledRing, index, new IntDawControlValue(ringVal));
            InvokeActionHandler(centreLed, index, (centreLedVal > 0) ? LedDawControlValue.LedOn : LedDawControlValue.LedOff);
        }

    #endregion
    }

    /// <summary>
    /// Carries one message type and value; the constructor is the only place that sets them.
    /// </summary>
    public class DawInputEventArgs : EventArgs
    {
        public DawInputEventArgs(DawControlMessage dawControlMessageType, DawControlValue value)
        {
            this.DawControlMessageType = dawControlMessageType;
            this.Value = value;
        }

        public DawControlMessage DawControlMessageType { get; private set; }

        public DawControlValue Value { get; private set; }
    }

    /// <summary>
    /// Carries a DAW number, set only by the constructor.
    /// </summary>
    public class DawNumEventArgs : EventArgs
    {
        public DawNumEventArgs(int daw)
        {
            this.Daw = daw;
        }

        public int Daw { get; private set; }
    }

    /// <summary>
    /// Carries a port number, set only by the constructor.
    /// </summary>
    public class DawPortEventArgs : EventArgs
    {
        public DawPortEventArgs(int port)
        {
            this.Port = port;
        }

        public int Port { get; private set; }
    }
}
