using System;
using System.Collections.Generic;
using System.IO;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TalbeVik.Cryptography;
using PRIRORA.TalbeVik.Platform.Cryptography;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.GenericFunctionLib
{
    public class GenericFunctionLibTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        private static string Unique(string name) => name + ".113." + Interlocked.Increment(ref s_next);

        public GenericFunctionLibTests()
        {
            // Functions register with the assigner as they are made; the program sets its
            // cryptography provider once at start-up.
            _ = s_assigner.Value;
            lock (typeof(Cryptography))
            {
                try { _ = Cryptography.CryptographyProvider; }
                catch (PriroraAssert.PriroraAssertionFailureException) { Cryptography.SetCryptographyProvider(new PcCryptography()); }
            }
        }

        private sealed class Switch : BoolGenericFunction
        {
            public readonly List<bool> HardwareValues = new List<bool>();

            public Switch(string name, Func<GenericFunction, GenericStorage> storage = null, Func<GenericFunction, GenericGrouping> grouping = null) : base(BoolValueEventArgs.GetBoolValueEventArgs(false))
            {
                SetFunctions(new SwitchGenericAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, new[] { "Sw" }, this),
                             storage?.Invoke(this) ?? new NoGenericStorage(this),
                             grouping?.Invoke(this) ?? new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() => HardwareValues.Add(LocallyOnWithoutGrouping);
        }

        private sealed class Level : RealGenericFunction
        {
            public Level(string name) : base(new RealValueEventArgs(0), 0, 10)
            {
                SetFunctions(new KnobGenericAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, new[] { "Lvl" }, this),
                             new NoGenericStorage(this),
                             new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() { }
        }

        private sealed class Secret : EncryptedTextGenericFunction
        {
            public Secret(string name) : base(new TextValueEventArgs("initial"))
            {
                SetFunctions(new EncryptedTextGenericAssignerFunction(new FunctionId(name, AssignerRegularity.PerConsole, 0, 0), new[] { "Sec" }, this),
                             new NoGenericStorage(this),
                             new NoGenericGrouping(this));
            }

            public string StoredText => ((TextValueEventArgs)CurrentValue).TxtValue;

            protected override void UpdateHardware() { }
        }

        private static EventAssignerControl AssignedControl(GenericFunction function)
        {
            var control = new EventAssignerControl(Unique("Control"), AssignerRegularity.PerConsole, 0, 0);
            s_assigner.Value.AssignById(control, ((AssignableFunction)function.GenericAssignerFunction).Id);
            return control;
        }

        [Fact]
        public void PressingTheAssignedSwitchTogglesTheFunctionAndDrivesItsHardware()
        {
            var function = new Switch(Unique("Switch"));
            var control = AssignedControl(function);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.On, 0));

            Assert.Equal(new[] { true, false, true }, function.HardwareValues.ToArray());
        }

        [Fact]
        public void AKnobValueBeyondTheRangeIsHeldAtTheRangeEnd()
        {
            var function = new Level(Unique("Level"));
            var control = AssignedControl(function);

            control.Send(new RealValueEventArgs(50));
            Assert.Equal(10, function.CurrentRealValue.RealValue);

            control.Send(new RealValueEventArgs(-3));
            Assert.Equal(0, function.CurrentRealValue.RealValue);
        }

        [Fact]
        public void AnEncryptedTextFunctionKeepsCiphertextAndReadsBackItsText()
        {
            var function = new Secret(Unique("Secret"));

            function.SetValue(new TextValueEventArgs("the key"));

            Assert.NotEqual("the key", function.StoredText);
            Assert.Equal("the key", function.CurrentTextValue.TxtValue);
        }

        [Fact]
        public void AChangedConsoleStoredValueIsSavedToTheConsoleStorageFile()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);
            string name = Unique("Stored." + Guid.NewGuid().ToString("N"));
            var function = new Switch(name, f => new ConsoleStorageGenericStorage(f));
            ConsoleStorageGenericStorage.LoadValuesFromFile();

            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));

            string file = Path.Combine(SystemFilePaths.ConfigFileDir, ProcessUtil.ExecutableName + "ConsoleStorage.cfg");
            bool saved = false;
            for (int waited = 0; waited < 15000 && !saved; waited += 200)
            {
                Thread.Sleep(200);
                try { saved = File.Exists(file) && File.ReadAllText(file).Contains(name); } catch (IOException) { }
            }
            Assert.True(saved);
        }

        [Fact]
        public void ASwitchReleaseLeavesTheFunctionAsItIs()
        {
            var function = new Switch(Unique("Switch"));
            var control = AssignedControl(function);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal(new[] { true }, function.HardwareValues.ToArray());
        }

        private sealed class Trigger : TriggerSwitchGenericFunction
        {
            public int Fired;

            public Trigger(string name) : base(name, AssignerRegularity.PerConsole, 0, 0, new[] { "Go" }) { }

            protected override void TriggerInput() => Fired++;
        }

        [Fact]
        public void ATriggerSwitchFiresOnPressAndItsLedGoesBackOnRelease()
        {
            var function = new Trigger(Unique("Trigger"));
            var control = AssignedControl(function);
            var shown = new List<LedStatus>();
            control.DisplayChanged += (s, e) => shown.Add(((LedValueEventArgs)e).LedStatus);

            control.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            control.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.Equal(1, function.Fired);
            Assert.Equal(new[] { LedStatus.On, LedStatus.Dim }, shown.ToArray());
        }

        [Fact]
        public void AQuantisedRealValueGoesToTheNearestStepWithHalvesToTheEvenStep()
        {
            var function = new Level(Unique("Level"));
            function.SetQuantisationSize(2);

            function.SetValue(new RealValueEventArgs(7.3));
            Assert.Equal(8, function.CurrentRealValue.RealValue);

            function.SetValue(new RealValueEventArgs(5));
            Assert.Equal(4, function.CurrentRealValue.RealValue);
        }

        [Fact]
        public void AKnobRejectsAnInputThatIsNotAReal()
        {
            var function = new Level(Unique("Level"));

            Assert.Throws<ArgumentOutOfRangeException>(() => function.DoUserAction(new TextValueEventArgs("up"), out _));
        }

        private sealed class RecordingAutomator : IGenericStorageAutomator, IAutomatedEntity
        {
            public readonly List<ValueEventArgs> Events = new List<ValueEventArgs>();
            public int Built;
            public bool RegularityShouldBeAutomatedByDefault(AssignerRegularity regularity) => true;
            public bool AutoSectionShouldBeAutomatedByDefault(AutoSection autoSection) => true;
            public IAutomatedEntity BuildAutomatedEntity(SnapshotStorageGenericStorage storage) { Built++; return this; }
            public int? PlaybackThreadId => null;
            public void EnterWrite() { }
            public void EnterReplay() { }
            public void AddEvent(ValueEventArgs value, bool alwaysEnterWrite = false) => Events.Add(value);
            public bool InWrite() => true;
            public bool SnapModeCurrentlyActive() => false;
            public bool WriteOnTouchCurrentlyActive() => false;
        }

        [Fact]
        public void ASnapshotStoredValueIsWrittenIntoItsAutomationOnceTheEntityIsBuilt()
        {
            var automator = new RecordingAutomator();
            SnapshotStorageGenericStorage.RegisterGenericStorageAutomator(automator);
            var function = new Switch(Unique("Automated"), f => new SnapshotStorageGenericStorage(f, AutoSection.Mute));
            var storage = (SnapshotStorageGenericStorage)function.GenericStorage;

            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));
            Assert.Empty(automator.Events);

            Assert.Same(storage.GetAutomatedEntity(), storage.GetAutomatedEntity());
            function.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(false));

            Assert.Equal(1, automator.Built);
            Assert.False(((BoolValueEventArgs)Assert.Single(automator.Events)).BoolValue);
        }

        [Fact]
        public void AMasterSetsItsSlavesAsWellAsItself()
        {
            Func<GenericFunction, GenericGrouping> grouping = f => new MasterSetsSlavesMasterSlaveGenericGrouping(f);
            var master = new Switch(Unique("Master"), grouping: grouping);
            var slave = new Switch(Unique("Slave"), grouping: grouping);
            ((MasterSlaveGenericGrouping)slave.GenericGrouping).AddMaster(master);

            master.SetValue(BoolValueEventArgs.GetBoolValueEventArgs(true));

            Assert.True(master.LocallyOnWithoutGrouping);
            Assert.True(slave.LocallyOnWithoutGrouping);
        }
    }
}
