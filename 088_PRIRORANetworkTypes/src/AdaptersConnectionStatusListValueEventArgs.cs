/*
 * Carries a serializable list of per-adapter connection status entries and exposes it only through
 * a read-only view. The parameterless constructor starts with an empty list, and the other
 * constructor keeps the caller's list.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Used to aggregate a list of <c>adapterId / led</c>
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class AdaptersConnectionStatusListValueEventArgs: ValueEventArgs
    {
        [DataMember]
        [ProtoMember(1)]
        List<AdapterConnectionStatusLedValueEventArgs> m_adaptersConnectionStatus;
        public override bool CanBeConsideredImmutable => false;

        public AdaptersConnectionStatusListValueEventArgs():this(new List<AdapterConnectionStatusLedValueEventArgs>())
        {}
        
        public AdaptersConnectionStatusListValueEventArgs(List<AdapterConnectionStatusLedValueEventArgs> adaptersConnectionStatus)
        {
            // The reference is stored as given, so later changes the caller makes to that list
            // show through AdaptersConnectionStatus; the argument must not be null.
            m_adaptersConnectionStatus = adaptersConnectionStatus;
        }

        public IReadOnlyList<AdapterConnectionStatusLedValueEventArgs> AdaptersConnectionStatus
        {
            // Each read builds a new read-only wrapper over the same stored list.
            get { return m_adaptersConnectionStatus.AsReadOnly(); }
        }
        
    }
}
