using System;
using System.Collections.Generic;
using System.IO;
using System.Linq;
using System.Threading;
using PRIRORA.AssignerLib;
using PRIRORA.GenericFunctionLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.FileAssignerArgs.Commands;
using PRIRORA.NetworkTypes.FileAssignerArgs.Display;
using PRIRORA.RalneRen.FileSystem;
using PRIRORA.RalneRen.Hibernation;
using PRIRORA.RalneRen.InputMonitor;
using PRIRORA.RalneRen.SoftwareUpdate;
using PRIRORA.RalneRen.TempoTapTimer;
using Xunit;

namespace PRIRORA.Tests.RalneRen
{
    internal static class Assigning
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>One assigner per process: every test uses this one.</summary>
        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public static Assigner TheAssigner => s_assigner.Value;

        public static string Unique(string name) => name + ".207." + Interlocked.Increment(ref s_next);

        /// <summary>A control assigned to the function, recording what the function displays.</summary>
        public static EventAssignerControl Watch(FunctionId functionId, List<ValueEventArgs> displays)
        {
            var control = new EventAssignerControl(Unique("Watch"), AssignerRegularity.PerConsole, 0, 0);
            control.DisplayChanged += (s, e) => { lock (displays) displays.Add(e); };
            TheAssigner.AssignById(control, functionId);
            return control;
        }

        public static bool WaitFor(Func<bool> condition, int timeoutMs)
        {
            var until = DateTime.UtcNow.AddMilliseconds(timeoutMs);
            while (!condition())
            {
                if (DateTime.UtcNow > until) return false;
                Thread.Sleep(50);
            }
            return true;
        }
    }

    public class TempoTapTests
    {
        private sealed class Tempo : RealGenericFunction
        {
            public Tempo(string name) : base(new RealValueEventArgs(500), 10, 2000)
            {
                SetFunctions(new KnobGenericAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsBpm, new[] { "Tmp" }, this),
                             new NoGenericStorage(this), new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() { }
        }

        [Fact]
        public void TappingTwiceSendsTheTapIntervalToTheOriginalFunction()
        {
            _ = Assigning.TheAssigner;
            var tempoName = Assigning.Unique("Tempo");
            var tempo = new Tempo(tempoName);
            var tap = new TempoTapFunction(Assigning.Unique("TempoTap"), AssignerRegularity.PerConsole, 0, 0, new[] { "Tap" }, tempoName, AssignerFunctionLocation.Here);
            var button = Assigning.Watch(tap.Id, new List<ValueEventArgs>());

            button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));
            Thread.Sleep(150);
            button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));
            button.Send(new SwitchValueEventArgs(SwitchEventType.Release, 0));

            Assert.InRange(tempo.CurrentRealValue.RealValue, 140, 250);
        }

        [Fact]
        public void AnIntervalFarFromTheAverageIsRejectedAndRestartsTheMeasurement()
        {
            var timer = new TempoTapTimer();
            timer.TapInput();
            Thread.Sleep(100);
            Assert.NotNull(timer.TapInput());
            Thread.Sleep(300);

            Assert.Null(timer.TapInput());
        }
    }

    /// <summary>Hibernation state flows from inactivity through the surface manager to the hibernators.</summary>
    [Collection("RalneRen hibernation")]
    public class HibernationTests
    {
        private sealed class Hibernator : IHibernates
        {
            public readonly List<HibernationState> States = new List<HibernationState>();
            public void SetHibernation(HibernationState state) { lock (States) States.Add(state); }
            public HibernationState? Last { get { lock (States) return States.Count == 0 ? (HibernationState?)null : States[States.Count - 1]; } }
        }

        /// <summary>The program's chain, made once: each source registers with the manager once.</summary>
        private sealed class Chain
        {
            public readonly Hibernator Hibernator = new Hibernator();
            public readonly ReadonlyLedAssignerFunction UserEnable;
            public readonly ReadonlyEnumAssignerFunction<HibernationState> Tiles, Touch;
            /// <summary>The surface's hibernation push button, which RegisterExternalHibernationInputs registers.</summary>
            public readonly ReadonlyEnumAssignerFunction<HibernationState> PushButton;
            /// <summary>Sets the surface's tile test mode (036's TileTestMode function).</summary>
            public readonly EventAssignerControl TestMode;

            public Chain()
            {
                _ = Assigning.TheAssigner;
                _ = PRIRORA.UtilsLib.Singleton<PRIRORA.ControlSurfaceInfo.TileTestMode>.Instance;
                TestMode = new EventAssignerControl(Assigning.Unique("TileTestModeEntry"), AssignerRegularity.PerConsole, 0, 0);
                Assigning.TheAssigner.AssignById(TestMode, new FunctionId("TileTestMode", AssignerRegularity.PerConsole, 0, 0));
                var manager = new SurfaceHibernationManager();
                var applicator = new HibernationApplicator();
                applicator.RegisterHibernator(Hibernator);
                // The user switch the program binds to the manager's enable control.
                UserEnable = new ReadonlyLedAssignerFunction(Assigning.Unique("UserEnable"), AssignerRegularity.PerConsole, 0, 0, LedStatus.On);
                Assigning.TheAssigner.AssignById(new ControlId("InputManager.HibernationState.UserEnabled", AssignerRegularity.PerConsole, 0, 0), UserEnable);
                Tiles = Source(manager, HibernationSource.Tile);
                Touch = Source(manager, HibernationSource.Touch);
                PushButton = new ReadonlyEnumAssignerFunction<HibernationState>("HibernationInputMonitor.ManualStop", AssignerRegularity.PerConsole, 0, 0, HibernationState.Full);
                new RegisterExternalHibernationInputs(manager);
                PushButton.SendEnumValueToDisplays(HibernationState.Full);
            }

            private static ReadonlyEnumAssignerFunction<HibernationState> Source(SurfaceHibernationManager manager, HibernationSource source)
            {
                var function = new ReadonlyEnumAssignerFunction<HibernationState>(Assigning.Unique("Source"), AssignerRegularity.PerConsole, 0, 0, HibernationState.None);
                manager.RegisterInputMonitor(function.Id, source);
                return function;
            }
        }

        private static readonly Lazy<Chain> s_chain = new Lazy<Chain>(() => new Chain());

        /// <summary>Stands for a stored time setting (the program's InputTimeFunction needs a loaded project).</summary>
        private sealed class TimeSetting : RealGenericFunction
        {
            public TimeSetting(string name, double ms) : base(new RealValueEventArgs(ms), 0, 100000)
            {
                SetFunctions(new KnobGenericAssignerFunction(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsReal, new[] { "Time" }, this),
                             new NoGenericStorage(this), new NoGenericGrouping(this));
            }

            protected override void UpdateHardware() { }
        }

        [Fact]
        public void TheHibernatorsGetTheLeastHibernatedStateOfAllSources()
        {
            var chain = s_chain.Value;

            chain.Tiles.SendEnumValueToDisplays(HibernationState.Full);
            chain.Touch.SendEnumValueToDisplays(HibernationState.Full);
            Assert.Equal(HibernationState.Full, chain.Hibernator.Last);

            chain.Touch.SendEnumValueToDisplays(HibernationState.Partial);
            Assert.Equal(HibernationState.Partial, chain.Hibernator.Last);
        }

        [Fact]
        public void TheRegisteredPushButtonTakesPartInTheLeastHibernatedState()
        {
            var chain = s_chain.Value;
            try
            {
                chain.Tiles.SendEnumValueToDisplays(HibernationState.Full);
                chain.Touch.SendEnumValueToDisplays(HibernationState.Full);
                chain.PushButton.SendEnumValueToDisplays(HibernationState.Partial);
                Assert.Equal(HibernationState.Partial, chain.Hibernator.Last);
            }
            finally
            {
                chain.PushButton.SendEnumValueToDisplays(HibernationState.Full);
            }
        }

        [Fact]
        public void WhileTheUserSwitchIsOffTheDefaultStateIsApplied()
        {
            var chain = s_chain.Value;
            try
            {
                chain.UserEnable.SendToDisplays(LedValueEventArgs.Off);
                chain.Tiles.SendEnumValueToDisplays(HibernationState.Full);
                chain.Touch.SendEnumValueToDisplays(HibernationState.Full);
                Assert.Equal(HibernationState.None, chain.Hibernator.Last);
            }
            finally
            {
                chain.UserEnable.SendToDisplays(LedValueEventArgs.On);
            }
        }

        [Fact]
        public void DuringATileTestModeTheDefaultStateIsAppliedAndTheSourcesStateReturnsAfter()
        {
            var chain = s_chain.Value;
            chain.Tiles.SendEnumValueToDisplays(HibernationState.Full);
            chain.Touch.SendEnumValueToDisplays(HibernationState.Full);

            chain.TestMode.Send(EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.Soak));
            Assert.Equal(HibernationState.None, chain.Hibernator.Last);

            chain.TestMode.Send(EnumValueEventArgs<TileTestModeType>.GetEnumValueEventArgs(TileTestModeType.Off));
            Assert.Equal(HibernationState.Full, chain.Hibernator.Last);
        }

        [Fact]
        public void InactivityBeyondEachStateTimePublishesThatState()
        {
            _ = Assigning.TheAssigner;
            new TimeSetting("PartialTileHibernationTime", 600);
            new TimeSetting("FullTileHibernationTime", 1600);
            var counter = new InputInactivityCounter();
            new HibernationInputMonitor(counter, HibernationSource.Tile);
            var published = new List<ValueEventArgs>();
            Assigning.Watch(new FunctionId("InputMonitor.Tile.HibernationState", AssignerRegularity.PerConsole, 0, 0), published);
            Func<HibernationState?> last = () => { lock (published) return (published.LastOrDefault() as EnumValueEventArgs<HibernationState>)?.EnumValue; };

            counter.ResetInactivityCount();
            Assert.True(Assigning.WaitFor(() => last() == HibernationState.Partial, 3000));
            Assert.True(Assigning.WaitFor(() => last() == HibernationState.Full, 3000));

            counter.ResetInactivityCount();
            Assert.True(Assigning.WaitFor(() => last() == HibernationState.None, 3000));
        }
    }

    public class FileSystemTests
    {
        private sealed class Handler : FileOperationsHandler
        {
            public readonly List<FileOperationRequest> Requests = new List<FileOperationRequest>();
            public bool Fail;

            protected override void DoProcessRequest(FileOperationRequest request)
            {
                if (Fail) throw new IOException("disk full");
                Requests.Add(request);
            }
        }

        [Fact]
        public void AFileOperationSentToTheFunctionReachesItsHandler()
        {
            _ = Assigning.TheAssigner;
            var handler = new Handler();
            var function = new FileOperationInputAssignerFunction(Assigning.Unique("FileOps"), AssignerRegularity.PerConsole, 0, 0, handler);
            var control = Assigning.Watch(function.Id, new List<ValueEventArgs>());
            var request = new GenericFileOperationRequest { OperationStr = "Copy", FirstParameter = "a", SecondParameter = "b" };

            control.Send(new FileOperationRequestValueEventArgs(request));

            Assert.Same(request, Assert.Single(handler.Requests));
        }

        [Fact]
        public void AHandlerFailureIsPassedBackToTheCaller()
        {
            var handler = new Handler { Fail = true };

            Assert.Throws<IOException>(() => handler.HandleRequest(new GenericFileOperationRequest()));
        }

        [Fact]
        public void TheDirectoryListingIsSentAgainWhenAFileAppears()
        {
            _ = Assigning.TheAssigner;
            var dir = Path.Combine(Path.GetTempPath(), Assigning.Unique("ralneren-dir") + "." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                using (var function = new DirectoryContentsAssignerFunction(Assigning.Unique("DirContents"), AssignerRegularity.PerConsole, 0, 0))
                {
                    var displays = new List<ValueEventArgs>();
                    Assigning.Watch(function.Id, displays);
                    function.SetParentDirectoryPath(dir);

                    File.WriteAllText(Path.Combine(dir, "show1.txt"), "x");

                    Assert.True(Assigning.WaitFor(() =>
                    {
                        lock (displays)
                            return displays.OfType<FileSystemEntryListValueEventArgs>().Any(l => l.Entries.Any(e => Path.GetFileName(e.Path) == "show1.txt" && !e.IsDirectory));
                    }, 5000));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }

        [Fact]
        public void TheDirectoryListingIsSentWhenThePathIsSet()
        {
            _ = Assigning.TheAssigner;
            var dir = Path.Combine(Path.GetTempPath(), Assigning.Unique("ralneren-dir") + "." + Guid.NewGuid().ToString("N"));
            Directory.CreateDirectory(dir);
            try
            {
                File.WriteAllText(Path.Combine(dir, "show1.txt"), "x");
                using (var function = new DirectoryContentsAssignerFunction(Assigning.Unique("DirContents"), AssignerRegularity.PerConsole, 0, 0))
                {
                    var displays = new List<ValueEventArgs>();
                    Assigning.Watch(function.Id, displays);
                    function.SetParentDirectoryPath(dir);

                    Assert.True(Assigning.WaitFor(() =>
                    {
                        lock (displays)
                            return displays.OfType<FileSystemEntryListValueEventArgs>().Any(l => l.Entries.Any(e => Path.GetFileName(e.Path) == "show1.txt" && !e.IsDirectory));
                    }, 5000));
                }
            }
            finally
            {
                Directory.Delete(dir, true);
            }
        }
    }

    public class SoftwareUpdateTests
    {
        [Fact]
        public void AnUpdateRequestWithoutAnUpdateFileOnRemovableMediaFailsAndInstallsNothing()
        {
            _ = Assigning.TheAssigner;
            var update = new ControlSoftwareUpdater.UpdateFunction();
            var displays = new List<ValueEventArgs>();
            var button = Assigning.Watch(update.Id, displays);

            button.Send(new SwitchValueEventArgs(SwitchEventType.Press, 0));

            Func<ProgressPopupValueEventArgs> last = () => { lock (displays) return displays.OfType<ProgressPopupValueEventArgs>().LastOrDefault(); };
            Assert.True(Assigning.WaitFor(() => last()?.Message == "Update failed: Could not find an update file.", 5000));
            Assert.False(last().UpdateInProgress);
        }
    }
}
