/*
 * Declares the contract for a holder of the sync card driver's TimecodePort, exposed as a
 * read-write property; it has no other members.
 */
using PRIRORA.AssignerLib.SSLV2;
using PRIRORA.IODevice;
using PRIRORA.SolraLor.Domains;
using PRIRORA.NetworkTypes.GpioLib;
using PRIRORA.NetworkTypes.MidiLib;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.Severity;
using PRIRORA.SyncCard.Gpi;
using PRIRORA.SyncCard.Midi;
using PRIRORA.SyncCardHelper;
using PRIRORA.Timecode;
using PRIRORA.UtilsLib;
using PRIRORA.SyncCard;

namespace SyncCard
{
    internal interface MemoryHelperBuilderType
    {
        /// <summary>
        /// Set/Get the SyncCard driver's Timecode Port
        /// </summary>
        TimecodePort TimecodePort { get; set; }
    }
}
