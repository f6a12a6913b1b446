using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The sample meter block (BitmapTable, on the block base BitmapSettings): it takes a sample meter from the
    /// engine's pool, and its meter function prepares a control with that DSP meter.
    /// </summary>
    public class AudioServerSampleMeterBlockTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theEngine = typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NoConnections : ISendsToConnections
        {
            public void SendMessage(TxMessage txMessage, bool overridePublished = false)
            {
            }
        }

        [Fact]
        public void The_blocks_meter_shows_the_sample_meter_it_took_from_the_engine()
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
                // An engine whose only pool is two sample meters, the first already in use.
                var pool = (ProcessStore<SampleMeter>)Activator.CreateInstance(typeof(ProcessStore<SampleMeter>),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new NoConnections(), 2 }, null);
                pool.Allocate();
                var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
                typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_sampleMeters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, pool);
                s_theEngine.SetValue(null, engine);

                Type type = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.BitmapTable", true);
                int regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole);
                var block = (ProcessingBlock)Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "SampleMeterBlockTests", AssignerRegularity.PerConsole, regular, MeterFormatBehaviour.SlaveMeter }, null);
                Assert.True((bool)type.GetMethod("SortMenu").Invoke(block, null));
                Assert.Null(pool.Allocate());

                var control = new EventAssignerControl("Control.013.SampleMeterBlockTests", AssignerRegularity.PerConsole, 0, 0);
                MeterPrepareEventArgs prepared = null;
                control.PrepareChanged += (s, e) => prepared = e as MeterPrepareEventArgs;
                Assigner.TheAssigner.AssignById(control, new FunctionId("SampleMeterBlockTestsMeter", AssignerRegularity.PerConsole, regular, 0));

                var source = Assert.Single(prepared.SourceInfoList);
                Assert.Equal(new MeterEntry(0, 1, 0), source.MeterEntry);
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
