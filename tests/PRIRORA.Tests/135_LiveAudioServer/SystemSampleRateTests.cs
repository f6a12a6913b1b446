using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Settings;
using PRIRORA.CmdInterp;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.LiveAudioServer
{
    /// <summary>
    /// The start's "DSP Engine" step hands the engine 013's system sample rate: a console-wide setting
    /// (013's enum settings function) with its command level "SAmpleRAte". Its function names are fixed,
    /// so any of them the assigner holds are stood aside while the test runs and put back, and its
    /// command level is taken off the interpreter afterwards.
    /// </summary>
    [Collection("Console")]
    public class SystemSampleRateTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void TheSampleRateCommandChangesTheRateAndTellsItsListenersOncePerChange()
        {
            var assigner = s_assigner.Value;
            // The setting is kept in the console storage of the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            var ids = new[] { "SampleRate", "SampleRate.Rate48000", "SampleRate.Rate96000" }
                .Select(name => new FunctionId(name, AssignerRegularity.PerConsole, 0, 0)).ToList();
            var functions = (IDictionary)typeof(Assigner).GetField("_localFunctions", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(assigner);
            var before = new Dictionary<ulong, object>();
            lock (functions)
                foreach (var id in ids)
                {
                    before[id.HashU64] = functions[id.HashU64];
                    functions.Remove(id.HashU64);
                }
            try
            {
                var rate = new SystemSampleRate();
                // The live family starts at 96 kHz.
                Assert.Equal(SampleRate.Rate96000, rate.CurrentSampleRate);
                int changes = 0;
                rate.CurrentSampleRateChanged += (sender, e) => changes++;

                PRIRORA.Tests.CmdInterp.InterpTests.RunLines(interp => interp.CmdInterpLoop(),
                    "SAmpleRAte SETSampleRate Rate48000", "SAmpleRAte SETSampleRate Rate48000");

                Assert.Equal(SampleRate.Rate48000, rate.CurrentSampleRate);
                // The same rate again is no change: the sample rate agnostic processing handles it once.
                Assert.Equal(1, changes);
                // The setting is kept in the console storage: put the start rate back for the next run.
                PRIRORA.Tests.CmdInterp.InterpTests.RunLines(interp => interp.CmdInterpLoop(), "SAmpleRAte SETSampleRate Rate96000");
            }
            finally
            {
                var root = Singleton<Interp>.Instance.CurrentLevel;
                while (root.LastLevel != null)
                    root = root.LastLevel;
                root.RemoveCmd(new CmdLevel("SAmpleRAte", string.Empty));
                lock (functions)
                    foreach (var id in ids)
                    {
                        functions.Remove(id.HashU64);
                        if (before[id.HashU64] != null)
                            functions[id.HashU64] = before[id.HashU64];
                    }
            }
        }
    }
}
