using System;
using System.Collections.Generic;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The effects rack's written blocks (issue 82, h-fx) on the block base BitmapSettings: each takes its DSP process
    /// from the engine's pool for its type and gives it back.
    /// </summary>
    public class AudioServerRackBlocksTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theEngine = typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NoConnections : ISendsToConnections
        {
            public void SendMessage(TxMessage txMessage, bool overridePublished = false) { }
        }

        /// <summary>
        /// Makes the block of the named class on an engine whose only pool (the field named) holds one process of
        /// type T, allocates its DSP, checks that it took the pool's process, frees it and checks the pool has it back.
        /// </summary>
        private static void TakesAndGivesBack<T>(string engineField, string blockClass, params object[] arguments) where T : ProcessBlock
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object engineBefore = s_theEngine.GetValue(null);
            try
            {
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var pool = (ProcessStore<T>)Activator.CreateInstance(typeof(ProcessStore<T>),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new NoConnections(), 1 }, null);
                var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
                typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField(engineField, BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, pool);
                s_theEngine.SetValue(null, engine);

                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer." + blockClass, true);
                var args = new List<object> { AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), AutoSection.FxParams };
                args.AddRange(arguments);
                var block = (ProcessingBlock)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args.ToArray(), null);

                Assert.True((bool)type.GetMethod("SortMenu").Invoke(block, null));
                var process = (T)type.GetField("messageList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(block);
                Assert.True(process.Used);
                Assert.Null(pool.Allocate());

                type.GetMethod("ProcessControl").Invoke(block, null);
                Assert.False(process.Used);
                Assert.Null(type.GetField("messageList", BindingFlags.NonPublic | BindingFlags.Instance).GetValue(block));
            }
            finally
            {
                s_theEngine.SetValue(null, engineBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void A_four_tap_delay_block_takes_a_four_tap_delay_and_gives_it_back()
        {
            TakesAndGivesBack<Multi4TapDelayProcess>("m_multi4tapdelays", "BitmapType", 4, "Multi4TapDelay", LedColourType.Magenta);
        }

        [Fact]
        public void The_blits_generator_block_takes_a_generator_and_gives_it_back()
        {
            TakesAndGivesBack<BlitsGeneratorProcess>("m_blitsgenerators", "MenuItemStream");
        }

        [Fact]
        public void The_ambisonics_transcoder_block_takes_a_transcoder_and_gives_it_back()
        {
            TakesAndGivesBack<AmbisonicsTranscoderProcess>("m_ambisonicstranscoders", "DeploymentContext");
        }
    }
}
