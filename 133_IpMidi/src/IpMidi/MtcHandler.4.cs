/*
 * Receives MIDI input through IMidiInterface and turns timecode messages into TimecodeReceived
 * events. Quarter-frame bytes and full-frame system exclusive messages go to a
 * TimecodeFrameBuilder, and the builder's own event is forwarded. Locate messages skip the
 * builder: MidiSelvoRioMessageProcessor parses them and the event is raised at once. Note,
 * controller and the other channel callbacks accept their input and ignore it.
 */
namespace IpMidi
{
    using System;
    using System.Diagnostics;

    using PRIRORA.IpMidi;
    using PRIRORA.Severity;
    using PRIRORA.UtilsLib;

    internal class MtcHandler : IMidiInterface
    {
        private static readonly SeverityTraceSource Trace = new SeverityTraceSource("MtcHandler");

        /// <summary>
        /// Because it is static, every MtcHandler shares one throttle for its malformed-message
        /// error traces.
        /// </summary>
        private static readonly HotThrottler Hot95Throttler = new HotThrottler(0.05, 1000, 0.5);

        private readonly TimecodeFrameBuilder frameBuilder;

        private MidiHandler midiHandler;

        public MtcHandler()
        {
            this.frameBuilder = new TimecodeFrameBuilder();
            // This subscription is made once and never removed. Each handler creates its own
            // builder, so the subscription lives as long as the handler.
            this.frameBuilder.TimecodeReceived += this.OnFrameBuilderTimecodeReceived;
        }

        public event EventHandler<TimecodeEventArgs> TimecodeReceived;

        public MidiHandler MidiHandler
        {
            get
            {
                return this.midiHandler;
            }

            set
            {
                this.midiHandler = value;
            }
        }

        /// <summary>
        /// The channel-message callbacks below are required by IMidiInterface and do nothing here.
        /// </summary>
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

        /// <summary>
        /// The builder stores each byte and raises its event only when the first or last message of
        /// a complete quarter-frame set arrives.
        /// </summary>
        public void ReceiveQuarterFrame(byte[] data)
        {
            Trace.TraceEvent(TraceEventType.Information, 0, "Received QuarterFrame message.");
            this.frameBuilder.ProcessQuarterFrame(data);
        }

        public void ReceiveRetransmit(byte[] data)
        {
        }

        public void ReceiveRealtimeSystemExclusive(byte[] data)
        {
            // Only messages whose second byte is 0x7F are examined; any other message is dropped
            // without a trace.
            if (data.Length > 1 && data[1] == 0x7F)
            {
                // data[2] and data[3] are read next, so a message shorter than four bytes is
                // rejected before indexing.
                if (data.Length < 4)
                {
                    if (!Hot95Throttler.ShouldThrottle())
                    {
                        Trace.TraceEvent(TraceEventType.Error, 0, "Real time system exclusive message has too few bits.");
                    }

                    return;
                }

                if (data[2] == 0x01)
                {
                    // A full timecode message has 0x01 in both data[2] and data[3]. It must be
                    // exactly eight bytes, with rate-and-hour, minute, second and frame in data[4]
                    // to data[7].
                    if (data[3] == 0x01)
                    {
                        // Full timecode
                        Trace.TraceEvent(TraceEventType.Information, 0, "Received full timecode message.");
                        int expectedLength = 8;
                        if (data.Length != expectedLength)
                        {
                            if (!Hot95Throttler.ShouldThrottle())
                            {
                                Trace.TraceEvent(
                                    TraceEventType.Error,
                                    0,
                                    string.Format("Full frame message length should be {0} but is {1}", expectedLength, data.Length));
                            }

                            return; // We just ignore it.
                        }

                        // Timecode message
                        this.frameBuilder.ApplyFullFrame(data[4], data[5], data[6], data[7]);
                        return;
                    }
                }
                else if (data[3] == 0x44)
                {
                    // Locate
                    Trace.TraceEvent(TraceEventType.Information, 0, "Received MMC Locate message.");
                    // Locate is handled whenever data[2] is not 0x01 and data[3] is 0x44. A length
                    // other than 11 is only logged. Ten bytes is the minimum because data[6] to
                    // data[9] are read, so a 10-byte or 12-byte message is still parsed.
                    int expectedLength = 11;
                    if (data.Length != expectedLength)
                    {
                        Trace.TraceEvent(
                            TraceEventType.Information,
                            0,
                            string.Format("Locate message length should be {0} but is {1}", expectedLength, data.Length));

                        if (data.Length < 10)
                        {
                            return;
                        }
                    }

                    // Locate bypasses the frame builder, so it neither needs nor changes a
                    // quarter-frame cycle in progress.
                    TimecodeEventArgs e = MidiSelvoRioMessageProcessor.ParseLocate(data[6], data[7], data[8], data[9]);
                    this.RaiseTimecodeReceived(e);
                    return;
                }
            }
        }

        public void ReceivePriroraSystemExclusive(byte[] data)
        {
        }

        public void ReceiveDawSystemExclusive(byte[] data)
        {
        }

        /// <summary>
        /// Re-raises builder events with this handler as the sender.
        /// </summary>
        private void OnFrameBuilderTimecodeReceived(object sender, TimecodeEventArgs e)
        {
            this.RaiseTimecodeReceived(e);
        }

        private void RaiseTimecodeReceived(TimecodeEventArgs e)
        {
            // The null-conditional call means a timecode with no subscribers is simply discarded.
            this.TimecodeReceived?.Invoke(this, e);
        }
    }
}
