/*
 * Carries a list of GpiStatesEventArgs as a serialisable ValueEventArgs. The list is stored and
 * returned by reference, so the caller and this object share it.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes.GpioLib;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract, DataContract]
    public class GpiStatesListValueEventArgs : ValueEventArgs
    {
        [ProtoMember(1), DataMember]
        List<GpiStatesEventArgs> m_gpiStates;

        public GpiStatesListValueEventArgs(List<GpiStatesEventArgs> gpiStates)
        {
            // Stores the caller's list itself, not a copy, so later changes on either side are
            // seen by both.
            m_gpiStates = gpiStates;
        }

        public GpiStatesListValueEventArgs()
        {
            // Starts with an empty list, so GpiStates is not null after this constructor.
            m_gpiStates = new List<GpiStatesEventArgs>();
        }

        public List<GpiStatesEventArgs> GpiStates
        {
            get
            {
                return m_gpiStates;
            }
        }
    }
}
