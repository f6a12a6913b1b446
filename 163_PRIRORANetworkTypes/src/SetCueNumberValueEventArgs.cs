using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// This clas represents the Set cue number command sent to the server via the ICueCmds WCF interface
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class SetCueNumberValueEventArgs :
        CueCmdValueEventArgs
    {
        [ProtoMember(1)]
        [DataMember]
        private string m_newNumber;
        /// <summary>
        /// The number travels as a string, so it is not checked or parsed here.
        /// </summary>
        public SetCueNumberValueEventArgs(
            int uniqueId,
            string newNumber)
            : base(uniqueId)
        {
            m_newNumber = newNumber;
        } // SetCueNumberValueEventArgs=>

        /// <summary>
        /// Parameterless constructor for deserialization.
        /// </summary>
        public SetCueNumberValueEventArgs() 
        { 
        } // SetCueNumberValueEventArgs=>

        public string NewNumber
        {
            get { return m_newNumber; }
        }
    } // SetCueNumberValueEventArgs%gt;
} // NetworkTypes namespace.lt;
