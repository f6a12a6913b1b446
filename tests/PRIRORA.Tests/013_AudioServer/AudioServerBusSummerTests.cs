using System;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The bus summer block (013's EditorStream), the solo channels' base: once it holds a DSP
    /// bus from the engine's pool, an input's gain goes to that bus; an input past the bus's last one is
    /// refused. The stream counter (MenuItemToken) takes summers only while they fit its path limit.
    /// </summary>
    public class AudioServerBusSummerTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_engine = typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NoConnections : ISendsToConnections
        {
            public void SendMessage(TxMessage txMessage, bool overridePublished = false) { }
        }

        [Fact]
        public void An_inputs_gain_goes_to_the_blocks_dsp_bus()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object engineBefore = s_engine.GetValue(null);
            var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
            var buses = (ProcessStore<BusProcess>)Activator.CreateInstance(typeof(ProcessStore<BusProcess>), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { new NoConnections(), 2 }, null);
            typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_buses", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, buses);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            s_engine.SetValue(null, engine);
            try
            {
                var type = Server.GetType("AudioServer.EditorStream", true);
                var summer = Activator.CreateInstance(type, AssignerRegularity.PerSoloChan, 1, AutoSection.Solo, false);

                Assert.True((bool)type.GetMethod("SortMenu").Invoke(summer, null));
                BusProcess held = (BusProcess)type.GetProperty("GenerateAddin", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(summer);
                Assert.True(held.Used);

                Assert.True((bool)type.GetMethod("ViewEditor").Invoke(summer, new object[] { 3, 0.5 }));
                Assert.Equal(0.5, held.GetInputGain(3));
                Assert.False((bool)type.GetMethod("ViewEditor").Invoke(summer, new object[] { held.MaxInput() + 1, 0.5 }));
            }
            finally
            {
                s_engine.SetValue(null, engineBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void The_stream_counter_takes_summers_only_within_its_path_limit()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            try
            {
                var summerType = Server.GetType("AudioServer.EditorStream", true);
                var list = (System.Collections.IList)Activator.CreateInstance(typeof(System.Collections.Generic.List<>).MakeGenericType(summerType));
                for (int regular = 1; regular <= 3; regular++)
                    list.Add(Activator.CreateInstance(summerType, AssignerRegularity.PerSoloChan, regular, AutoSection.Solo, false));
                var counterType = Server.GetType("AudioServer.MenuItemToken", true);
                var counter = Activator.CreateInstance(counterType, 2, "T82Solo");
                Func<int> free = () => (int)counterType.GetMethod("ChangeVector").Invoke(counter, null);

                Assert.False((bool)counterType.GetMethod("DeleteStub").Invoke(counter, new[] { list }));
                Assert.Equal(2, free());
                list.RemoveAt(2);
                Assert.True((bool)counterType.GetMethod("DeleteStub").Invoke(counter, new[] { list }));
                Assert.Equal(0, free());
                list.RemoveAt(1);
                counterType.GetMethod("ClosePartition").Invoke(counter, new[] { list });
                Assert.Equal(1, free());
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }
    }
}
