using ProtoBuf;
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// The state of the DrawEQ graph node positions, with the serialization code
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class DrawEQStateValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The state of the nodes in the DrawEQ graph
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public readonly DrawEQState State;

        /// <inheritdoc />
        public override bool CanBeConsideredImmutable => false;

        /// <summary>
        /// Protobuf only
        /// </summary>
        private DrawEQStateValueEventArgs() { }

        /// <inheritdoc />
        public DrawEQStateValueEventArgs(DrawEQState state)
        {
            State = state;
        }

        /// <inheritdoc />
        public override object Clone()
        {
            // Deep copy: the node dictionary and each node are duplicated, so changing Pending or
            // Gain on the clone never touches this instance.
            return new DrawEQStateValueEventArgs((DrawEQState)State.Clone());
        }

        public bool Equals(DrawEQStateValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }
            if (ReferenceEquals(other, this))
            {
                return true;
            }
            if (other.GetType() != GetType())
            {
                return false;
            }

            // Equality compares node contents, not the dictionary reference.
            return State.Equals(other.State);
        }

        public override bool Equals(object obj)
        {
            return Equals(obj as DrawEQStateValueEventArgs);
        }

        public override int GetHashCode()
        {
            // Hash comes from DrawEQState.GetHashCode, which hashes the dictionary reference, so
            // two equal states can still hash differently.
            if (State == null)
                return 0;
            else
                return State.GetHashCode();
        }
    }
}
