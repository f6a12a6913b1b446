namespace PRIRORA.MidiUtilsLib
{

    public interface IMidiInterface
    {
        /// <summary>
        /// Gets or sets a data handler that will handle received MIDI
        /// messages from this interface. If the data handler isn't
        /// specified, the messages will be dropped.
        /// </summary>
        MidiHandler MidiHandler { get; set; }

        /// <summary>
        /// Process incoming note on MIDI message.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="note"></param>
        /// <param name="velocity"></param>
        void ReceiveNoteOn(int channel, int note, int velocity);

        /// <summary>
        /// Process incoming note off MIDI message.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="note"></param>
        /// <param name="velocity"></param>
        void ReceiveNoteOff(int channel, int note, int velocity);

        /// <summary>
        /// Process incoming after touch midi message.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="note"></param>
        /// <param name="pressure"></param>
        void ReceiveAfterTouch(int channel, int note, int pressure);

        /// <summary>
        /// Process incoming control MIDI message.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="controller"></param>
        /// <param name="value"></param>
        void ReceiveController(int channel, int controller, int value);

        /// <summary>
        /// Process incoming channel pressure MIDI message.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="value"></param>
        void ReceiveChannelPressure(int channel, int value);

        /// <summary>
        /// Process incoming pitch wheel MIDI message.
        /// </summary>
        /// <param name="channel"></param>
        /// <param name="controller"></param>
        /// <param name="value"></param>
        void ReceivePitchWheel(int channel, int controller, int value);

        /// <summary>
        /// Raw bytes of a quarter frame message.
        /// </summary>
        void ReceiveQuarterFrame(byte[] data);

        /// <summary>
        /// Raw bytes of a retransmit message.
        /// </summary>
        void ReceiveRetransmit(byte[] data);

        /// <summary>
        /// Raw bytes of a realtime sysex message.
        /// </summary>
        void ReceiveRealtimeSystemExclusive(byte[] data);

        /// <summary>
        /// Raw bytes of a Prirora sysex message.
        /// </summary>
        void ReceivePriroraSystemExclusive(byte[] data);

        /// <summary>
        /// Raw bytes of a DAW sysex message.
        /// </summary>
        void ReceiveDawSystemExclusive(byte[] data);
    }
}
