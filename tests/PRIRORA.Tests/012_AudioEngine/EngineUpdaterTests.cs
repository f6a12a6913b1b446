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

                    // A variant with no app file sends nothing; a monitor file that cannot be read
                    // sends no data, only the delete and the boot mark.
                    updaterType.GetMethod("UpdateApp").Invoke(updater, new object[] { DspHardwareVariant.Unknown });
                    updaterType.GetMethod("UpdateMonitor").Invoke(updater, null);
                    Assert.Equal(new[] { 22, 8 }, dsp.ReadHeader());
                    Assert.Equal(Name("mon.rtb"), dsp.ReadBytes(8));
                    Assert.Equal(new[] { 21, 8 }, dsp.ReadHeader());
                    Assert.Equal(Name("mon.rtb"), dsp.ReadBytes(8));
                }
            }
            finally
            {
                File.Delete(appFile);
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
    }
}
