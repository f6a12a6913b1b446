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
    /// A snapshot storage suspended as the fader mute's is while safe (013's StreamTable): snapshots do
    /// not record the function's value until the storage resumes.
    /// </summary>
    public class SuspendedSnapshotStorageTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private sealed class Mute : BoolGenericFunction
        {
            public Mute() : base(BoolValueEventArgs.False, false)
            {
                SetFunctions(new SwitchGenericAssignerFunction("SuspendMute.113." + Interlocked.Increment(ref s_next), AssignerRegularity.PerConsole, 0, 0, new[] { "Mute" }, this),
                             new SnapshotStorageGenericStorage(this, AutoSection.Mute),
                             new NoGenericGrouping(this));
            }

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

        [Fact]
        public void ASuspendedStorageStoresNothingUntilItResumes()
        {
            Assert.NotNull(s_assigner.Value);
            var mute = new Mute();
            var storage = (SnapshotStorageGenericStorage)mute.GenericStorage;

            storage.SetSuspendStorage(true);
            var whileSafe = new MementoList();
            storage.StoreInSnapshot(whileSafe, StoreMode.StoreNewAll, null);
            Assert.Empty(whileSafe.Mementos);

            storage.SetSuspendStorage(false);
            var afterSafe = new MementoList();
            storage.StoreInSnapshot(afterSafe, StoreMode.StoreNewAll, null);
            Assert.Single(afterSafe.Mementos);
        }
    }
}
