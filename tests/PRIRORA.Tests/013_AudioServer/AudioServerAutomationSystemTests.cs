using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Automation;
using PRIRORA.CmdInterp;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.TimecodeLib;
using PRIRORA.ProjectLib;
using PRIRORA.TalbeVik.InputActionLib;
using PRIRORA.TalbeVik.TimecodeLib;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The dynamic automation system (013's AutomationSystem, the start's "Dynamic Automation" step) as a project item:
    /// it saves its mix pass store, without pending data while the project does not store it, and loads that back.
    /// </summary>
    public class AudioServerAutomationSystemTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void SavesItsMixPassStoreWithoutPendingDataAndLoadsItBack()
        {
            const BindingFlags Static = BindingFlags.Static | BindingFlags.NonPublic;
            var itemsField = typeof(GenericStorageProjectItemDictionary).GetField("_thisItemDictionary", Static);
            var automatorField = typeof(SnapshotStorageGenericStorage).GetField("s_storageAutomator", Static);
            var systemField = typeof(AutomationSystem).GetField("theAutomationSystem", Static);
            var clientProperty = typeof(Project).GetProperty("Client");
            var assignerField = typeof(Assigner).GetField("_theAssigner", Static);
            var assigner = assignerField.GetValue(null);
            var items = itemsField.GetValue(null);
            var automator = automatorField.GetValue(null);
            var projectClient = Singleton<Project>.Instance.Client;
            var timecode = Singleton<TimecodePortManager>.Instance;
            var platform = ProcessUtil.SoftwarePlatform;
            AutomationSystem system = null;
            try
            {
                // The rollback threshold's settings file is looked for in the platform's config folder first.
                ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
                // A fresh assigner, so the system's functions do not stay registered beside other tests' ones.
                lock (typeof(Assigner))
                {
                    assignerField.SetValue(null, null);
                    new TestAssigner();
                }
                var client = new Client(ComponentType.AudioServer, "Test", 1, 1);
                client.SetAllowedLoadOrderedProjectItemNames(new List<string> { GenericStorageProjectItemType.DynamicAutomation.ToString(), "AutomationSystem" });
                new GenericStorageProjectItemDictionary(client);
                clientProperty.SetValue(Singleton<Project>.Instance, client);

                system = new AutomationSystem();
                IProjectItem item = system;
                Assert.False(system.AutomationEnabled);

                item.Save(out ProjectItemMemento memento);
                Assert.Equal("AutomationSystem", memento.Name);
                var saved = memento.Memento;
                Assert.NotNull(saved.GetType().GetProperty("MixPassStoreInfo").GetValue(saved));
                Assert.Null(saved.GetType().GetProperty("PendingData").GetValue(saved));

                item.Load(memento);
            }
            finally
            {
                if (system != null)
                {
                    var flags = BindingFlags.Instance | BindingFlags.NonPublic;
                    timecode.TimecodeChangedEvent -= (EventHandler<TimecodeInputEventArgs>)Delegate.CreateDelegate(typeof(EventHandler<TimecodeInputEventArgs>), system, typeof(AutomationSystem).GetMethod("HandleTimecodeInput", flags));
                    timecode.FrameRateChangedEvent -= (EventHandler<CFrameRate>)Delegate.CreateDelegate(typeof(EventHandler<CFrameRate>), system, typeof(AutomationSystem).GetMethod("HandleTimecodeInputFrameRateChange", flags));
                    var root = (CmdLevel)typeof(Interp).GetField("myRootLevel", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(Singleton<Interp>.Instance);
                    root.RemoveCmd(Singleton<Interp>.Instance.FindOrAddLevel("DYNAutomation"));
                }
                systemField.SetValue(null, null);
                lock (typeof(Assigner))
                    assignerField.SetValue(null, assigner);
                automatorField.SetValue(null, automator);
                itemsField.SetValue(null, items);
                clientProperty.SetValue(Singleton<Project>.Instance, projectClient);
                ProcessUtil.SetSoftwarePlatform(platform);
            }
        }

        [Fact]
        public void AnOverwriteMergeResumingPendingDataAfterAReleaseKeepsEveryLaterFrameInPlace()
        {
            const BindingFlags Any = BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic;
            var assembly = typeof(global::AudioServer.MonitorSectionFormatCategory).Assembly;
            var packetType = assembly.GetType("AudioServer.AutoPacket", true);
            var tokenType = assembly.GetType("AudioServer.OptionsToken", true);
            var entryType = tokenType.GetNestedType("FileTree");
            var combinerType = assembly.GetType("AudioServer.MixDataCombiner", true);

            // Pending data holds the value f at every frame f from 0 to 19.
            var values = new ValueEventArgs[20];
            for (int frame = 0; frame < values.Length; frame++)
                values[frame] = new RealValueEventArgs(frame);
            object pending = Activator.CreateInstance(packetType, 0, values);
            // The pass writes 100 at frame 5 and is released at frame 8, so the pending data shows again after it.
            var chunk = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(entryType));
            chunk.Add(Activator.CreateInstance(entryType, 5, new RealValueEventArgs(100)));
            chunk.Add(Activator.CreateInstance(entryType, 8, new AutomationReleaseValueEventArgs()));
            var chunks = (System.Collections.IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(chunk.GetType()));
            chunks.Add(chunk);
            object pass = Activator.CreateInstance(tokenType, Any, null, new object[] { null, chunks, null }, null);

            object combiner = Activator.CreateInstance(combinerType, true);
            object merged = combinerType.GetMethod("MergeOverwrite", Any).Invoke(combiner, new object[] { pending, pass, 15, false });

            // Frames 9 on take the pending data again, each at its own frame, and the list still ends at frame 19.
            var byFrame = new Dictionary<int, double>();
            int end = -1;
            for (object packet = merged; packet != null; packet = packetType.GetProperty("NextPacket").GetValue(packet))
            {
                int start = (int)packetType.GetProperty("StartFrameCount").GetValue(packet);
                var packetValues = (IList<ValueEventArgs>)packetType.GetProperty("Values").GetValue(packet);
                for (int i = 0; i < packetValues.Count; i++)
                    byFrame[start + i] = ((RealValueEventArgs)packetValues[i]).RealValue;
                end = (int)packetType.GetProperty("EndFrameCount").GetValue(packet);
            }
            Assert.Equal(19, end);
            foreach (int frame in new[] { 9, 15, 19 })
                Assert.Equal(frame, byFrame[frame]);
        }

        [Fact]
        public void PendingDataHolderListsEachRecordedValueOnceAfterItsFirstChunkFills()
        {
            // The holder's first chunk takes 10 values, so 12 values fill it and start a second one.
            Type holderType = typeof(AutomationSystem).Assembly.GetType("AudioServer.OptionsToken", true);
            object holder = Activator.CreateInstance(holderType, BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, new object[] { null }, null);
            MethodInfo record = holderType.GetMethod("ReplacePage");
            for (int frame = 1; frame <= 12; frame++)
                record.Invoke(holder, new object[] { new RealValueEventArgs(frame), frame });

            var frames = new List<int>();
            foreach (object entry in (System.Collections.IEnumerable)holderType.GetMethod("BatchBuildEmulator").Invoke(holder, null))
                frames.Add((int)entry.GetType().GetProperty("FrameCount").GetValue(entry));
            Assert.Equal(new[] { 1, 2, 3, 4, 5, 6, 7, 8, 9, 10, 11, 12 }, frames);
        }
    }
}
