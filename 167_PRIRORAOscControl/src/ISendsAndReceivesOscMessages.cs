using PRIRORA.PriroraRugOsc.Core;

namespace PRIRORA.OscControl
{
    /// <summary>
    /// An interface for an class that facilitates rudimentary OSC communication.
    /// </summary>
    public interface ISendsAndReceivesOscMessages
    {
        /// <summary>
        /// The parameter ID.
        /// </summary>
        DeviceParameterId DeviceParameterId { get; set; }

        /// <summary>
        /// Sends a value for the provided parameter.
        /// </summary>
        void SendValue(DeviceParameterId parameterId, object argument);
        
        /// <summary>
        /// Triggers sending of a cache of the most recently used value for this message.
        /// </summary>
        void ReSendCurrentValue();
        
        /// <summary>
        /// Implement this with a function for parsing incoming messages.
        /// </summary>
        void HandleOscMessage(OscMessage arguments);
    }
}
