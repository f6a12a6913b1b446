using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event args tht pass the DSP's Fusion Processing Order to client's.
    /// It defines blocks ('rack types') that contain contiguous sets of similar elements (fader, sc, dual linked fader, etc).
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class FusionProcessingOrderValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The actual osp - a collection of contiguous board blocks that split up the board
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        private List<FusionProcessOrderBlock> m_blocks;

        /// <summary>
        /// Collection of board blocks that split up the board
        /// </summary>
        public IReadOnlyList<FusionProcessOrderBlock> FusionProcessingOrder => m_blocks;

        /// <summary>
        /// Constructor
        /// </summary>
        public FusionProcessingOrderValueEventArgs(List<FusionProcessOrderBlock> blocks)
        {
            // Stored by reference; the caller's list and this message share it.
            m_blocks = blocks;
        }

        /// <summary>
        /// Protobuf only
        /// </summary>
        public FusionProcessingOrderValueEventArgs()
        {
            // Never null after construction, which the loops in ToString, Equals and GetHashCode
            // rely on.
            m_blocks = new List<FusionProcessOrderBlock>();
        }

        public override string ToString()
        {
            var result = new StringBuilder().Append(base.ToString());
            foreach (var element in m_blocks)
            {
                result.Append(" ").Append(element);
            }
            return result.ToString();
        }

        public bool Equals(FusionProcessingOrderValueEventArgs other)
        {
            if (other == null)
                return false;
            
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Block order matters for equality; a reordered board is a different processing order.
            return m_blocks.SequenceEqual(other.m_blocks);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(obj, this))
                return true;
            
            return Equals(obj as FusionProcessingOrderValueEventArgs);
        }

        public override int GetHashCode()
        {
            var posEnsuredHash = 0;

            foreach (var element in m_blocks)
            {
                // Multiplying by 17 before each add makes the hash depend on position; for blocks
                // with hashes h1 and h2 it gives h1 * 17 + h2.
                posEnsuredHash *= 17;
                posEnsuredHash += element.GetHashCode();
            }
            
            return posEnsuredHash;
        }
    }
}
