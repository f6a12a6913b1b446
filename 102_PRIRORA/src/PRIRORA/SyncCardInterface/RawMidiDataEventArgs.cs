/*
 * Event data holding raw MIDI bytes as a serializable data contract, with a hex-dump text form.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.SyncCardInterface
{
    [DataContract]
    public class RawMidiDataEventArgs : EventArgs
    {
        public RawMidiDataEventArgs()
        {
        }

        [DataMember]
        public byte[] RawMidiData { get; set; }

        public override string ToString()
        {
            // Trailing newline characters are trimmed so the resulting string ends without a line
            // break.
            return HexDump.Dump(RawMidiData).TrimEnd(Environment.NewLine.ToCharArray());
        }
    }
}
