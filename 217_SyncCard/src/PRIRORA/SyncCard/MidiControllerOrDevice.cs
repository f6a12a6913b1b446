using System.Linq;

namespace PRIRORA.SyncCard
{
    /// <summary>
    /// Defines the type of operation that the Sync Card uses to communicate via MIDI
    /// per MTCCTL address from SYNSOFT 244 Page 11
    /// </summary>
    public enum MidiControllerOrDevice
    {
        /// <summary>
        /// Sync Card acts as MIDI Device.  Devices don't receive track arm and sen timecode MIDI info
        /// but they do report back track arm data to the Sync Card if they have any
        /// </summary>
        Device = 0,

        /// <summary>
        /// Sync Card acts as a MIDI controller.  This generates timecode MIDI messages sent out over 
        /// the MTC and LTC ports and track arm control messages to multitrack recorders with a MIDI port
        /// </summary>
        Controller = 1
    }
}
