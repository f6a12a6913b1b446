/*
 * Implements the port comms interface without touching hardware. Both send methods report success,
 * and the request-response call returns null, so callers must cope with a null reply.
 */
using PRIRORA.SyncCard;

namespace SyncCard
{
    internal class NullPortComms : IProvidesPortComms
    {
        public NullPortComms()
        {
        }

        public bool SendMessageToHardware(SyncCardTxMessage messageToSend)
        {
            return true;
        }

        public bool SendMessageWithAckToHardware(SyncCardTxMessage messageToSend)
        {
            return true;
        }

        public SyncCardRxMessage SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte messageCode)
        {
            return null;
        }
    }
}
