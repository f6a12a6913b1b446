using System;
using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using PRIRORA.CmdInterp;
using PRIRORA.Tests.DanteDotNetDiagnostics;
using PRIRORA.Tests.WelveZoDevice;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo.Device;
using Xunit;
using ICommand = PRIRORA.DanteDotNet.Diagnostics.ICommand;

namespace PRIRORA.Tests.WelveZoDeviceDiagnostics
{
    /// <summary>
    /// The device commands as the program joins them: one MEF catalog of both diagnostics
    /// assemblies builds the PRIRORA level, which holds the vendor commands and the device
    /// commands. It goes under its own top level here, as the WelveZo.Diagnostics tests already put
    /// a PRIRORA level (without the device commands) under DANTE.
    /// </summary>
    internal static class DeviceDiagnosticsBed
    {
        public const string Level = "WZDEV.PRIRORA.";

        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            DiagnosticsTestBed.Start();
            var catalog = new AggregateCatalog(
                new AssemblyCatalog(Assembly.Load("WelveZo.Diagnostics")),
                new AssemblyCatalog(Assembly.Load("WelveZo.Device.Diagnostics")));
            var container = new CompositionContainer(catalog);
            CmdLevel level = Singleton<Interp>.Instance.FindOrAddLevel("WZDEV");
            foreach (ICommand command in container.GetExportedValues<ICommand>())
                command.AddToLevel(level);
            return true;
        });

        public static string Type(params string[] lines)
        {
            _ = composed.Value;
            for (int i = 0; i < lines.Length; i++)
                lines[i] = Level + lines[i];
            return DiagnosticsTestBed.Type(lines);
        }
    }

    [Collection("Console")]
    public class DeviceCommandTests
    {
        [Fact]
        public void TheDeviceCommandsStandBesideTheVendorCommands()
        {
            var output = DeviceDiagnosticsBed.Type("Help");

            foreach (var command in new[] { "AutoVALidate", "AutoVALidateTimeout", "BUFFERTX", "Devices", "REVALIDATE", "SYNC", "OPerations" })
                Assert.Contains(command, output);
        }

        [Fact]
        public void DevicesPrintsARowPerDeviceAndItsComponentsOnRequest()
        {
            using (var bed = new DeviceBed())
            {
                bed.Validate();
                var name = bed.Device.Name;

                var rows = DeviceDiagnosticsBed.Type("Devices " + name);
                var components = DeviceDiagnosticsBed.Type("Devices " + name + " -c mic");

                Assert.Contains(name, rows);
                Assert.Contains("Components of " + name, components);
                Assert.Contains("MicGain", components);
                Assert.DoesNotContain("PhantomPowerState", components);
            }
        }

        [Fact]
        public void RevalidateInvalidatesTheDeviceAndAsksForItsStateAgain()
        {
            using (var bed = new DeviceBed())
            {
                bed.Validate();

                var output = DeviceDiagnosticsBed.Type("REVALIDATE " + bed.Device.Name);

                Assert.Contains("Revalidating", output);
                Assert.DoesNotContain("Failed to", output);
                Assert.False(bed.Device.State.IsValid);
            }
        }

        [Fact]
        public void SyncLeavesSynchronisedDevicesAlone()
        {
            using (var bed = new DeviceBed())
            {
                bed.Validate();

                var output = DeviceDiagnosticsBed.Type("SYNC " + bed.Device.Name);

                Assert.Contains("No devices to synchronise.", output);
            }
        }

        [Fact]
        public void BufferTxStartsAndStopsTheDevicesTxBuffering()
        {
            using (var bed = new DeviceBed())
            {
                var started = DeviceDiagnosticsBed.Type("BUFFERTX " + bed.Device.Name + " true");
                bool buffering = bed.Device.TxBuffer.IsBuffering;
                var stopped = DeviceDiagnosticsBed.Type("BUFFERTX " + bed.Device.Name + " false");

                Assert.Contains("Successfully  set TX buffering state to True", started);
                Assert.True(buffering);
                Assert.Contains("Successfully  set TX buffering state to False", stopped);
                Assert.False(bed.Device.TxBuffer.IsBuffering);
            }
        }

        [Fact]
        public void AutoValidateIsSetOnTheNamedDevice()
        {
            using (var bed = new DeviceBed())
            {
                var output = DeviceDiagnosticsBed.Type("AutoVALidate true " + bed.Device.Name.ToUpper());

                Assert.Contains("Set Auto Validation state to True for", output);
            }
        }

        [Fact]
        public void TheAutoValidateTimeoutIsSetAndShown()
        {
            uint old = TxManagerController.GetAutoValidateTimeout();
            try
            {
                var set = DeviceDiagnosticsBed.Type("AutoVALidateTimeout 1234");
                var shown = DeviceDiagnosticsBed.Type("AutoVALidateTimeout");

                Assert.Contains("Set Auto Validation Timeout to 1234 ms.", set);
                Assert.Contains("Current Auto Validation Timeout: 1234 ms.", shown);
            }
            finally
            {
                TxManagerController.SetAutoValidateTimeout(old);
            }
        }
    }

    /// <summary>
    /// How the commands find their devices, and what they say when none is found.
    /// </summary>
    [Collection("Console")]
    public class DeviceCommandRuleTests
    {
        [Fact]
        public void BufferTxNeedsTheExactNameWhileAutoValidateTakesAFragment()
        {
            using (var bed = new DeviceBed())
            {
                var name = bed.Device.Name;

                var buffer = DeviceDiagnosticsBed.Type("BUFFERTX " + name.ToLower() + " true");
                var auto = DeviceDiagnosticsBed.Type("AutoVALidate false Nothing-Like-It");

                Assert.Contains("Failed to resolve \"" + name.ToLower() + "\" to a device.", buffer);
                Assert.False(bed.Device.TxBuffer.IsBuffering);
                Assert.Contains("Failed to resolve \"Nothing-Like-It\" to a device.", auto);
            }
        }

        [Fact]
        public void ADeviceWithoutMatchingComponentsIsNamed()
        {
            using (var bed = new DeviceBed(compose: false))
            {
                var output = DeviceDiagnosticsBed.Type("Devices " + bed.Device.Name + " -c *");

                Assert.Contains("Device \"" + bed.Device.Name + "\" has no components as specified.", output);
            }
        }
    }
}
