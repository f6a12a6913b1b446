/*
 * Receives MIDI input through the IMidiInterface callbacks and turns MIDI timecode into
 * TimecodeReceived events. Only quarter frames and realtime system exclusive messages are acted
 * on. Quarter frames and full frame messages go to a TimecodeFrameBuilder, whose FrameBuilt events
 * are re-raised here. MMC locate messages are decoded by MidiSelvoRioMessageProcessor and raised
 * directly. After a locate, quarter frames are dropped for LocateIgnoreWindowMs, tracked through
 * lastLocateTick, and error logs are written only when a throttler's ShouldThrottle returns false.
 */
using System;
using System.Linq;
using System.Security;
using System.Diagnostics;

using PRIRORA.Severity;
using PRIRORA.UtilsLib;
using PRIRORA.NetworkUtilsLib;
using PRIRORA.MidiIOLib;
using PRIRORA.IpMidi;
using PRIRORA.TalbeVikLib;

namespace IpMidi
{
    class MtcHandler : PRIRORA.IpMidi.IMidiInterface
    {
        public event EventHandler<MtcTimecodeEventArgs> TimecodeReceived;

        static readonly SeverityTraceSource trace = new SeverityTraceSource("MtcHandler");

        /// <summary>
        /// Shared by all instances for the malformed system exclusive logs; the log for ignored
        /// quarter frames has its own per-instance throttler, which each locate resets.
        /// </summary>
        static readonly HotThrottler errorThrottler = new HotThrottler(
            0.05, 1000, 0.5);

        readonly TimecodeFrameBuilder frameBuilder;
        /// <summary>
        /// Environment.TickCount at the last locate, or null when none is pending; it is cleared
        /// once a quarter frame is accepted, so later quarter frames skip the time check.
        /// </summary>
        int? lastLocateTick;
        const int LocateIgnoreWindowMs = 80; // Quarter frames arriving this soon after a locate are ignored.
        readonly HotThrottler ignoredQuarterFrameThrottler;
        MidiHandler midiHandler;

        public MtcHandler()
        {
            this.frameBuilder = new TimecodeFrameBuilder();
            // Timecodes built from quarter frames and full frame messages reach subscribers only
            // through this handler.
            this.frameBuilder.FrameBuilt += this.OnFrameBuilt;
            this.ignoredQuarterFrameThrottler = new HotThrottler(0.1, 1100, 0.2);
        }

        public MidiHandler MidiHandler
        {
            get { return this.midiHandler; }
            set { this.midiHandler = value; }
        }

        public void ReceiveNoteOn(
            int channel,
            int note,
            int velocity)
        {
            // Not handled
        }

        public void ReceiveNoteOff(
            int channel,
            int note,
            int velocity)
        {
            // Not handled
        }

        public void ReceiveAfterTouch(
            int channel,
            int note,
            int pressure)
        {
            // Not handled
        }

        public void ReceiveController(
            int channel,
            int controller,
            int value)
        {
            // Not handled
        }

        public void ReceiveChannelPressure(
            int channel,
            int value)
        {
            // Not handled
        }

        public void ReceivePitchWheel(
            int channel,
            int controller,
            int value)
        {
            // Not handled
        }

        public void ReceiveQuarterFrame(
            byte[] data)
        {
            trace.TraceEvent(TraceEventType.Information, 0, "Received QuarterFrame message.");

            // Example: after a locate at tick 1000, a quarter frame at 1050 is ignored, while one
            // at 1080 or later is accepted.
            if(this.IsWithinLocateWindow())
            {
                if (!this.ignoredQuarterFrameThrottler.ShouldThrottle())
                {
                    trace.TraceEvent(TraceEventType.Information, 0,
                           "Ignoring quarter frame message after having recently received a locate message.");
                }
                return;
            }

            // Reached only outside the window, so the first accepted quarter frame ends the locate
            // window until the next locate arrives.
            this.lastLocateTick = null;
            this.frameBuilder.ProcessQuarterFrame(data);
        }

        public void ReceiveRetransmit(
            byte[] data)
        {
            // Not handled
        }

        public void ReceiveRealtimeSystemExclusive(
            byte[] data)
        {
            // data[1] is the device ID and only 127 is handled; any other ID, or a message of one
            // byte or fewer, is ignored without a log.
            if (data.Length > 1 && data[1] == 127) // Check Device ID. 
            {
                // If locate required, must be at least 4 bytes long
                if (data.Length < 4) 
                {
                    if (!errorThrottler.ShouldThrottle())
                    {
                        trace.TraceEvent(TraceEventType.Error, 0, "Real time system exclusive message has too few bits.");
                    }
                    return; // Not enough data to do anything
                }
                // The full frame path needs data[2] and data[3] both equal to 1 and exactly eight
                // bytes, with bytes 4 to 7 giving hours with rate, minutes, seconds and frames.
                if (data[2] == 1) // Timecode Type
                {
                    if (data[3] == 1) // Command
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                            "Received full timecode message.");
                        int expectedLength = 8;
                        if( data.Length != expectedLength)
                        {
                            if (!errorThrottler.ShouldThrottle())
                            {
                                trace.TraceEvent(TraceEventType.Error, 0,
                                        string.Format("Full frame message length should be {0} but is {1}",
                                                      expectedLength, data.Length));
                            }
                            return;
                        }
                        this.frameBuilder.ProcessFullFrame(
                            data[4],
                            data[5],
                            data[6],
                            data[7]);
                    }
                }
                else if  (data[3] == 68) // MCC Command
                {
                    // Reached only when data[2] is not 1 and data[3] is 68; the locate position is
                    // read from data[6] through data[9].
                    trace.TraceEvent(TraceEventType.Information, 0,
                        "Received MMC Locate message.");
                    // Partial quarter frame state is discarded before the length check, so even a
                    // locate too short to read still resets the builder.
                    this.frameBuilder.Reset();
                    int expectedLength = 11;
                    if( data.Length != expectedLength)
                    {
                        trace.TraceEvent(TraceEventType.Information, 0,
                                string.Concat("Locate message length should be ", expectedLength,
                                              " but is ", data.Length));
                        // A ten-byte message is still used because its highest index read is 9;
                        // nine bytes or fewer returns without raising an event.
                        if (data.Length < expectedLength - 1)
                        {
                            return; // Not enough data to read the locate position
                        }
                    }
                    // These args carry IsPositionalLocate true, unlike those from the frame
                    // builder, which carry false.
                    MtcTimecodeEventArgs locateResult = MidiSelvoRioMessageProcessor.ParseLocate(
                        data[6],
                        data[7],
                        data[8],
                        data[9]);

                    // Record time locate message received for next call.
                    this.lastLocateTick = Environment.TickCount;
                    // Now we've received a locate message the hot throttler should fire.
                    this.ignoredQuarterFrameThrottler.ResetState();
                    this.RaiseTimecodeReceived(locateResult);
                }
            }
        }

        public void ReceivePriroraSystemExclusive(
            byte[] data)
        {
            // Not handled
        }


        public void ReceiveDawSystemExclusive(
            byte[] data)
        {
            // Not handled
        }

        bool IsWithinLocateWindow()
        {
            if (!this.lastLocateTick.HasValue)
            {
                return false;
            }
            // The difference is in milliseconds; a negative difference is treated as outside the
            // window by forcing it to int.MaxValue.
            int diff = Environment.TickCount - this.lastLocateTick.Value;
            if (diff<0)
            {
                diff = int.MaxValue;
            }
            return (diff < LocateIgnoreWindowMs);
        }

        void OnFrameBuilt(object sender, MtcTimecodeEventArgs e)
        {
            this.RaiseTimecodeReceived(e);
        }

        void RaiseTimecodeReceived(MtcTimecodeEventArgs e)
        {
            // The null-conditional invoke raises nothing when there are no subscribers.
            this.TimecodeReceived?.Invoke(this, e);
        }
    }
}
