using System;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.DanteDotNet.Diagnostics.Routing;
using PRIRORA.DanteDotNet.Routing;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.DanteDotNet;
using Xunit;
using DeviceState = SolteRen.Routing.DeviceState;

namespace PRIRORA.Tests.DanteDotNetDiagnostics
{
    [Collection("Console")]
    public class RoutingDeviceDiagnosticsTests
    {
        /// <summary>
        /// Puts a device with these channels on the stand-in network and browses until its routing
        /// device is active; the device (and the other names given) leave the network afterwards.
        /// </summary>
        private static void WithActiveDevice(string name, int txChannels, int rxChannels, Action<RoutingDevice> test, params string[] alsoRemove)
        {
            DiagnosticsTestBed.Start();
            using (DanteTestBed.Browse())
            {
                try
                {
                    DanteNetwork.AddDevice(name, txChannels, rxChannels);
                    DanteTestBed.WaitFor(() => RoutingDevice.GetAllOpenRoutingDevices().Any(d => d.Names.BrowsedName == name && d.State == DeviceState.Active), "the routing device active");
                    test(RoutingDevice.GetAllOpenRoutingDevices().First(d => d.Names.BrowsedName == name));
                }
                finally
                {
                    foreach (string networkName in alsoRemove.Concat(new[] { name }))
                    {
                        DanteNetwork.RemoveDevice(networkName);
                        DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice(networkName) == null, "the device gone");
                    }
                }
            }
        }

        private static string Printed(Action print)
        {
            return InterpTests.RunLines(interp => print());
        }

        [Fact]
        public void TheTxChannelPrinterListsADevicesTransmitChannels()
        {
            WithActiveDevice("Ddn-Diag-Tx", 3, 0, device =>
            {
                DanteTestBed.WaitFor(() => device.DeviceTxChannels.HasObtainedChannels, "the channels");

                var output = Printed(() => TxChannelsPrinter.Print(new[] { device }, false));

                Assert.Contains("Transmit channels of \"Ddn-Diag-Tx\"", output);
                for (int index = 0; index < 3; index++)
                    Assert.Contains($"TX {index} \"0{index + 1}\"", output);
                Assert.DoesNotContain("default name", output);
            });
        }

        [Fact]
        public void TheRxChannelPrinterListsADevicesReceiveChannels()
        {
            WithActiveDevice("Ddn-Diag-Rx", 0, 2, device =>
            {
                DanteTestBed.WaitFor(() => device.DeviceRxChannels.HasObtainedChannels, "the channels");

                var output = Printed(() => RxChannelsPrinter.Print(device, false));

                Assert.Contains("Receive channels of \"Ddn-Diag-Rx\"", output);
                Assert.Contains("RX 0 \"01\"", output);
                Assert.Contains("RX 1 \"02\"", output);
            });
        }

        [Fact]
        public void TheRenameCommandRenamesTheDeviceOnTheNetwork()
        {
            WithActiveDevice("Ddn-Diag-Old", 1, 0, device =>
            {
                var output = DiagnosticsTestBed.Type("DANTE.Routing.RENAME Ddn-Diag-Old Ddn-Diag-New");

                Assert.Contains("Requested rename of \"Ddn-Diag-Old\" to \"Ddn-Diag-New\".", output);
                DanteTestBed.WaitFor(() => device.Names.BrowsedName == "Ddn-Diag-New", "the device under its new name");
                DanteTestBed.WaitFor(() => PRIRORA.DanteDotNet.Browsing.DeviceExtensions.GetDevice("Ddn-Diag-New") != null, "the new name browsed");
            }, "Ddn-Diag-New");
        }

        [Fact]
        public void SampleRateChangesAreRefusedUntilTheDeviceHasReportedItsRate()
        {
            WithActiveDevice("Ddn-Diag-Rated", 0, 0, device =>
            {
                var output = DiagnosticsTestBed.Type("DANTE.Routing.SETSAMPLERATE Ddn-Diag-Rated 96000");

                Assert.Contains("Error: Not accepting requests because initial sample rate status has not been established", output);
            });
        }

        [Fact]
        public void TheManufacturerVersionsPrinterShowsTheVersionColumnsOnlyWhenVerbose()
        {
            WithActiveDevice("Ddn-Diag-Versions", 0, 0, device =>
            {
                var print = typeof(TxChannelsPrinter).Assembly.GetType("PRIRORA.DanteDotNet.Diagnostics.ManufacturerVersionsPrinter").GetMethod("Print");

                var brief = Printed(() => print.Invoke(null, new object[] { new[] { device }, false }));
                var verbose = Printed(() => print.Invoke(null, new object[] { new[] { device }, true }));

                Assert.Contains("Ddn-Diag-Versions", brief);
                Assert.Contains("MANF", brief);
                Assert.DoesNotContain("MODEL VER", brief);
                Assert.Contains("MODEL VER", verbose);
                Assert.Contains("SERIAL ID", verbose);
            });
        }
    }
}
