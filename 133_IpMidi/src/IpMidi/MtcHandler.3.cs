/*
 * Receives MIDI input as an IMidiInterface but acts only on quarter frames and real-time system
 * exclusive messages; the other callbacks do nothing. Quarter frames and full-frame messages are
 * handed to a TimecodeFrameBuilder, whose TimecodeBuilt event is forwarded as TimecodeReceived.
 * Locate messages are decoded by MidiSelvoRioMessageProcessor and raised at once without passing
 * through the builder. Malformed messages are traced and dropped.
 */
using System;
using System.Diagnostics;
using System.Xml.Serialization;
using PRIRORA.IpMidi;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.UtilsLib;

namespace IpMidi
{
	internal class MtcHandler: IMidiInterface
	{
        #region Fields

        private static readonly SeverityTraceSource trace = new SeverityTraceSource( "MtcHandler" );
        /// <summary>
        /// Static, so every instance shares one throttle on error traces for malformed messages.
        /// </summary>
        private static readonly HotThrottler throttler = new HotThrottler( 0.05, 1000, 0.5 );
        private readonly TimecodeFrameBuilder frameBuilder = new TimecodeFrameBuilder();
        private MidiHandler midiHandler;

        #endregion Fields

        #region Constructors

        public MtcHandler()
        {
            this.frameBuilder.TimecodeBuilt += this.OnTimecodeBuilt;
        }

        #endregion Constructors

        #region Event handling

        public event EventHandler<TimecodeEventArgs> TimecodeReceived;

        #endregion Event handling

        #region Properties

        public MidiHandler MidiHandler
		{
			get { return this.midiHandler; }
			set { this.midiHandler = value; }
		}

		#endregion Properties

		#region Public Methods

		public void ReceiveNoteOn(int channel, int note, int velocity)
		{
		}

		public void ReceiveNoteOff(int channel, int note, int velocity)
		{
		}

		public void ReceiveAfterTouch(int channel, int note, int pressure)
		{
		}

		public void ReceiveController(int channel, int controller, int value)
		{
		}

		public void ReceiveChannelPressure(int channel, int value)
		{
		}

		public void ReceivePitchWheel(int channel, int controller, int value)
		{
		}

		public void ReceiveQuarterFrame(byte[] data)
		{
            trace.TraceEvent( TraceEventType.Information, 0, "Received QuarterFrame message." );

            this.frameBuilder.ProcessQuarterFrame(data);
		}

		public void ReceiveRetransmit(byte[] data)
		{
		}

		public void ReceiveRealtimeSystemExclusive(byte[] data)
		{
			// Only messages whose second byte is 127 are examined; any other message is ignored
			// without a trace.
			if (data.Length > 1 && data[1] == 127)
			{
				// Bytes 2 and 3 select the message kind, so a shorter message is rejected with a
				// throttled error.
				if (data.Length < 4)
				{
					if (!throttler.ShouldThrottle())
					{
                        trace.TraceEvent( TraceEventType.Error, 0, "Real time system exclusive message has too few bits." );
                    }
					return;
				}

				if (data[2] == 1)
				{
					if (data[3] == 1)
					{
                        trace.TraceEvent( TraceEventType.Information, 0, "Received full timecode message." );

                        // Full-frame bytes 4 to 7 are read, so exactly eight bytes are required.
                        const int desiredBits = 7 + 1;
						if (data.Length != desiredBits)
						{
							if (!throttler.ShouldThrottle())
							{
								trace.TraceEvent(TraceEventType.Error, 0, string.Format( "Full frame message length should be {0} but is {1}", desiredBits, data.Length ) );
                            }
							return;
						}
						this.frameBuilder.ProcessFullFrame(data[4], data[5], data[6], data[7]);
					}
				} else if (data[3] == 68)
				{
                    trace.TraceEvent( TraceEventType.Information, 0, "Received MMC Locate message." );

                    // Any length other than eleven is traced at information level, but only
                    // lengths under ten are rejected, because byte 9 is the last byte read; a ten-
                    // or twelve-byte message is still parsed.
                    const int desiredBits = 7 + 4;
					if (data.Length != desiredBits)
					{
                        trace.TraceEvent( TraceEventType.Information, 0, string.Format( "Locate message length should be {0} but is {1}", desiredBits, data.Length ) );

                        if (data.Length < 10)
                        {
                            return;
                        }
                    }
                    TimecodeEventArgs sbp = MidiSelvoRioMessageProcessor.ParseTimecode(data[6], data[7], data[8], data[9]);
					this.RaiseTimecodeReceived( sbp );
                }
			}
		}

		public void ReceivePriroraSystemExclusive(byte[] data)
		{
		}
        public void ReceiveDawSystemExclusive(byte[] data)
        {
        }
        #endregion Public Methods

        #region Event handling

        /// <summary>
        /// Lets timecodes from the builder reach subscribers through the same TimecodeReceived
        /// event as locate timecodes.
        /// </summary>
        private void OnTimecodeBuilt(object sender, TimecodeEventArgs e)
        {
             RaiseTimecodeReceived( e );
        }

        private void RaiseTimecodeReceived(TimecodeEventArgs e)
        {
            // With no subscribers, nothing is raised.
            TimecodeReceived?.Invoke( this, e );
        }
        #endregion Event handling
    }
}
