using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.Linq;
using System.Threading;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.SyncCardInterface;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Components for managing interaction with the timecode port on the Sync Card.
    /// Most messages that are sent to the Sync Card must go via the TimecodePort.
    /// </summary>
    public sealed class TimecodePort
    {
        private static readonly SeverityTraceSource _logger = new SeverityTraceSource("SyncCard.TimecodePort");

        /// <summary>
        /// The Timecode keeps track of the Sync Card's internal timecode.  It is updated with once-per-frame messages
        /// from the Sync Card.
        /// 
        ///  This value is updated in FormatStream() after the OncePerFrameData event is generated.
        /// </summary>
        private Timecode _lastInternallyGeneratedTimecode = new Timecode(CFrameRate.DefaultFrameRate, "00:00:00:00");

        /// <summary>
        /// This is the count of the number of consecutive Timecodes which are exactly 2 frames on from the previously
        /// reported one; each of these is moved back one frame, up to 25 in a row. This value is reset to zero when the
        /// once-per-frame timecode is not 2 frames on from the previous time code.
        ///
        /// This value is updated in FormatStream() before the OncePerFrameData event is generated.
        /// </summary>
        private int _backToBackCount;

        /// <summary>
        /// The last once-per-frame event data, for debugging
        /// </summary>
        private OncePerFrameDataEventArgs _lastOncePerFrameData;

        private CFrameRate _currentFrameRate = new CFrameRate( eFrameRate.FPS24 );

        /// <summary>
        /// The last timecode source that was requested
        /// </summary>
        private TimecodeSourceNames _lastTimecodeSource;

        private readonly IProvidesPortComms _commsProvider;

        private readonly List<eFrameRate> _supportedInternalFrameRates;

        public TimecodePort( IProvidesPortComms commsProvider )
        {
            _commsProvider = commsProvider;
            _supportedInternalFrameRates = SyncCardConstants.SupportedInternalFrameRates.ToList();
        }

        /// <summary>
        /// Sets the timecode generator reference
        /// This method shall use ExitPackage to write the data to EEPROM
        /// </summary>
        public bool WriteTimecodeGeneratorReferenceToEeprom( TimecodeGeneratorReference tcGenRef )
        {
            var bytes = new byte[1];
            bytes[0] |= (byte) tcGenRef;
            return ExitPackage( 2, bytes );
        }

        /// <summary>
        /// Sets the generator standard
        /// This method shall use ExitPackage to write the data to EEPROM
        /// </summary>
        public bool WriteGeneratorStandardToEeprom( TimecodeGeneratorStandard tcStd )
        {
            var bytes = new byte[1];
            bytes[0] |= (byte) tcStd;
            return ExitPackage( 0, bytes );
        }

        /// <summary>
        /// Sets the sync-card master machine
        /// This method shall use ExitPackage to write the data to EEPROM
        /// </summary>
        public bool WriteMasterMachineToEeprom( MasterMachine master )
        {
            var bytes = new byte[1];
            bytes[0] |= (byte) master;
            return ExitPackage( 1, bytes );
        }

        /// <summary>
        /// Sets the sync-card midi controller or midi device
        /// This method shall use ExitPackage to write the data to EEPROM
        /// </summary>
        public bool WriteMidiControllerOrDeviceToEeprom( MidiControllerOrDevice controllerOrDevice )
        {
            var bytes = new byte[1];
            bytes[0] |= (byte)controllerOrDevice;
            return ExitPackage(48, bytes);
        }

        /// <summary>
        /// Sets the sync-card midi timecode enable or disable
        /// This method shall use ExitPackage to write the data to EEPROM
        /// </summary>
        public bool WriteMidiTimecodeEnableToEeprom( MidiTimeCodeEnableDisable midiTimecodeEnable )
        {
            var bytes = new byte[1];
            bytes[0] |= (byte)midiTimecodeEnable;
            return ExitPackage(49, bytes);
        }

        /// <summary>
        /// Sets the sync-card midi position
        /// This method shall use ExitPackage to write the data to EEPROM
        /// </summary>
        public bool WriteMidiPositionToEeprom( MidiPosition midiPosition )
        {
            var bytes = new byte[1];
            bytes[0] |= (byte)midiPosition;
            return ExitPackage(50, bytes);
        }

        /// <summary>
        /// Construct an EXIT package and send it.
        /// </summary>
        /// <param name="mode">The mode.</param>
        /// <param name="data">The data.</param>
        /// <returns>True if the message was acknowledged</returns>
        private bool ExitPackage( byte mode, byte[] data )
        {
            // The EXIT package payload is the mode byte followed by the data bytes. The mode
            // selects which EEPROM field is written, for example 0 standard, 1 master, 2 generator
            // reference, or 48 to 50 MIDI settings.
            var msg = SyncCardTxMessage.Allocate( 6 );
            msg.AddByte( mode );
            msg.AddBuffer( data, 0, (byte)data.Length );
            msg.End();
            
            _logger.TraceEvent(TraceEventType.Information, 0, "WriteConfigDataToEeprom: {0}", msg);

            // The message is returned to the pool only after the send has finished with it.
            var result = _commsProvider.SendMessageWithAckToHardware( msg );
            SyncCardTxMessage.Return( msg );

            //We give the card its chance to update EEPROM:
            Thread.Sleep( 1000 );
            // The result reflects only the acknowledgement, not whether the EEPROM write
            // completed.
            return result;
        }

        /// <summary>
        /// Request the reader timecode from the SyncCard
        /// </summary>
        /// <returns>Timecode instance initialialized with values read from the SyncCard. null on failure.</returns>
        public Timecode RequestTimecodeReaderPosition()
        {
            var msg = SyncCardTxMessage.Allocate( 35 );
            msg.End();

            // The request goes to destination 35 and the reply is expected on 131. A null response
            // means no reply, and the method returns null without decoding.
            var response = _commsProvider.SendMessageToHardwareAndAwaitResponse( msg, 131 );
            SyncCardTxMessage.Return( msg );
            if ( response == null )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, "RequestTimecodeReaderPosition: failed to get reader position." );
                return null;
            }

            // The reply is decoded with the frame rate last reported or set, not with a rate
            // carried in the reply.
            var tc = TimecodeConvert.SyncCardDataToTimecode( _currentFrameRate, response.PayloadBuffer );
            // The response goes back to the pool only after it has been decoded.
            SyncCardRxMessage.Return( response );
            return tc;
        }

        /// <summary>
        /// Request the generator timecode from the SyncCard
        /// </summary>
        /// <returns>Timecode instance initialized with values read from the SyncCard. null on failure.</returns>
        public Timecode RequestTimecodeGeneratorPosition()
        {
            var msg = SyncCardTxMessage.Allocate( 36 );
            msg.End();

            // The request goes to destination 36 and the reply is expected on 132. The generator
            // and reader requests differ only in these IDs.
            var response = _commsProvider.SendMessageToHardwareAndAwaitResponse( msg, 132 );
            SyncCardTxMessage.Return( msg );
            if ( response == null )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, "RequestTimecodeGeneratorPosition: failed to get generator position." );
                return null;
            }

            var tc = TimecodeConvert.SyncCardDataToTimecode( _currentFrameRate, response.PayloadBuffer );
            SyncCardRxMessage.Return( response );
            return tc;
        }

        /// <summary>
        /// Send a control command to the Sync Card, determining the size and structure of the payload from the command type
        /// 
        /// Commands fall into one of three categories: 0 data bytes, 1 data byte or 4 bytes of timecode.
        /// </summary>
        private bool InsertControl(GenericCmdObj commandToSend)
        {
            byte length;

            // Figure out how many data bytes are in the payload for this command.
            switch ( commandToSend.Command )
            {
                case GenericCommands.Stop:
                case GenericCommands.Pause:
                case GenericCommands.Play:
                case GenericCommands.RvsPlay:
                case GenericCommands.FastFwd:
                case GenericCommands.FastReverse:
                case GenericCommands.ChaseOn:
                case GenericCommands.Unlace:
                case GenericCommands.Eject:
                case GenericCommands.RecordOn:
                case GenericCommands.EditOn:
                case GenericCommands.EditOff:
                case GenericCommands.AutoRecord:
                case GenericCommands.Rehearse:
                case GenericCommands.Review:
                    length = 0;
                    break;
                case GenericCommands.ProgPlay:
                case GenericCommands.Jog:
                case GenericCommands.Shuttle:
                case GenericCommands.Variplay:
                    length = 1;
                    break;
                case GenericCommands.Locate:
                case GenericCommands.SetOffset:
                    length = 4;
                    break;
                case GenericCommands.RecPreset:
                    // For RecPreset the whole Data array is sent, and its length is truncated to a
                    // byte. This requires Data to be non-null.
                    length = (byte)commandToSend.Data.Length;
                    break;
                default:
                    // An unlisted command throws rather than sending a payload of the wrong size.
                    throw new ArgumentOutOfRangeException( "commandToSend" );
            }

            // Destination becomes the message ID, so the command byte is the first payload byte.
            var msg = SyncCardTxMessage.Allocate( commandToSend.Destination );
            msg.AddByte( (byte)commandToSend.Command );
            // A fixed-length command with null Data is sent with the command byte alone, not
            // padded to its declared length.
            if ( length != 0 && commandToSend.Data != null )
            {
                msg.AddBuffer( commandToSend.Data, 0, length );
            }
            msg.End();

            var result = _commsProvider.SendMessageWithAckToHardware( msg );
            if ( !result ) // Log failures only - successes logged by SendMessageTo...() methods 
            {
                _logger.TraceEvent(TraceEventType.Error, 0, "Failed to send generic command");
            }
            SyncCardTxMessage.Return( msg );

            return result;
        }

        public bool StartStopQuarterFrame( bool start )
        {
            var msg = SyncCardTxMessage.Allocate( 9 );
            msg.AddByte( start ? (byte)1 : (byte)0 );
            msg.End();

            // This writes to the console rather than the trace source.
            Console.WriteLine( $"StartStopQuaterFrame sends {msg}" );

            // Unlike EEPROM and transport commands, this send does not wait for an
            // acknowledgement.
            var result = _commsProvider.SendMessageToHardware( msg );
            SyncCardTxMessage.Return( msg );

            return result;
        }

        #region Transport commands

        public bool Play()
        {
            var cmd = new GenericCmdObj( GenericCommands.Play, 0 );
            return InsertControl( cmd );
        }

        public bool Stop()
        {
            var cmd = new GenericCmdObj( GenericCommands.Stop, 0 );
            return InsertControl( cmd );
        }

        public bool RevPlay()
        {
            var cmd = new GenericCmdObj( GenericCommands.RvsPlay, 0 );
            return InsertControl( cmd );
        }

        public bool ResetTimecode()
        {
            // Locates to 00:00:00:00 at the current frame rate.
            return Locate( new Timecode( _currentFrameRate, 0, 0, 0, 0 ) );
        }
        #endregion Commands

        public bool Locate( Timecode timecode )
        {
            var cmd = new GenericCmdObj( GenericCommands.Locate, 0 )
            {
                Data = TimecodeConvert.TimecodeToSyncCardData( new TimeFromTimecode( _currentFrameRate, timecode ) )
            };
            return InsertControl( cmd );
        }

        public event EventHandler<OncePerFrameDataEventArgs> ReceivedOncePerFrameData;

        internal void FormatStream( SyncCardRxMessage msg )
        {
            // The payload is read into args before the message is returned to its pool. Anything
            // that reads msg must come before Return.
            var args = new OncePerFrameDataEventArgs( msg.PayloadBuffer );
            // After Return the message may be reused, so msg must not be touched below this line.
            SyncCardRxMessage.Return(msg);
            
            // A frame that lands exactly two on from the last one is pulled back by one and
            // counted. For example, last 100 and now 102 becomes 101. At most 25 in a row are
            // pulled back, so a steady run of skips resyncs to the card's value on the 26th.
            if ( args.Timecode.FrameNumber == _lastInternallyGeneratedTimecode.FrameNumber + 2 && _backToBackCount < 25 )
            {
                // This adjusts args before subscribers see it, so handlers get the corrected
                // frame.
                args.Timecode.BackOneFrame();
                _backToBackCount++;
            }
            else
            {
                _backToBackCount = 0;
            }

            // Every once-per-frame message overrides the frame rate, including one set by
            // SendFrameRate, so decoding of later position messages follows what the card reports.
            _currentFrameRate = args.FrameRate;
            ReceivedOncePerFrameData?.Invoke( this, args );
            // This stores a clone, so a subscriber that alters args.Timecode later does not shift
            // the reference used for the next two-frame comparison.
            _lastInternallyGeneratedTimecode = (Timecode)( args.Timecode.Clone() );
            _lastOncePerFrameData = args;
        }

        public event EventHandler<TimecodePositionEventArgs> ReceivedTcReaderPosition;

        internal void ExtractControl( SyncCardRxMessage msg )
        {
            // Only four-byte timecode payloads are accepted. Other sizes return msg to the pool
            // and return.
            if ( msg.PayloadLength != 4 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }
            var args = new TimecodePositionEventArgs( msg.PayloadBuffer, _currentFrameRate );
            SyncCardRxMessage.Return( msg );

            ReceivedTcReaderPosition?.Invoke( this, args );
        }

        public event EventHandler<TimecodePositionEventArgs> ReceivedTcGeneratorPosition;

        internal void ConnectPath( SyncCardRxMessage msg )
        {
            if ( msg.PayloadLength != 4 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }
            var args = new TimecodePositionEventArgs( msg.PayloadBuffer, _currentFrameRate );
            SyncCardRxMessage.Return( msg );

            ReceivedTcGeneratorPosition?.Invoke( this, args );
        }

        public event EventHandler<TimecodePositionEventArgs> ReceivedRs422MachinePosition;

        internal void SearchVector( SyncCardRxMessage msg )
        {
            if ( msg.PayloadLength != 4 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }
            var args = new TimecodePositionEventArgs( msg.PayloadBuffer, _currentFrameRate );
            SyncCardRxMessage.Return( msg );

            ReceivedRs422MachinePosition?.Invoke( this, args );
        }

        public event EventHandler<Rs422MachineIdNameEventArgs> ReceivedRs422MachineIdName;

        internal void EditSymbol( SyncCardRxMessage msg )
        {
            // The ID and name payload must be exactly eight bytes. Otherwise msg is returned to
            // the pool.
            if ( msg.PayloadLength != 8 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }
            var args = new Rs422MachineIdNameEventArgs( msg.PayloadBuffer );
            SyncCardRxMessage.Return( msg );

            ReceivedRs422MachineIdName?.Invoke( this, args );
        }

        public event EventHandler<TrackArmDataEventArgs> ReceivedGenTrackArmData;

        internal void DeploySymbol( SyncCardRxMessage msg )
        {
            // An empty payload is ignored and msg is returned to the pool.
            if ( msg.PayloadLength < 1 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }
            var args = new TrackArmDataEventArgs( msg.PayloadBuffer );
            SyncCardRxMessage.Return( msg );

            ReceivedGenTrackArmData?.Invoke( this, args );
        }

        public event EventHandler<TrackArmDataEventArgs> ReceivedRs422TrackArmData;

        internal void DetachAction( SyncCardRxMessage msg )
        {
            if ( msg.PayloadLength < 1 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }
            var args = new TrackArmDataEventArgs( msg.PayloadBuffer );
            SyncCardRxMessage.Return( msg );

            ReceivedRs422TrackArmData?.Invoke( this, args );
        }

        public event EventHandler<QuarterFrameTimingEventArgs> ReceivedQuarterFrameTimingData;

        internal void DisconnectFunction( SyncCardRxMessage msg )
        {
            // Quarter-frame timing carries exactly one byte.
            if ( msg.PayloadLength != 1 )
            {
                SyncCardRxMessage.Return( msg );
                return;
            }

            var args = new QuarterFrameTimingEventArgs( msg.PayloadBuffer );
            SyncCardRxMessage.Return( msg );

            ReceivedQuarterFrameTimingData?.Invoke( this, args );
        }

        /// <summary>
        /// Requests that the sync-card sets it's frame rate to the given value.
        /// 
        /// Only call this method when you definitely want to change the frame rate 
        /// of the Sync Card, as this will EEPROM it.
        /// </summary>
        /// <param name="requested">Requested frame rate</param>
        /// <returns>True for success</returns>
        public bool SendFrameRate( eFrameRate requested )
        {
            // FindIndex returns -1 when the rate is not in the supported list, and then nothing
            // is written. The list order decides the standard value
            // sent, so reordering SyncCardConstants.SupportedInternalFrameRates changes what the
            // card receives.
            var index = _supportedInternalFrameRates.FindIndex( x => x == requested );
            if ( index < 0 )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, $"SendFrameRate: Unsupported frame rate [{requested}]" );
                return false;
            }
            var standard = (TimecodeGeneratorStandard)index;
            if ( !WriteGeneratorStandardToEeprom( standard ) )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, "SendFrameRate: Failed to set Generator Standard field in EEPROM" );
                return false;
            }
            // The local frame rate changes only after the card acknowledges, so on failure later
            // timecode decoding keeps using the previous rate.
            _currentFrameRate = new CFrameRate( requested );
            return true;
        }

        /// <summary>
        /// Sets the timecode source, puts the configuration details in EEPROM 
        /// and keep them in a local variable.
        /// 
        /// Only call this method when you definitely want to change timecode source (EEPROM-ed)
        /// </summary>
        /// <param name="source">Requested source</param>
        /// <returns>True for success</returns>
        public bool SendTimecodeSource( TimecodeSourceNames source )
        {
            // The source is checked against the card's supported list before anything is written
            // to EEPROM.
            if ( !TimecodeSourceNamesHelper.ValidSourceToSet( source, SyncCardConstants.SupportedSourceNames ) )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, $"SendTimecodeSource: Not a valid source to set for the Sync Card: [{source}]" );
                return false;
            }

            MasterMachine masterMachine;
            TimecodeGeneratorReference generatorReference;
            switch ( source )
            {
                // Each source maps to a master machine and a generator reference: an external source is
                // the timecode reader's LTC, the internal one the card's own generator on its crystal.
                case TimecodeSourceNames.External:
                    masterMachine = MasterMachine.Reader;
                    generatorReference = TimecodeGeneratorReference.Ltc;
                    break;
                case TimecodeSourceNames.Internal:
                    masterMachine = MasterMachine.Generator;
                    generatorReference = TimecodeGeneratorReference.Xtal;
                    break;
                default:
                    _logger.TraceEvent( TraceEventType.Error, 0, $"SendTimecodeSource: Invalid source '{source}' for EEPROM config" );
                    return false;
            }

            // The master machine is written first. If the reference write then fails, EEPROM keeps
            // the new master with the old reference, and _lastTimecodeSource is left unchanged.
            if ( !WriteMasterMachineToEeprom( masterMachine ) )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, "SendTimecodeSource: Failed to set Master Type field in EEPROM" );
                return false;
            }
            if ( !WriteTimecodeGeneratorReferenceToEeprom( generatorReference ) )
            {
                _logger.TraceEvent( TraceEventType.Error, 0, "SendTimecodeSource: Failed to set Generator Reference field in EEPROM" );
                return false;
            }

            // This records only the last successful request. It is not read back from the card.
            _lastTimecodeSource = source;
            return true;
        }

        public void Show( string preamble )
        {
            Console.WriteLine( $"{preamble}Current frame rate: {_currentFrameRate}" );
            Console.WriteLine( $"{preamble}Last requested timecode source: {_lastTimecodeSource}" );
            Console.WriteLine( $"{preamble}Valid timecode sources: [{SyncCardConstants.SupportedSourceNames}]" );
            Console.WriteLine( preamble + "Internal frame rates available: [" + _supportedInternalFrameRates.AsString() + "]" );
            // _lastInternallyGeneratedTimecode is never null here. It starts at 00:00:00:00 at the
            // default rate until the first frame arrives.
            Console.WriteLine( preamble + "Last timecode value received: " + _lastInternallyGeneratedTimecode?.ToString( _currentFrameRate.ToEnum() ) );
            Console.WriteLine( $"{preamble}Back last count: {_backToBackCount}" );
            Console.WriteLine( preamble + "Last once-per-frame message: " + ( _lastOncePerFrameData == null ? "No once per frame message received" : "" ) );
            _lastOncePerFrameData?.Show( preamble + "  " );
        }
    }
}
