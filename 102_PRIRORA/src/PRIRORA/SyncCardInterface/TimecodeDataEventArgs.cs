/*
 * Event data pairing a frame rate with a timecode, serialized as a WCF data contract.
 */
using System;
using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.TimecodeLib;

namespace PRIRORA.SyncCardInterface
{
    [DataContract]
    public class TimecodeDataEventArgs : EventArgs
    {
        public TimecodeDataEventArgs()
        {
        }

        [DataMember]
        public CFrameRate FrameRate { get; set; }

        [DataMember]
        public Timecode Timecode { get; set; }

        /// <summary>
        /// Interpolation prints null properties as empty text instead of throwing.
        /// </summary>
        public override string ToString() => $"Frame Rate: {FrameRate} Timecode: {Timecode}";
    }
}
