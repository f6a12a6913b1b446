using System.Runtime.Serialization;
using PRIRORA.NetworkTypes.TimecodeLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This class represents the Set Transition Time command sent to the server via the ICueCmds WCF interface
    /// The transition time is the time to allow the previously attention-getting objects to fade into the reduced
    /// position.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueTransitionTimeValueEventArgs :
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private Timecode m_autoTransitionTime;
        /// <summary>
        /// Sets the transition time for the cue with this unique id, and stores the Timecode as
        /// given.
        /// </summary>
        public SetCueTransitionTimeValueEventArgs(
            int uniqueId,
            Timecode autoTransitionTime)
            : base(uniqueId)
        {
            m_autoTransitionTime = autoTransitionTime;
        } // SetCueTransitionTimeValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization, which leaves the time at its default.
        /// </summary>
        public SetCueTransitionTimeValueEventArgs()
        {
        } // SetCueTransitionTimeValueEventArgs=>

        public Timecode AutoTransitionTime
        {
            get { return m_autoTransitionTime; }
        }
    } // SetCueTransitionTimeValueEventArgs%gt;
} // NetworkTypes namespace.lt;
