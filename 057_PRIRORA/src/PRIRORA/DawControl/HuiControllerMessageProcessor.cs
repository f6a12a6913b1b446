/*
 * Turns HUI controller messages into DawControlMessage actions on the owning HuiProtocolHandler.
 * ProcessControllerMessage is the single entry point. Controllers that
 * GetFaderOrKnobMessageFromController recognises go to ProcessFaderOrKnobFromControllerValue. The
 * zone select controller stores a zone in controlStreamFilterIndex, and
 * ProcessButtonPressFromControllerValue decodes each button press against the zone stored last. A
 * fader position takes two messages: the first part is cached per index in activeFaderMsb until
 * the second arrives, and the combined ten-bit position is then converted to dB by the shared
 * DawFaderGainLaw. The zone and the fader cache both persist between calls, so messages must be
 * fed in the order they were received.
 */
namespace PRIRORA.DawControl
{
    using System.Diagnostics;

    using PRIRORA.NetworkTypes;
    using PRIRORA.Severity;

    /// <summary>
    /// Class that interprets HUI controller MIDI messages (MIDI controller messages on
    /// HUI's port 0).
    /// 
    /// This is called for each HUI controller message by <see cref="HuiProtocolHandler"/>
    /// and interprets the HUI controller messages as described in the protocol, calling
    /// into the common interface's handler callback with DIN-C controller messages as the
    /// message becomes available.
    /// </summary>
    public class HuiControllerMessageProcessor
    {
        /// <summary>
        /// Controller number selecting the zone for following button messages.
        /// </summary>
        private const int ZoneSelectController = 0x0C;

        /// <summary>
        /// Controller number carrying a button press within the selected zone.
        /// </summary>
        private const int ButtonPressController = 0x2C;

        /// <summary>
        /// Bit of a button press value that is set while the button is down.
        /// </summary>
        private const int ButtonDownBit = 0x40;

        /// <summary>
        /// Bits of a channel button press value that carry the automation mode.
        /// </summary>
        private const int AutoModeBits = 0x60;

        /// <summary>
        /// The currently selected HUI zone, as set by the zone select controller.
        /// </summary>
        private int controlStreamFilterIndex;

        /// <summary>
        /// Handler instance owning this message processor.
        /// </summary>
        private readonly HuiProtocolHandler handler;

        /// <summary>
        /// Cached version of the fader MSB values. These will be combined with the
        /// faders LSB values received later to form a complete fader value.
        /// </summary>
        private readonly int[] activeFaderMsb = new int[DawProtocolHandler.NumPortChannels];

        /// <summary>
        /// Initialises an instance of <see cref="HuiControllerMessageProcessor"/>.
        /// </summary>
        /// <param name="handler">
        /// Handler instance owning this message processor.
        /// </param>
        public HuiControllerMessageProcessor(HuiProtocolHandler handler)
        {
            // The handler receives every decoded result through InvokeActionHandler or
            // UpdateVPotLeds. It also supplies the ShowBitmap flag and the TimecodeProcessor used
            // by the timecode format buttons.
            this.handler = handler;
        }

        /// <summary>
        /// Trace source for this class.
        /// </summary>
        private static readonly SeverityTraceSource traceSource =
            new SeverityTraceSource("HuiControllerMessageProcessor");

        /// <summary>
        /// Fader handler object.
        /// Used for converting between Daw fader positions and decibel values.
        /// </summary>
        private static readonly DawFaderGainLaw FaderHandler = new DawFaderGainLaw(DawType.Hui);

        /// <summary>
        /// Method to process a HUI controller message.
        /// 
        /// The method processes the messages as specified by the HUI protocol and calls into
        /// the common protocol handler interface with DIN-C controller messages as they
        /// become available.
        /// </summary>
        /// <param name="controller">
        /// The controller number of this message.
        /// </param>
        /// <param name="value">
        /// The value of this message.
        /// </param>
        public void ProcessControllerMessage(int controller, int value)
        {
            // The raw controller and value are logged in hex at verbose level before any decoding,
            // so controllers that are later ignored or rejected still appear in the trace.
            traceSource.TraceVerbose("ProcessControllerMessage got controller 0x{0:X}, value 0x{1:X}", controller, value);

            // Messages type "set selected fader" or "set selected knob" all come in on the same controller.
            // These aren't 14-bit values, in a strange role reversal the values will be spread over 2 7-bit controllers
            // for some reason. No problem, we'll encode the upper two bits as the controller for the knobs value.
            ControlMessageAndIndex controlMessageAndIndex = DawControlMessageHuiEx.GetFaderOrKnobMessageFromController(controller);

            // The fader and knob lookup runs first and returns null for controllers it does not
            // map. Only then is the controller compared with the zone select and button press
            // numbers, so a controller the lookup maps never reaches the switch below.
            if (controlMessageAndIndex != null)
            {
                // The lookup supplies both the message type, such as FaderMsb or one of the VPots,
                // and the fader or knob index; the raw value is passed on unchanged.
                ProcessFaderOrKnobFromControllerValue(controlMessageAndIndex.MessageType, controlMessageAndIndex.Index, value);
            }
            else switch (controller)
            {
                // A zone select only records the zone and raises no action by itself. The stored
                // zone stays in effect for every later button press until the next zone select. It
                // is zero until the first one arrives, so any earlier press is decoded as a
                // channel 0 control.
                case ZoneSelectController:
                    controlStreamFilterIndex = value;
                    break;
                // A button press carries no zone of its own, so its meaning depends entirely on
                // which zone select was processed before it.
                case ButtonPressController:
                    ProcessButtonPressFromControllerValue(value);
                    break;

                // A controller that is neither a mapped fader or knob nor one of the two button
                // controllers is dropped after an error trace, and no action is raised for it.
                default:
                    traceSource.TraceEvent(TraceEventType.Error, 0, $"Unknown controller value {controller}");
                    break;
            }
        }

        /// <summary>
        /// Processes a fader or knob message received in controller message mode.
        /// </summary>
        /// <param name="dawControlMessage">
        /// The type of message: fader, knob, selected fader, selected knob...
        /// </param>
        /// <param name="index">
        /// The index of the fader / knob.
        /// </param>
        /// <param name="value">
        /// The value to set the fader to.
        /// </param>
        private void ProcessFaderOrKnobFromControllerValue(DawControlMessage dawControlMessage, int index, int value)
        {
            // Any message type without a case below is ignored silently, with no trace and no
            // action.
            switch (dawControlMessage)
            {
                // The first half of a fader position only updates the per-index cache. The index
                // must be below DawProtocolHandler.NumPortChannels, or the array access throws
                // IndexOutOfRangeException. The cached value is never cleared, so any later second
                // half for the same index reuses it.
                case DawControlMessage.FaderMsb:
                    // Store the MSB and wait for the LSB.
                    activeFaderMsb[index] = value;
                    break;

                // The second half completes the fader position by combining with whatever is
                // cached for this index. If no FaderMsb has arrived for the index yet, the cached
                // part is still the array's initial zero.
                case DawControlMessage.FaderLsb:
                    int faderIndex = index;
                    int msb = value;

                    int lsb = activeFaderMsb[faderIndex];
                    // CombineLsbMsbToTenBitValue receives the cached value as its first argument
                    // and this message's value as its second. Its ten-bit result is the HUI fader
                    // position that the gain law converts next.
                    int hui10BitValue = HuiMidiSequenceBuilder.CombineLsbMsbToTenBitValue(lsb, msb);
                    // The static HUI gain law maps the ten-bit position to decibels. The Fader
                    // action therefore carries a dB value rather than the raw position, under the
                    // same index the mapping gave for both halves.
                    double db = FaderHandler.DawFaderPosToDb(hui10BitValue);
                    handler.InvokeActionHandler(DawControlMessage.Fader, faderIndex, new DoubleDawControlValue(db));
                    break;

                // Each VPot case passes the pot's own message type together with its matching LED
                // message type, so that UpdateVPotLeds receives both for the same index and value.
                case DawControlMessage.ChVPot:
                    // Pan/Knob at far left of the DAWb
                    handler.UpdateVPotLeds(index, (byte) value, DawControlMessage.ChVPot, DawControlMessage.ChVPotLed);
                    break;

                // The four plugin VPots follow the same pattern as the channel VPot, each paired
                // with its own numbered LED message type.
                case DawControlMessage.PluginVPot1:
                    handler.UpdateVPotLeds(index, (byte) value,
                                           DawControlMessage.PluginVPot1, DawControlMessage.PluginVPotLed1);
                    break;

                case DawControlMessage.PluginVPot2:
                    handler.UpdateVPotLeds(index, (byte) value,
                                           DawControlMessage.PluginVPot2, DawControlMessage.PluginVPotLed2);
                    break;

                case DawControlMessage.PluginVPot3:
                    handler.UpdateVPotLeds(index, (byte) value,
                                           DawControlMessage.PluginVPot3, DawControlMessage.PluginVPotLed3);
                    break;

                case DawControlMessage.PluginVPot4:
                    handler.UpdateVPotLeds(index, (byte) value,
                                           DawControlMessage.PluginVPot4, DawControlMessage.PluginVPotLed4);
                    break;

                // The plugin scroll knob is recognised but raises no action; its value is only
                // logged as a warning.
                case DawControlMessage.PluginScrollVPot:
                    traceSource.TraceEvent(TraceEventType.Warning, 0,
                                           "ProcessFaderOrKnobFromControllerValue called with plugin area scroll controller value 0x{0:X}",
                                           value);
                    break;
            }
        }

        /// <summary>
        /// Processes a HUI button press message.
        /// </summary>
        /// <param name="valueWithNaturalHighBit">
        /// The value of the button press message. This is a controller type MSG, so processing
        /// the natural high bit of the message is not trivial.
        /// </param>
        private void ProcessButtonPressFromControllerValue(int valueWithNaturalHighBit)
        {
            // Bit 0x40 gives the pressed or released state in every zone. For example, 0x44 in the
            // transport zone is status 4 pressed, while 0x04 is status 4 released.
            LedDawControlValue buttonState = (valueWithNaturalHighBit & ButtonDownBit) != 0 ?
                LedDawControlValue.LedOn : LedDawControlValue.LedOff;

            // Remove the button state bit to get the port within the zone
            int status = valueWithNaturalHighBit & ~ButtonDownBit;

            // The zone stored by the last zone select chooses the group, and within each group the
            // status picks the button. The cases below are not in numeric order. A zone above 7
            // that has no case falls into the default and is ignored.
            switch (controlStreamFilterIndex)
            {
                // Transport is the only group here that numbers its buttons from 1. Statuses 1 to
                // 5 map in order to TcRw, TcFw, TcStop, TcPlay and TcRec, so status 0 is only
                // traced.
                case 0x0E: // Transport
                    switch (status)
                    {
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.TcRw, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.TcFw, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.TcStop, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.TcPlay, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.TcRec, 0, buttonState);
                            break;
                        // Unhandled statuses are traced at verbose level with the full value,
                        // including the button-down bit, so a logged 0x46 means status 6 pressed.
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Transport group {0}",
                                                   valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Like most of the following groups, this one starts at status 0. Statuses 0 to 4
                // are used here and anything higher is only traced.
                case 0x0F: // Transport edit
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.TcRtz, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.TcEnd, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.TcOnLine, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.TcLoop, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.TcPunch, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Transport Edit group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Statuses 0 to 4 are used, and the message types follow the status numbers in
                // order.
                case 0x10: // Transport edit audition
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.TcAud, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.TcPre, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.TcIn, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.TcOut, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.TcPost, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Transport Edit Audition group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // This group has no default case, so any status above 3 is dropped without a
                // trace.
                case 0x16: // Submix / status
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.SiTimecode, 0, buttonState);

                            // The SiTimecode action is always raised. The format LED on the
                            // handler's timecode processor is updated only when ShowBitmap is set,
                            // with true when the button-down bit was set and false otherwise.
                            if (handler.ShowBitmap)
                            {
                                handler.TimecodeProcessor.SetFormatLedState(HuiTimecodeMessageProcessor.Format.Smpte,
                                                                            buttonState == LedDawControlValue.LedOn);
                            }
                            break;

                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.SiFeetFrames, 0, buttonState);

                            if (handler.ShowBitmap)
                            {
                                handler.TimecodeProcessor.SetFormatLedState(HuiTimecodeMessageProcessor.Format.FeetFrames,
                                                                            buttonState == LedDawControlValue.LedOn);
                            }
                            break;

                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.SiBarBeats, 0, buttonState);

                            // Only the BarBeats format also raises a Timecode action, and only
                            // inside the ShowBitmap branch after its LED state has been set. The
                            // action carries the processor's current timecode string.
                            if (handler.ShowBitmap)
                            {
                                handler.TimecodeProcessor.SetFormatLedState(HuiTimecodeMessageProcessor.Format.BarBeats,
                                                                            buttonState == LedDawControlValue.LedOn);

                                // Display wants an immediate timecode update, rather than wait for next
                                // timecode update from DAW...
                                handler.InvokeActionHandler(DawControlMessage.Timecode, 0,
                                                            new StringDawControlValue(handler.TimecodeProcessor.GetCurrentTimecodeString()));
                            }
                            break;

                        // Unlike the three format buttons, SiRudeSolo does not touch the timecode
                        // processor, even when ShowBitmap is set.
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.SiRudeSolo, 0, buttonState);
                            break;
                    }
                    break;

                // Statuses 0 to 5 are used, and anything higher is only traced.
                case 0x17: // Auto enable
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.AePlugin, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.AePan, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.AeFader, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.AeSendMute, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.AeSend, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.AeMute, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Auto Enable group {0}",
                                                   valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // These are the same AmTrim to AmTouch message types that HuiMessagePortBehaviour
                // sends on all ports when they go out. Here they are raised with index 0.
                case 0x18: // Auto mode switches
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.AmTrim, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.AmLatch, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.AmRead, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.AmOff, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.AmWrite, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.AmTouch, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Auto Mode switches group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Of the six statuses, only StAuto and StGroup are among the types that
                // HuiMessagePortBehaviour sends on all ports; the other four pass straight
                // through.
                case 0x19: // Status / group switches
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.StPhase, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.StMonitor, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.StAuto, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.StSuspend, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.StCreate, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.StGroup, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Status/Group switches group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Statuses 0 to 5 are used, and anything higher is only traced.
                case 0x1A: // Editor switches
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.EdPaste, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.EdCut, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.EdCapture, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.EdDelete, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.EdCopy, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.EdSeparate, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Status/Group switches group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // All eight function keys are covered by statuses 0 to 7, so F1 is status 0 rather
                // than 1.
                case 0x1B: // Function keys
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.F1, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.F2, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.F3, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.F4, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.F5, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.F6, 0, buttonState);
                            break;
                        case 6:
                            handler.InvokeActionHandler(DawControlMessage.F7, 0, buttonState);
                            break;
                        case 7:
                            handler.InvokeActionHandler(DawControlMessage.F8, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in function key group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Statuses 0 to 11 are used, the widest range of any zone here. The last four map
                // to the PluginUnknown message types.
                case 0x1C: // Plugin control
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.PluginInsertParam, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.PluginAssign, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.PluginSel1, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.PluginSel2, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.PluginSel3, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.PluginSel4, 0, buttonState);
                            break;
                        case 6:
                            handler.InvokeActionHandler(DawControlMessage.PluginBypass, 0, buttonState);
                            break;
                        case 7:
                            handler.InvokeActionHandler(DawControlMessage.PluginCompare, 0, buttonState);
                            break;
                        case 8:
                            handler.InvokeActionHandler(DawControlMessage.PluginUnknown1, 0, buttonState);
                            break;
                        case 9:
                            handler.InvokeActionHandler(DawControlMessage.PluginUnknown2, 0, buttonState);
                            break;
                        case 10:
                            handler.InvokeActionHandler(DawControlMessage.PluginUnknown3, 0, buttonState);
                            break;
                        case 11:
                            handler.InvokeActionHandler(DawControlMessage.PluginUnknown4, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Plugin Ctrl group {0}",
                                                   valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // The status order alternates the Chan and Bank types rather than grouping left
                // and right. All four are types that HuiMessagePortBehaviour sends on the first
                // port only.
                case 0x0A: // Bank / channel switches
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.BanksChanLeft, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.BanksBankLeft, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.BanksChanRight, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.BanksBankRight, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Bank/Channel group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Statuses 0 to 4 give the cursor types, while 5 and 6 give TcScrub and TcShuttle,
                // so this zone also raises transport message types besides zone 0x0E.
                case 0x0D: // Cursor / transport switches
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.CursorDown, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.CursorLeft, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.CursorMode, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.CursorRight, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.CursorUp, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.TcScrub, 0, buttonState);
                            break;
                        case 6:
                            handler.InvokeActionHandler(DawControlMessage.TcShuttle, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Cursor/Transport group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Statuses 0 to 5 are used, and anything higher is only traced.
                case 0x09: // Window switches
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.WsMix, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.WsEdit, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.WsTrans, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.WsMem, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.WsStatus, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.WsAlt, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Window group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Send select counts down: after CsOutput, CsInput and CsPan at statuses 0 to 2,
                // status 3 is CsSendE and status 7 is CsSendA. For example, 0x47 in this zone
                // raises CsSendA pressed.
                case 0x0B: // Send select
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.CsOutput, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.CsInput, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.CsPan, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.CsSendE, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.CsSendD, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.CsSendC, 0, buttonState);
                            break;
                        case 6:
                            handler.InvokeActionHandler(DawControlMessage.CsSendB, 0, buttonState);
                            break;
                        case 7:
                            handler.InvokeActionHandler(DawControlMessage.CsSendA, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Send Select group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Statuses 0 to 7 are all mapped, and anything higher is only traced.
                case 0x08: // Keyboard
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.EdCtrl, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.EdShift, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.EdMode, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.EdUndo, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.EdAlt, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.EdOption, 0, buttonState);
                            break;
                        case 6:
                            handler.InvokeActionHandler(DawControlMessage.EdTool, 0, buttonState);
                            break;
                        case 7:
                            handler.InvokeActionHandler(DawControlMessage.EdSave, 0, buttonState);
                            break;

                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0, "Undefined switch in Keyboard group {0}",
                                                   valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Here 0x0C is compared with the stored zone value, not with the controller
                // number. It is unrelated to ZoneSelectController even though both are 0x0C.
                case 0x0C: // Assign select
                    switch (status)
                    {
                        case 0:
                            handler.InvokeActionHandler(DawControlMessage.CsAssign, 0, buttonState);
                            break;
                        case 1:
                            handler.InvokeActionHandler(DawControlMessage.CsDefault, 0, buttonState);
                            break;
                        case 2:
                            handler.InvokeActionHandler(DawControlMessage.CsSuspend, 0, buttonState);
                            break;
                        case 3:
                            handler.InvokeActionHandler(DawControlMessage.CsFlip, 0, buttonState);
                            break;
                        case 4:
                            handler.InvokeActionHandler(DawControlMessage.CsMute, 0, buttonState);
                            break;
                        case 5:
                            handler.InvokeActionHandler(DawControlMessage.CsBypass, 0, buttonState);
                            break;
                        case 6:
                            handler.InvokeActionHandler(DawControlMessage.CsRdyAll, 0, buttonState);
                            break;
                        default:
                            traceSource.TraceEvent(TraceEventType.Verbose, 0,
                                                   "Undefined switch in Assign Select group {0}", valueWithNaturalHighBit);
                            break;
                    }
                    break;

                // Any zone without a case above reaches this default. Only zones 0 to 7 are
                // treated as channel strips, and the rest are ignored without a trace.
                default:
                    if (controlStreamFilterIndex <= 7)
                    {
                        // This is a channel control
                        int channel = controlStreamFilterIndex & 7;

                        // Channel buttons mask off bits 0x20 and 0x40 rather than only the
                        // button-down bit, so the remaining bits select the control. For example,
                        // 0x41 and 0x01 both give Select, pressed and released respectively,
                        // because buttonState still comes from bit 0x40.
                        switch (valueWithNaturalHighBit & ~AutoModeBits)
                        {
                            case 1:
                                // Select on
                                handler.InvokeActionHandler(DawControlMessage.Select, channel, buttonState);
                                break;
                            case 2:
                                // Mute on
                                handler.InvokeActionHandler(DawControlMessage.Cut, channel, buttonState);
                                break;
                            case 3:
                                handler.InvokeActionHandler(DawControlMessage.Solo, channel, buttonState);
                                break;

                            // Status 4 reads the masked bits as an automation mode instead of a
                            // button state: 0x00 gives Read, 0x20 Latch, 0x40 Touch and 0x60
                            // Write, and no LED state is sent. For example, 0x24 in zone 3 raises
                            // AutoMode Latch for channel 3.
                            case 4:
                                switch (valueWithNaturalHighBit & AutoModeBits)
                                {
                                    case 0:
                                        // Each mode is wrapped in an EnumDawControlValue of
                                        // DawAutoMode, so receivers of AutoMode get the mode
                                        // itself rather than an LED state.
                                        handler.InvokeActionHandler(DawControlMessage.AutoMode, channel, new EnumDawControlValue<DawAutoMode>(DawAutoMode.Read));
                                        break;
                                    case 32:
                                        handler.InvokeActionHandler(DawControlMessage.AutoMode, channel, new EnumDawControlValue<DawAutoMode>(DawAutoMode.Latch));
                                        break;
                                    case 64:
                                        handler.InvokeActionHandler(DawControlMessage.AutoMode, channel, new EnumDawControlValue<DawAutoMode>(DawAutoMode.Touch));
                                        break;
                                    case 96:
                                        handler.InvokeActionHandler(DawControlMessage.AutoMode, channel, new EnumDawControlValue<DawAutoMode>(DawAutoMode.Write));
                                        break;
                                    default:
                                        traceSource.TraceEvent(TraceEventType.Error, 0, "Received unsupported auto mode value {0}", valueWithNaturalHighBit);
                                        break;
                                }
                                break;

                            // Statuses 5 to 7 return to plain button actions for the channel, with
                            // the pressed state taken from bit 0x40.
                            case 5:
                                handler.InvokeActionHandler(DawControlMessage.ChVSel, channel, buttonState);
                                break;
                            case 6:
                                handler.InvokeActionHandler(DawControlMessage.Insert, channel, buttonState);
                                break;
                            case 7:
                                handler.InvokeActionHandler(DawControlMessage.RecReady, channel, buttonState);
                                break;
                            // Any other status is logged as an error. This covers status 0 and
                            // values whose other bits survive the mask, such as 0x08 or 0x10.
                            default:
                                traceSource.TraceEvent(TraceEventType.Error, 0, "Undefined switch on channel {0} ",
                                                       valueWithNaturalHighBit);
                                break;
                        }
                    }
                    break;
            }
        }
    }
}
