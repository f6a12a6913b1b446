/*
 * Test harness wire messages: a ZenleLin configuration request with a Read, Write or Delete
 * action, a Dscope reading with its status and value, and two messages that each carry a list of
 * licence strings, one of file names and one of keys. The configuration message serializes private
 * fields and exposes them through properties with private setters, while the other messages
 * serialize their properties directly.
 */
using System.Collections.Generic;
using System.Runtime.Serialization;
using ProtoBuf;
using PRIRORA.UtilsLib;

namespace PRIRORA.NetworkTypes.TestHarnessArgs
{
    /// <summary>
    /// Wire message for one ZenleLin configuration request on the test rig. Protobuf tags 1 to 7
    /// identify fields on the wire, so existing numbers must not be reused or renumbered.
    /// </summary>
    [DataContract]
    [ProtoContract]
    public class TestHarnessZenleLinConfigValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// The data-contract and protobuf attributes sit on these private fields, so the properties
        /// below are not serialized themselves and only wrap the fields.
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
        /// <summary>
        /// Exposed as Location; the constructor stores its localOrRemote argument here.
        /// </summary>
        [DataMember]
        [ProtoMember(4)]
        string m_localOrRemote;
        [DataMember]
        [ProtoMember(5)]
        ushort m_dualDomainRoutingChannelCount;
        [DataMember]
        [ProtoMember(6)]
        ushort m_dualDomainRoutingChannelOffset;
        [DataMember]
        [ProtoMember(7)]
        bool m_hasSampleRateConverter;

        /// <summary>
        /// Members take the implicit values 0, 1 and 2 in the order listed, and protobuf sends the
        /// number, so reordering or inserting members changes what a received value means.
        /// </summary>
        public enum TestHarnessZenleLinConfigAction
        {
            Read,
            Write,
            Delete
        }

        public TestHarnessZenleLinConfigAction ZenleLinConfigAction { get { return m_testHarnessZenleLinConfigAction; } private set { m_testHarnessZenleLinConfigAction = value; } }
        public int BlacklightPortNumber { get { return m_blackLightPort; } private set { m_blackLightPort = value; } }
        public string ZenleLinName { get { return m_zenleLinName; } private set { m_zenleLinName = value; } }
        public string Location { get { return m_localOrRemote; } private set { m_localOrRemote = value; } }
        public ushort DualDomainChannelCount { get { return m_dualDomainRoutingChannelCount; } private set { m_dualDomainRoutingChannelCount = value; } }
        public ushort DualDomainChannelOffset { get { return m_dualDomainRoutingChannelOffset; } private set { m_dualDomainRoutingChannelOffset = value; } }
        public bool HasSampleRateConverter { get { return m_hasSampleRateConverter; } private set { m_hasSampleRateConverter = value; } }

        /// <summary>
        /// Each argument is stored through its property unchanged, with no range or null checks.
        /// </summary>
        public TestHarnessZenleLinConfigValueEventArgs(int blacklightPortNumber, TestHarnessZenleLinConfigAction testHarnessZenleLinConfigAction, string zenleLinName, string localOrRemote, ushort dualDomainRoutingChannelCount, ushort dualDomainRoutingChannelOffset, bool hasSampleRateConverter)
        {
            BlacklightPortNumber = blacklightPortNumber;
            ZenleLinConfigAction = testHarnessZenleLinConfigAction;
            ZenleLinName = zenleLinName;
            Location = localOrRemote;
            DualDomainChannelCount = dualDomainRoutingChannelCount;
            DualDomainChannelOffset = dualDomainRoutingChannelOffset;
            HasSampleRateConverter = hasSampleRateConverter;
        }

        //For protoBuf
        public TestHarnessZenleLinConfigValueEventArgs()
        {
        }

        /// <summary>
        /// Diagnostic dump. ZenleLinConfigAction is not printed, and a null name or location prints
        /// as empty brackets.
        /// </summary>
        public override string ToString()
        {
            var sb = new System.Text.StringBuilder();
            // Each line starts with four spaces and pads its label so the bracketed values line up
            // in one column, ending with AppendLine's newline.
            sb.AppendLine("    Blacklight Port Number     [" + BlacklightPortNumber.ToString() + "]");
            sb.AppendLine("    ZenleLin name              [" + ZenleLinName + "]");
            sb.AppendLine("    Location                   [" + Location + "]");
            sb.AppendLine("    Dual Domain Channel Count  [" + DualDomainChannelCount.ToString() + "]");
            sb.AppendLine("    Dual Domain Channel Offset [" + DualDomainChannelOffset.ToString() + "]");
            sb.AppendLine("    ZenleLin has SRC           [" + HasSampleRateConverter.ToString() + "]");
            return sb.ToString();
        }
    }

    /// <summary>
    /// Reports a Dscope measurement as a double together with whether a reading is idle, in
    /// progress or ready.
    /// </summary>
    [DataContract, ProtoContract]
    public class TestHarnessDscopeReadingValueEventArgs : ValueEventArgs
    {
        public enum DscopeReadingStatus
        {
            ReadingIdle,
            ReadingInProgress,
            ReadingReady
        }

        [DataMember]
        [ProtoMember(1)]
        public DscopeReadingStatus ReadStatus { get; private set; }

        [DataMember]
        [ProtoMember(2)]
        public double RealValue { get; private set; }

        /// <summary>
        /// The status defaults to ReadingIdle when only a value is passed.
        /// </summary>
        public TestHarnessDscopeReadingValueEventArgs(double realValue, DscopeReadingStatus readStatus = DscopeReadingStatus.ReadingIdle)
        {
            ReadStatus = readStatus;
            RealValue = realValue;
        }

        //For protoBuf
        public TestHarnessDscopeReadingValueEventArgs()
        {
        }
        public override string ToString()
        {
            // The value prints with six decimals in invariant culture, so 0.1234567 becomes
            // 0.123457 whatever the local decimal separator, after the text from base.ToString().
            return base.ToString() + ", real value " + RealValue.ToString("F6", System.Globalization.CultureInfo.InvariantCulture) + ", read status " + ReadStatus.ToString();
        }
    }

    [DataContract, ProtoContract]
    public class TestHarnessLicenceFileNamesValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// False because LicenceFileNames is a list whose contents can change.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        [DataMember]
        [ProtoMember(1)]
        public List<string> LicenceFileNames { get; private set; }

        /// <summary>
        /// Stores the caller's list itself, not a copy, so later changes show through; the
        /// parameterless constructor, unlike this one, leaves the list null.
        /// </summary>
        public TestHarnessLicenceFileNamesValueEventArgs(List<string> fileNames)
        {
            LicenceFileNames = fileNames;
        }

        //For protoBuf
        public TestHarnessLicenceFileNamesValueEventArgs()
        {
        }
    }

    [DataContract, ProtoContract]
    public class TestHarnessLicenceKeysValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// Reports false since the LicenceKeys list can change after construction.
        /// </summary>
        public override bool CanBeConsideredImmutable { get { return false; } }

        [DataMember]
        [ProtoMember(1)]
        public List<string> LicenceKeys { get; private set; }

        /// <summary>
        /// Keeps the caller's list reference; the parameterless constructor leaves LicenceKeys null
        /// rather than empty.
        /// </summary>
        public TestHarnessLicenceKeysValueEventArgs(List<string> keys)
        {
            LicenceKeys = keys;
        }

        //For protoBuf
        public TestHarnessLicenceKeysValueEventArgs()
        {
        }
    }
}
