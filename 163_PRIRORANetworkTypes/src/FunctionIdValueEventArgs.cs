/*
 * Carries a function identifier as a serializable value payload. The parameterless constructor
 * fills in a shared "not set" identifier, and the four-argument constructor builds an identifier
 * from its parts. Equality and hashing both defer to the identifier.
 */
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.Severity;

namespace PRIRORA.NetworkTypes
{
    [DataContract, ProtoContract]
    public class FunctionIdValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Every instance built with the parameterless constructor uses this same identifier.
        /// </summary>
        private static readonly FunctionId s_notSetFunctionId = new FunctionId(string.Empty, AssignerRegularity.NotSet, 0, 0);

        public FunctionIdValueEventArgs()
        {
            FunctionId = s_notSetFunctionId;
        }

        public FunctionIdValueEventArgs(FunctionId functionId)
        {
            FunctionId = functionId;
        }

        public FunctionIdValueEventArgs(string functionName, AssignerRegularity regularity, int regular, int index) : this(new FunctionId(functionName, regularity, regular, index))
        {
        }

        [ProtoMember(1), DataMember]
        public FunctionId FunctionId { get; private set;}

        public override string ToString()
        {
            // No separator is added between the base text and the identifier.
            return base.ToString() + FunctionId;
        }

        public override string ToDisplayString()
        {
            var id = FunctionId;
            // The 000 format pads each of the two numbers to at least three digits, so Regular 5
            // and Index 12 appear as "005 012".
            return string.Format("'{0}' {1} {2:000} {3:000}", id.Name, id.Regularity.Label(), id.Regular, id.Index);
        }

        public bool Equals(FunctionIdValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (ReferenceEquals(this, other))
            {
                return true;
            }

            // The exact type check keeps an instance of a derived type from comparing equal to a
            // base instance.
            if (other.GetType() != GetType())
            {
                return false;
            }

            return FunctionId.Equals(other.FunctionId);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as FunctionIdValueEventArgs);
        }

        public override int GetHashCode()
        {
            return FunctionId.GetHashCode();
        }
    }
}
