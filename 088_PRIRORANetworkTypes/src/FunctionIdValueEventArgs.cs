/*
 * Wraps one FunctionId, built from a name, a regularity, a regular number and an index, as an
 * event value. Equality and hashing are handed entirely to the wrapped FunctionId, so two events
 * compare by content only when FunctionId itself does, and the base class plays no part in either.
 */
using System;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.NetworkTypes;

namespace PRIRORA.NetworkTypes
{
    //---------------------------------------------------------------------------------------------

    /// <summary>
    /// Event type containing a single FunctionId value
    /// </summary>
    [DataContract, ProtoContract, Serializable]
    public class FunctionIdValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Private shared empty instance for default constructor
        /// </summary>
        private static readonly FunctionId s_notSetFunctionId = 
            new FunctionId(string.Empty, AssignerRegularity.NotSet, 0, 0);

        /// <summary>
        /// Set only by the constructors and by deserialization; a default-constructed instance
        /// holds the shared not-set value rather than null.
        /// </summary>
        [DataMember, ProtoMember(1)]
        public FunctionId FunctionId { get; private set; }

        //-----------------------------------------------------------------------------------------

        public override string ToString()
        {
            return base.ToString() + FunctionId;
        }

        /// <summary>
        /// Returns a string for displaying to a user, such as on a strip
        /// </summary>
        /// <returns>A user displayable string</returns>
        public override string ToDisplayString()
        {
            // The 000 pattern pads Regular and Index to at least three digits, so a function named
            // Gain with Regular 7 and Index 12 shows as 'Gain' followed by the regularity label,
            // then 007 012; values above 999 print in full.
            return String.Format("'{0}' {1} {2:000} {3:000}",
                FunctionId.Name, FunctionId.Regularity.Label(), FunctionId.Regular,
                FunctionId.Index);
        }

        //=========================================================================================

        public FunctionIdValueEventArgs()
        {
            FunctionId = s_notSetFunctionId;
        }

        //-----------------------------------------------------------------------------------------

        public FunctionIdValueEventArgs(FunctionId functionId)
        {
            FunctionId = functionId;
        }

        //-----------------------------------------------------------------------------------------

        public FunctionIdValueEventArgs(string functionName, AssignerRegularity regularity, int regular, int index) :
            this(new FunctionId(functionName, regularity, regular, index))
        {
        }

        //-----------------------------------------------------------------------------------------

        public bool Equals(FunctionIdValueEventArgs other)
        {
            if (other == null)
                return false;

            if (ReferenceEquals(this, other))
                return true;

            // The exact type match keeps the comparison symmetric: a subclass instance never
            // equals a plain FunctionIdValueEventArgs, even when both hold the same FunctionId.
            if (other.GetType() != GetType())
                return false;

            return FunctionId.Equals(other.FunctionId);
        }

        //-----------------------------------------------------------------------------------------

        public override bool Equals(object obj)
        {
            // The as cast yields null for any other type, which the typed overload turns into
            // false.
            return Equals(obj as FunctionIdValueEventArgs);
        }

        //-----------------------------------------------------------------------------------------

        public override int GetHashCode()
        {
            return FunctionId.GetHashCode();
        }
    }

	//---------------------------------------------------------------------------------------------
}
