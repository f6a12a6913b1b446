using PRIRORA.NetworkTypes.IODevice;
using ProtoBuf;
using System.Runtime.Serialization;
using System.Text;

namespace PRIRORA.NetworkTypes.TestHarnessArgs
{
    /// <summary>
    /// TestHarness Dante Connect configuration event args.
    /// </summary>
    [DataContract, ProtoContract]
    public class TestHarnessDanteConnectConfigValueEventArgs : ValueEventArgs
    {
        /// <summary>
        /// TestHarness Dante Connect configuration action.
        /// </summary>
        public enum TestHarnessDanteConnectConfigAction
        {
            /// <summary>
            /// Read.
            /// </summary>
            Read  = 0, 
            /// <summary>
            /// Write.
            /// </summary>
            Write = 1,
            /// <summary>
            /// Delete.
            /// </summary>
            Delete = 2,
        }

        /// <summary>
        /// Local Dante Connect port number.
        /// </summary>
        [DataMember, ProtoMember(1)]
        private int m_danteConnectPortNumber;

        /// <summary>
        /// Dante Connect configuration action.
        /// </summary>
        [DataMember, ProtoMember(2)]
        private TestHarnessDanteConnectConfigValueEventArgs.TestHarnessDanteConnectConfigAction m_testHarnessDanteConnectConfigAction;

        /// <summary>
        /// Dante Connect local port device name.
        /// </summary>
        [DataMember, ProtoMember(3)]
        private string m_danteConnectDeviceName;

        /// <summary>
        /// Dante Connect local port device type.
        /// </summary>
        [DataMember, ProtoMember(4)]
        private DanteConnectDeviceType m_danteConnectDeviceType;

        /// <summary>
        /// Dual Domain routing - number of channels
        /// </summary>
        [DataMember, ProtoMember(5)]
        private ushort m_dualDomainRoutingChannelCount;

        /// <summary>
        /// Dual Domain routing - channel offset
        /// </summary>
        [DataMember, ProtoMember(6)]
        private ushort m_dualDomainRoutingChannelOffset;

        /// <summary>
        /// Get or set the Dante Connect configuration action.
        /// </summary>
        public TestHarnessDanteConnectConfigValueEventArgs.TestHarnessDanteConnectConfigAction DanteConnectConfigAction
        {
            // Setters are private so the values are fixed once constructed, apart from
            // deserialisation.
            get
            { 
                return m_testHarnessDanteConnectConfigAction; 
            }
            private set
            { 
                m_testHarnessDanteConnectConfigAction = value; 
            }
        }

        /// <summary>
        /// Get or set the Dante Connect local port number.
        /// </summary>
        public int DanteConnectPortNumber
        {
            get
            {
                return m_danteConnectPortNumber;
            }
            private set
            {
                m_danteConnectPortNumber = value;
            }
        }

        /// <summary>
        /// Get or set the Dante Connect local port device name.
        /// </summary>
        public string DanteConnectDeviceName
        {
            get
            {
                return m_danteConnectDeviceName; 
            }
            private set
            {
                m_danteConnectDeviceName = value;
            }
        }

        /// <summary>
        /// Get or set the Dante Connect local port device type.
        /// </summary>
        public DanteConnectDeviceType DanteConnectDeviceType
        {
            get
            {
                return m_danteConnectDeviceType;
            }
            private set
            {
                m_danteConnectDeviceType = value;
            }
        }

        /// <summary>
        /// Get or set the Dual Domain channel count.
        /// </summary>
        public ushort DualDomainChannelCount
        {
            get
            {
                return m_dualDomainRoutingChannelCount;
            }
            private set
            {
                m_dualDomainRoutingChannelCount = value;
            }
        }

        /// <summary>
        /// Get or set the Dual Domain channel offset.
        /// </summary>
        public ushort DualDomainChannelOffset
        {
            get
            {
                return m_dualDomainRoutingChannelOffset;
            }
            private set
            {
                m_dualDomainRoutingChannelOffset = value;
            }
        }

        /// <summary>
        /// TestHarness Dante Connect configuration event args constructor.
        /// </summary>
        /// <param name="danteConnectPortNumber">The Dante Connect local port number.</param>
        /// <param name="testHarnessDanteConnectConfigAction">The Dante Connect configuration action.</param>
        /// <param name="danteConnectDeviceName">The Dante Connect local port device name.</param>
        /// <param name="danteConnectDeviceType">The Dante Connect local port device type.</param>
        /// <param name="dualDomainRoutingChannelCount">The Dante Connect local port dual domain routing channel count.</param>
        /// <param name="dualDomainRoutingChannelOffset">The Dante Connect local port dual domain routing channel offset.</param>
        public TestHarnessDanteConnectConfigValueEventArgs(int danteConnectPortNumber, TestHarnessDanteConnectConfigAction testHarnessDanteConnectConfigAction, string danteConnectDeviceName, DanteConnectDeviceType danteConnectDeviceType, ushort dualDomainRoutingChannelCount, ushort dualDomainRoutingChannelOffset)
        {
            // Assigned through the private setters, which just store each value.
            DanteConnectPortNumber = danteConnectPortNumber;
            DanteConnectConfigAction = testHarnessDanteConnectConfigAction;
            DanteConnectDeviceName = danteConnectDeviceName;
            DanteConnectDeviceType = danteConnectDeviceType;
            DualDomainChannelCount = dualDomainRoutingChannelCount;
            DualDomainChannelOffset = dualDomainRoutingChannelOffset;
        }

        /// <summary>
        /// TestHarness Dante Connect configuration event args constructor.
        /// </summary>
        public TestHarnessDanteConnectConfigValueEventArgs()
        {
            // Supporting Protocol.Buffers
        }

        /// <summary>
        /// ToString override.
        /// </summary>
        public override string ToString()
        {
            var str = new StringBuilder();
            // Each line is indented and the device name may print as empty brackets when null.
            str.AppendLine( "    Dante Connect Port Number  [" + DanteConnectPortNumber.ToString() + "]"     );
            str.AppendLine( "    Dante Connect Device Name  [" + DanteConnectDeviceName + "]"                );
            str.AppendLine( "    Dante Connect Device Type  [" + DanteConnectDeviceType.ToString() + "]"     );
            str.AppendLine( "    Dual Domain Channel Count  [" + DualDomainChannelCount.ToString() + "]"     );
            str.AppendLine( "    Dual Domain Channel Offset [" + DualDomainChannelOffset.ToString() + "]"    );
            return str.ToString();
        }
    }
}
