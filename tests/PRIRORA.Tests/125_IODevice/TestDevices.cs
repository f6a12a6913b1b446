using System;
using System.Collections.Generic;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Parameter;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.Severity;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;

namespace PRIRORA.Tests.IODevice
{
    internal sealed class TestHost : DevicesHost
    {
        public TestHost()
        {
            NetworkStatus = NetworkStatus.Online;
            AcceptsAttachments = true;
        }

        public override int Id => 7;

        public override string BuildDeviceName(DeviceDriverBase deviceDriver) => "Test" + deviceDriver.IndexOnHost;
    }

    internal sealed class TestEnvironment : IEnvironment
    {
        public TestEnvironment()
        {
            Services.Register(NetManager.Instance);
        }

        public Container Services { get; } = new Container();
    }

    /// <summary>A device with one word of bits, each a one-bit parameter.</summary>
    internal sealed class TestDriver : DeviceDriverBase, IParameterBitField
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.IODevice.TestDriver");
        private readonly ushort m_index;
        private ushort m_word;

        public TestDriver(IHostsDevices host, ushort index, string deviceId)
            : base(host)
        {
            m_index = index;
            DeviceId = deviceId;
            FinishInit();
        }

        public ushort Word { get => m_word; set => m_word = value; }

        public OneBitDeviceParameter Mute { get; private set; }

        public int Builds { get; private set; }

        protected override void BuildDeviceParameters()
        {
            Builds++;
            Mute = new OneBitDeviceParameter(this, 0, "mute", false);
            AttachParameter(Mute);
        }

        public override ushort IndexOnHost => m_index;

        public override SeverityTraceSource Trace => s_trace;

        public override SeverityTraceSource InfoTrace => s_trace;

        public override DeviceSettings Settings => new DeviceSettings();

        public override PRIRORA.SolraLor.Connections.CommunicationsProtocol CommunicationsProtocol => null;

        public override string DeviceId { get; }

        public DeviceParameter[] DeviceParameters => new DeviceParameter[] { Mute };

        public bool CanBeWrittenTo => true;

        public Families Family => Families.Device;

        public string ParameterNamePrefix => "";

        public string ParameterNameSuffix => "";

        public bool GetParameterValue(ushort parameterIndex, out ushort parameterValue)
        {
            parameterValue = (ushort)((m_word >> parameterIndex) & 1);
            return true;
        }

        public bool SetParameterValue(ushort parameterIndex, ushort value)
        {
            m_word = (ushort)((m_word & ~(1 << parameterIndex)) | ((value & 1) << parameterIndex));
            return true;
        }
    }

    internal sealed class TestDriverFactory : ICreatesDeviceDrivers
    {
        public Dictionary<Classification, Type> SupportedClassifications { get; } = new Dictionary<Classification, Type>();

        public DeviceDriverBase CreateDeviceDriver(Type deviceType, IHostsDevices host, int indexOnHost)
        {
            return new TestDriver(host, (ushort)indexOnHost, "dev-" + indexOnHost);
        }
    }
}
