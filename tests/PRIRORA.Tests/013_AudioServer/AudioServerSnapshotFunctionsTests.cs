using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using System.Runtime.Remoting.Messaging;
using System.Runtime.Remoting.Proxies;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.AudioServer.Common.AudioUtils;
using PRIRORA.AudioServer.Common.ProcessingBlockLib;
using PRIRORA.AudioServer.IO.Control.Legacy;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SolraLor.Parameters;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's snapshot-side pieces: a real value upgrader on the legacy mementos, the
    /// delay lock and play switches in their snapshot sections, the memento collection, and the
    /// input reorder block's LED on its source format; the parameter control of a master block's slaves.
    /// </summary>
    public class AudioServerSnapshotFunctionsTests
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
            Activator.CreateInstance(s_audioServer.GetType("AudioServer." + typeName, true),
                BindingFlags.Instance | BindingFlags.Public | BindingFlags.NonPublic, null, args, null);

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

        private static double Real(SnapshotStorageGenericStorage.SnapshotGenericStorageMemento memento) => ((RealValueEventArgs)memento.Value).RealValue;

        [Fact]
        public void AnOlderSnapshotsMementoHoldingTheOldValueIsUpgradedToTheNewOne()
        {
            string name = "SimpleDelayHighPass.013." + Interlocked.Increment(ref s_next);
            SnapshotStorageGenericStorage.RegisterUpgrader((ISnapshotStorageGenericStorageUpgrader)New("RealValueSnapshotUpgrader", 200.0, 20.0, 22), name);
            var family = new MementoFamilyId { Regularity = AssignerRegularity.PerChan, Regular = 3, Index = 1, AutoSection = AutoSection.Delay };
            var old = family.BuildMemento(name, new RealValueEventArgs(200));
            var otherValue = family.BuildMemento(name, new RealValueEventArgs(300));
            var current = family.BuildMemento(name, new RealValueEventArgs(200));

            var metadata = new List<UpgradeDowngradeMetadata>();
            old.UpgradeDowngrade(null, 21, PRIRORA.GenericFunctionLib.UpgradeDowngrade.Upgrade, metadata);
            otherValue.UpgradeDowngrade(null, 21, PRIRORA.GenericFunctionLib.UpgradeDowngrade.Upgrade, metadata);
            current.UpgradeDowngrade(null, 22, PRIRORA.GenericFunctionLib.UpgradeDowngrade.Upgrade, metadata);

            Assert.Equal(20, Real(old));
            Assert.Equal(300, Real(otherValue));
            Assert.Equal(200, Real(current));
            Assert.Equal(new object[] { AssignerRegularity.PerChan, 3, 1, AutoSection.Delay, name },
                new object[] { old.Regularity, old.Regular, old.Index, old.AutoSection, old.Name });
        }

        [Fact]
        public void TheDelayLockAndThePlaySwitchAreStoredInTheirSnapshotSections()
        {
            Assert.NotNull(s_assigner.Value);
            int n = Interlocked.Increment(ref s_next);
            var lockSwitch = (BoolGenericFunction)New("PageContext", "DelayLock.013." + n, AssignerRegularity.PerConsole, 0, 0);
            var loader = New("StoreLoader", AssignerRegularity.PerConsole, AutoSection.Labels);
            var play = (BoolGenericFunction)New("TeltanexStack", "Play.013." + n, AssignerRegularity.PerConsole, 0, 0, loader);

            lockSwitch.SetValue(BoolValueEventArgs.True);
            var snapshot = new MementoList();
            ((ISnapshottable)lockSwitch.GenericStorage).StoreInSnapshot(snapshot, StoreMode.StoreNew, null);
            ((ISnapshottable)play.GenericStorage).StoreInSnapshot(snapshot, StoreMode.StoreNew, null);

            var mementos = snapshot.Mementos.Cast<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>().ToArray();
            Assert.Equal(new[] { AutoSection.Delay, AutoSection.Labels }, mementos.Select(m => m.AutoSection).ToArray());
            Assert.All(mementos, m => Assert.True(((BoolValueEventArgs)m.Value).BoolValue));
        }

        [Fact]
        public void TheMementoCollectionKeepsTheMementosItWasGiven()
        {
            var family = new MementoFamilyId { Regularity = AssignerRegularity.PerChan, Regular = 1, AutoSection = AutoSection.Delay };
            var given = new List<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>
            {
                family.BuildMemento("A", new RealValueEventArgs(1)),
                family.BuildMemento("B", new RealValueEventArgs(2))
            };
            var collection = (IEnumerable<SnapshotStorageGenericStorage.SnapshotGenericStorageMemento>)New("WindowService", given);

            given.Add(family.BuildMemento("C", new RealValueEventArgs(3)));

            Assert.Equal(new[] { "A", "B" }, collection.Select(m => m.Name));
        }

        /// <summary>
        /// A master block, its slaves and their sections behind the part's internal interfaces
        /// (`RegistryService`, `ServerManager`): the block that implements them is left out.
        /// </summary>
        private sealed class Stand : RealProxy
        {
            private readonly Func<string, object[], object> answer;
            public Stand(string typeName, Func<string, object[], object> answer) : base(s_audioServer.GetType("AudioServer." + typeName, true)) { this.answer = answer; }
            public object Proxy => GetTransparentProxy();
            public override IMessage Invoke(IMessage msg)
            {
                var call = (IMethodCallMessage)msg;
                return new ReturnMessage(answer(call.MethodName, call.Args), null, 0, call.LogicalCallContext, call);
            }
        }

        private static Array Of(string typeName, params object[] items)
        {
            var array = Array.CreateInstance(s_audioServer.GetType("AudioServer." + typeName, true), items.Length);
            Array.Copy(items, array, items.Length);
            return array;
        }

        [Fact]
        public void TheParameterControlOfAMasterBlockReachesTheSameSectionOfEachSlave()
        {
            var loaded = new List<Tuple<int, Families>>();
            var controllers = new[] { new[] { new IMapsToParameter[0], new IMapsToParameter[0] }, new[] { new IMapsToParameter[0], new IMapsToParameter[0] } };
            object Section(int slave, int section) => new Stand("ServerManager", (name, args) =>
            {
                if (name == "LoadToolbox")
                {
                    loaded.Add(Tuple.Create(slave, (Families)args[0]));
                    return null;
                }
                return name == "get_DisposeOptions" ? controllers[slave][section] : throw new NotSupportedException(name);
            }).Proxy;
            var slaves = Enumerable.Range(0, 2).Select(slave => new Stand("RegistryService", (name, args) =>
                name == "get_ShowDeployment" ? Of("ServerManager", Section(slave, 0), Section(slave, 1)) : throw new NotSupportedException(name)).Proxy).ToArray();
            object master = new Stand("RegistryService", (name, args) =>
                name == "AllocateProcess" ? ((int)args[0] < slaves.Length ? slaves[(int)args[0]] : null)
                : name == "get_EditSolution" ? Of("RegistryService", slaves) : throw new NotSupportedException(name)).Proxy;

            var provider = (IProvidesParameterControl)New("StoreInvoker", master, 1);

            Assert.Same(controllers[1][1], provider.GetControllersAndMonitors(1));
            Assert.Null(provider.GetControllersAndMonitors(2));
            provider.UpdateParameterFamily(0, Families.Dante);
            Assert.Equal(new[] { Tuple.Create(0, Families.Dante) }, loaded);
            var all = provider.AllControllersAndMonitors;
            Assert.Equal(new[] { 0, 1 }, all.Keys.OrderBy(k => k));
            Assert.Same(controllers[0][1], all[0]);
            Assert.Same(controllers[1][1], all[1]);
        }

        /// <summary>The block's source format, as the path's format block reports it.</summary>
        private sealed class SourceFormat : IFormatAware
        {
            public Format Format;
            public Format GetFormat() => Format;
            public int NumLegs => Format.NumComponents;
            public event Action<FormatChangeType> FormatChangedEvent;
            public void Changed() => FormatChangedEvent?.Invoke(FormatChangeType.SetFormat);
        }

        [Fact]
        public void TheInputReorderLedIsOnOnlyForSourceFormatsOfThreeToSixComponents()
        {
            Assert.NotNull(s_assigner.Value);
            EarlyStaticConstruction.ConstructThem();
            var block = (ProcessingBlock)New("BuilderLoader", AssignerRegularity.PerChan, 900 + Interlocked.Increment(ref s_next), AutoSection.NotSet, LedColourType.White);
            var led = (AssignableFunction)block.GetType().GetField("enabledLed", BindingFlags.Instance | BindingFlags.NonPublic).GetValue(block);
            var source = new SourceFormat { Format = StandardFormats.StereoFormat };
            block.FormatInfo = source;

            LedStatus LedFor(Format format)
            {
                source.Format = format;
                source.Changed();
                return ((LedValueEventArgs)led.LastDisplayedValue).LedStatus;
            }

            var formats = Format.GetAllFormats();
            Assert.Equal(LedStatus.On, LedFor(formats.First(f => f.NumComponents >= 3 && f.NumComponents <= 6)));
            Assert.Equal(LedStatus.Off, LedFor(StandardFormats.StereoFormat));
            var wide = Format.MakeFormat("Wide.013", "Wide", "W", Enumerable.Range(0, 8)
                .Select(i => new FormatComponent("Wide " + i, "W" + i, "Wide " + i, FormatComponentType.Xyz, 0, 0, 0)).ToList());
            try
            {
                Assert.Equal(LedStatus.Off, LedFor(wide));
            }
            finally
            {
                Format.RemoveFormat(wide);
            }
        }
    }
}
