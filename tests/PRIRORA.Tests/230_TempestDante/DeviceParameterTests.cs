using System.Collections.Generic;
using System.Threading;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using PRIRORA.Severity;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Control;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    internal sealed class ParameterHost : IHostsDeviceParameters
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.TempestDanteIODevice.ParameterHost");

        public SeverityTraceSource Trace => s_trace;

        public bool CanBeWrittenTo => true;

        public Families Family => Families.PriroraDante;

        public string ParameterNamePrefix => "";

        public string ParameterNameSuffix => "";

        public static ParameterContext Context(string name) => new ParameterContext { Host = new ParameterHost(), Name = name };
    }

    /// <summary>A serial connection host that records the messages it is asked to send.</summary>
    internal sealed class SerialHost : IHostsSerialConnection
    {
        public readonly List<string> Gets = new List<string>();
        public readonly List<KeyValuePair<string, string>> Sets = new List<KeyValuePair<string, string>>();
        public readonly ManualResetEventSlim SetSent = new ManualResetEventSlim();
        public ManualResetEventSlim Gate;

        public bool IsConnected { get; set; } = true;

        public bool IsConnectionAllowed => true;

        public bool RegisterForParameterUpdates(string parameterName, DeviceParameter parameter) => true;

        public bool SendGetMessage(string parameterName)
        {
            Gets.Add(parameterName);
            return true;
        }

        public bool SendSetMessage(string parameterName, string value)
        {
            Gate?.Wait(5000);
            lock (Sets)
                Sets.Add(new KeyValuePair<string, string>(parameterName, value));
            SetSent.Set();
            return true;
        }
    }

    public class SerialDeviceParameterTests
    {
        private static IntSerialDeviceParameter Register(SerialHost host)
        {
            var parameter = new IntSerialDeviceParameter(ParameterHost.Context("Gain"), "GAIN");
            ((ISerialDeviceParameter)parameter).RegisterSerialConnectionHost(host);
            return parameter;
        }

        [Fact]
        public void SetIsSentToTheSerialHostAndItsConfirmationIsTaken()
        {
            var host = new SerialHost();
            var parameter = Register(host);
            Assert.Equal(new[] { "GAIN" }, host.Gets);

            Assert.True(parameter.RequestSet(5));

            Assert.True(host.SetSent.Wait(5000));
            lock (host.Sets)
                Assert.Equal(new KeyValuePair<string, string>("GAIN", "5"), host.Sets[0]);
            Assert.True(SpinWait.SpinUntil(() => parameter.ProcessNativeValue("5", false), 5000));
            Assert.True(parameter.GetCurrentNativeValue(out string nativeValue));
            Assert.Equal("5", nativeValue);
        }

        [Fact]
        public void ReportWhileASetIsPendingIsDropped()
        {
            var host = new SerialHost { Gate = new ManualResetEventSlim() };
            var parameter = Register(host);

            parameter.RequestSet(3);

            Assert.False(parameter.ProcessNativeValue("9", false));
            host.Gate.Set();
            Assert.True(host.SetSent.Wait(5000));
        }

        [Fact]
        public void UnconnectedHostIsNotAskedForTheValue()
        {
            var host = new SerialHost { IsConnected = false };

            var parameter = Register(host);

            Assert.Empty(host.Gets);
            Assert.False(parameter.TryRefreshValueFromHost());
        }
    }

    public class LatchingFlagDeviceParameterTests
    {
        [Fact]
        public void FlagLatchesOnTrueAndIsClearedLocally()
        {
            var flag = new LatchingFlagDeviceParameter(ParameterHost.Context("Clip"));
            Assert.True(flag.IsReadOnly);

            Assert.True(flag.ProcessNativeValue((object)true, false));
            Assert.True(flag.FormattedValue);
            Assert.False(flag.IsReadOnly);
            Assert.False(flag.ProcessNativeValue((object)false, false));

            Assert.True(flag.RequestSet(false));
            Assert.False(flag.FormattedValue);
            Assert.True(flag.IsReadOnly);
        }
    }

    public class GainRangeShiftAccumulatorTests
    {
        [Fact]
        public void AttachingASwitchThatIsAlreadyOnShiftsTheRangeAtOnce()
        {
            var pad = new SwitchDeviceParameter(ParameterHost.Context("Shift.Pad"), true);
            pad.BuildNetParameter();

            using (var accumulator = new GainRangeShiftAccumulator())
            {
                accumulator.AttachSwitchedRangeShifter((BoolParameter)pad.NetParameter, -20f);

                Assert.Equal(-20f, accumulator.AccumulatedRangeShift);
            }
        }
    }
}
