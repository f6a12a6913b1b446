using System;
using System.Collections.Generic;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.CentreSectionLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.AudioServerCommon
{
    /// <summary>
    /// A processing block's snapshot (014, AudioServer.Common, on the snapshot storage of 113): its
    /// functions' values stored as mementos, and recalled into the functions.
    /// </summary>
    public class ProcessingBlockSnapshotTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        /// <summary>
        /// The snapshot the mementos go into: the program's (068's Snapshot) is not in the build.
        /// </summary>
        private sealed class MementoList : ISnapshot
        {
            public readonly List<ISnapshotMemento> Mementos = new List<ISnapshotMemento>();
            public void Add(ISnapshotMemento memento) => Mementos.Add(memento);
            public void RollUp(ISnapshot rollSnap, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool excludeRegular, bool combineMode) => throw new NotSupportedException();
            public ISnapshotMemento FindWithSameIdentity(ISnapshotMemento memento, bool excludeRegular) => Mementos.Find(m => m.SameIdentity(memento, excludeRegular));
            public void AddList(IEnumerable<ISnapshotMemento> mementoes) => Mementos.AddRange(mementoes);
            public void RemoveList(IEnumerable<ISnapshotMemento> mementoes) => Mementos.RemoveAll(mementoes.Contains);
            public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch) => Mementos.RemoveAll(m => m.SameIdentity(mementoToMatch, false));
            public object Clone() => throw new NotSupportedException();
        }

        private static int s_count;

        private static SwitchBoolGenericFunction NewSwitchOn(MiscCentreSectionProcessingBlock block)
        {
            Assert.NotNull(s_assigner.Value);
            var function = new SwitchBoolGenericFunction("ProcessingBlockSnapshotTests" + Interlocked.Increment(ref s_count), AssignerRegularity.PerConsole,
                AssignerRegularityHelper.Min(AssignerRegularity.PerConsole), 0, new[] { "On" }, false, GenericFunctionStorageClass.SnapshotStorage);
            block.StoreFunction(function);
            return function;
        }

        private static void Recall(MiscCentreSectionProcessingBlock block, MementoList snapshot)
        {
            block.ClearCurrentMemento();
            snapshot.Mementos.ForEach(m => m.SetCurrentMemento());
            block.PrepareForFire(Thread.CurrentThread.ManagedThreadId);
            block.Fire();
        }

        [Fact]
        public void ABlocksSnapshotIsTakenAndRecalled()
        {
            var block = new MiscCentreSectionProcessingBlock(AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            var function = NewSwitchOn(block);
            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));

            var snapshot = new MementoList();
            block.StoreInSnapshot(snapshot, StoreMode.StoreNew, null);
            Assert.Single(snapshot.Mementos);

            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(false));
            Assert.False(function.LocallyOnWithoutGrouping);
            Recall(block, snapshot);
            Assert.True(function.LocallyOnWithoutGrouping);

            // A snapshot that holds no memento of the function recalls its initial value.
            Recall(block, new MementoList());
            Assert.False(function.LocallyOnWithoutGrouping);
        }

        [Fact]
        public void OnlyValuesMovedFromTheCurrentSnapshotAreStoredAsChanges()
        {
            var block = new MiscCentreSectionProcessingBlock(AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            var function = NewSwitchOn(block);
            var changes = new MementoList();
            bool pending = false;

            block.StoreInSnapshot(changes, StoreMode.StoreChangesFromCurrent, null);
            block.PendingChanges(ref pending, null, PendingChangesMode.FromCurrentSnapshot);
            Assert.Empty(changes.Mementos);
            Assert.False(pending);

            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            block.StoreInSnapshot(changes, StoreMode.StoreChangesFromCurrent, null);
            block.PendingChanges(ref pending, null, PendingChangesMode.FromCurrentSnapshot);
            Assert.Single(changes.Mementos);
            Assert.True(pending);
        }

        [Fact]
        public void AUserChangeIsReportedButARecallIsNot()
        {
            var block = new MiscCentreSectionProcessingBlock(AssignerRegularity.PerConsole, AssignerRegularityHelper.Min(AssignerRegularity.PerConsole));
            var function = NewSwitchOn(block);
            var snapshot = new MementoList();
            block.StoreInSnapshot(snapshot, StoreMode.StoreNew, null);
            int inputs = 0;
            block.UserInput += (sender, args) => inputs++;

            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            Assert.Equal(1, inputs);
            Recall(block, snapshot);
            Assert.False(function.LocallyOnWithoutGrouping);
            Assert.Equal(1, inputs);
        }
    }
}
