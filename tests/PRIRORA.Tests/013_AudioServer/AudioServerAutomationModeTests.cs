using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The dynamic automation system's mode manager (013's AutomationModeManager): one mode function per
    /// block of its block map, made on a processing block as the automation system makes it.
    /// </summary>
    public class AudioServerAutomationModeTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class TestBlock : ProcessingBlock
        {
            public TestBlock() : base(AssignerRegularity.PerConsole, 0, AutoSection.NotSet) { }
        }

        [Fact]
        public void EachBlockStartsInMixEndAndTakesASetModeButNoInvalidOne()
        {
            var items = GenericStorageProjectItemDictionary.TheItemDictionary;
            try
            {
                lock (typeof(Assigner))
                    if (Assigner.TheAssigner == null) new TestAssigner();
                var client = new PRIRORA.ProjectLib.Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.DynamicAutomation.ToString() });
                new GenericStorageProjectItemDictionary(client);

                var assembly = typeof(PRIRORA.AudioServer.Automation.GenericFunctions.ProjectStorePendingDataFunction).Assembly;
                var type = assembly.GetType("AudioServer.AutomationModeManager", true);
                object manager = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic,
                    null, new object[] { new TestBlock(), new CmdLevel("Test", "test") }, null);
                var modes = (Dictionary<AutoBlock, AutomationMode>)type.GetMethod("GetModesForBlocks").Invoke(manager, null);
                Assert.Equal(8, modes.Count);
                Assert.All(modes.Values, m => Assert.Equal(AutomationMode.MixEnd, m));

                var setModes = type.GetMethod("SetAutomationModes");
                setModes.Invoke(manager, new object[] { new Dictionary<AutoBlock, AutomationMode> { { AutoBlock.Fader, AutomationMode.Rollback } } });
                setModes.Invoke(manager, new object[] { new Dictionary<AutoBlock, AutomationMode> { { AutoBlock.Pan, AutomationMode.Invalid } } });
                var getMode = type.GetMethod("GetMode");
                Assert.Equal(AutomationMode.Rollback, getMode.Invoke(manager, new object[] { AutoBlock.Fader }));
                Assert.Equal(AutomationMode.MixEnd, getMode.Invoke(manager, new object[] { AutoBlock.Pan }));
                // A block outside the map has no mode.
                Assert.Equal(AutomationMode.Invalid, getMode.Invoke(manager, new object[] { AutoBlock.Invalid }));
            }
            finally
            {
                typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, items);
            }
        }
    }
}
