using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using DawControl;
using PRIRORA.MidiUtilsLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    /// <summary>
    /// Provides an mcu protocol handler.
    /// </summary>
    public class McuProtocolHandler : DawProtocolHandler, IDisposable
    {
        private const int ChannelsPerPort = 8;
        private const int CharsPerChannelName = 7;
        private const int CharsPerLcdRow = 56;
        private const int LcdTextLength = 112;

        private const int VPotControllerMask = 0x30;
        private const int ModeDisplayRightController = 0x4A;
        private const int ModeDisplayLeftController = 0x4B;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource("McuProtocolHandler", SourceLevels.Error);

        private readonly McuMetersHandler mcuMetersHandler;
        private readonly McuNoteOnMessageProcessor mcuNoteOnMessageProcessor;
        private readonly McuMidiSequenceBuilder mcuMidiSequenceBuilder;
        private readonly McuTimecodeMessageProcessor mcuTimecodeMessageProcessor;
        private readonly DawFaderGainLaw dawFaderGainLaw;
        private readonly char[] dawName;
        private byte modeDisplayRight;
        private byte modeDisplayLeft;
        private readonly DawType dawType;
        private readonly DeltaAccumulatorAndDelayedSender[] panPotWatchers;
        private bool disposed;

        /// <summary>
        /// Initializes a new instance of the <see cref="McuProtocolHandler"/> class using the specified controller.
        /// </summary>
        /// <param name="controller">
        /// The controller.
        /// </param>
        /// <param name="midiCodeLookup">
        /// The midi code lookup.
        /// </param>
        /// <param name="dawType">
        /// Type of the daw.
        /// </param>
        /// <param name="isMaster">
        /// True for the DAW control and false for the meter bridge.
        /// </param>
        public McuProtocolHandler(IDawControlInterface controller, McuNoteOnMidiCodeLookup midiCodeLookup, DawType dawType, bool isMaster)
        {
            // Prefilled with spaces so positions the workstation has never written come out as
            // blanks, not '\0'.
            this.dawName = Enumerable.Repeat(' ', LcdTextLength).ToArray();

            this.Controller = controller;
            
            this.dawType = dawType;
            this.IsMaster = isMaster;

            this.dawFaderGainLaw = new DawFaderGainLaw(dawType);

            // set up all the message handlers
            this.mcuMetersHandler = new McuMetersHandler(this, displayPeakHolds: true);
            // The timecode processor is built before the note-on processor because the note-on
            // processor takes it as a dependency.
            this.mcuTimecodeMessageProcessor = new McuTimecodeMessageProcessor(this.DawType);
            this.mcuNoteOnMessageProcessor = new McuNoteOnMessageProcessor(
                handler: this, midiCodeLookup: midiCodeLookup, timecodeProcessor: this.mcuTimecodeMessageProcessor);
            this.mcuMidiSequenceBuilder = new McuMidiSequenceBuilder(this, midiCodeLookup, dawType, this.dawFaderGainLaw);
            
            this.mcuTimecodeMessageProcessor.TimecodeMessageUpdated += this.McuTimecodeMessageProcessorOnTimecodeMessageUpdated;

            // Watchers exist only for Novaproj, and the field stays null otherwise. SendMessage
            // and Dispose test for null before using it.
            if (dawType == DawType.None)
            {
                this.panPotWatchers = new DeltaAccumulatorAndDelayedSender[DawProtocolHandler.NumPortChannels];
                for (int i = 0; i < DawProtocolHandler.NumPortChannels; i++)
                {
                    this.panPotWatchers[i] = new DeltaAccumulatorAndDelayedSender(
                        i, 35, this.OnCalculatedValueForMessage);
                }
            }
        }

        public DawType DawType => this.dawType;

        /// <summary>
        /// Gets the current MIDI port index for tracing convenience.
        /// </summary>
        internal int PortIndex => MidiHandler?.MidiPort.Index ?? 1;

        /// <summary>
        /// Sends a single DAW Control message to the MCU protocol daw. Calls MidiSequenceBuilder to construct the equivalent Midi sequence.
        /// </summary>
        /// <param name="channel">The channel in the range 0..NumPortChannels.</param>
        /// <param name="msg">The message.</param>
        /// <param name="value">DAW Control message value.</param>
        /// <param name="tallyExpected">True if tally is expected. False if not. Null if driver tally is not available for this message.</param>
        /// <param name="valueForTally">The value we expect to be returned from the control surface.</param>
        protected override void SendMessage(int channel, DawControlMessage msg, DawControlValue value, out bool? tallyExpected, out DawControlValue valueForTally)
        {
            try
            {
                // For Novaproj the V-pot is not sent directly. The watcher later reports a value
                // through OnCalculatedValueForMessage. A channel outside 0..NumPortChannels-1
                // throws here and is logged by the catch below.
                if (msg == DawControlMessage.ChVPot && this.panPotWatchers != null)
                {
                    // Give the pan pot entry being updated on the daw side the pot position being set.  No MIDI data needs
                    // to be sent (yet).  We just set things up so that we can watch for the change in pan pot value that might
                    // occur if the pot is changed interactively, and the daw side adjust/react accordingly.
                    this.panPotWatchers[channel].DelayedSendIfRequired(value);
                    // Tally is reported as expected with no value, because nothing has been sent
                    // yet.
                    tallyExpected = true;
                    valueForTally = null;
                    return;
                }

				MidiSequence result = this.mcuMidiSequenceBuilder.BuildSendMessageMidiSequence(
					channel, msg, value, out tallyExpected, out valueForTally);

                if (result != null)
                {
                    this.SendMidiSequenceToPort(result);
                }
            }
			catch (Exception ex)
            {
				string msg2 = String.Format("SendMessage threw: {0}", ex);
                traceSource.TraceEvent(TraceEventType.Error, 0, msg2);

                // When unhandled exceptions are configured to terminate the process, the exception
                // is rethrown instead of swallowed.
                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }

                // out parameters must be assigned on this path because the method returns normally
                // after logging.
                tallyExpected = null;
                valueForTally = null;
            }
        }

		/// <summary>
		/// Called when an end-user interactively changes a pan pot. The value to set is passed as calculatedValueForMessage.
		/// </summary>
		/// <param name="channel">
		/// The channel number.
		/// </param>
		/// <param name="calculatedValueForMessage">
		/// The value.
		/// </param>
		private void OnCalculatedValueForMessage(int channel, IntDawControlValue calculatedValueForMessage)
        {
			MidiSequence item;
			bool? tallyExpected;
			DawControlValue valueForTally;
			// The tally outputs are required by the builder's signature but are not used for
			// watcher-driven updates.
			item = this.mcuMidiSequenceBuilder.BuildSendMessageMidiSequence(channel, DawControlMessage.ChVPot, calculatedValueForMessage, out tallyExpected, out valueForTally);
			this.SendMidiSequenceToPort(item);
        }

		public override OutgoingMessagePortBehaviour GetOutgoingMessagePortBehaviour(DawControlMessage msg)
        {
            return McuPortBehaviour.GetOutgoingBehaviour(DawType, msg);
        }

        public override IncomingMessagePortBehaviour GetIncomingMessagePortBehaviour(DawControlMessage msg)
        {
            return McuPortBehaviour.GetIncomingBehaviour(DawType, msg);
        }

        public override void ReceiveNoteOn(int channel, int note, int velocity)
        {
            // We assume that when the DC receives a NoteOn command, it wants it processed (via the McuNoteOnMessageProcessor)
            this.mcuNoteOnMessageProcessor.ProcessNoteOn(note, velocity);
        }

        public override void ReceiveNoteOff(int channel, int note, int velocity)
        {
            traceSource.TraceEvent(TraceEventType.Information, 0, "Port {0} ReceiveNoteOff called with ch={1:x} note={2:x} vel={3:x}", PortIndex, channel, note, velocity);
        }

		public override void ReceivePitchWheel(int channel, int controller, int value)
        {
            // Combine the fader position from the two controller bytes - for some reason these are the other way around, so mix them proper
            int pos = HuiMidiSequenceBuilder.CombineLsbMsbToTenBitValue(value, controller);

            double dbVal = this.dawFaderGainLaw.DawFaderPosToDb(pos);

            // This guard skips the Information trace call unless that level is enabled.
            if (traceSource.Switch.ShouldTrace(TraceEventType.Information))
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "Port {0} ReceivePitchWheel called with ch={1:x} pos={2} dB={3}", PortIndex, channel, pos, dbVal);
            }

            // Channels 0..7 are strip faders and channel 8 is the master fader. The master is
            // reported as channel 0 of MasterFader.
            if (channel < ChannelsPerPort)
            {
                this.InvokeActionHandler(DawControlMessage.Fader, channel, new DoubleDawControlValue(dbVal));
            }
            else if (channel == ChannelsPerPort)
            {
				this.InvokeActionHandler(DawControlMessage.MasterFader, 0, new DoubleDawControlValue(dbVal));
            }
            else
            {
                traceSource.TraceEvent(TraceEventType.Information, 0, "ReceivePitchWheel got unknown channel ID of {0} and with dB={1}", channel, dbVal);
            }
        }

        public override void ReceiveChannelPressure(int channel, int value)
        {
            // Meter data arrives as channel pressure. The MIDI channel is ignored, and the value
            // alone is passed on.
            this.mcuMetersHandler.McuChannelPressureChange(value);
        }

		public override void ReceiveController(int channel, int controller, int value)
        {
			traceSource.TraceEvent(TraceEventType.Information, 0, "Port {0} ReceiveController called with ch={1:x} controller={2:x} val={3:x}", PortIndex, channel, controller, value);

            // This is tested before the master-only branch. Any controller with bit 4 or 5 set is
            // a V-pot, and its low nibble is the channel, so 0x32 is channel 2. The mode display
            // controllers 0x4A/0x4B have neither bit set, so they fall through.
            if ((controller & VPotControllerMask) != 0)
            {
				int channelID = controller & 0xf;
				this.UpdateVPotLeds(channelID, (byte)value, DawControlMessage.ChVPot, DawControlMessage.ChVPotLed);
            }
            else if (this.IsMaster)
            {
                if (controller == ModeDisplayRightController)
                {
                    // Controller-based updates change one side at a time, while the sys-ex path
                    // can set both. Both paths refresh the full two-character display.
                    this.modeDisplayRight = (byte)value;
                    this.UpdateModeDisplay();
                }
                else if (controller == ModeDisplayLeftController)
                {
                    this.modeDisplayLeft = (byte)value;
                    this.UpdateModeDisplay();
                }
                else
                {
                    // Some other controller value, possibly a Timecode message
                    this.mcuTimecodeMessageProcessor.ProcessSingleCharFromControllerMessage(controller, value);
                }
            }
        }

        public override void ReceiveQuarterFrame(byte[] data)
        {
        }

        public override void ReceiveRealtimeSystemExclusive(byte[] data)
        {
        }

		public override void ReceiveDawSystemExclusive(byte[] data)
        {
			try
            {
                if (data == null)
                {
                    traceSource.TraceEvent(TraceEventType.Error, 0, "ReceiveDawSystemExclusive got null data.");
                    return;
                }

                // The hex dump is built only when verbose tracing is on, so normal traffic does
                // not pay for formatting.
                if (traceSource.Switch.ShouldTrace(TraceEventType.Verbose))
                {
                    string hexDump = HexDump.Dump(data, 16);
                    traceSource.TraceEvent(TraceEventType.Verbose, 0, string.Format("Port {0} ReceiveDawSystemExclusive got data bytes: {1}", this.PortIndex, hexDump));
                }

                // Messages whose device ID does not match this port's role and DAW type are
                // dropped silently. data[4] is the message ID after the header. Data shorter than
                // 5 bytes throws and is logged by the catch.
                if (McuUtilities.IsAuthenticResponse(data, this.IsMaster, this.DawType))
                {
                    switch (data[4])
                    {
                        case 0x20: // Channel Meters
                            this.HandleChannelMetersMessage(data);
                            break;

                        case 0x21: // LCD Meters
                            this.HandleLcdMetersMessage(data);
                            break;

                        case 0x12: // LCD text
                            this.HandleLcdTextMessage(data);
                            break;

                        case 0x11: // Mode display
                            this.HandleModeDisplayMessage(data);
                            break;

                        case 0x10: // Timecode
                            this.mcuTimecodeMessageProcessor.ProcessMultipleCharsFromSysExMessage(data);
                            break;

                        // IDs 0x00 and 0x02 are connection handshake messages and go to the
                        // connection manager unchanged.
                        case 0x00:
                        case 0x02:
                            this.Controller.DawControlProtocolConnectionManager.ReceivedSysExConnectionMessage(data);
                            break;

                        case 0x13:
                            this.HandleFirmwareVersionRequest();
                            break;

                        default:
                            this.TraceUnhandledSysExMessage(data);
                            break;
                    }
                }
            }
			catch (Exception ex)
            {
                string hexDump = HexDump.Dump(data, 16);
				string msg = string.Format("Exception when processing System Exclusive message: {0} \n {1}", ex, hexDump);
                traceSource.TraceEvent(TraceEventType.Error, 0, msg);

                if (ProcessUtil.UnhandledExceptionsTerminateProcess)
                {
                    throw;
                }
            }
        }

        /// <summary>
        /// Processes system exclusive message type 0x20
        /// </summary>
        /// <param name="data">Array of bytes containing the message</param>
        private void HandleChannelMetersMessage(byte[] data)
        {
			const string MessageDataSize = "HandleChannelMetersMessage called with data length {0}.";
            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format(MessageDataSize, data.Length));
        }

        /// <summary>
        /// Processes system exclusive message type 0x21
        /// </summary>
        /// <param name="data">Array of bytes containing the message</param>
        private void HandleLcdMetersMessage(byte[] data)
        {
			const string MessageDataSize = "HandleLcdMetersMessage called with data length {0}.";
            traceSource.TraceEvent(TraceEventType.Information, 0, string.Format(MessageDataSize, data.Length));
        }

		/// <summary>
		/// Handles System Exclusive Message ID 18, which carries LCD text holding the channel names.
		/// </summary>
		/// <param name="data">
		/// The data.
		/// </param>
		private void HandleLcdTextMessage(byte[] data)
        {
			byte[] decoded;
			int dataIndex;
			byte charIndex;
			byte startIndex;
			int endIndex;
			decoded = McuUtilities.GetPayload(data);
			charIndex = decoded[0];
			dataIndex = 1;
			startIndex = charIndex;
			// decoded[0] is the start position in the 112-char name buffer and the remaining bytes
			// are characters. Copying stops at the buffer end or when the data runs out. For
			// example, start 10 with 20 chars fills positions 10..29. An empty decoded payload
			// throws here, and the caller's catch logs it.
			while (charIndex < LcdTextLength && dataIndex < decoded.Length)
            {
                this.dawName[charIndex++] = (char)decoded[dataIndex++];
            }

			// This is the last position written. With start 10 and 20 chars it is 29, so rows 10/7
			// = 1 through 29/7 = 4 are re-sent.
			endIndex = charIndex - 1;
			this.SendChannelNames(startIndex, endIndex);
        }

		/// <summary>
		/// Called when the timecode message processor has been updated.
		/// </summary>
		/// <param name="sender">
		/// The sender.
		/// </param>
		/// <param name="e">
		/// The event arguments.
		/// </param>
		private void McuTimecodeMessageProcessorOnTimecodeMessageUpdated(object sender, EventArgs e)
        {
			StringDawControlValue timecodeValue;
			// Republishes the full timecode string each time the processor signals an update. It
			// is always sent as channel 0.
			timecodeValue = new StringDawControlValue(this.mcuTimecodeMessageProcessor.FullTimecodeString);
			this.InvokeActionHandler(DawControlMessage.Timecode, 0, timecodeValue);
        }

		/// <summary>
		/// Handles System Exclusive Message ID 17, which carries the two mode display characters.
		/// </summary>
		/// <param name="data">
		/// The data.
		/// </param>
		private void HandleModeDisplayMessage(byte[] data)
        {
            // Only the master port drives the mode display, so meter bridge ports ignore this
            // message.
            if (this.IsMaster)
            {
                // Only the DC will use this message information
                const int rightCharIndex = 5;
                const int leftCharIndex = 6;
                if (data.Length > rightCharIndex)
                {
                    this.modeDisplayRight = data[rightCharIndex];
                }

                if (data.Length > leftCharIndex)
                {
                    this.modeDisplayLeft = data[leftCharIndex];
                }

                this.UpdateModeDisplay();
            }
        }

		/// <summary>
		/// Handles System Exclusive Message ID 19, a firmware version request.
		/// </summary>
		private void HandleFirmwareVersionRequest()
        {
            // Daw is waiting for us to reply back with a Firmware Version, whether or not it was requested
			this.Controller.DawProtocolHandler.SendMessageToDaw(0, DawControlMessage.FirmwareVersionReply, null);
        }

		/// <summary>
		/// Traces a System Exclusive message of a type that is not handled.
		/// </summary>
		/// <param name="data">
		/// The data.
		/// </param>
		private void TraceUnhandledSysExMessage(byte[] data)
        {
			traceSource.TraceEvent(TraceEventType.Information, 0, "TraceUnhandledSysExMessage got ID of 0x{0:X2}", data[4]);
        }

		/// <summary>
		/// Extract the individual names from the contiguous char array, and send these channel names to the DC.
		/// </summary>
		/// <param name="startIndex">
		/// Start index
		/// </param>
		/// <param name="endIndex">
		/// The end point.
		/// </param>
		private void SendChannelNames(int startIndex = 0, int endIndex = 111)
        {
			char[] channelName;
			int startRow;
			int endRow;
			int row;
			channelName = new char[CharsPerChannelName];
			// The buffer holds 16 names of 7 chars. Rows 0..7 fill the first 56-char LCD row and
			// become channel names. Rows 8..15 fill the second LCD row and become scribble strips,
			// renumbered from 0.
			startRow = startIndex / CharsPerChannelName;
			endRow = endIndex / CharsPerChannelName;
			for (row = startRow; row <= endRow; row++)
            {
                int offset = row * CharsPerChannelName;
                // channelName is reused for every row. This is fine because new string() copies
                // the chars. Row 15 ends at 105 + 7 = 112, exactly the buffer length.
                Array.Copy(this.dawName, offset, channelName, 0, CharsPerChannelName);

                if (row < ChannelsPerPort)
                {
                    this.InvokeActionHandler(DawControlMessage.ChName, row, new StringDawControlValue(new string(channelName)));
                }
                else
                {
                    this.InvokeActionHandler(DawControlMessage.ChScrib, row - ChannelsPerPort, new StringDawControlValue(new string(channelName)));
                }
            }
        }

        private void UpdateModeDisplay()
        {
            List<char> modeChars = new List<char>();
			bool hasDot;
			// Left is added before right so a left dot sits between the two characters.
			modeChars.Add(AsciiStringUtils.TranslateMcuMidiByteToAscii(this.modeDisplayLeft, out hasDot));
			if (hasDot)
			{
				modeChars.Add('.');
			}

			modeChars.Add(AsciiStringUtils.TranslateMcuMidiByteToAscii(this.modeDisplayRight, out hasDot));
			if (hasDot)
			{
				modeChars.Add('.');
			}

			// At most two characters, each optionally followed by a dot. Padding to 4 gives a
			// fixed width, so left '1' with a dot and right '2' give "1.2 ".
			string modeString = new string(modeChars.ToArray()).PadRight(4);

            traceSource.TraceEvent(TraceEventType.Information, 0, "Port {0} UpdateModeDisplay sending mode string \"{1}\"", PortIndex, modeString);
            this.InvokeActionHandler(DawControlMessage.CsAuxDisp, 0, new StringDawControlValue(modeString));
        }

        /// <summary>
        /// Gets a value indicating whether the object has been disposed or not.
        /// </summary>
        public bool Disposed
        {
            get { return this.disposed; }
            set { this.disposed = value; }
        }

        /// <summary>
        /// Dispose the McuProtocol.
        /// </summary>
        public void Dispose()
        {
            this.Dispose(true);

            GC.SuppressFinalize(this);
        }

        /// <summary>
        /// Provides an dispose implementation protected by virtual for overriding classes.
        /// </summary>
        /// <param name="disposing">
        /// True when called from <see cref="Dispose()"/>.
        /// </param>
        protected virtual void Dispose(bool disposing)
        {
            if (disposing)
            {
                // The watchers are disposed only when they were created for Novaproj. Disposed is
                // set only on the disposing path.
                this.mcuMetersHandler?.Dispose();

                if (this.panPotWatchers != null)
                {
                    foreach (DeltaAccumulatorAndDelayedSender panPotWatcher in this.panPotWatchers)
                    {
                        panPotWatcher.Dispose();
                    }
                }

                this.Disposed = true;
            }
        }
    }
}
