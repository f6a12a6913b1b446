/*
 * Carries a list of GPI state values as one event value, exposed read-only to callers.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;


using ProtoBuf;
namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class GpiStatesListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<GpioLib.GpiStatesEventArgs> m_gpiStates;
        
        //Constructors
        public GpiStatesListValueEventArgs(List<GpioLib.GpiStatesEventArgs> gpiStates)
        {
            // The caller's list is stored as the same instance, so later changes to it show
            // through GpiStates.
            this.m_gpiStates = gpiStates;
        }
        public GpiStatesListValueEventArgs() : base()
        {
            // Starts empty so a fresh instance has a list to read from.
            this.m_gpiStates = new List<GpioLib.GpiStatesEventArgs>();
        }
        //Getters
        public IReadOnlyList<GpioLib.GpiStatesEventArgs> GpiStates
        { get { return m_gpiStates; } }

    }
}
