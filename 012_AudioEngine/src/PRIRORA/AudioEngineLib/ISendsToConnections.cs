/*
 * Sends a TxMessage; overridePublished defaults to false when omitted.
 */
namespace PRIRORA.AudioEngineLib
{
    public interface ISendsToConnections
    {
        void SendMessage(TxMessage txMessage, bool overridePublished = false);
    }
}
