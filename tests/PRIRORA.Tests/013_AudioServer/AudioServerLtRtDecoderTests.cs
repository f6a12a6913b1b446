using System;
using System.Collections.Generic;
using System.Linq;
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
    /// The LtRt decoder block (PartitionOptions, on the block base BitmapSettings): it takes its decoder from the
    /// engine's pool, sets its speakers from the format it is given and gives the decoder back.
    /// </summary>
    public class AudioServerLtRtDecoderTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theEngine = typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>
        /// Stands in for the DSP connections: records each message's command number.
        /// </summary>
        private sealed class RecordingConnections : ISendsToConnections
        {
            public readonly List<int> Sent = new List<int>();

            public void SendMessage(TxMessage txMessage, bool overridePublished = false)
            {
                Sent.Add(txMessage.CommandNum);
            }
        }

        private sealed class FixedFormat : IFormatAware
        {
            private readonly Format format;

            public FixedFormat(Format format)
            {
                this.format = format;
            }

            public Format GetFormat() => format;

            public int NumLegs => format.NumComponents;

            public event Action<FormatChangeType> FormatChangedEvent { add { } remove { } }
        }

        [Fact]
        public void A_stereo_format_enables_the_front_pair_of_the_decoder_it_took_from_the_engine()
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
                // An engine whose only pool is one LtRt decoder, on recording connections.
                var connections = new RecordingConnections();
                var pool = (ProcessStore<LtRtDecoderProcess>)Activator.CreateInstance(typeof(ProcessStore<LtRtDecoderProcess>),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { connections, 1 }, null);
                var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
                typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_ltrtdecoders", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, pool);
                s_theEngine.SetValue(null, engine);

                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.PartitionOptions", true);
                var block = (ProcessingBlock)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { AssignerRegularity.PerChan, AssignerRegularityHelper.Min(AssignerRegularity.PerChan), AutoSection.FxParams }, null);

                Assert.True((bool)type.GetMethod("SortMenu").Invoke(block, null));
                var decoder = (LtRtDecoderProcess)type.GetProperty("UnregisterAssembly").GetValue(block);
                Assert.True(decoder.Used);
                Assert.Null(pool.Allocate());

                connections.Sent.Clear();
                block.FormatInfo = new FixedFormat(StandardFormats.StereoFormat);

                Assert.Equal(new[] { true, true, false, false, false, false }, Enumerable.Range(0, 6).Select(decoder.GetSpeakerEnabled));
                Assert.Equal(new[] { -30f, 30f, 0f, 0f, 0f, 0f }, Enumerable.Range(0, 6).Select(decoder.GetSpeakerPositionDegs));
                Assert.Equal(6, connections.Sent.Count(c => c == 10210));

                type.GetMethod("ProcessControl").Invoke(block, null);
                Assert.False(decoder.Used);
                Assert.Null(type.GetProperty("UnregisterAssembly").GetValue(block));
            }
            finally
            {
                s_theEngine.SetValue(null, engineBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
