/*
 * Connects one DAW control port to the HUI protocol in both directions. Outgoing messages are
 * built into MIDI sequences by HuiMidiSequenceBuilder and written to the port. Incoming MIDI is
 * dispatched by type: note 0 at velocity 0 counts as active sense, aftertouch goes to the meters
 * handler and control changes go to the controller processor. DAW SysEx is parsed into strip
 * names, the centre scribble, eight centre labels and, on a master port only, timecode. Each of
 * these is cached here and then announced through InvokeActionHandler, while quarter frames and
 * realtime SysEx are ignored.
 */
using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using PRIRORA.MidiUtilsLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace PRIRORA.DawControl
{
    public class HuiProtocolHandler : DawProtocolHandler
    {
        /// <summary>
        /// Capacity of the reused centre label buffer; the 41st printable byte within one label
        /// aborts parsing of the rest of the message.
        /// </summary>
        private const int HuiCentreLabelMaxLength = 40;
        /// <summary>
        /// Characters per strip name; the name buffer gets one extra byte for a terminating null.
        /// </summary>
        private const int HuiChanNameLength = 4;
        /// <summary>
        /// Command values compared with data[5] of a DAW SysEx message to choose the name, timecode
        /// or centre label branch.
        /// </summary>
        private const byte HuiSysExCmdChanName = 16;
        private const byte HuiSysExCmdTimecode = 17;
        private const byte HuiSysExCmdCentreLabels = 18;
        /// <summary>
        /// Together with HuiSchema, this must match data[3] and data[4], or the SysEx message is
        /// ignored.
        /// </summary>
        private const byte HuiClientId = 5;
        private const byte HuiSchema = 0;
        private const byte NullChar = 0;
        /// <summary>
        /// Channel bytes 0 to 7 address strip names, 8 addresses the centre scribble, and anything
        /// higher is dropped.
        /// </summary>
        private const int HuiNumChannels = 8;

        private static readonly SeverityTraceSource traceSource = new SeverityTraceSource( "HuiProtocolHandler" );
    
        private readonly HuiControllerMessageProcessor controllerMessageProcessor;
        private readonly HuiMidiSequenceBuilder sequenceBuilder = new HuiMidiSequenceBuilder();
        private readonly HuiMetersHandler metersHandler;
        private readonly HuiTimecodeMessageProcessor timecodeMessageProcessor;
        /// <summary>
        /// Holds the last name received per strip and is seeded with an empty string for every port
        /// channel index.
        /// </summary>
        private readonly Dictionary<int, string> channelNames = Enumerable.Range( 0, NumPortChannels ).ToDictionary( h => h, h => string.Empty );
        private readonly Dictionary<int, string> centreLabels = Enumerable.Range( 0, NumPortChannels ).ToDictionary( h => h, h => string.Empty );
        private string centreScribble = string.Empty;

        public HuiProtocolHandler( IDawControlInterface controller, bool isMaster )
        {
            Controller = controller;
            IsMaster = isMaster;
            controllerMessageProcessor = new HuiControllerMessageProcessor( this );
            timecodeMessageProcessor = new HuiTimecodeMessageProcessor();
            metersHandler = new HuiMetersHandler( this );
        }

        internal HuiTimecodeMessageProcessor TimecodeProcessor => timecodeMessageProcessor;
        internal bool ShowBitmap => IsMaster;

        /// <summary> Sends a <b>Daw</b> <b>Control</b> message to the port. </summary>
        /// <param name="channel"> The channel the message refers to. </param>
        /// <param name="msg"> The message to send. </param>
        /// <param name="value"> The value to be associated with the message. </param>
        /// <param name="tallyExpected">
        /// (Fader Messages)
        /// True if a fader value has been sent to the <b>DAW</b>.
        /// </param>
        /// <param name="valueForTally">
        /// Always null for this protocol.
        /// </param>
        protected override void SendMessage( int channel, DawControlMessage msg, DawControlValue value, out bool? tallyExpected, out DawControlValue valueForTally )
        {
            // Assigned before the try so the out parameter is set on every path, including the
            // exception path.
            valueForTally = null;
            try
            {
                // The builder decides tallyExpected; a null sequence sends nothing but keeps the
                // builder's tally result.
                var sequence = sequenceBuilder.BuildSendMessageMidiSequence( channel, msg, value, out tallyExpected );
                if ( sequence != null ) SendMidiSequenceToPort( sequence );
            }
            catch ( Exception e )
            {
                traceSource.TraceEvent( TraceEventType.Error, 0, $"SendMessage threw: {e}" );
                // If the process is set to terminate on unhandled exceptions, the error is
                // rethrown after logging; otherwise the call returns normally with tallyExpected
                // null.
                if ( ProcessUtil.UnhandledExceptionsTerminateProcess ) throw;
                tallyExpected = null;
            }
        }

        /// <summary>
        /// The global:: prefix is required because inside PRIRORA.DawControl an unqualified
        /// DawControl resolves to this namespace, not to the top-level DawControl namespace holding
        /// HuiPortBehaviour and McuUtilities.
        /// </summary>
        public override OutgoingMessagePortBehaviour GetOutgoingMessagePortBehaviour( DawControlMessage msg ) => global::DawControl.HuiPortBehaviour.GetOutgoingBehaviour( msg );

        public override IncomingMessagePortBehaviour GetIncomingMessagePortBehaviour( DawControlMessage msg ) => global::DawControl.HuiPortBehaviour.GetIncomingBehaviour( msg );

        public override void ReceiveNoteOn( int channel, int note, int velocity ) => HandleActiveSense( note, velocity );

        public override void ReceiveNoteOff( int channel, int note, int velocity ) => HandleActiveSense( note, velocity );

        private void HandleActiveSense( int note, int velocity )
        {
            // Only the exact pair note 0, velocity 0 counts; for example, note 0 at velocity 127
            // or note 5 at velocity 0 is ignored.
            if ( velocity == 0 && note == 0 ) Controller.DawControlProtocolConnectionManager.ReceivedActiveSense();
        }

        /// <summary>
        /// The MIDI channel is ignored here and for control changes; only the note or controller
        /// number and its value are passed on.
        /// </summary>
        public override void ReceiveAfterTouch( int channel, int note, int pressure ) => metersHandler.HandleMeteringMessageFromAfterTouch( note, pressure );

        public override void ReceiveController( int channel, int controller, int value ) => controllerMessageProcessor.ProcessControllerMessage( controller, value );

        public override void ReceiveQuarterFrame( byte[] data )
        {
        }

        public override void ReceiveRealtimeSystemExclusive( byte[] data )
        {
        }

        public override void ReceiveDawSystemExclusive( byte[] data )
        {
            if ( data == null )
            {
                traceSource.TraceEvent( TraceEventType.Error, 0, "ReceiveDawSystemExclusive: null data." );
                return;
            }

            var dataLength = data.Length;

            // A message is handled only if it has at least 6 bytes and bytes 2, 3 and 4 match
            // McuUtilities.SysExHeaderBytes[3], HuiClientId and HuiSchema; byte 5 then picks the
            // command, and unmatched messages are dropped without logging.
            if ( dataLength >= 6 && data[ 2 ] == global::DawControl.McuUtilities.SysExHeaderBytes[ 3 ] && data[ 3 ] == HuiClientId && data[ 4 ] == HuiSchema )
            {
                if ( data[ 5 ] == HuiSysExCmdChanName )
                {
                    var nameData = new byte[ HuiChanNameLength + 1 ];
                    // Byte 6 is the channel and the name starts at byte 7, so at least 8 bytes are
                    // needed and a 7-byte message is logged as invalid. With 11 or more bytes, 4
                    // name bytes are copied and the rest ignored; with 9 bytes only 2 are copied,
                    // and the remaining buffer bytes stay zero.
                    if ( dataLength > 7 )
                    {
                        Array.Copy( data, 7, nameData, 0, Math.Min( HuiChanNameLength, dataLength - 7 ) );
                        nameData[ HuiChanNameLength ] = NullChar;

                        // Any byte the helper replaces with '_' is logged, but the cleaned name is
                        // still used.
                        AsciiStringUtils.ReplaceNonChars( nameData, ( byte )'_', out var replacedCharFound );
                        if ( replacedCharFound ) traceSource.TraceEvent( TraceEventType.Error, 0, "SysEx chan name contained invalid chars. Converted to: {0}", nameData.AsString() );

                        // The channel is checked only after cleanup, so a channel above 8 can
                        // still log replaced characters yet updates nothing.
                        var chan = data[ 6 ];
                        if ( chan < HuiNumChannels )
                        {
                            var channelName = AsciiStringUtils.ByteArrayToString( nameData );
                            channelNames[ chan ] = channelName;
                            InvokeActionHandler( DawControlMessage.ChName, chan, new StringDawControlValue( channelNames[ chan ] ) );
                        }
                        else if ( chan == HuiNumChannels )
                        {
                            centreScribble = AsciiStringUtils.ByteArrayToString( nameData );
                            InvokeActionHandler( DawControlMessage.CentreScribble, 0, new StringDawControlValue( centreScribble ) );
                        }
                    }
                    else
                    {
                        traceSource.TraceEvent( TraceEventType.Error, 0, "Received invalid chan/centre scrib DAW SysEx with length {0}", dataLength );
                    }
                }
                else if ( data[ 5 ] == HuiSysExCmdCentreLabels )
                {
                    HandleCentreLabels( data, 6, dataLength );
                }
                else if ( data[ 5 ] == HuiSysExCmdTimecode && ShowBitmap )
                {
                    // The processor reads digits from byte 6 onward; the string is then rebuilt
                    // from its stored bytes and raised on channel 0.
                    TimecodeProcessor.UpdateTimecodeStringFromSysExData( data );
                    InvokeActionHandler( DawControlMessage.Timecode, 0, new StringDawControlValue( TimecodeProcessor.GetCurrentTimecodeString() ) );
                }
            }
        }

        /// <summary>
        /// Parses a run of label records, each an index byte followed by printable text. Any byte
        /// outside 32..127 closes the current label and becomes the next index, and the end of the
        /// data also closes it. Example: bytes 0x02 'A' 'B' 'C' first close nothing because the
        /// index is still -1, then set index 2 and collect "ABC". At the end, "ABC" is stored in
        /// centreLabels[2] and raised as CsLabel3.
        /// </summary>
        private void HandleCentreLabels( byte[] sysExData, int startIndex, int dataLength )
        {
            var labelData = new byte[ HuiCentreLabelMaxLength ];
            var labelChrsCount = 0;
            var index = startIndex;
            // A value of -1 means no index byte has been seen, so printable bytes before the first
            // index byte are collected but never stored.
            var labelIndex = -1;
            while ( index < dataLength )
            {
                bool endOfData;

                var data = sysExData[ index++ ];
                if ( data >= ' ' && data <= ( char )127 )
                {
                    // Overflow returns at once, dropping this label and any later ones, while
                    // labels already stored and raised from this message remain.
                    if ( labelChrsCount < HuiCentreLabelMaxLength )
                        labelData[ labelChrsCount++ ] = data;
                    else
                    {
                        traceSource.TraceEvent( TraceEventType.Error, 0, "HandleCentreLabels: label length too long." );
                        return;
                    }

                    endOfData = index == dataLength;
                }
                else
                {
                    endOfData = true;
                }

                if ( endOfData )
                {
                    if ( labelIndex >= 0 && labelIndex <= 7 )
                    {
                        // Marks the end of the current text in a buffer that may still hold bytes
                        // from an earlier, longer label; a full 40-byte label has no room and
                        // holds only its own bytes.
                        if ( labelChrsCount < HuiCentreLabelMaxLength ) labelData[ labelChrsCount ] = NullChar;
                        var label = AsciiStringUtils.ByteArrayToString( labelData );
                        centreLabels[ labelIndex ] = label;
                        
                        switch ( labelIndex )
                        {
                            case 0:
                                InvokeActionHandler( DawControlMessage.CsLabel1, 0, new StringDawControlValue( centreLabels[ 0 ] ) );
                                break;
                            case 1:
                                InvokeActionHandler( DawControlMessage.CsLabel2, 0, new StringDawControlValue( centreLabels[ 1 ] ) );
                                break;
                            case 2:
                                InvokeActionHandler( DawControlMessage.CsLabel3, 0, new StringDawControlValue( centreLabels[ 2 ] ) );
                                break;
                            case 3:
                                InvokeActionHandler( DawControlMessage.CsLabel4, 0, new StringDawControlValue( centreLabels[ 3 ] ) );
                                break;
                            case 4:
                                InvokeActionHandler( DawControlMessage.CsLabel5, 0, new StringDawControlValue( centreLabels[ 4 ] ) );
                                break;
                            case 5:
                                InvokeActionHandler( DawControlMessage.CsLabel6, 0, new StringDawControlValue( centreLabels[ 5 ] ) );
                                break;
                            case 6:
                                InvokeActionHandler( DawControlMessage.CsLabel7, 0, new StringDawControlValue( centreLabels[ 6 ] ) );
                                break;
                            case 7:
                                InvokeActionHandler( DawControlMessage.CsLabel8, 0, new StringDawControlValue( centreLabels[ 7 ] ) );
                                break;
                        }
                    }

                    labelIndex = data;

                    labelChrsCount = 0;
                }
            }
        }
    }
}
