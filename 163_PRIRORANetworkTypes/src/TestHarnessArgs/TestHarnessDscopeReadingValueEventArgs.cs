/*
 * Reports a dscope reading, made of the last real value and a DscopeReadingStatus. When only a
 * value is given, the status defaults to ReadingIdle.
 */
using System.Globalization;
using System.Runtime.Serialization;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TestHarnessArgs
{
    [ProtoContract]
    [DataContract]
    public class TestHarnessDscopeReadingValueEventArgs : ValueEventArgs
    {
        public TestHarnessDscopeReadingValueEventArgs(double realValue,
            DscopeReadingStatus readStatus = DscopeReadingStatus.ReadingIdle)
        {
            ReadStatus = readStatus;
            RealValue = realValue;
        }

        /// <summary>
        /// Parameterless form for deserialization. Because the setters are private, values come
        /// only from the other constructor or a serializer.
        /// </summary>
        public TestHarnessDscopeReadingValueEventArgs() { }

        /// <summary>
        ///     Status of the reading
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        public DscopeReadingStatus ReadStatus { get; private set; }

        /// <summary>
        ///     Last reading taken.
        /// </summary>
        [DataMember]
        [ProtoMember(2)]
        public double RealValue { get; private set; }

        public override string ToString()
        {

            // Appends the value with six decimals in the invariant culture, so 1.5 becomes
            // 1.500000, followed by the status name.
            return base.ToString() + ", real value " + RealValue.ToString("F6", CultureInfo.InvariantCulture) +
                   ", read status " + ReadStatus;
        }

        public enum DscopeReadingStatus
        {
            ReadingIdle,
            ReadingInProgress,
            ReadingReady
        }
    }
}
