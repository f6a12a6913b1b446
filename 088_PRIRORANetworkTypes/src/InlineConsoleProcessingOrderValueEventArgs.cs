/*
 * Value message carrying a processing order as three ordered lists of elements: large fader, small
 * fader and dynamics sidechain. The main constructor replaces any null list with an empty array,
 * and the parameterless constructor used for deserialisation starts with empty lists. As a result,
 * objects built by either constructor let the counting and concatenating properties read all three
 * lists without null checks. Equality compares the lists element by element in order, and the hash
 * combines the three lists in a fixed order.
 */
using System;
using System.Collections.Generic;
using System.Linq;
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Event args tht pass the DSP's Processing Order to client's.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class InlineConsoleProcessingOrderValueEventArgs : ValueEventArgs
    {
        #region Public fields

        [DataMember]
        [ProtoMember(1)]
        public IReadOnlyList<ProcessingOrderElement> LargeFaderElements { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public IReadOnlyList<ProcessingOrderElement> SmallFaderElements { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public IReadOnlyList<ProcessingOrderElement> DynSidechainElements { get; private set; }

        /// <summary>
        /// Sum of the three list lengths; for example, 4 large, 2 small and 3 sidechain elements
        /// give 9.
        /// </summary>
        public int TotalNumElements => LargeFaderElements.Count + SmallFaderElements.Count + DynSidechainElements.Count;

        /// <summary>
        /// Yields the large fader elements first, then the small fader ones, then the sidechain
        /// ones. It reads the current lists lazily, only when enumerated.
        /// </summary>
        public IEnumerable<ProcessingOrderElement> AllElements => LargeFaderElements.Concat(SmallFaderElements)
            .Concat(DynSidechainElements);
        
        #endregion

        #region Constructors

        /// <summary>
        /// Constructor
        /// </summary>
        public InlineConsoleProcessingOrderValueEventArgs(IReadOnlyList<ProcessingOrderElement> largeFaderElements,
            IReadOnlyList<ProcessingOrderElement> smallFaderElements,
            IReadOnlyList<ProcessingOrderElement> dynSidechainElements)
        {
            // Null arguments become empty arrays, so a message built here never holds a null list.
            LargeFaderElements = largeFaderElements ?? Array.Empty<ProcessingOrderElement>();
            SmallFaderElements = smallFaderElements ?? Array.Empty<ProcessingOrderElement>();
            DynSidechainElements = dynSidechainElements ?? Array.Empty<ProcessingOrderElement>();
        }
        
        /// <summary>
        /// Protobuf only
        /// </summary>
        public InlineConsoleProcessingOrderValueEventArgs()
        {
            LargeFaderElements = new List<ProcessingOrderElement>();
            SmallFaderElements = new List<ProcessingOrderElement>();
            DynSidechainElements = new List<ProcessingOrderElement>();
        }
        
        #endregion

        #region Public methods

        public override string ToString()
        {
            var result = new StringBuilder().Append(base.ToString());
            result.Append(" LF:").Append(LargeFaderElements.AsString());
            result.Append("; SF:").Append(SmallFaderElements.AsString());
            result.Append("; DSC:").Append(DynSidechainElements.AsString());
            return result.ToString();
        }
        
        #endregion

        #region Serialization

        public bool Equals(InlineConsoleProcessingOrderValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            // Each of these blocks returns false unless both lists are null, or both are non-null
            // with the same elements in the same order. A null list and an empty list count as
            // different.
            if ((LargeFaderElements != null || other.LargeFaderElements != null) &&
                (LargeFaderElements == null || other.LargeFaderElements == null ||
                 !LargeFaderElements.SequenceEqual(other.LargeFaderElements)))
            {
                return false;
            }

            if ((SmallFaderElements != null || other.SmallFaderElements != null) &&
                (SmallFaderElements == null || other.SmallFaderElements == null ||
                 !SmallFaderElements.SequenceEqual(other.SmallFaderElements)))
            {
                return false;
            }

            if ((DynSidechainElements != null || other.DynSidechainElements != null) &&
                (DynSidechainElements == null || other.DynSidechainElements == null ||
                 !DynSidechainElements.SequenceEqual(other.DynSidechainElements)))
            {
                return false;
            }

            return true;
        }

        public override bool Equals(object obj)
        {
            // The reference shortcut is here and not in the typed Equals, so calling the typed
            // overload directly with the same instance still walks all three lists.
            if (ReferenceEquals(obj, this))
                return true;
            
            return Equals(obj as InlineConsoleProcessingOrderValueEventArgs);
        }

        public override int GetHashCode()
        {
            // Each list's hash, or 23 when the list is null, is folded in as (L*17 + S)*17 + D.
            // For example, L=1, S=2, D=3 gives (17+2)*17+3 = 326. Swapping lists changes the
            // result, and overflow wraps in the default unchecked context.
            var posEnsuredHash = (LargeFaderElements?.GetHashCodeOfEnumerable() ?? 23) * 17;
            posEnsuredHash = (posEnsuredHash + (SmallFaderElements?.GetHashCodeOfEnumerable() ?? 23)) * 17;
            posEnsuredHash += DynSidechainElements?.GetHashCodeOfEnumerable() ?? 23;
            return posEnsuredHash;
        }        
        
        #endregion
    }
}
