using System;
using System.Collections.Generic;
using System.Net;
using System.Net.Sockets;
using System.Reflection;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    /// <summary>
    /// The BuildDevice command (an exported device command) and a serial driver's SerialConnection level,
    /// typed at the tests' own interpreter; each test takes its command off the root level again.
    /// </summary>
    [Collection("Console")]
    public class SerialAndBuildDeviceCommandsTests
    {
        private static CmdLevel RootLevel()
        {
            var root = Singleton<Interp>.Instance.CurrentLevel;
            while (root.LastLevel != null)
                root = root.LastLevel;
            return root;
        }

        [Fact]
        public void BuildDeviceRefusesAClassificationNoFactorySupports()
        {
            var commandType = typeof(DanteDevicesHost).Assembly.GetType("PRIRORA.TempestDante.IODevice.ActivityListSymbolSite");
            var command = (IDeviceCommand)Activator.CreateInstance(commandType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { null }, null);
            var cmd = command.BuildCmd();
            var root = RootLevel();
            root.AddCmd(cmd);
            try
            {
                var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "BuildDevice H230Dev H230.NoSuch.Classification");

                Assert.Contains("Invalid classification.", output);
            }
            finally
            {
                root.RemoveCmd(cmd);
            }
        }

        [Fact]
        public void TheDeviceLevelOfASerialDriverSendsATypedSetCommand()
        {
            var driver = new TestSerialDriver(DanteDevicesHost.Instance, 11);
            var deviceLevel = new CmdLevel("H230SERIAL", "A serial driver's level under test.");
            typeof(DanteDevicesHost).Assembly.GetType("PRIRORA.TempestDante.IODevice.Diagnostics.DeviceDiagnosticsLevels").GetMethod("AddCommands", BindingFlags.Static | BindingFlags.NonPublic)
                .Invoke(null, new object[] { deviceLevel, driver });
            var root = RootLevel();
            root.AddCmd(deviceLevel);
            try
            {
                InterpTests.RunLines(interp => interp.CmdInterpLoop(), "H230SERIAL.SerialConnection.SetCmd Gain 12");

                Assert.Equal(new[] { "Gain=12" }, driver.SetMessages);
            }
            finally
            {
                root.RemoveCmd(deviceLevel);
            }
        }

        private static object NewSerialConnection(Action onChanged)
        {
            var type = typeof(DanteDevicesHost).Assembly.GetType("PRIRORA.TempestDante.IODevice.SerialConnection", true);
            var connection = Activator.CreateInstance(type, true);
            type.GetEvent("ConnectionChanged").AddEventHandler(connection, new EventHandler((s, e) => onChanged()));
            return connection;
        }

        private static void Call(object connection, string method, params object[] args) =>
            connection.GetType().GetMethod(method, BindingFlags.Instance | BindingFlags.NonPublic).Invoke(connection, args);

        [Fact]
        public void ASerialConnectionThatThePeerClosesReconnects()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int changes = 0;
            var connection = NewSerialConnection(() => Interlocked.Increment(ref changes));
            try
            {
                Call(connection, "Connect", "127.0.0.1", ((IPEndPoint)listener.LocalEndpoint).Port);
                var first = listener.AcceptTcpClientAsync();
                Assert.True(first.Wait(5000));
                SpinWait.SpinUntil(() => Volatile.Read(ref changes) >= 1, 5000);
                first.Result.Close();

                var second = listener.AcceptTcpClientAsync();
                Assert.True(second.Wait(5000));
                second.Result.Close();
                Assert.True(Volatile.Read(ref changes) >= 2);
            }
            finally
            {
                Call(connection, "Disconnect", false);
                listener.Stop();
            }
        }

        [Fact]
        public void DisconnectStopsTheRetriesOfASerialConnectionThatNeverConnected()
        {
            var listener = new TcpListener(IPAddress.Loopback, 0);
            listener.Start();
            int port = ((IPEndPoint)listener.LocalEndpoint).Port;
            listener.Stop();
            var connection = NewSerialConnection(() => { });
            Call(connection, "Connect", "127.0.0.1", port);
            Thread.Sleep(300);
            Call(connection, "Disconnect", false);

            listener = new TcpListener(IPAddress.Loopback, port);
            listener.Start();
            try
            {
                Thread.Sleep(2000);
                Assert.False(listener.Pending());
            }
            finally
            {
                Call(connection, "Disconnect", false);
                listener.Stop();
            }
        }

        private sealed class TestSerialDriver : SerialDanteDeviceDriver
        {
            private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.TempestDanteIODevice.TestSerialDriver");

            public readonly List<string> SetMessages = new List<string>();

            public TestSerialDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { }

            public override SeverityTraceSource Trace => s_trace;
            public override SeverityTraceSource InfoTrace => s_trace;
            public override bool IsConnectionAllowed => false;
            protected override string ConnectionAllowedDebugString => "no";
            protected override string ConnectionAddress { get; set; }
            protected override int ConnectionPort { get; set; }
            public override bool SendGetMessage(string command) => false;
            public override bool SendSetMessage(string parameter, string value) { SetMessages.Add(parameter + "=" + value); return true; }
            protected override bool ParseAndProcessMessage(string message) => false;
            protected override bool BuildData(IEnumerable<string> messages, out string data) { data = null; return false; }
            protected override bool ProcessData(string dataToParse, out string[] messages) { messages = null; return false; }
        }
    }
}
