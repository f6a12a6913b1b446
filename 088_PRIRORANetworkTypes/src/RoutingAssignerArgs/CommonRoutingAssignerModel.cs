/*
 * Value type pairing a routing point with an IoStyle, with value equality over both parts and a
 * shared Invalid value, plus an extension that flips a style between source and destination.
 */
using System;
using System.Runtime.Serialization;

namespace PRIRORA.NetworkTypes.RoutingAssignerArgs
{
    [DataContract]
    public struct IoRoutingPoint : IEquatable<IoRoutingPoint>
    {
        /// <summary>
        /// Combines RoutingPoint.Invalid with IoStyle.None, and == matches it only when both parts
        /// match.
        /// </summary>
        public static readonly IoRoutingPoint Invalid = new IoRoutingPoint
        {
            RoutingPoint = RoutingPoint.Invalid,
            IoStyle = IoStyle.None
        };

        /// <summary>
        /// Order 1 and 2 fix the data-contract member order; this type carries no protobuf
        /// attributes.
        /// </summary>
        [DataMember(Order = 1)]
        public IoStyle IoStyle { get; set; }

        [DataMember(Order = 2)]
        public RoutingPoint RoutingPoint { get; set; }

        public bool Equals(IoRoutingPoint other)
        {
            return RoutingPoint == other.RoutingPoint && IoStyle == other.IoStyle;
        }

        public override bool Equals(object obj)
        {
            // A boxed value of another type, or null, gives false before the cast is tried.
            return obj is IoRoutingPoint && Equals((IoRoutingPoint)obj);
        }

        public static bool operator ==(IoRoutingPoint left, IoRoutingPoint right)
        {
            return left.Equals(right);
        }

        public static bool operator !=(IoRoutingPoint left, IoRoutingPoint right)
        {
            return !(left == right);
        }

        public override int GetHashCode()
        {
            // XOR of the two part hashes keeps equal values hashing alike.
            return RoutingPoint.GetHashCode() ^ IoStyle.GetHashCode();
        }

        public override string ToString()
        {
            return RoutingPoint + " " + IoStyle;
        }
    }

    public static class IoStyleExtensions
    {
        public static IoStyle GetOppositeStyle(this IoStyle ioStyle)
        {
            switch (ioStyle)
            {
                case IoStyle.Source:
                    return IoStyle.Destination;
                case IoStyle.Destination:
                    return IoStyle.Source;
                default:
                    // None, and any value other than Source or Destination, maps to None, so
                    // applying this twice returns Source or Destination unchanged.
                    return IoStyle.None;
            }
        }
    }
}
