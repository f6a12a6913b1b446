using System;
using System.Collections;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.SystemCapabilities;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The effects rack's meter pool (WindowFactory, made by the start's "Effects Rack" step): one slave rack
    /// meter a rack channel, so the racks' channel limit (PerRackObject) takes every meter and no more.
    /// </summary>
    public class EffectsRackMeterPoolTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void The_pool_holds_one_meter_for_each_rack_channel()
        {
            // The counts are read from the config folder, which needs a platform.
            if (ProcessUtil.SoftwarePlatform == SoftwarePlatform.Unset)
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            // The model singletons are made on the shared assigner before this test swaps in its own.
            _ = PRIRORA.Tests.RalneRenPlatform.ConsoleModelViewer.Made;
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                Type poolType = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.WindowFactory", true);
                object pool = Activator.CreateInstance(poolType, true);
                MethodInfo take = poolType.GetMethod("QuoteActivity");
                int channels = Singleton<SystemCapabilitiesManager>.Instance.LimitedNumRegulars(AssignerRegularity.PerRackObject);

                // Reserved without DSP: every channel's meter can be taken, then none is left.
                object[] args = { channels, null, false };
                Assert.True((bool)take.Invoke(pool, args));
                Assert.Equal(channels, ((ICollection)args[1]).Count);
                Assert.False((bool)take.Invoke(pool, new object[] { 1, null, false }));
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
