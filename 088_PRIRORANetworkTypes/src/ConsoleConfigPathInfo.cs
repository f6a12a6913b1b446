/*
 * Carries one console path's name, format and bus feed point as a serializable record; after
 * construction the values change only through deserialization, since the setters are private.
 */
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes
{
    [ProtoContract]
    [DataContract]
    public class ConsoleConfigPathInfo
    {
        public ConsoleConfigPathInfo(string name, FormatId fId, BusFeedPoint feedPoint)
        {
            Name = name;
            FormatInfo = fId;
            FeedPoint = feedPoint;
        }

        public ConsoleConfigPathInfo()
        {
        }

        [DataMember]
        [ProtoMember(1)]
        public string Name { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public FormatId FormatInfo { get; private set; }

        [DataMember]
        [ProtoMember(3)]
        public BusFeedPoint FeedPoint { get; private set; }

        public override string ToString()
        {
            // Joins the three values with single spaces; a null member shows as an empty piece.
            return Name + " " + FormatInfo + " " + FeedPoint;
        }
    }
}
