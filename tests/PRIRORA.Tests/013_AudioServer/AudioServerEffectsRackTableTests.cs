using System;
using System.Collections;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.NetworkTypes;
using PRIRORA.Tests.RalneRenPlatform;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The effects rack's type table (TextFileEditor): each rack type's entry makes its block, whose knobs
    /// are then functions on the assigner at the rack slot the block was made for.
    /// </summary>
    [Collection("Console")]
    public class AudioServerEffectsRackTableTests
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
        public void The_tables_Blitzer_entry_makes_a_block_whose_knobs_are_on_the_assigner()
        {
            _ = ConsoleModelViewer.Made;
            object assignerBefore = s_theAssigner.GetValue(null);
            object engineBefore = s_theEngine.GetValue(null);
            try
            {
                // An engine whose only pool is one Blitzer process.
                var pool = Activator.CreateInstance(typeof(ProcessStore<BlitzerProcess>),
                    BindingFlags.Instance | BindingFlags.NonPublic, null, new object[] { new NoConnections(), 1 }, null);
                var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
                typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_blitzers", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, pool);
                s_theEngine.SetValue(null, engine);

                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                Type table = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly.GetType("AudioServer.TextFileEditor", true);
                var infos = (IDictionary)table.GetField("effectTypeInfos", BindingFlags.NonPublic | BindingFlags.Static).GetValue(null);
                object info = infos[EffectsRackType.Blitzer];
                var resolver = (Delegate)info.GetType().GetProperty("Resolver").GetValue(info);

                int regular = AssignerRegularityHelper.Min(AssignerRegularity.PerRackObject);
                object block = resolver.DynamicInvoke(AssignerRegularity.PerRackObject, regular, 0);
                Assert.Equal("BlitzerBlock", block.GetType().Name);

                var control = new EventAssignerControl("Control.013.EffectsRackTableTests", AssignerRegularity.PerConsole, 0, 0);
                int prepared = 0;
                control.PrepareChanged += (s, e) => prepared++;
                Assigner.TheAssigner.AssignById(control, new FunctionId("BlitzerInputGain", AssignerRegularity.PerRackObject, regular, 0));
                Assert.True(prepared > 0);

                // A type the table does not hold makes no entry.
                Assert.False((bool)table.GetMethod("ReplaceConnection").Invoke(null, new object[] { (EffectsRackType)(-1) }));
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
