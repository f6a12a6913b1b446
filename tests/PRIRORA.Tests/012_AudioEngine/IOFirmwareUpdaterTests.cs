using System;
using System.IO;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioEngineLib.IO;
using PRIRORA.AudioEngineLib.Misc;
using PRIRORA.NetworkTypes;
using Xunit;
using Dsp = PRIRORA.Tests.AudioEngine.ConnectionTests.Dsp;

namespace PRIRORA.Tests.AudioEngine
{
    /// <summary>
    /// The IO card firmware updater the engine makes on Live consoles (the "IODoUpdate" function),
    /// against the TCP stand-in for the DSP.
    /// </summary>
    public class IOFirmwareUpdaterTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class SampleRateProvider : ISystemSampleRateProvider
        {
            public SampleRate CurrentSampleRate => SampleRate.Rate48000;
            public event EventHandler CurrentSampleRateChanged { add { } remove { } }
        }

        private static void WaitFor(Func<bool> condition)
        {
            for (int i = 0; i < 100 && !condition(); i++) Thread.Sleep(50);
            Assert.True(condition());
        }

        [Fact]
        public void UpdatesWaitForTheDspAt96kHzAndOneInProgressUntilTheDspReportsItsEnd()
        {
            using (var dsp = new Dsp())
            {
                // The updater's "IODoUpdate" function registers with the console's assigner.
                lock (typeof(Assigner)) { if (Assigner.TheAssigner == null) new TestAssigner(); }
                var clock = (ClockControl)Activator.CreateInstance(typeof(ClockControl),
                    BindingFlags.NonPublic | BindingFlags.Instance, null,
                    new object[] { dsp.Connections, new SampleRateProvider() }, null);
                var updater = new IOFirmwareUpdater(dsp.Connections, clock);
                object programmer = typeof(IOFirmwareUpdater)
                    .GetProperty("DeviceProgrammer", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(updater);
                MethodInfo program = programmer.GetType().GetMethod("Program");
                PropertyInfo enabled = programmer.GetType().GetProperty("ListMemory");
                FieldInfo inProgress = typeof(Connection).Assembly.GetType("AudioEngine.AddinSerializer").GetField("nameToken");
                object card053A = Enum.ToObject(typeof(Connection).Assembly.GetType("AudioEngine.FirmwareUpdateTarget"), 3);
                dsp.Connect();

                // Before the DSP reports 96 kHz the request is refused.
                Assert.False((bool)program.Invoke(programmer, new[] { 1, 0, card053A, false }));

                var body = new MemoryStream();
                var writer = new BinaryWriter(body);
                writer.Write(96000.0);
                writer.Write(7); writer.Write(0); writer.Write(uint.MaxValue);
                writer.Write(7); writer.Write(0); writer.Write(uint.MaxValue);
                byte[] clockFrame = ConnectionTests.Frame(54, body.ToArray());
                dsp.Stream.Write(clockFrame, 0, clockFrame.Length);
                WaitFor(() => (bool)enabled.GetValue(programmer));

                try
                {
                    // A firmware file that cannot be read gives the slot back, so later requests
                    // are not refused as another update in progress.
                    var failed = Assert.Throws<TargetInvocationException>(() => program.Invoke(programmer, new[] { 1, 0, card053A, false }));
                    Assert.IsAssignableFrom<IOException>(failed.InnerException);
                    Assert.Equal(0, (int)inProgress.GetValue(null));

                    // One update at a time: while one is in progress another is refused, until the
                    // DSP reports an error or the end.
                    inProgress.SetValue(null, 1);
                    Assert.False((bool)program.Invoke(programmer, new[] { 1, 0, card053A, false }));
                    byte[] status = new byte[8];
                    BitConverter.GetBytes((int)IOFirmwareUpdater.UpdateState.EraseError).CopyTo(status, 0);
                    byte[] frame = ConnectionTests.Frame(75, status);
                    dsp.Stream.Write(frame, 0, frame.Length);
                    WaitFor(() => (int)inProgress.GetValue(null) == 0);
                }
                finally
                {
                    inProgress.SetValue(null, 0);
                }
            }
        }
    }
}
