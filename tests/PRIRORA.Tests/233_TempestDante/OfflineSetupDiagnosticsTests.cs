using System;
using System.Collections.Generic;
using System.ComponentModel.Composition;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Implementation;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.Tests.TempestDanteIODevice;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestDanteOfflineSetupDiagnostics
{
    /// <summary>
    /// The OfflineSetup commands as the device diagnostics join them: the part's exported device command
    /// composed by MEF beside the offline setup that the program exports (here the test's own), its level
    /// added under a level of the interpreter.
    /// </summary>
    internal static class OfflineSetupBed
    {
        public static readonly TestOfflineSetup Setup = new TestOfflineSetup();

        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            var catalog = new AssemblyCatalog(typeof(PRIRORA.TempestDante.IODevice.OfflineSetup.Diagnostics.IOfflineSetupCommand).Assembly);
            var container = new CompositionContainer(catalog);
            container.ComposeExportedValue<IConfiguresOfflineDevices>(Setup);
            var level = new CmdLevel("TDIO", "The Dante I/O device commands under test.");
            foreach (IDeviceCommand command in container.GetExportedValues<IDeviceCommand>())
            {
                level.AddCmd(command.BuildCmd());
            }

            Singleton<Interp>.Instance.AddCmd(level);
            return true;
        });

        public static string Type(params string[] lines)
        {
            _ = composed.Value;
            return InterpTests.RunLines(interp => interp.CmdInterpLoop(), lines);
        }
    }

    /// <summary>
    /// The offline device configurations that the program's offline setup would hold.
    /// </summary>
    internal sealed class TestOfflineSetup : IConfiguresOfflineDevices
    {
        public readonly List<TestConfiguration> Configurations = new List<TestConfiguration>();

        public ISpecifiesOfflineDevice[] AllOfflineDeviceConfigurations => Configurations.ToArray<ISpecifiesOfflineDevice>();

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(DanteDeviceDriver danteDeviceDriver) => null;

        public ISpecifiesOfflineDevice GetOfflineDeviceConfiguration(ushort configUid) => Configurations.FirstOrDefault(c => c.Uid == configUid);

        public ISpecifiesOfflineDevice AddDanteDevice(DanteDeviceDriver danteDeviceDriver, bool? overrideHasEverBeenBrowsed = null) => null;

        public bool RemoveDanteDevice(DanteDeviceDriver danteDeviceDriver) => false;

        public ISpecifiesOfflineDevice CreateConfiguration(DanteDeviceClassification danteDeviceClassification, Capabilities danteDeviceCapabilities = null)
        {
            var configuration = new TestConfiguration((ushort)(Configurations.Count + 100), danteDeviceClassification, false);
            Configurations.Add(configuration);
            return configuration;
        }

        public bool Reconfigure(ushort configUid, Capabilities capabilities) => false;

        public bool ReassignConfiguration(ushort configUid, DanteDeviceDriver danteDeviceDriver) => false;

        public readonly List<ushort> Deassigned = new List<ushort>();

        public bool DeassignConfiguration(ushort configUid)
        {
            Deassigned.Add(configUid);
            return Configurations.Any(c => c.Uid == configUid);
        }

        public bool DeleteConfiguration(ushort configUid) => Configurations.RemoveAll(c => c.Uid == configUid) > 0;

        public void DeleteAllConfigurations() => Configurations.Clear();

        public event EventHandler<ConfigurationEventArgs> ConfigurationAdded { add { } remove { } }

        public event EventHandler<ConfigurationEventArgs> ConfigurationDeleted { add { } remove { } }

        public event EventHandler<ConfigurationChangeEventArgs> ConfigurationUpdated { add { } remove { } }

        public event EventHandler<ConfigurationEventArgs> ConfigurationPropertiesChanged { add { } remove { } }

        public event EventHandler ConfigurationCollectionChanged { add { } remove { } }
    }

    internal sealed class TestConfiguration : ISpecifiesOfflineDevice, IDeviceLink
    {
        public TestConfiguration(ushort uid, Classification classification, bool isNetworked)
        {
            Uid = uid;
            Contract = new DeviceLinkingContract(classification);
            IsNetworked = isNetworked;
        }

        public ushort Uid { get; }

        public IDeviceLink DeviceLink => this;

        public OfflineDeviceSettings Settings => null;

        public DanteDeviceDriver LinkedDevice => null;

        public bool IsNetworked { get; }

        public bool WasEverNetworked => IsNetworked;

        public event EventHandler<ConfigurationEventArgs> IsNetworkedChanged { add { } remove { } }

        public bool HasEverResolved => false;

        public DeviceLinkingContract Contract { get; }

        public DeviceResolutionData ResolutionData => DeviceResolutionData.Empty;

        public DeviceSettings LinkSettings => null;
    }

    [Collection("Console")]
    public class OfflineSetupDiagnosticsTests
    {
        [Fact]
        public void DevicesPrintsTheOfflineConfigurationsAndKeepsOnlyPlaceholdersWithP()
        {
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(31, new Classification("H233.Placeholder"), false));
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(32, new Classification("H233.Networked"), true));

            var all = OfflineSetupBed.Type("TDIO.OfflineSetup.Devices");
            var placeholders = OfflineSetupBed.Type("TDIO.OfflineSetup.Devices -p");

            Assert.Contains("H233.Placeholder", all);
            Assert.Contains("H233.Networked", all);
            Assert.Contains("H233.Placeholder", placeholders);
            Assert.DoesNotContain("H233.Networked", placeholders);
        }

        [Fact]
        public void PrepareCreatesAConfigurationForASupportedContractNamedInPart()
        {
            var classification = new TestUnitClassification("H233.Prepare.Unit");
            DanteDevicesHost.Instance.RegisterSupportedClassification(classification);

            var contracts = OfflineSetupBed.Type("TDIO.OfflineSetup.SupportedContracts");
            var output = OfflineSetupBed.Type("TDIO.OfflineSetup.PREPare prepare.unit", "TDIO.OfflineSetup.PREPare H233.NoSuchUnit");

            Assert.Contains("H233.Prepare.Unit", contracts);
            Assert.Single(OfflineSetupBed.Setup.Configurations, c => c.Contract.DeviceClassification.Name == "H233.Prepare.Unit");
            Assert.Contains("Prepared new offline device configuration", output);
            Assert.Contains("Failed to resolve a valid Dante device classification from \"H233.NoSuchUnit\".", output);
        }

        [Fact]
        public void DeleteRemovesTheConfigurationAndSaysSoWhenTheUidIsUnknown()
        {
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(41, new Classification("H233.Deleted"), false));

            var output = OfflineSetupBed.Type("TDIO.OfflineSetup.DELete 41", "TDIO.OfflineSetup.DELete 41");

            Assert.DoesNotContain(OfflineSetupBed.Setup.Configurations, c => c.Uid == 41);
            Assert.Contains("Deleted device configuration with UID 41.", output);
            Assert.Contains("Failed to delete any device configuration with UID 41.", output);
        }

        [Fact]
        public void DeassignUnmakesTheAssignmentAtTheUid()
        {
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(51, new Classification("H233.Deassigned"), true));

            var output = OfflineSetupBed.Type("TDIO.OfflineSetup.DEASSIGN 51", "TDIO.OfflineSetup.DEASSIGN 52");

            Assert.Equal(new ushort[] { 51, 52 }, OfflineSetupBed.Setup.Deassigned);
            Assert.Contains("Unmade assignment at 51.", output);
            Assert.Contains("Failed to unmake any assignment with UID 52.", output);
        }

        [Fact]
        public void DeleteRefusesAUidAboveTheUshortRangeInsteadOfWrappingOntoAnother()
        {
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(71, new Classification("H233.KeptOnDelete"), false));

            var output = OfflineSetupBed.Type("TDIO.OfflineSetup.DELete 65607");

            Assert.Contains(OfflineSetupBed.Setup.Configurations, c => c.Uid == 71);
            Assert.Contains("Failed to delete any device configuration with UID 65607.", output);
        }

        [Fact]
        public void DeassignRefusesAUidAboveTheUshortRangeInsteadOfWrappingOntoAnother()
        {
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(81, new Classification("H233.KeptOnDeassign"), true));

            var output = OfflineSetupBed.Type("TDIO.OfflineSetup.DEASSIGN 65617");

            Assert.DoesNotContain((ushort)81, OfflineSetupBed.Setup.Deassigned);
            Assert.Contains("Failed to unmake any assignment with UID 65617.", output);
        }

        [Fact]
        public void ReassignStopsAtADeviceNameThatNoDriverHas()
        {
            OfflineSetupBed.Setup.Configurations.Add(new TestConfiguration(61, new Classification("H233.Reassigned"), false));

            var output = OfflineSetupBed.Type("TDIO.OfflineSetup.REASSIGN H233-NoSuchDevice 61");

            Assert.Contains("Failed to resolve \"H233-NoSuchDevice\" to a Dante device driver.", output);
            Assert.DoesNotContain("Configured device", output);
        }
    }
}
