/*
 * Indexed MIDI port that transmits raw byte messages, optionally waiting afterwards.
 */
namespace PRIRORA.MidiUtilsLib
{

    public interface IMidiPort
    {
        int Index { get; }

        void TxMsg(byte[] data, int msDelayAfterSend = 0);
    }
}
