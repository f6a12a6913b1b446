/*
 * Properties with private setters wrap private fields, and both serializers read and write those
 * fields directly through tags 1 to 7, so the properties are not part of the wire format. The full
 * constructor sets every value, the empty one leaves defaults, and ToString prints a labelled
 * block.
 */
using System.Runtime.Serialization;
using System.Text;
using ProtoBuf;

namespace PRIRORA.NetworkTypes.TestHarnessArgs
{
    /// <summary>
    /// Request or reply for reading, writing or deleting the configuration of one ZenleLin on a
    /// test harness port.
    /// </summary>
    [ProtoContract]
    [DataContract]
    public class TestHarnessZenleLinConfigValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Maps the parameters to the properties one to one: localOrRemote becomes Location, and
        /// the dualDomainRouting values become the DualDomainChannel properties. Nothing is
        /// checked, so a null name or location is stored as given.
        /// </summary>
        public TestHarnessZenleLinConfigValueEventArgs(int blacklightPortNumber, TestHarnessZenleLinConfigAction testHarnessZenleLinConfigAction,
            string zenleLinName, string localOrRemote, ushort dualDomainRoutingChannelCount, ushort dualDomainRoutingChannelOffset, bool hasSampleRateConverter)
        {
            BlacklightPortNumber = blacklightPortNumber;
            ZenleLinConfigAction = testHarnessZenleLinConfigAction;
            ZenleLinName = zenleLinName;
            Location = localOrRemote;
            DualDomainChannelCount = dualDomainRoutingChannelCount;
            DualDomainChannelOffset = dualDomainRoutingChannelOffset;
            HasSampleRateConverter = hasSampleRateConverter;
        }

        /// <summary>
        /// All fields stay at their defaults: port 0, action Read, null strings, zero count and
        /// offset, and false.
        /// </summary>
        public TestHarnessZenleLinConfigValueEventArgs() { }


        /// <summary>
        ///     Get TestHarnessZenleLinConfigAction. Set is private.
        /// </summary>
        public TestHarnessZenleLinConfigAction ZenleLinConfigAction
        {
            // Reads m_testHarnessZenleLinConfigAction, which is the field serialized under tag 2.
            get { return m_testHarnessZenleLinConfigAction; }
            private set { m_testHarnessZenleLinConfigAction = value; }
        }

        /// <summary>
        ///     Blacklight Port Number.
        /// </summary>
        public int BlacklightPortNumber
        {
            get { return m_blackLightPort; }
            private set { m_blackLightPort = value; }
        }

        /// <summary>
        ///     ZenleLin name
        /// </summary>
        public string ZenleLinName
        {
            get { return m_zenleLinName; }
            private set { m_zenleLinName = value; }
        }

        /// <summary>
        ///     Local or remote, to determine dual domain routing channel count and offset
        /// </summary>
        public string Location
        {
            // The string is not checked against any fixed set of values here.
            get { return m_localOrRemote; }
            private set { m_localOrRemote = value; }
        }

        /// <summary>
        ///     ZenleLin dual domain channel count
        /// </summary>
        public ushort DualDomainChannelCount
        {
            get { return m_dualDomainRoutingChannelCount; }
            private set { m_dualDomainRoutingChannelCount = value; }
        }

        /// <summary>
        ///     ZenleLin dual domain channel offset
        /// </summary>
        public ushort DualDomainChannelOffset
        {
            get { return m_dualDomainRoutingChannelOffset; }
            private set { m_dualDomainRoutingChannelOffset = value; }
        }

        /// <summary>
        ///     Does the ZenleLin have a sample rate converter?
        /// </summary>
        public bool HasSampleRateConverter
        {
            get { return m_hasSampleRateConverter; }
            private set { m_hasSampleRateConverter = value; }
        }


        /// <summary>
        /// Builds six indented, labelled lines, each ending in a newline; ZenleLinConfigAction is
        /// not among them. A null string shows as empty brackets, and HasSampleRateConverter prints
        /// as True or False.
        /// </summary>
        public override string ToString()
        {
            var stringBuilder = new StringBuilder();
            stringBuilder.AppendLine("    Blacklight Port Number     [" + BlacklightPortNumber + "]");
            stringBuilder.AppendLine("    ZenleLin name              [" + ZenleLinName + "]");
            stringBuilder.AppendLine("    Location                   [" + Location + "]");
            stringBuilder.AppendLine("    Dual Domain Channel Count  [" + DualDomainChannelCount + "]");
            stringBuilder.AppendLine("    Dual Domain Channel Offset [" + DualDomainChannelOffset + "]");
            stringBuilder.AppendLine("    ZenleLin has SRC           [" + HasSampleRateConverter + "]");

            return stringBuilder.ToString();

        }


        /// <summary>
        ///     Reading, writing or deleting of configuration parameters for ZenleLin.
        /// </summary>
        public enum TestHarnessZenleLinConfigAction
        {
            /// <summary>
            /// Read has value 0, so it is the action held by a default-constructed instance.
            /// </summary>
            Read,
            Write,
            Delete
        }

        /// <summary>
        /// The tags sit on the fields, not on the properties. Renaming a property leaves the wire
        /// format unchanged, but renumbering a tag here changes it.
        /// </summary>
        [DataMember]
        [ProtoMember(1)]
        int m_blackLightPort;

        [DataMember]
        [ProtoMember(2)]
        TestHarnessZenleLinConfigAction m_testHarnessZenleLinConfigAction;

        [DataMember]
        [ProtoMember(3)]
        string m_zenleLinName;

        [DataMember]
        [ProtoMember(4)]
        string m_localOrRemote;

        /// <summary>
        /// Count and offset are ushort, so each holds 0 to 65535.
        /// </summary>
        [DataMember]
        [ProtoMember(5)]
        ushort m_dualDomainRoutingChannelCount;

        [DataMember]
        [ProtoMember(6)]
        ushort m_dualDomainRoutingChannelOffset;

        [DataMember]
        [ProtoMember(7)]
        bool m_hasSampleRateConverter;
    }
}
