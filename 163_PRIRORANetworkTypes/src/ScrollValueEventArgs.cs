/*
 * Reports a scroll amount as an int, with an optional surface id. Equality and hashing depend only
 * on ScrollValue and the exact runtime type, so two events from different surfaces with the same
 * amount compare equal.
 */
using System;
using System.Diagnostics.CodeAnalysis;
using ProtoBuf;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes
{
    /// <summary>
    /// Type representing an upstream (entire firmware to mixer) message
    /// indicating that the output of a fader has been scrolled
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class ScrollValueEventArgs : ValueEventArgs
    {
        public ScrollValueEventArgs()
        {
        }

        public ScrollValueEventArgs(int scrollValue)
        {
            ScrollValue = scrollValue;
        }

        /// <summary>
        /// Runs the value constructor first, then sets the surface id that ValueEventArgs holds.
        /// </summary>
        public ScrollValueEventArgs(int scrollValue, short surfaceId)
            : this(scrollValue)
        {
            SurfaceId = surfaceId;
        }

        /// <summary>
        /// The private setter leaves the value fixed after construction.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public int ScrollValue { get; private set; }

        public override string ToString()
        {
            // The number is appended with no separator, so a base text "X" and a value of 5 give
            // "X5".
            return base.ToString() + string.Format("{0}", ScrollValue);
        }

        /// <summary>
        /// Both instances must have the identical runtime type, so subclasses never equal this
        /// class.
        /// </summary>
        public bool Equals(ScrollValueEventArgs other)
        {
            if (other == null)
            {
                return false;
            }

            if (other.GetType() != GetType())
            {
                return false;
            }

            return ScrollValue.Equals(other.ScrollValue);
        }

        public override bool Equals(object obj)
        {
            if (obj == this)
            {
                return true;
            }
            return Equals(obj as ScrollValueEventArgs);
        }

        /// <summary>
        /// Returning the amount itself keeps hashing consistent with Equals, since equal amounts
        /// give equal hashes.
        /// </summary>
        public override int GetHashCode()
        {
            return ScrollValue;
        }
    }
}
