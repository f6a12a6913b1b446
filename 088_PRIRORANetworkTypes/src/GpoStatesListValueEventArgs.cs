/*
 * Carries a list of GPO state values as one event value, and hands out the list itself, so callers
 * can change it.
 */
using PRIRORA.NetworkTypes.GpioLib;
using System.Collections.Generic;
using System.Runtime.Serialization;

using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [DataContract]
    [ProtoContract]
    public class GpoStatesListValueEventArgs : ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        private List<GpoStatesEventArgs> m_gpoStates;

        /// <summary>
        /// Reports false, because the GpoStates getter exposes the mutable list.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        //Constructors
        public GpoStatesListValueEventArgs(List<GpoStatesEventArgs> gpoStates)
        {
            // The caller's list is stored as the same instance; a null argument leaves GpoStates
            // null.
            this.m_gpoStates = gpoStates;
        }

        public GpoStatesListValueEventArgs() : base()
        {
            // Starts empty so a fresh instance has a list to add to.
            this.m_gpoStates = new List<GpoStatesEventArgs>();
        }

        //Getters
        public List<GpoStatesEventArgs> GpoStates
        { get { return m_gpoStates; } }
    }
}
