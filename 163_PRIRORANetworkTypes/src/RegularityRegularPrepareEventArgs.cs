using System.Diagnostics.CodeAnalysis;
using System.Collections.Generic;
using System.Linq;
using ProtoBuf;
using System.Runtime.Serialization;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Requests values for a set of regularities, and null means all of them.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class RegularityRegularPrepareEventArgs : PrepareEventArgs
    {
        /// <summary>
        /// The collection is stored as an array so both serialisers handle it as a concrete type.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private AssignerRegularity[] m_validRegularities;

        public RegularityRegularPrepareEventArgs()
        {
            m_validRegularities = null;
        }
        
        /// <summary>
        /// It it preferable to provide the specific regularities to request.
        /// However, AssignerRegularity.Everything can be used to mean "everything"
        /// If this property is not set, or for any reason null, all regularities will be requested.
        /// </summary>
        public IEnumerable<AssignerRegularity> ValidRegularities
        {
            get 
            {
                return m_validRegularities; 
            }
            set
            {
                if (value == null)
                {
                    m_validRegularities = null;
                }
                else
                {
                    // The input is copied into an array, so later changes to the caller's sequence
                    // are not seen here.
                    m_validRegularities = value.ToArray();
                }
            }
        }
    }
}
