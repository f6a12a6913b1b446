using System;
using System.Collections.Generic;
using System.Diagnostics;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.CmdInterp;
using PRIRORA.UtilsLib;
using PRIRORA.ValdaRio;
using Xunit;

namespace PRIRORA.Tests.ValdaRio
{
    internal sealed class FakeDetector : IDetectsDevices
    {
        private readonly List<PriroraDeviceCommunication> devices;

        public FakeDetector(string detectionType, params PriroraDeviceCommunication[] devices)
        {
            DetectionType = detectionType;
            this.devices = devices.ToList();
        }

        public string DetectionType { get; }
        public bool LibraryPresent { get; set; } = true;
        public int DetectCount;

        public void Remove(PriroraDeviceCommunication device)
        {
            lock (devices) devices.Remove(device);
        }

        public bool LibraryIsPresent() => LibraryPresent;

        public bool GetLibraryVersion(out string libraryVersion)
        {
            libraryVersion = "1.0";
            return true;
        }

        public bool DetectDevices(out List<PriroraDeviceCommunication> found)
        {
            Interlocked.Increment(ref DetectCount);
            lock (devices) found = devices.ToList();
            return true;
        }

        public void WriteDiagnosticsDataToCommandLine() => Console.WriteLine(DetectionType + " has no diagnostics");

        public void ResetDiagnosticsData() { }
    }

    /// <summary>
    /// The detector is process-wide (one detection thread, one command level), and its command
    /// output goes to the console, so these tests run one at a time with the console tests.
    /// </summary>
    [Collection("Console")]
    public class PriroraDeviceDetectorTests
    {
        static PriroraDeviceDetectorTests()
        {
            PriroraDeviceDetector.SetDetectionInterval(10);
            PriroraDeviceDetector.SetNumberOfDetectionAttempts(1);
        }

        private static bool WaitUntil(Func<bool> condition)
        {
            var watch = Stopwatch.StartNew();
            while (!condition())
            {
                if (watch.ElapsedMilliseconds > 10000) return false;
                Thread.Sleep(10);
            }
            return true;
        }

        [Fact]
        public void DetectionHandsEachFoundDeviceToTheDefaultAndItsDescriptionsCallbacks()
        {
            var device = new FakeDevice("DET-A1", "Detector test tile A");
            var seenByDescription = new ManualResetEventSlim();
            var seenByDefault = new ManualResetEventSlim();
            PriroraDeviceDetector.RegisterForDeviceInfo("Detector test tile A", info => seenByDescription.Set());
            PriroraDeviceDetector.RegisterForAllDeviceInfo(info => { if (info.Identifier == "DET-A1") seenByDefault.Set(); });
            PriroraDeviceDetector.RegisterDeviceDetector(new FakeDetector("Detector test A", device));

            PriroraDeviceDetector.StartDetection();
            PriroraDeviceDetector.PromptRedetection("test");

            Assert.True(seenByDescription.Wait(10000));
            Assert.True(seenByDefault.Wait(10000));
        }

        [Fact]
        public void ADeviceThatIsNoLongerDetectedIsClosed()
        {
            var device = new FakeDevice("DET-B1", "Detector test tile B");
            device.OpenDevice();
            var seen = new ManualResetEventSlim();
            PriroraDeviceDetector.RegisterForDeviceInfo("Detector test tile B", info => seen.Set());
            var detector = new FakeDetector("Detector test B", device);
            PriroraDeviceDetector.RegisterDeviceDetector(detector);
            PriroraDeviceDetector.StartDetection();
            PriroraDeviceDetector.PromptRedetection("test");
            Assert.True(seen.Wait(10000));

            detector.Remove(device);
            PriroraDeviceDetector.PromptRedetection("test");

            Assert.True(WaitUntil(() => !device.IsOpen));
        }

        [Fact]
        public void DetectSpecificDeviceFindsASingleMatchButNotOneThatTwoDevicesShare()
        {
            var single = new FakeDevice("DET-C1");
            PriroraDeviceDetector.RegisterDeviceDetector(new FakeDetector("Detector test C", single, new FakeDevice("DET-C2"), new FakeDevice("DET-C2")));

            Assert.Same(single, PriroraDeviceDetector.DetectSpecificDevice("DET-C1"));
            Assert.Null(PriroraDeviceDetector.DetectSpecificDevice("DET-C2"));
        }

        [Fact]
        public void ADetectorWithoutItsLibraryIsNeverAsked()
        {
            var detector = new FakeDetector("Detector test D", new FakeDevice("DET-D1")) { LibraryPresent = false };
            PriroraDeviceDetector.RegisterDeviceDetector(detector);

            Assert.Null(PriroraDeviceDetector.DetectSpecificDevice("DET-D1"));
            Assert.Equal(0, detector.DetectCount);
        }

        [Fact]
        public void TheDetectionAttemptsCommandFallsBackToFiveForACountBelowOne()
        {
            PriroraDeviceDetector.RegisterDeviceDetector(new FakeDetector("Detector test E"));
            var oldIn = Console.In;
            var oldOut = Console.Out;
            var output = new StringWriter();
            try
            {
                Console.SetIn(new StringReader("DeviceDetector.SetNumDetectionAttempts 0\nDeviceDetector.ShowDetectorDiagnostics\n"));
                Console.SetOut(output);
                Singleton<Interp>.Instance.CmdInterpLoop();
            }
            finally
            {
                Console.SetIn(oldIn);
                Console.SetOut(oldOut);
                PriroraDeviceDetector.SetNumberOfDetectionAttempts(1);
            }

            Assert.Contains("Detector test E detector diagnostics:", output.ToString());
            Assert.Contains("Search attempts per detection: 5", output.ToString());
        }
    }
}
