using System;
using System.Collections.Generic;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GenericFunctionLib
{
    /// <summary>
    /// The offset snapshot storage of a real function on the snapshot machinery: a relative modify of
    /// an edited snapshot, and the glide of a crossfade recall.
    /// </summary>
    public class ScalableSnapshotStorageTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private sealed class Level : RealGenericFunction
        {
            public Level(bool factor = false) : base(new RealValueEventArgs(0), 0, 10)
            {
                SetFunctions(new KnobGenericAssignerFunction("Offset.113." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, new[] { "Lvl" }, this),
                             factor ? new FactorRealSnapshotStorageGenericStorage(this, AutoSection.NotSet) : (GenericStorage)new OffsetRealSnapshotStorageGenericStorage(this, AutoSection.NotSet),
                             new NoGenericGrouping(this));
            }

            public double Value => CurrentRealValue.RealValue;

            public void Set(double value) => SetValue(new RealValueEventArgs(value));

            protected override void UpdateHardware() { }
        }

        /// <summary>The snapshot the mementos go into: the program's (068's Snapshot) is not in the build.</summary>
        private sealed class MementoList : ISnapshot
        {
            public readonly List<ISnapshotMemento> Mementos = new List<ISnapshotMemento>();
            public void Add(ISnapshotMemento memento) => Mementos.Add(memento);
            public void RollUp(ISnapshot rollSnap, ISnapshotFilter snapFilt, SnapshotFilterArgs filterArgs, bool excludeRegular, bool combineMode) => throw new NotSupportedException();
            public ISnapshotMemento FindWithSameIdentity(ISnapshotMemento memento, bool excludeRegular) => Mementos.Find(m => m.SameIdentity(memento, excludeRegular));
            public void AddList(IEnumerable<ISnapshotMemento> mementoes) => Mementos.AddRange(mementoes);
            public void RemoveList(IEnumerable<ISnapshotMemento> mementoes) => throw new NotSupportedException();
            public void RemoveAllMementosWhichMatchThisMementosIdentity(ISnapshotMemento mementoToMatch) => throw new NotSupportedException();
            public object Clone() => throw new NotSupportedException();
        }

        private sealed class Crossfade : ISnapshotCrossfadeCollection
        {
            public readonly List<Tuple<ISnapshottable, TransitionStyle>> Added = new List<Tuple<ISnapshottable, TransitionStyle>>();
            public void Add(AssignerRegularity regularity, int regular, AutoSection section, ISnapshottable snapshottable, TransitionStyle transitionStyle) => Added.Add(Tuple.Create(snapshottable, transitionStyle));
            public void FireAll(AssignerRegularity regularity, int regular, AutoSection section, TransitionStyle transitionStyle, double percent) => throw new NotSupportedException();
        }

        private static double StoredValue(ISnapshotMemento memento) => ((RealValueEventArgs)((SnapshotStorageGenericStorage.SnapshotGenericStorageMemento)memento).Value).RealValue;

        [Fact]
        public void ARelativeModifyMovesTheEditedValueByTheChangeFromTheCurrentSnapshot()
        {
            Assert.NotNull(s_assigner.Value);
            var level = new Level();
            var storage = (ISnapshottable)level.GenericStorage;
            level.Set(2);
            storage.StoreInSnapshot(new MementoList(), StoreMode.StoreNewCurrent, null);

            level.Set(5);
            var edited = new MementoList();
            storage.StoreInSnapshot(edited, StoreMode.StoreNew, null);
            edited.Mementos[0].InjectForEdit();

            // Moved from 2 to 3: the edited 5 becomes 6, in place.
            level.Set(3);
            storage.StoreInSnapshot(edited, StoreMode.StoreModifyRel, null);
            Assert.Equal(6, StoredValue(Assert.Single(edited.Mementos)));

            // Without an edit memento the change is added onto the initial value (0) as a new one.
            storage.ClearEditMemento();
            var other = new MementoList();
            storage.StoreInSnapshot(other, StoreMode.StoreModifyRel, null);
            Assert.Equal(1, StoredValue(Assert.Single(other.Mementos)));
        }

        [Fact]
        public void ACrossfadeRecallGlidesToTheSnapshotValue()
        {
            Assert.NotNull(s_assigner.Value);
            var level = new Level();
            var storage = (ISnapshottable)level.GenericStorage;
            level.Set(8);
            var snapshot = new MementoList();
            storage.StoreInSnapshot(snapshot, StoreMode.StoreNew, null);
            level.Set(4);

            snapshot.Mementos[0].SetCurrentMemento();
            storage.PrepareForFire(Thread.CurrentThread.ManagedThreadId);
            var crossfade = new Crossfade();
            storage.FireToCrossfade(crossfade, null);
            Assert.Equal(TransitionStyle.PercentageFade, Assert.Single(crossfade.Added).Item2);

            storage.FirePercentage(0.25);
            Assert.Equal(5, level.Value, 9);
            storage.FirePercentage(1);
            Assert.Equal(8, level.Value, 9);
        }

        [Fact]
        public void AFactorGlideFromZeroHoldsZeroUntilItEnds()
        {
            Assert.NotNull(s_assigner.Value);
            var level = new Level(factor: true);
            var storage = (ISnapshottable)level.GenericStorage;
            level.Set(8);
            var snapshot = new MementoList();
            storage.StoreInSnapshot(snapshot, StoreMode.StoreNew, null);
            level.Set(0);

            snapshot.Mementos[0].SetCurrentMemento();
            storage.PrepareForFire(Thread.CurrentThread.ManagedThreadId);
            storage.FireToCrossfade(new Crossfade(), null);

            storage.FirePercentage(0.5);
            Assert.Equal(0, level.Value);
            storage.FirePercentage(1);
            Assert.Equal(8, level.Value, 9);
        }
    }
}
