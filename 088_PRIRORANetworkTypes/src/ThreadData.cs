/*
 * Protobuf-serialised timing record of four floats: average and max time for computes, and average
 * and max time for all. Equals(object) requires a non-null object of exactly the same runtime type
 * before comparing the four values. GetHashCode mixes the same four values, and Clone copies them
 * into a new instance.
 */
using System;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    public class ThreadData : ICloneable
    {
        [ProtoMember(1)]
        public float ComputesAverageTime { get; set; }
        
        [ProtoMember(2)]
        public float ComputesMaxTime { get; set; }
        
        [ProtoMember(3)]
        public float AllAverageTime { get; set; }
        
        [ProtoMember(4)]
        public float AllMaxTime { get; set; }

        public ThreadData() { }

        /// <summary>
        /// Only reached through Equals(object), which has already ruled out null. float Equals
        /// treats two NaN values as equal, unlike ==.
        /// </summary>
        protected bool Equals(ThreadData other)
        {
            return ComputesAverageTime.Equals(other.ComputesAverageTime) &&
                   ComputesMaxTime.Equals(other.ComputesMaxTime) && AllAverageTime.Equals(other.AllAverageTime) &&
                   AllMaxTime.Equals(other.AllMaxTime);
        }

        public override bool Equals(object obj)
        {
            if (ReferenceEquals(null, obj))
                return false;
            if (ReferenceEquals(this, obj))
                return true;
            if (obj.GetType() != this.GetType())
                return false;
            return Equals((ThreadData) obj);
        }

        public object Clone()
        {
            return new ThreadData()
            {
                ComputesAverageTime = ComputesAverageTime,
                ComputesMaxTime = ComputesMaxTime,
                AllAverageTime = AllAverageTime,
                AllMaxTime = AllMaxTime
            };
        }

        public override int GetHashCode()
        {
            // Starts from the first value's hash and folds in each later one as hash*397 ^ next.
            // unchecked lets the multiplication wrap instead of throwing.
            unchecked
            {
                var hashCode = ComputesAverageTime.GetHashCode();
                hashCode = (hashCode * 397) ^ ComputesMaxTime.GetHashCode();
                hashCode = (hashCode * 397) ^ AllAverageTime.GetHashCode();
                hashCode = (hashCode * 397) ^ AllMaxTime.GetHashCode();
                return hashCode;
            }
        }
    }
}
