using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.Events;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.Events;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>
    /// 253's event module view models as the event manager joins them: the selected source and
    /// destination displays, the settings they build from the values shown, and the settings sent
    /// back through the committer or the display's control.
    /// </summary>
    public class EventModuleSettingsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Keeps what its controls send.</summary>
        private sealed class InputFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public InputFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private sealed class Committer : ICommitsEventModuleSettings
        {
            public readonly List<EventModuleSettingsValueEventArgs> Committed = new List<EventModuleSettingsValueEventArgs>();

            public void CommitEventModuleSettings(EventModuleSettingsValueEventArgs moduleSettingsArgs)
            {
                Committed.Add(moduleSettingsArgs);
            }
        }

        private static readonly System.Lazy<TheAssigner> s_assigner = new System.Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public EventModuleSettingsTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".253ev." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static InputFunction Build(AssignerControlViewModel viewModel, string controlName)
        {
            viewModel.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = Unique("Events") }, controlName);
            var function = new InputFunction(Unique("EventsFunction"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static EventSourceValueEventArgs CueSource(int uniqueId, int cueUniqueId, bool ignored)
        {
            return new EventSourceValueEventArgs(uniqueId, EventSourceType.AutomationOutput, true, ignored, true,
                new CueEventSourceSettingsValueEventArgs(7, 3, true, false, cueUniqueId, 2, ignored));
        }

        [Fact]
        public void AShownSourceBuildsTheSettingsOfItsKindFromItsValues()
        {
            var display = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>());
            Build(display, "SelectedEventSourceDisplay");
            var settingsChanged = 0;
            display.EventSourceSettingsChanged += (sender, e) => settingsChanged++;

            display.EventAssignerControl.Display(CueSource(40, 12, true));

            var settings = Assert.IsType<CueEventSourceSettings>(display.EventSource.Settings);
            Assert.Equal(40, display.EventSource.UniqueId);
            Assert.Equal(7, settings.EventRoutingId);
            Assert.Equal(3, settings.ModuleRoutingId);
            Assert.True(settings.IsEnabled);
            Assert.True(settings.SourceStatusIsIgnored);
            Assert.True(display.EventIgnoresSourceStatus);
            Assert.True(settingsChanged > 0);
        }

        [Fact]
        public void SettingsOfTheSameKindAreUpdatedInPlaceAndAKindWithNoSettingsClassLeavesNone()
        {
            var display = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>());
            Build(display, "SelectedEventSourceDisplay");
            display.EventAssignerControl.Display(CueSource(41, 12, true));
            var settings = display.EventSource.Settings;
            var changed = new List<string>();
            settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

            display.EventAssignerControl.Display(CueSource(41, 13, false));

            Assert.Same(settings, display.EventSource.Settings);
            Assert.Contains("Cue", changed);
            Assert.False(display.EventIgnoresSourceStatus);

            // The MIDI source's settings class is in no file, so its name resolves to nothing.
            display.EventAssignerControl.Display(new EventSourceValueEventArgs(41, EventSourceType.AutomationOutput, true, false, true,
                new MidiEventSourceSettingsValueEventArgs(7, 3, true, null, false, false)));

            Assert.Null(display.EventSource.Settings);
            Assert.False(display.EventIgnoresSourceStatus);
        }

        [Fact]
        public void DisablingOrIgnoringTheShownSourceCommitsItsSettingsWithTheNewValueOnly()
        {
            var display = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>());
            Build(display, "SelectedEventSourceDisplay");
            display.EventAssignerControl.Display(CueSource(42, 12, true));
            var committer = new Committer();
            display.EventSource.Settings.SetModuleSettingsCommitter(committer);

            display.SetEventSourceDisabled(true);
            display.SetEventIgnoresSourceState(false);

            var disabled = Assert.IsType<CueEventSourceSettingsValueEventArgs>(committer.Committed[0]);
            Assert.False(disabled.IsEnabled);
            Assert.True(disabled.SourceStatusIsIgnored);
            Assert.Equal(new[] { 7, 3, 12, 2 }, new[] { disabled.EventRoutingId, disabled.ModuleRoutingId, disabled.CueUniqueId, disabled.OutputActionIndex });
            var ignored = Assert.IsType<CueEventSourceSettingsValueEventArgs>(committer.Committed[1]);
            Assert.True(ignored.IsEnabled);
            Assert.False(ignored.SourceStatusIsIgnored);
            // The local values change only when the settings come back.
            Assert.True(display.EventSource.Settings.IsEnabled);
            Assert.True(display.EventIgnoresSourceStatus);
        }

        [Fact]
        public void ConfiguringASourceOrDestinationSendsThroughItsDisplaysControl()
        {
            var sources = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>());
            var sourceFunction = Build(sources, "SelectedEventSourceDisplay");
            var destinations = new EventDestinationDisplayViewModel(new Dictionary<int, EventDestination>());
            var destinationFunction = Build(destinations, "SelectedEventDestinationDisplay");
            var settings = new CueEventSourceSettingsValueEventArgs(7, 3, false, false, 12, 2, false);
            var destinationSettings = new CueEventDestinationSettingsValueEventArgs(7, 4, false, 12, 1);

            sources.Configure(new ConfigureEventSourceValueEventArgs(5, 40, settings));
            destinations.Configure(new ConfigureEventDestinationValueEventArgs(5, 50, destinationSettings));

            Assert.Same(settings, Assert.IsType<ConfigureEventSourceValueEventArgs>(sourceFunction.Inputs.Single()).Settings);
            Assert.Same(destinationSettings, Assert.IsType<ConfigureEventDestinationValueEventArgs>(destinationFunction.Inputs.Single()).Settings);
        }

        [Fact]
        public void AShownDestinationIsTakenFromTheSharedListAndAnotherValueClearsIt()
        {
            var shared = new Dictionary<int, EventDestination>();
            var display = new EventDestinationDisplayViewModel(shared);
            Build(display, "SelectedEventDestinationDisplay");
            var changed = 0;
            display.EventDestinationChanged += (sender, e) => changed++;

            display.EventAssignerControl.Display(new EventDestinationValueEventArgs(50, EventDestinationType.AutomationInput, true, null));
            var first = display.EventDestination;
            display.EventAssignerControl.Display(new EventDestinationValueEventArgs(51, EventDestinationType.AutomationInput, true, null));
            display.EventAssignerControl.Display(new EventDestinationValueEventArgs(50, EventDestinationType.AutomationInput, true, null));

            // The destination left behind was disposed, so it went from the list and 50 came back new.
            Assert.NotSame(first, display.EventDestination);
            Assert.Equal(EventDestinationType.AutomationInput, display.EventDestination.Type);
            Assert.Equal(new[] { 50 }, shared.Keys.OrderBy(k => k).ToArray());
            Assert.Equal(3, changed);

            display.EventAssignerControl.Display(new EventSourceValueEventArgs());

            Assert.Null(display.EventDestination);
        }

        [Fact]
        public void AShownGpiSourcePointsTheRoutingPanelItIsHandedAtItsModuleAndSendsANewAction()
        {
            var display = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>());
            Build(display, "SelectedEventSourceDisplay");
            display.EventAssignerControl.Display(new EventSourceValueEventArgs(43, EventSourceType.GpiInput, true, false, true,
                new GpiEventSourceSettingsValueEventArgs(7, 3, true, false, GpiInputAction.Latching, true, false, false)));
            var settings = Assert.IsType<GpiEventSourceSettings>(display.EventSource.Settings);
            Assert.Equal(GpiInputAction.Latching, settings.Action);
            Assert.True(settings.Inverted);

            // A path number map viewer of this test's own, its maps' controls on an assigner of their own; both put back after.
            var theViewer = typeof(PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer).GetField("s_theViewer", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            var theAssigner = typeof(TheAssigner).GetField("_theAssigner", System.Reflection.BindingFlags.NonPublic | System.Reflection.BindingFlags.Static);
            object oldViewer = theViewer.GetValue(null);
            object oldAssigner = theAssigner.GetValue(null);
            theViewer.SetValue(null, null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    theAssigner.SetValue(null, null);
                    new TestAssigner();
                    new PRIRORA.RalneRen.Platform.PathNumberMapViewer.PathNumMapViewer();
                    theAssigner.SetValue(null, oldAssigner);
                }
                var routing = new PRIRORA.ViewModel.Routing.SingleSubjectRoutingViewModel(new PRIRORA.Routing.ViewModels.ServiceClientContextProvider("EventModuleSettingsTests"));
                routing.SubjectRoutingPoint = new PRIRORA.NetworkTypes.RoutingAssignerArgs.IoRoutingPoint { RoutingPoint = PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingPoint.Default, IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle.Destination };

                settings.Routing = routing;

                var subject = Assert.IsType<PRIRORA.NetworkTypes.RoutingAssignerArgs.RoutingSubject>(Assert.Single(routing.Subjects));
                Assert.Equal(AssignerRegularity.PerEvent, subject.Regularity);
                Assert.Equal(7, subject.DisplayNumber);
                Assert.True(routing.Enabled);
            }
            finally
            {
                theViewer.SetValue(null, oldViewer);
                lock (typeof(TheAssigner))
                    theAssigner.SetValue(null, oldAssigner);
            }

            var committer = new Committer();
            settings.SetModuleSettingsCommitter(committer);
            settings.SendNewSettingsFromNewAction(GpiInputAction.Unknown);

            var sent = Assert.IsType<GpiEventSourceSettingsValueEventArgs>(Assert.Single(committer.Committed));
            Assert.Equal(GpiInputAction.Unknown, sent.Action);
            Assert.True(sent.Inverted);
            Assert.Equal(GpiInputAction.Latching, settings.Action);
        }

        [Fact]
        public void AShownFunctionSourceBuildsItsSettingsAndSendsItsFunctionOnANewRegular()
        {
            var display = new EventSourceDisplayViewModel(new Dictionary<int, EventSource>());
            Build(display, "SelectedEventSourceDisplay");
            var function = new NetworkFunctionId("Mute", AssignerRegularity.PerAux, 3, 1, AssignerFunctionLocation.AudioServer);
            display.EventAssignerControl.Display(new EventSourceValueEventArgs(44, EventSourceType.Function, true, false, true,
                new FunctionEventSourceSettingsValueEventArgs(7, 3, true, false, function, "Aux 3: Mute", true, false, false)));
            var settings = Assert.IsType<FunctionEventSourceSettings>(display.EventSource.Settings);
            Assert.Equal(function, settings.FunctionId);
            Assert.Equal("Aux 3: Mute", settings.DisplayName);
            Assert.True(settings.IgnoreRegular);
            // An aux is a path whose number the user may set.
            Assert.True(settings.CanSpecifyRegular);

            var committer = new Committer();
            settings.SetModuleSettingsCommitter(committer);
            settings.SendNewSettingsFromNewRegular(5);

            var sent = Assert.IsType<FunctionEventSourceSettingsValueEventArgs>(Assert.Single(committer.Committed));
            Assert.Equal(new NetworkFunctionId("Mute", AssignerRegularity.PerAux, 5, 1, AssignerFunctionLocation.AudioServer), sent.FunctionId);
            Assert.True(sent.IgnoreRegular);
            Assert.Equal(function, settings.FunctionId);
        }

        private sealed class ReportedCues : PRIRORA.ViewModel.CueAutomation.IReportsCueList
        {
            public List<CueValueEventArgs> CueList { get; } = new List<CueValueEventArgs>();

            public event System.EventHandler CueListChanged;

            public void Change() => CueListChanged?.Invoke(this, System.EventArgs.Empty);
        }

        [Fact]
        public void AShownCueDestinationReadsItsCueFromTheReportedListAndCommitsWhenDisabled()
        {
            var cues = new ReportedCues();
            var formerReporter = CueEventDestinationSettings.CueListReporter;
            CueEventDestinationSettings.CueListReporter = cues;
            try
            {
                var display = new EventDestinationDisplayViewModel(new Dictionary<int, EventDestination>());
                Build(display, "SelectedEventDestinationDisplay");
                display.EventAssignerControl.Display(new EventDestinationValueEventArgs(52, EventDestinationType.AutomationInput, true,
                    new CueEventDestinationSettingsValueEventArgs(7, 4, true, false, 12, 1)));
                var settings = Assert.IsType<CueEventDestinationSettings>(display.EventDestination.Settings);
                Assert.Null(settings.Cue);

                var changed = new List<string>();
                settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);
                var cue = new CueValueEventArgs(false, "12", 12, 12, null, new InputActionEventArgs[0], new OutputActionEventArgs[0],
                    "Scene 12", 0, null, default(CueGroupId), "", false);
                cues.CueList.Add(cue);
                cues.Change();
                Assert.Same(cue, settings.Cue);
                Assert.Contains("Cue", changed);
                Assert.Null(settings.InputAction);

                var committer = new Committer();
                settings.SetModuleSettingsCommitter(committer);
                display.SetEventDestinationDisabled(true);
                var sent = Assert.IsType<CueEventDestinationSettingsValueEventArgs>(Assert.Single(committer.Committed));
                Assert.False(sent.IsEnabled);
                Assert.Equal(12, sent.CueUniqueId);
                Assert.Equal(1, sent.InputActionIndex);
            }
            finally
            {
                CueEventDestinationSettings.CueListReporter = formerReporter;
            }
        }
    }
}
