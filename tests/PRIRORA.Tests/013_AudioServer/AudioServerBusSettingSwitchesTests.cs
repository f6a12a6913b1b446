using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.OscControl;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.ProjectLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// 013's bus setting switches on 014's bus setting function: the PFL cancel on
    /// fader on switch (`GroupContext`) and the bus enable (`DomainHelper`) force the switch they
    /// drive off when switched off.
    /// </summary>
    public class AudioServerBusSettingSwitchesTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly FieldInfo s_theItems = typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", BindingFlags.NonPublic | BindingFlags.Static);
        private static readonly Assembly Server = typeof(ConsoleOscIpAddressAssignerFunction).Assembly;

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The bus settings block the two switches belong to.</summary>
        private sealed class TestBlock : ProcessingBlock
        {
            public TestBlock() : base(AssignerRegularity.PerChan, 0, AutoSection.NotSet) { }
        }

        /// <summary>A fresh assigner and showfile storage items (the program registers them at start); the old ones are put back.</summary>
        private static void OnFreshAssigner(Action body)
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            object itemsBefore = s_theItems.GetValue(null);
            lock (typeof(Assigner))
            {
                s_theAssigner.SetValue(null, null);
                new TestAssigner();
            }
            var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
            client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.Misc.ToString() });
            new GenericStorageProjectItemDictionary(client);
            try
            {
                body();
            }
            finally
            {
                s_theItems.SetValue(null, itemsBefore);
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void SwitchingPflCancelOffSwitchesItsReenableOff()
        {
            OnFreshAssigner(() =>
            {
                var block = new TestBlock();
                var reenable = new BoolBusSettingFunction("PflReenableOnFaderOff", AssignerRegularity.PerChan, 0, 0,
                    new[] { "Off", "On" }, block, BoolValueEventArgs.True);
                var cancel = (BoolBusSettingFunction)Activator.CreateInstance(Server.GetType("AudioServer.GroupContext", true),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "PflCancelOnFaderOn", AssignerRegularity.PerChan, 0, 0, new[] { "Off", "On" }, block, BoolValueEventArgs.True, reenable }, null);
                Assert.True(reenable.CurrentBoolValue.BoolValue);

                cancel.SetValue(BoolValueEventArgs.False);

                Assert.False(cancel.CurrentBoolValue.BoolValue);
                Assert.False(reenable.CurrentBoolValue.BoolValue);
            });
        }

        [Fact]
        public void DisablingABusEnableSwitchesItsDependentOff()
        {
            OnFreshAssigner(() =>
            {
                var block = new TestBlock();
                var dependent = new BoolBusSettingFunction("PerBusControl", AssignerRegularity.PerChan, 0, 0,
                    new[] { "Off", "On" }, block, BoolValueEventArgs.True, GenericFunctionStorageClass.NoStorage);
                var enable = (BoolBusSettingFunction)Activator.CreateInstance(Server.GetType("AudioServer.DomainHelper", true),
                    BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null,
                    new object[] { "PerBusControlEnable", AssignerRegularity.PerChan, 0, 0, new[] { "Off", "On" }, block, BoolValueEventArgs.True, dependent }, null);
                Assert.True(dependent.CurrentBoolValue.BoolValue);

                enable.SetValue(BoolValueEventArgs.False);

                Assert.False(dependent.CurrentBoolValue.BoolValue);
            });
        }
    }
}
