/*
 * Carries a list of GpoStatesEventArgs as a serialisable ValueEventArgs. The list is stored and
 * exposed by reference, so the caller and this object share one list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class GpoStatesListValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        List<GpoStatesEventArgs> m_gpoStates;

        public GpoStatesListValueEventArgs(List<GpoStatesEventArgs> gpoStates)
        {
            // Keeps the caller's list rather than copying it, so changes made through GpoStates
            // also change the caller's list.
            m_gpoStates = gpoStates;
        }

        public GpoStatesListValueEventArgs()
        {
            m_gpoStates = new List<GpoStatesEventArgs>();
        }

        public List<GpoStatesEventArgs> GpoStates
        {
            get
            {
                return m_gpoStates;
            }
        }
    }
}
