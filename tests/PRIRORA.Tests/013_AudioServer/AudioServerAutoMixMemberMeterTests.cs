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
    /// The automix member's meter list (ServerToken): it meters the block that AddDrive gives it,
    /// not the block it was made on.
    /// </summary>
    public class AudioServerAutoMixMemberMeterTests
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
        public void The_meter_list_shows_the_meter_of_the_block_given_by_AddDrive()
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
                // An engine whose only pool is three sample meters: the two blocks take meters 0 and 1.
                var pool = (ProcessStore<SampleMeter>)Activator.CreateInstance(typeof(ProcessStore<SampleMeter>),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new NoConnections(), 3 }, null);
                var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
                typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_sampleMeters", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, pool);
                s_theEngine.SetValue(null, engine);

                Assembly audioServer = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly;
                Type blockType = audioServer.GetType("AudioServer.BitmapTable", true);
                int regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole);
                ProcessingBlock MakeBlock(string id)
                {
                    var b = (ProcessingBlock)Activator.CreateInstance(blockType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                        new object[] { id, AssignerRegularity.PerConsole, regular, MeterFormatBehaviour.SlaveMeter }, null);
                    Assert.True((bool)blockType.GetMethod("SortMenu").Invoke(b, null));
                    return b;
                }
                ProcessingBlock own = MakeBlock("AutoMixMemberMeterTestsOwn");
                ProcessingBlock master = MakeBlock("AutoMixMemberMeterTestsMaster");

                // A slave block's meter (as an automix member's slave block has) meters its own source block.
                Type meterType = audioServer.GetType("AudioServer.ServerToken", true);
                int slaveRegular = AssignerRegularityHelper.Min(AssignerRegularity.PerSlaveRackMeter);
                object meter = Activator.CreateInstance(meterType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "AutoMixMemberMeterTestsGateGainMeter", AssignerRegularity.PerSlaveRackMeter, slaveRegular, 0, own, own, own.GroupingAwareFunction, 0 }, null);
                meterType.GetMethod("AddDrive").Invoke(meter, new object[] { master });

                var control = new EventAssignerControl("Control.013.AutoMixMemberMeterTests", AssignerRegularity.PerConsole, 0, 0);
                MeterPrepareEventArgs prepared = null;
                control.PrepareChanged += (s, e) => prepared = e as MeterPrepareEventArgs;
                Assigner.TheAssigner.AssignById(control, new FunctionId("AutoMixMemberMeterTestsGateGainMeter", AssignerRegularity.PerSlaveRackMeter, slaveRegular, 0));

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
