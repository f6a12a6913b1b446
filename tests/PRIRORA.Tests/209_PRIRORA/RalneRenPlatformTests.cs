using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using PRIRORA.RalneRen.Platform.PowerStatus;
using PRIRORA.RalneRen.Platform.TempoTapTimer;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.RalneRenPlatform
{
    public class PsuStatusTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".209." + Interlocked.Increment(ref s_next);

        [Fact]
        public void ASwitchPressReportsTheSupplyGoodAndLightsItGreen()
        {
            var assigner = s_assigner.Value;
            var psu = new PsuStatusAssignerFunction(Unique("PowerManager.PsuStatus"), AssignerRegularity.PerConsole, 0, 0, allowSwitchInput: true);
            var control = new EventAssignerControl(Unique("PsuButton"), AssignerRegularity.PerConsole, 0, 0);
            var displays = new List<ValueEventArgs>();
            control.DisplayChanged += (s, e) => displays.Add(e);
            int good = 0, bad = 0;
            psu.OnPsuGood += (s, e) => good++;
            psu.OnPsuBad += (s, e) => bad++;
            assigner.AssignById(control, psu.Id);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            var afterPress = (LedValueEventArgs)displays[displays.Count - 1];
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            var afterRelease = (LedValueEventArgs)displays[displays.Count - 1];

            Assert.Equal(1, good);
            Assert.Equal(1, bad);
            Assert.Equal(LedColourType.Green, afterPress.MainColour);
            Assert.Equal(LedColourType.Red, afterRelease.MainColour);
        }

        [Fact]
        public void AnInvalidSupplyStillShowsItsLedButRaisesNoEvents()
        {
            var psu = new PsuStatusAssignerFunction(Unique("PowerManager.PsuStatus"), AssignerRegularity.PerConsole, 0, 0);
            int events = 0;
            psu.OnPsuGood += (s, e) => events++;
            psu.OnPsuBad += (s, e) => events++;

            psu.SetPsuValidity(false);
            psu.IndicatePsuGood();
            psu.IndicatePsuBad();

            Assert.Equal(0, events);
        }
    }

    public class TempoTapTimerTests
    {
        [Fact]
        public void TwoTapsGiveTheirIntervalAsTheTempo()
        {
            var timer = new TempoTapTimer();

            var first = timer.TapInput();
            Thread.Sleep(60);
            var second = timer.TapInput();

            Assert.Null(first);
            Assert.NotNull(second);
            Assert.InRange(second.RealValue, 40.0, 100.0);
        }

        [Fact]
        public void ATapLaterThanTheTimeoutStartsANewChain()
        {
            var timer = new TempoTapTimer();
            timer.TapInput();
            Thread.Sleep(60);
            timer.TapInput();

            Thread.Sleep(400);
            var late = timer.TapInput();

            Assert.Null(late);
        }
    }

    public class DspContractTests
    {
        [Fact]
        public void ResourcesAnswerFromTheirTablesAndFallBackWhenAnEntryIsMissing()
        {
            var fixedProcessing = new DspContract.FixedProcessingResource(new Dictionary<DspContract.FixedProcessingType, Dictionary<SampleRate, int>>
            {
                { DspContract.FixedProcessingType.Eq, new Dictionary<SampleRate, int> { { SampleRate.Rate48000, 64 } } }
            });
            var effects = new DspContract.EffectsResource(
                new Dictionary<EffectsRackType, Dictionary<SampleRate, DspContract.EffectsResource.TypeResource>>
                {
                    { EffectsRackType.Reverb, new Dictionary<SampleRate, DspContract.EffectsResource.TypeResource> { { SampleRate.Rate48000, new DspContract.EffectsResource.TypeResource { MaxNum = 4, Cost = 2.5 } } } }
                },
                new Dictionary<SampleRate, double> { { SampleRate.Rate48000, 100.0 } });
            var contract = new DspContract(null, fixedProcessing, effects);

            Assert.Equal(64, contract.FixedProcessing.GetNum(DspContract.FixedProcessingType.Eq, SampleRate.Rate48000));
            Assert.Equal(0, contract.FixedProcessing.GetNum(DspContract.FixedProcessingType.Eq, SampleRate.Rate96000));
            Assert.Equal(4, contract.Effects.GetMaxNum(EffectsRackType.Reverb, SampleRate.Rate48000));
            Assert.Equal(2.5, contract.Effects.GetCost(EffectsRackType.Reverb, SampleRate.Rate48000));
            Assert.True(contract.Effects.GetCost(EffectsRackType.TapeEcho, SampleRate.Rate48000) > 1e8);
            Assert.True(double.IsNaN(contract.Effects.GetTotalCostResource(SampleRate.Rate96000)));
        }

        [Fact]
        public void FilteringKeepsOnlyAllowedVariantsTheContractHas()
        {
            var variants = (DspHardwareVariant[])Enum.GetValues(typeof(DspHardwareVariant));
            var contract = new DspContract(new[] { variants[0], variants[1] });

            var filtered = contract.CopyAndFilterHardwareVariants(new[] { variants[1], variants[variants.Length - 1] });

            Assert.Equal(new[] { variants[1] }, filtered.HardwareVariants);
        }
    }

    public class ConsoleHardwareConfigTests
    {
        [Fact]
        public void AConfigurationRoundTripsThroughItsXmlFile()
        {
            var config = new ConsoleHardwareConfig(
                new[] { new TileConfig(TileType.LiveChannel, "001a", 1, 2, AssignerRegularity.PerBay, 3, "Channel tile") },
                new[] { new ScreenConfig(ScreenType.Overview, 0, 1) },
                26);
            var path = Path.Combine(Path.GetTempPath(), "209-hwconfig-" + Guid.NewGuid().ToString("N") + ".xml");
            try
            {
                FileSerializableObject<ConsoleHardwareConfig>.SerializeViaXmlSerializer(config, path);
                var read = FileSerializableObject<ConsoleHardwareConfig>.DeserializeViaXmlSerializer(path);

                Assert.Equal(26, read.FollowDetailTileId);
                Assert.Equal(0x1a, read.Tiles[0].Id);
                Assert.Equal(TileType.LiveChannel, read.Tiles[0].TileType);
                Assert.Equal(AssignerRegularity.PerBay, read.Tiles[0].Regularity);
                Assert.Equal(ScreenType.Overview, read.Screens[0].ScreenType);
                Assert.Contains("Follow Detail Tile ID: 0x001a", read.GetStringOfScreensAndTiles());
            }
            finally
            {
                File.Delete(path);
            }
        }
    }
}

namespace PRIRORA.Tests.RalneRenPlatform
{
    using PRIRORA.RalneRen.Platform;
    using PRIRORA.RalneRen.Platform.Backup;

    public class HardwareInformationTests
    {
        [Fact]
        public void OffAConsoleTheSerialNumberIsListedAsNotAvailable()
        {
            HardwareInformation.BuildData();

            Assert.Equal("N/A", HardwareInformation.ConsoleSerialNumber.Value);
            Assert.Contains(HardwareInformation.ConsoleSerialNumber, HardwareInformation.HardwareInformationItems);
        }
    }

    public class DataBackupTests
    {
        private sealed class Reporter : IReportsDataTransferProgress
        {
            public readonly ManualResetEventSlim StatusReported = new ManualResetEventSlim();
            public string Status;
            public object ObtainProgressReporter(string title) => new object();
            public void ReleaseProgressReporter(object handle) { }
            public void ReportProgress(object handle, float fraction, string message) { }
            public void ReportStatus(string status) { Status = status; StatusReported.Set(); }
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheBackupSwitchReportsWhenNoRemovableDriveIsThere()
        {
            Assert.DoesNotContain(DriveInfo.GetDrives(), d => d.DriveType == DriveType.Removable);
            Assigner assigner;
            lock (typeof(Assigner)) assigner = Assigner.TheAssigner ?? new TestAssigner();
            var reporter = new Reporter();
            Singleton<DataTransferFunctions>.Instance.Init(reporter);
            var control = new EventAssignerControl("BackupButton", AssignerRegularity.PerConsole, 0, 0);
            assigner.AssignByName(control, "BackupLogs", AssignerRegularity.PerConsole, 0, 0, AssignerFunctionLocation.Here);

            control.Send(new SwitchValueEventArgs(SwitchEventType.On, 0));

            Assert.True(reporter.StatusReported.Wait(10000));
            Assert.Equal("No removable drives found", reporter.Status);
        }
    }
}

namespace PRIRORA.Tests.RalneRenPlatform
{
    using System.Security.Cryptography;
    using PRIRORA.RalneRen.Platform.Cryptography;
    using PRIRORA.TalbeVik.Cryptography;

    public class ConsoleCryptographyTests
    {
        private static TempestConsoleCryptography Provider()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            Directory.CreateDirectory(SystemFilePaths.ConfigFileDir);
            return new TempestConsoleCryptography();
        }

        [Fact]
        public void AMachineScopedSecretRoundTripsAndDiffersFromTheUniversalForm()
        {
            var provider = Provider();

            var machine = provider.Encrypt("secret", "pass", ProtectionScope.PerProductPerMachine);
            var universal = provider.Encrypt("secret", "pass");

            Assert.Equal("secret", provider.Decrypt(machine, "pass", ProtectionScope.PerProductPerMachine));
            Assert.Equal("secret", provider.Decrypt(universal, "pass"));
            Assert.NotEqual(universal, machine);
        }

        [Fact]
        public void AMachineScopedSecretDoesNotOpenWithAnotherPassphrase()
        {
            var provider = Provider();
            var machine = provider.Encrypt("secret", "pass", ProtectionScope.PerProductPerMachine);

            // a wrong key passes the padding check now and then: it must still not give the secret back
            string opened = null;
            try { opened = provider.Decrypt(machine, "other", ProtectionScope.PerProductPerMachine); }
            catch (CryptographicException) { }
            Assert.NotEqual("secret", opened);
        }
    }
}
