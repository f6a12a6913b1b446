using System;
using System.Collections;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.AudioServer.Snapshots;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The effects rack's multi block (MultiAudioProcessingBlock): one master block and its
    /// slave blocks taken into a snapshot as one memento, recalled into each block, and stored again
    /// in changes-only mode only when a block moved from the recalled values.
    /// </summary>
    public class AudioServerMultiBlockSnapshotTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static readonly Assembly s_audioServer = typeof(MementoFamilyId).Assembly;

        private static int s_next;

        /// <summary>The classes are internal to the part: built as the part builds them, by their constructors.</summary>
        private static object New(string typeName, params object[] args) =>
            Activator.CreateInstance(s_audioServer.GetType(typeName, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

        /// <summary>A block of the part with one switch stored in snapshots, under the block's own regular.</summary>
        private static ProcessingBlock NewBlock(string name, int regular, out SwitchBoolGenericFunction function)
        {
            var block = (ProcessingBlock)New("AudioServer.PluginSettings", AssignerRegularity.PerChan, regular, AutoSection.FxParams);
            function = new SwitchBoolGenericFunction(name, AssignerRegularity.PerChan, regular, 0, new[] { "On" }, false, GenericFunctionStorageClass.SnapshotStorage);
            block.StoreFunction(function);
            return block;
        }

        private static void Recall(ISnapshottable multiBlock, Snapshot snapshot)
        {
            multiBlock.ClearCurrentMemento();
            snapshot.AllSetCurrentMemento();
            multiBlock.PrepareForFire(Thread.CurrentThread.ManagedThreadId);
            multiBlock.Fire();
        }

        [Fact]
        public void AMasterAndItsSlavesAreStoredAsOneMementoAndRecalledIntoEachBlock()
        {
            Assert.NotNull(s_assigner.Value);
            int n = Interlocked.Increment(ref s_next);
            string name = "MultiBlockSwitch.013." + n;
            int regular = 700 + 10 * n;
            var master = NewBlock(name, regular, out var masterSwitch);
            var slaveSwitches = new SwitchBoolGenericFunction[2];
            var slaves = (IList)Activator.CreateInstance(typeof(List<>).MakeGenericType(master.GetType().BaseType));
            for (int i = 0; i < slaveSwitches.Length; i++)
            {
                slaves.Add(NewBlock(name, regular + 1 + i, out slaveSwitches[i]));
            }
            var multiBlock = (ISnapshottable)New("PRIRORA.AudioServer.ProcessingBlockLib.MultiAudioProcessingBlock", master, slaves, 1, 1);

            masterSwitch.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            slaveSwitches[1].SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            var snapshot = new Snapshot();
            multiBlock.StoreInSnapshot(snapshot, StoreMode.StoreNew, null);
            var memento = Assert.Single(snapshot.Mementos);
            Assert.Equal(2, ((ICollection)memento.GetType().GetProperty("SlaveSnapshots").GetValue(memento)).Count);

            masterSwitch.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(false));
            slaveSwitches[0].SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            slaveSwitches[1].SetValue(BoolValueEventArgs.GetBoolValueEventArgs(false));
            Recall(multiBlock, snapshot);
            Assert.Equal(new[] { true, false, true },
                new[] { masterSwitch, slaveSwitches[0], slaveSwitches[1] }.Select(f => f.LocallyOnWithoutGrouping));

            // Changes-only mode: nothing moved from the recalled values, so nothing is stored; a slave moved, one memento.
            var changes = new Snapshot();
            multiBlock.StoreInSnapshot(changes, StoreMode.StoreChangesFromCurrent, null);
            Assert.Empty(changes.Mementos);
            slaveSwitches[0].SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            multiBlock.StoreInSnapshot(changes, StoreMode.StoreChangesFromCurrent, null);
            Assert.Single(changes.Mementos);
        }
    }
}
