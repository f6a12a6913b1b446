using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Automation.GenericFunctions;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The dynamic automation system's config functions (013's AutomationGenericFunctions), made on a
    /// processing block as the automation system makes them.
    /// </summary>
    public class AudioServerAutomationConfigTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>The block the functions are stored on (the automation system's own is not in the build).</summary>
        private sealed class TestBlock : ProcessingBlock
        {
            public TestBlock() : base(AssignerRegularity.PerConsole, 0, AutoSection.NotSet) { }
        }

        [Fact]
        public void TheRollbackThresholdStartsAtItsSettingsDefaultAndTellsItsListenersOfAChange()
        {
            var platform = ProcessUtil.SoftwarePlatform;
            var items = GenericStorageProjectItemDictionary.TheItemDictionary;
            try
            {
                // The settings file is looked for in the platform's config folder first.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                lock (typeof(Assigner))
                    if (Assigner.TheAssigner == null) new TestAssigner();
                // The program registers the showfile storage items with its project client at start.
                var client = new PRIRORA.ProjectLib.Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.DynamicAutomation.ToString() });
                new GenericStorageProjectItemDictionary(client);
                var type = typeof(ProjectStorePendingDataFunction).Assembly.GetType("AudioServer.AutomationGenericFunctions", true);
                object functions = Activator.CreateInstance(type, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { new TestBlock() }, null);
                var threshold = (IntRealGenericFunction)type.GetProperty("RollbackThresholdFunction").GetValue(functions);
                Assert.Equal(0, threshold.CurrentIntValue);

                int told = 0;
                threshold.GetType().GetEvent("activeLogAndreasonCount").AddEventHandler(threshold, new EventHandler((s, e) => told++));
                threshold.SetValue(new RealValueEventArgs(12));
                Assert.Equal(12, threshold.CurrentIntValue);
                Assert.Equal(1, told);

                var storePending = (ProjectStorePendingDataFunction)type.GetProperty("ProjectStorePendingDataFunction").GetValue(functions);
                Assert.False(storePending.ProjectShouldStorePendingData);
            }
            finally
            {
                ProcessUtil.SetSoftwarePlatform(platform);
                typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", BindingFlags.Static | BindingFlags.NonPublic).SetValue(null, items);
            }
        }
    }
}
