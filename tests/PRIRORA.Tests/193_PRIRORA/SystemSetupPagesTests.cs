using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The system setup page's solo, rehearse mode, output and soft key pages (193), each loaded in the
    /// page's console scope on a fresh assigner, as SystemSetup loads them (the pan folddown page holds
    /// WPF real values and is not run here).
    /// </summary>
    public class SystemSetupPagesTests
    {
        private static readonly FieldInfo s_theAssigner = typeof(TheAssigner).GetField("_theAssigner", BindingFlags.NonPublic | BindingFlags.Static);

        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its control sends and displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name, int index = 0)
                : base(name, AssignerRegularity.PerConsole, 0, index, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        /// <summary>Runs the test on a fresh assigner and puts the process's one back.</summary>
        private static void OnFreshAssigner(Action test)
        {
            object before = s_theAssigner.GetValue(null);
            try
            {
                lock (typeof(TheAssigner))
                {
                    s_theAssigner.SetValue(null, null);
                    new TestAssigner();
                }
                test();
            }
            finally
            {
                lock (typeof(TheAssigner))
                    s_theAssigner.SetValue(null, before);
            }
        }

        private static AssignerScope ConsoleScope() =>
            new AssignerScope { Regularity = AssignerRegularity.PerConsole, Regular = AssignerRegularityHelper.Min(AssignerRegularity.PerConsole) };

        private static EchoFunction Assign(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction("Echo." + viewModel.ControlId.Name, viewModel.ControlId.Index);
            TheAssigner.TheAssigner.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static int Presses(EchoFunction function) =>
            function.Inputs.OfType<SwitchValueEventArgs>().Count(e => e.SwitchValue == SwitchEventType.Press);

        [Fact]
        public void TheSoloPageSendsItsSwitchesAndShowsSoloBsDefaultFeedPoint()
        {
            OnFreshAssigner(() =>
            {
                var solo = new SoloSetupViewModel();
                ConsoleScope().Load(solo);
                var additiveB = Assign(solo.AdditiveSoloB);
                var feedB = Assign(solo.SoloBDefaultFeedPoint);

                solo.AdditiveSoloB.SendPress();
                feedB.SendToDisplays(new BusFeedValueEventArgs(BusFeedPoint.PreFader));

                Assert.Equal("AdditiveSoloB", solo.AdditiveSoloB.ControlId.Name);
                Assert.Equal(1, Presses(additiveB));
                Assert.Equal("SoloBDefaultFeedPoint", solo.SoloBDefaultFeedPoint.ControlId.Name);
                Assert.Equal("Pre Fader", solo.SoloBDefaultFeedPoint.ValueName);
            });
        }

        [Fact]
        public void TheOutputPageShowsTheChannelOutputsDefaultFeedPoint()
        {
            OnFreshAssigner(() =>
            {
                var output = new OutputSetupViewModel();
                ConsoleScope().Load(output);
                var feed = Assign(output.ChannelOutputDefaultFeedPoint);

                feed.SendToDisplays(new BusFeedValueEventArgs(BusFeedPoint.PostTrim));

                Assert.Equal("ChannelOutputDefaultFeedPoint", output.ChannelOutputDefaultFeedPoint.ControlId.Name);
                Assert.Equal("Post Trim", output.ChannelOutputDefaultFeedPoint.ValueName);
            });
        }

        [Fact]
        public void TheRehearseModePageShowsAGroupsNameAndSendsItsRehearseSwitch()
        {
            OnFreshAssigner(() =>
            {
                var rehearse = new RehearseModeSetupViewModel();
                ConsoleScope().Load(rehearse);
                var thirdName = Assign(rehearse.GroupNames[2]);
                var eighthSwitch = Assign(rehearse.GroupRehearseModes[7]);

                thirdName.SendToDisplays(new TextValueEventArgs("Band"));
                rehearse.GroupRehearseModes[7].SendPress();

                Assert.Equal("Group3RehearseModeName", rehearse.GroupNames[2].ControlId.Name);
                Assert.Equal("Band", rehearse.GroupNames[2].StringValue);
                Assert.Equal("Group8RehearseModeCtrl", rehearse.GroupRehearseModes[7].ControlId.Name);
                Assert.Equal(1, Presses(eighthSwitch));
                Assert.Equal("GlobalRehearseModeCtrl", rehearse.GlobalRehearseMode.ControlId.Name);
            });
        }

        [Fact]
        public void TheUserKeyAssignmentsShowTheNameOfTheFunctionInEachKey()
        {
            OnFreshAssigner(() =>
            {
                var userKeys = new SoftKeyAssignmentsViewModel(10, SoftKeyGroupId.MasterUser);
                ConsoleScope().Load(userKeys);
                var fourthKey = Assign(userKeys.DisplayNames[3]);

                fourthKey.SendToDisplays(new TextValueEventArgs("Talk"));

                Assert.Equal(10, userKeys.DisplayNames.Count);
                Assert.Equal("MasterUserKeys_DisplayName", userKeys.DisplayNames[3].ControlId.Name);
                Assert.Equal(4, userKeys.DisplayNames[3].ControlId.Index);
                Assert.Equal("Talk", userKeys.DisplayNames[3].Value);
            });
        }
    }
}
