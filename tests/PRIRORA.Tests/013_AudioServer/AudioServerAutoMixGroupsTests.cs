using System;
using System.Linq;
using System.Reflection;
using System.Runtime.Serialization;
using PRIRORA.AssignerLib;
using PRIRORA.AudioEngineLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The centre section's automix group block (013's MethodQueue): per group, the legacy
    /// mode switch picks the DSP sum method and the follow mute switch reports the group's use; an
    /// automix member's slave depth display (DiskContext) hands its control's values to the group's
    /// depth knob, which sends the depth to the group's DSP process.
    /// </summary>
    public class AudioServerAutoMixGroupsTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_engine = typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_instance", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        static AudioServerAutoMixGroupsTests()
        {
            // The group count comes from the regularity ranges file, found through the platform's folders.
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
        }

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NoConnections : ISendsToConnections
        {
            public void SendMessage(TxMessage txMessage, bool overridePublished = false) { }
        }

        /// <summary>
        /// Runs the body on a fresh assigner and an engine that holds only its automix group store; both
        /// singletons are put back afterwards.
        /// </summary>
        private static void OnFreshAssignerAndEngine(Action body)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object engineBefore = s_engine.GetValue(null);
            var engine = FormatterServices.GetUninitializedObject(typeof(PRIRORA.AudioEngineLib.AudioEngine));
            var store = Activator.CreateInstance(typeof(ProcessStore<AutoMixGroupProcess>), BindingFlags.Instance | BindingFlags.NonPublic,
                null, new object[] { new NoConnections(), 64 }, null);
            typeof(PRIRORA.AudioEngineLib.AudioEngine).GetField("m_autoMixGroups", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(engine, store);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            s_engine.SetValue(null, engine);
            try
            {
                body();
            }
            finally
            {
                s_engine.SetValue(null, engineBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        private static object Get(object target, string name)
        {
            var type = target.GetType();
            var property = type.GetProperty(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic);
            if (property != null)
                return property.GetValue(target);
            return type.GetField(name, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic).GetValue(target);
        }

        private static EventAssignerControl ControlOn(FunctionId function)
        {
            var control = new EventAssignerControl("AutoMixGroupsTests." + function.Name, function.Regularity, function.Regular, function.Index);
            Assigner.TheAssigner.AssignById(control, function);
            return control;
        }

        [Fact]
        public void The_group_switches_set_the_sum_method_and_the_follow_mute_state()
        {
            OnFreshAssignerAndEngine(() =>
            {
                var block = Activator.CreateInstance(Server.GetType("AudioServer.MethodQueue", true));
                int regular = AssignerRegularity.PerAutoMixGroup.AllRegulars().First();
                var group = block.GetType().GetMethod("ViewTemplate").Invoke(block, new object[] { regular });
                var process = (AutoMixGroupProcess)Get(group, "m_autoMixGroup");
                int usageUpdates = 0;
                group.GetType().GetEvent("UsageUpdatedCallback").AddEventHandler(group, new Action(() => usageUpdates++));

                var legacyMode = ControlOn(new FunctionId("AutoMixGroupLegacyMode", AssignerRegularity.PerAutoMixGroup, regular, 0));
                legacyMode.Send(BoolValueEventArgs.True);
                Assert.Equal(AutoMixGroupProcess.GroupSumMethod.Signal, process.SumMethod);
                legacyMode.Send(BoolValueEventArgs.False);
                Assert.Equal(AutoMixGroupProcess.GroupSumMethod.Envelope, process.SumMethod);

                Assert.False((bool)Get(group, "UpdateStub"));
                ControlOn(new FunctionId("AutoMixGroupFollowMute", AssignerRegularity.PerAutoMixGroup, regular, 0)).Send(BoolValueEventArgs.True);
                Assert.True((bool)Get(group, "UpdateStub"));
                Assert.Equal(1, usageUpdates);
            });
        }

        [Fact]
        public void A_members_slave_depth_display_sets_its_groups_depth()
        {
            OnFreshAssignerAndEngine(() =>
            {
                var block = Activator.CreateInstance(Server.GetType("AudioServer.MethodQueue", true));
                int regular = AssignerRegularity.PerAutoMixGroup.AllRegulars().First();
                var group = block.GetType().GetMethod("ViewTemplate").Invoke(block, new object[] { regular });
                var process = (AutoMixGroupProcess)Get(group, "m_autoMixGroup");
                var depth = (RealGenericFunction)Get(group, "SlaveDepthFunction");

                var display = Activator.CreateInstance(Server.GetType("AudioServer.DiskContext", true), "AutoMixMemberSlaveDepth", AssignerRegularity.PerChan, 1, 0);
                depth.GetType().GetMethod("FormatWindow", BindingFlags.Instance | BindingFlags.NonPublic).Invoke(depth, new[] { display });
                var control = ControlOn(new FunctionId("AutoMixMemberSlaveDepth", AssignerRegularity.PerChan, 1, 0));

                // The knob's display scale runs 100 (-40 dB) through 50 (0 dB) to 1 (+40 dB).
                control.Send(new RealValueEventArgs(75.0));

                Assert.Equal(-20.0, depth.CurrentRealValue.RealValue, 3);
                Assert.Equal(-20.0f, process.SlaveDepthDb, 3);
            });
        }
    }
}
