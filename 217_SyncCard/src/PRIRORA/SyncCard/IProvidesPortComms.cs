using System;
using System.Linq;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Defines a method of transparently talking to a SyncCard
    /// </summary>
    public interface IProvidesPortComms
    {
        /// <summary>
        /// Method to send a message to the hardware
        /// </summary>
        /// <param name="messageToSend">Message to send to the hardware (eg probably a GPI drive request, MIDI object or write to Sync Card request)</param>
        /// <returns>Bool indicating message sent ok</returns>
        bool SendMessageToHardware(SyncCardTxMessage messageToSend);

        /// <summary>
        /// Method to send a message to the hardware and wait for an Ack
        /// </summary>
        /// <param name="messageToSend">Message to send to the hardware (eg probably a GPI drive request, MIDI object or write to Sync Card request)</param>
        /// <returns>Bool indicating message sent and ACKed ok</returns>
        bool SendMessageWithAckToHardware(SyncCardTxMessage messageToSend);

        /// <summary>
        /// Method to send a message to the hardware and await for a response with a Message Code matching messageCode
        /// </summary>
        /// <param name="messageToSend">Message to send to the hardware (eg probably a GPI drive request)</param>
        /// <param name="messageCode">Message code of hardware response message we are awaiting</param>
        /// <returns>SyncCardRxMessage object containing the response from the hardware</returns>
        SyncCardRxMessage SendMessageToHardwareAndAwaitResponse(SyncCardTxMessage messageToSend, byte messageCode);
    }
}
