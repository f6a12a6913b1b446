using System;
using PRIRORA.AssignerLib.SSLV2;
using PRIRORA.IODevice;
using PRIRORA.IODevice.MidiIO;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardHelper;
using PRIRORA.SyncCard;

namespace SyncCard
{
    /// <summary>
    /// Owns the MIDI port for a card.
    /// </summary>
    internal interface ImageHelperBuilderType
    {
        /// <summary>
        /// Set/Get the SyncCard driver's Midi Port
        /// </summary>
        MidiPort MidiPort { get; set; }
        /// <summary>
        /// Create and register I/O
        /// </summary>
        /// <param name="environment">Environment that the I/O will be registered with</param>
        /// <param name="gpiSubHostDomain">SubHost of the SyncCard's LMH</param>
        void BuildAndRegisterMidiIO(IEnvironment environment, SubHost gpiSubHostDomain);
    }
}
