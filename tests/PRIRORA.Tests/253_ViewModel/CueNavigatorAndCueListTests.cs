using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.InputActionLib;
using PRIRORA.NetworkTypes.OutputActionLib;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.ViewModel.CueAutomation;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    /// <summary>The automation screen's cue navigator display and cue list.</summary>
    public class CueNavigatorAndCueListTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(Assigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NavigatorFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public NavigatorFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            public void Show(ValueEventArgs e) => SendToDisplays(e);

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private sealed class Screen : IUpdatesCueListSelected, IReportsAutomationFilters
        {
            public readonly List<int> Selected = new List<int>();
            public CueLockMode LockMode { get; set; }

            public void SetCueSelected(int cueId) => Selected.Add(cueId);
        }

        private static CueValueEventArgs Cue(int uniqueId, bool skip, bool locked) =>
            new CueValueEventArgs(skip, uniqueId.ToString(), uniqueId, uniqueId, null, new InputActionEventArgs[0], new OutputActionEventArgs[0],
                "Scene " + uniqueId, 0, null, default(CueGroupId), "", locked);

        private static CueNavigatorValueEventArgs Navigator(int selectedCueId, CueLockMode lockMode, params CueValueEventArgs[] cues) =>
            new CueNavigatorValueEventArgs(cues[0].UniqueId, selectedCueId, null, false, cues.ToList(), false, false, false, false, new bool[0], false, false,
                new bool[0], false, false, new List<bool>(), false, false, lockMode, 0, 0, false);

        [Fact]
        public void TheNavigatorShowsTheCueListAndSendsTheSelectedCuesEdits()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            try
            {
                // A fresh assigner, so the controls made here do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var scope = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "Navigator.253." };
                var navigator = new CueNavigatorDisplayViewModel();
                navigator.BuildAssignerControl(scope, "CueListDisplay");
                var function = new NavigatorFunction("Cue Navigator Display (test)");
                Assigner.TheAssigner.AssignById(navigator.ControlId, function.Id);
                int listChanges = 0;
                navigator.CueListChanged += (s, e) => listChanges++;

                navigator.SetGroupValue(3);
                function.Show(Navigator(12, CueLockMode.Individual, Cue(11, false, false), Cue(12, false, true)));
                Assert.False(navigator.SelectedCueCanBeEdited);
                function.Show(Navigator(11, CueLockMode.Individual, Cue(11, false, false), Cue(12, false, true)));
                navigator.SetGroupValue(3);
                navigator.FireCue(12);
                navigator.SetTriggerTimeEnable(true);

                Assert.Equal(2, listChanges);
                Assert.Equal(new[] { 11, 12 }, navigator.CueList.Select(c => c.UniqueId));
                Assert.True(navigator.SelectedCueCanBeEdited);
                // nothing is sent for the group while no cue list has come
                Assert.Equal(3, function.Inputs.Count);
                var group = Assert.IsType<SetCueGroupValueEventArgs>(function.Inputs[0]);
                Assert.Equal(11, group.UniqueId);
                Assert.Equal(3, group.GroupId.GroupId);
                Assert.Equal(12, Assert.IsType<FireCueValueEventArgs>(function.Inputs[1]).UniqueId);
                // the trigger time is the cue's input action 0
                var arm = Assert.IsType<InputActionCmdEventArgs>(function.Inputs[2]);
                Assert.Equal(0, arm.InputActionIndex);
                Assert.True(Assert.IsType<InputActionCmdDataSetEnabled>(arm.Data).Enabled);
            }
            finally
            {
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void TheCueListFollowsTheNavigatorsCuesAndHandsOnTheCueChosen()
        {
            var screen = new Screen { LockMode = CueLockMode.AllLocked };
            var cueList = new CueListViewModel(screen, null, null, null, null, null, screen);

            cueList.UpdateCueListFromEventArgs(Navigator(13, CueLockMode.AllLocked, Cue(11, false, false), Cue(12, true, false), Cue(13, false, false)));
            cueList.CueList[0].IsEditing = true;
            cueList.UpdateCueListProgressValues(13, 0.5, 0.25);
            screen.LockMode = CueLockMode.Individual;
            cueList.UpdateCueListFromEventArgs(Navigator(13, CueLockMode.Individual, Cue(11, false, false), Cue(13, false, true)));
            cueList.RequestSelectCue(11);

            Assert.Equal(new[] { 11, 13 }, cueList.CueList.Select(c => c.UniqueId));
            // the skipped cue is not shown; the selected cue is the second shown
            Assert.Equal(1, cueList.SelectedCueIndex);
            Assert.Equal(13, cueList.SelectedCueUniqueId);
            Assert.True(cueList.CueList[0].IsEditing);
            Assert.Equal(new[] { false, true }, cueList.CueList.Select(c => c.IsLocked));
            Assert.Equal(0.5, cueList.CueList[1].CrossfadeProgress);
            Assert.Equal(new[] { 11 }, screen.Selected);
            cueList.ResetEditCell();
            Assert.False(cueList.CueList[0].IsEditing);
        }

        [Fact]
        public void TheCueListDisplayReportsTheCueListItIsShownToTheCueSourceSettings()
        {
            object assignerBefore = s_theAssigner.GetValue(null);
            var reporterBefore = PRIRORA.ViewModel.Events.CueEventSourceSettings.CueListReporter;
            try
            {
                // A fresh assigner, so the controls made here do not clash with other tests' ones.
                lock (typeof(Assigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                var display = new CueListDisplayViewModel();
                display.BuildAssignerControl(new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "CueList.253." }, "AutomationCueListDisplay");
                var function = new NavigatorFunction("Cue Navigator List (test)");
                Assigner.TheAssigner.AssignById(display.ControlId, function.Id);
                PRIRORA.ViewModel.Events.CueEventSourceSettings.CueListReporter = display;
                var settings = new PRIRORA.ViewModel.Events.CueEventSourceSettings();
                settings.UpdateFromEventArgs(new PRIRORA.NetworkTypes.Events.CueEventSourceSettingsValueEventArgs(7, 3, true, false, 12, 0, false));
                var changed = new List<string>();
                settings.PropertyChanged += (sender, e) => changed.Add(e.PropertyName);

                function.Show(new CueListValueEventArgs(new List<CueValueEventArgs> { Cue(11, false, false), Cue(12, false, false) }));

                Assert.Equal(new[] { 11, 12 }, display.CueList.Select(cue => cue.UniqueId));
                Assert.Contains("Cue", changed);
                Assert.Equal(12, settings.Cue.UniqueId);
            }
            finally
            {
                PRIRORA.ViewModel.Events.CueEventSourceSettings.CueListReporter = reporterBefore;
                lock (typeof(Assigner))
                    s_theAssigner.SetValue(null, assignerBefore);
            }
        }

        [Fact]
        public void TogglingAllRowsFlipsAChannelThatTwoSectionsShareOnce()
        {
            // The automation filters' edit tracker, an internal class of the build.
            var type = typeof(AutomationStoreRecallFilterViewModelBase).Assembly.GetType("ViewModel.ConditionLayoutPartitionOptions", true);
            var tracker = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { null }, null);
            var sections = new Dictionary<AutoSection, Dictionary<int, bool>>
            {
                { AutoSection.Format, new Dictionary<int, bool> { { 3, false } } },
                { AutoSection.InputRoute, new Dictionary<int, bool> { { 3, false } } },
            };
            var store = AutomationStoreRecallFilterViewModelBase.FilterType.Store;

            type.GetMethod("RegisterAssistant", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tracker, new object[] { store, AssignerRegularity.PerChan, sections });

            Assert.True((bool)type.GetMethod("UncheckSelection").Invoke(tracker, new object[] { store, AssignerRegularity.PerChan, 3 }));
        }

        [Fact]
        public void TrimmingPinnedRowsKeepsAPinnedWholeAssigner()
        {
            var type = typeof(AutomationStoreRecallFilterViewModelBase).Assembly.GetType("ViewModel.ConditionLayoutPartitionOptions", true);
            var tracker = Activator.CreateInstance(type, BindingFlags.Public | BindingFlags.Instance, null, new object[] { null }, null);
            var store = AutomationStoreRecallFilterViewModelBase.FilterType.Store;

            // Pins the whole assigner (-1), then trims its pinned rows to a set of shown channels.
            type.GetMethod("RegisterAssistant", new[] { typeof(AutomationStoreRecallFilterViewModelBase.FilterType), typeof(AssignerRegularity), typeof(int), typeof(bool) })
                .Invoke(tracker, new object[] { store, AssignerRegularity.PerChan, -1, true });
            type.GetMethod("JoinEditor", BindingFlags.NonPublic | BindingFlags.Instance)
                .Invoke(tracker, new object[] { store, AssignerRegularity.PerChan, new List<int> { 3 } });

            Assert.True((bool)type.GetMethod("FormatAssistant", BindingFlags.NonPublic | BindingFlags.Instance).Invoke(tracker, new object[] { store, AssignerRegularity.PerChan, -1 }));
        }
    }
}
