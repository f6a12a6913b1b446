using System;
using System.Collections.Generic;
using System.IO;
using System.Reflection;
using System.Text;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.Blacklight;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.NetworkTypes.Redundancy;
using PRIRORA.RalneRen.Platform.ConsoleHardwareConfiguration;
using Xunit;
using Dsp = PRIRORA.Tests.AudioEngine.ConnectionTests.Dsp;

namespace PRIRORA.Tests.AudioEngine
{
    /// <summary>
    /// The pieces the engine creates beside its controls: the DSP software updater, against the TCP
    /// stand-in for the DSP, and the Blacklight device monitor, which hands the devices the DSPs
    /// report on to the Blacklight device detection.
    /// </summary>
    public class EngineUpdaterTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class StatusPushes : IAnnouncesBlacklightHardwareStatusChanges
        {
            public event EventHandler<BlacklightDeviceStatusEventArgs> BlacklightDeviceStatusChanged;

            public void Push(BlacklightDeviceStatus status)
            {
                BlacklightDeviceStatusChanged?.Invoke(this,
                    new BlacklightDeviceStatusEventArgs(BlacklightDeviceStatusEventSource.BlacklightPushStatus, status));
            }
        }

        private static byte[] Name(string name)
        {
            return Encoding.ASCII.GetBytes(name + "\0");
        }

        [Fact]
        public void TheAppFileForTheDspsVariantIsDeletedWrittenAndMadeBootableOnTheDsp()
        {
            string appFile = Path.GetTempFileName();
            File.WriteAllBytes(appFile, new byte[] { 1, 2, 3, 4, 5 });
            try
            {
                using (var dsp = new Dsp())
                {
                    // The updater's version function registers with the console's assigner.
                    lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
                    dsp.Connect();
                    Type updaterType = typeof(Connection).Assembly.GetType("AudioEngine.DspSoftwareUpdater");
                    object updater = Activator.CreateInstance(updaterType, dsp.Connection, "no-monitor-file.rtb",
                        new Dictionary<DspHardwareVariant, string> { { DspHardwareVariant.SingleIntelXeonE51650, appFile } });

                    updaterType.GetMethod("UpdateApp").Invoke(updater, new object[] { DspHardwareVariant.SingleIntelXeonE51650 });
                    Assert.Equal(new[] { 22, 8 }, dsp.ReadHeader());
                    Assert.Equal(Name("app.rtb"), dsp.ReadBytes(8));
                    Assert.Equal(new[] { 20, 17 }, dsp.ReadHeader());
                    Assert.Equal(Name("app.rtb"), dsp.ReadBytes(8));
                    Assert.Equal(5, BitConverter.ToInt32(dsp.ReadBytes(4), 0));
                    Assert.Equal(new byte[] { 1, 2, 3, 4, 5 }, dsp.ReadBytes(5));
                    Assert.Equal(new[] { 21, 8 }, dsp.ReadHeader());
                    Assert.Equal(Name("app.rtb"), dsp.ReadBytes(8));

                    // A variant with no app file sends nothing; nor does a monitor file that cannot be
                    // read, so the DSP's file is neither deleted nor marked bootable: the next
                    // message is the app file's delete again.
                    updaterType.GetMethod("UpdateApp").Invoke(updater, new object[] { DspHardwareVariant.Unknown });
                    updaterType.GetMethod("UpdateMonitor").Invoke(updater, null);
                    updaterType.GetMethod("UpdateApp").Invoke(updater, new object[] { DspHardwareVariant.SingleIntelXeonE51650 });
                    Assert.Equal(new[] { 22, 8 }, dsp.ReadHeader());
                    Assert.Equal(Name("app.rtb"), dsp.ReadBytes(8));
                }
            }
            finally
            {
                File.Delete(appFile);
            }
        }

        [Fact]
        public void TheRequiredVersionIsReadAfterTheMarkerAtTheFileStartOrNearTheFileEnd()
        {
            string atStart = Path.GetTempFileName(), nearEnd = Path.GetTempFileName();
            File.WriteAllBytes(atStart, Encoding.ASCII.GetBytes("This is the software version 1.2.3 of the app"));
            File.WriteAllBytes(nearEnd, Encoding.ASCII.GetBytes("app: This is the software version 4.5 "));
            PRIRORA.UtilsLib.HardwarePlatform platform = PRIRORA.UtilsLib.ProcessUtil.HardwarePlatform;
            try
            {
                // The version function registers with the console's assigner (as the backup DSP's,
                // the main one being another test's); the app files are read only on a console.
                lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
                PRIRORA.UtilsLib.ProcessUtil.SetHardwarePlatform(PRIRORA.UtilsLib.HardwarePlatform.TempestConsole);
                Type updaterType = typeof(Connection).Assembly.GetType("AudioEngine.DspSoftwareUpdater");
                object updater = Activator.CreateInstance(updaterType, new Connection("Test DSP", RedundancyRank.Backup), "no-monitor-file.rtb",
                    new Dictionary<DspHardwareVariant, string>
                    {
                        { DspHardwareVariant.SingleIntelXeonE51650, atStart },
                        { DspHardwareVariant.SingleIntelXeonE52697V2, nearEnd }
                    });
                MethodInfo required = updaterType.GetMethod("GetRequiredVersion");

                Assert.Equal("1.2.3", required.Invoke(updater, new object[] { DspHardwareVariant.SingleIntelXeonE51650 }));
                Assert.Equal("4.5", required.Invoke(updater, new object[] { DspHardwareVariant.SingleIntelXeonE52697V2 }));
            }
            finally
            {
                PRIRORA.UtilsLib.ProcessUtil.SetHardwarePlatform(platform);
                File.Delete(atStart);
                File.Delete(nearEnd);
            }
        }

        [Fact]
        public void BlacklightDevicesReachTheDetectionAndAreAnnouncedGoneWhenNoDspIsConnected()
        {
            var pushes = new StatusPushes();
            var monitor = (BlacklightDeviceMonitor)Activator.CreateInstance(typeof(BlacklightDeviceMonitor),
                BindingFlags.NonPublic | BindingFlags.Instance, null, new object[] { pushes }, null);
            var passedOn = new List<BlacklightDeviceStatus>();
            var detected = new List<BlacklightDeviceSpecification>();
            EventHandler<BlacklightDeviceStatusEventArgs> onPassedOn = (s, e) => passedOn.Add(e.BlacklightDeviceStatus);
            EventHandler<BlacklightDeviceSpecificationEventArgs> onDetected = (s, e) =>
            {
                if (e.BlacklightDeviceSpecification.EnvironmentRedundancyRank == RedundancyRank.Backup)
                    detected.Add(e.BlacklightDeviceSpecification);
            };
            monitor.BlacklightDeviceStatusChanged += onPassedOn;
            BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged += onDetected;
            try
            {
                BlacklightDeviceStatus single = BlacklightDeviceStatus.BuildForLive(1, 5u, 0u);
                single.DspCoreRedundancyRank = RedundancyRank.Backup;
                BlacklightDeviceStatus none = BlacklightDeviceStatus.BuildForLive(0, 0u, 0u);
                none.DspCoreRedundancyRank = RedundancyRank.Backup;
                pushes.Push(single);
                pushes.Push(none);

                Assert.Equal(new[] { single, none }, passedOn);
                BlacklightDeviceSpecification found = Assert.Single(detected);
                Assert.Equal(1, found.BlacklightPortIndex);
                Assert.Equal(BlacklightDeviceType.Single, found.DeviceType);

                // Only the port that had a device is announced as having none.
                typeof(BlacklightDeviceMonitor).GetMethod("OnAllDspsDisconnected", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(monitor, null);
                Assert.Equal(3, passedOn.Count);
                Assert.Equal(1, passedOn[2].BlacklightPortIndex);
                Assert.Equal(RedundancyRank.Backup, passedOn[2].DspCoreRedundancyRank);
                Assert.Equal(2, detected.Count);
                Assert.Equal(BlacklightDeviceType.None, detected[1].DeviceType);
            }
            finally
            {
                monitor.BlacklightDeviceStatusChanged -= onPassedOn;
                BlacklightDeviceDetectionAnnouncer.Instance.DetectedDeviceChanged -= onDetected;
            }
        }

        [Fact]
        public void TheSoundCardSoftwareExportGoesAheadOnlyFor020CardVariants()
        {
            // The exporter's version list and export functions register with the console's assigner.
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            Type exporterType = typeof(Connection).Assembly.GetType("AudioEngine.DspSoundCardSoftwareExporter");
            object exporter = Activator.CreateInstance(exporterType, "TestExport", "Test DSP");
            Func<string, AssignerFunction> function = name =>
                (AssignerFunction)exporterType.GetField(name, BindingFlags.NonPublic | BindingFlags.Instance).GetValue(exporter);
            AssignerFunction versionList = function("formToken"), export = function("groupSite");
            MethodInfo input = export.GetType().GetMethod("Input", BindingFlags.NonPublic | BindingFlags.Instance);
            Func<string> exportMessage = () =>
            {
                input.Invoke(export, new object[] { new ValueEventArgs() });
                return ((ProgressPopupValueEventArgs)export.LastDisplayedValue).Message;
            };
            Func<string> versionStatus = () =>
                Assert.Single(((VersionListValueEventArgs)versionList.LastDisplayedValue).Versions).Status;
            const string nothingToExport = "No Local Dante Expander software to export";

            Assert.Equal(nothingToExport, exportMessage());
            // The D120 card takes no Dante module software; the D020X1 card's file is exported
            // (off a console its version file is not read).
            exporterType.GetMethod("SetCurrentVersionCached").Invoke(exporter, new object[] { DspSoundCardHardwareVariant.D120 });
            Assert.Equal("Error: No current version", versionStatus());
            Assert.Equal(nothingToExport, exportMessage());
            exporterType.GetMethod("SetCurrentVersionCached").Invoke(exporter, new object[] { DspSoundCardHardwareVariant.D020X1 });
            Assert.Equal("Error: Missing update file", versionStatus());
            Assert.NotEqual(nothingToExport, exportMessage());
            exporterType.GetMethod("ClearCurrentVersionCached").Invoke(exporter, null);
            Assert.Equal("Error: Connection lost", versionStatus());
            Assert.Equal(nothingToExport, exportMessage());
        }

        [Fact]
        public void TheSoundCardUpdatersShowTheirCardsFirmwareStatus()
        {
            // The updaters' version and update functions register with the console's assigner.
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            Func<string, DspSoundCardFirmwareUpdater> make = name => (DspSoundCardFirmwareUpdater)Activator.CreateInstance(
                typeof(Connection).Assembly.GetType("AudioEngine." + name), "Test" + name, "Test DSP");
            Func<DspSoundCardFirmwareUpdater, string> status = updater =>
            {
                var versionData = (AssignerFunction)updater.GetType()
                    .GetField("versionData", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater);
                return Assert.Single(((VersionListValueEventArgs)versionData.LastDisplayedValue).Versions).Status;
            };
            MethodInfo handshake = typeof(DspSoundCardFirmwareUpdater).GetMethod("IncreaseProject", BindingFlags.NonPublic | BindingFlags.Instance);
            MethodInfo connectionLost = typeof(DspSoundCardFirmwareUpdater).GetMethod("ListMemory", BindingFlags.NonPublic | BindingFlags.Instance);

            // Each updater takes only its own cards; off a console no update file is read.
            DspSoundCardFirmwareUpdater card020 = make("Dsp020SoundCardFirmwareUpdater");
            DspSoundCardFirmwareUpdater card120 = make("Dsp120SoundCardFirmwareUpdater");
            Assert.Equal("Error: Not connected", status(card020));
            handshake.Invoke(card020, new object[] { DspSoundCardHardwareVariant.D120, 5u });
            Assert.Equal("Error: No current version", status(card020));
            handshake.Invoke(card020, new object[] { DspSoundCardHardwareVariant.D020X1, 5u });
            Assert.Equal("Error: Missing update file", status(card020));
            Assert.Equal(5u, card020.CurrentVersion);
            handshake.Invoke(card120, new object[] { DspSoundCardHardwareVariant.D020X3, 5u });
            Assert.Equal("Error: No current version", status(card120));
            handshake.Invoke(card120, new object[] { DspSoundCardHardwareVariant.D120, 5u });
            Assert.Equal("Error: Missing update file", status(card120));

            // A lost connection forgets the 020 card.
            connectionLost.Invoke(card020, null);
            Assert.Equal("Error: Connection lost", status(card020));
            Assert.Equal(0u, card020.CurrentVersion);
        }

        [Fact]
        public void A020CardUpdateRefusedForMissingVersionsLetsTheNextUpdateStart()
        {
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            Type type = typeof(Connection).Assembly.GetType("AudioEngine.Dsp020SoundCardFirmwareUpdater");
            object updater = Activator.CreateInstance(type, "TestRefused020", "Test DSP");
            var update = (AssignerFunction)type.GetField("firmwareUpdate", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater);
            FieldInfo inProgress = typeof(Connection).Assembly.GetType("AudioEngine.AddinSerializer").GetField("nameToken");
            Func<string> message = () => (update.LastDisplayedValue as ProgressPopupValueEventArgs)?.Message;
            try
            {
                // Not connected: both versions are 0, so the run stops before programming.
                update.GetType().GetMethod("Input", BindingFlags.NonPublic | BindingFlags.Instance)
                    .Invoke(update, new object[] { new ValueEventArgs() });
                for (int wait = 0; wait < 100 && (message() == null || (int)inProgress.GetValue(null) != 0); wait++)
                    System.Threading.Thread.Sleep(50);
                Assert.EndsWith("failed - invalid current or required version", message());
                Assert.Equal(0, (int)inProgress.GetValue(null));
            }
            finally
            {
                inProgress.SetValue(null, 0);
            }
        }

        [Fact]
        public void TheD124CardsVersionsFromTheDspAreShownPerCard()
        {
            lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
            Type type = typeof(Connection).Assembly.GetType("AudioEngine.D124CardFirmwareUpdater");
            FieldInfo exportFunction = type.GetField("configSource", BindingFlags.NonPublic | BindingFlags.Static);
            object export = exportFunction.GetValue(null);
            try
            {
                using (var dsp = new Dsp())
                {
                    object updater = Activator.CreateInstance(type, dsp.Connection);
                    var cards = (Array)type.GetField("configurationInfo", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater);
                    var last = (AssignerFunction)cards.GetValue(cards.Length - 1);
                    dsp.Connect();

                    // Message 63: one version per card slot, in slot order; off a console no update
                    // file is read, so each reported card asks for its missing file.
                    var body = new MemoryStream();
                    var writer = new BinaryWriter(body);
                    foreach (uint version in new uint[] { 7, 0, 7, 8, 0, 9 }) writer.Write(version);
                    byte[] frame = ConnectionTests.Frame(63, body.ToArray());
                    dsp.Stream.Write(frame, 0, frame.Length);

                    for (int wait = 0; wait < 100 && last.LastDisplayedValue == null; wait++) System.Threading.Thread.Sleep(50);
                    Assert.NotNull(last.LastDisplayedValue);
                    VersionData first = Assert.Single(((VersionListValueEventArgs)((AssignerFunction)cards.GetValue(0)).LastDisplayedValue).Versions);
                    Assert.Equal("7", first.CurrentVersion);
                    Assert.Equal("Error: Missing update file", first.Status);
                    Assert.Equal(6, cards.Length);
                }
            }
            finally
            {
                exportFunction.SetValue(null, export);
            }
        }
    }
}
