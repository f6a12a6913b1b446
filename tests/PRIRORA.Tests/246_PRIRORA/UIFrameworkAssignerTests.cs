using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.UIFramework.Assigner.Versioning;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.UIFramework.Assigner
{
    // Both this and the other test class that builds automatic controls take the next free automatic control id.
    [Collection("Automatic controls")]
    public class UIFrameworkAssignerTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its controls send and displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private sealed class Container : ContainerViewModel
        {
            public Container(params global::PRIRORA.UIFramework.ViewModel[] children)
            {
                AddChildren(children);
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        /// <summary>Controls and functions register with the assigner as they are made.</summary>
        public UIFrameworkAssignerTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".246." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix) => new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = prefix };

        private static EchoFunction AssignEcho(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction(Unique("Echo"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        [Fact]
        public void ALedSwitchBuiltInAnExtendedScopeTogglesItsFunctionAndShowsItsLed()
        {
            var assigner = s_assigner.Value;
            var prefix = Unique("Panel");
            var scope = Scope(prefix);
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0, new[] { "Talk", "Talkback" });
            var button = new LedSwitchAssignerControlViewModel();

            button.BuildAssignerControl(scope.Extend("Section."), "Button");
            assigner.AssignById(button.ControlId, function.Id);
            button.ActualPressCommand.Execute(null);

            Assert.Equal(prefix + "Section.Button", button.ControlId.Name);
            Assert.Equal(prefix, scope.NamePrefix);
            Assert.True(button.BoolLedState);
            Assert.Equal(LedStatus.On, button.LedStatus);
            Assert.Equal("Talkback", button.LongFunctionLegend);
        }

        [Fact]
        public void DestroyingAControlFreesItsNameAndDropsLaterRequests()
        {
            var button = new LedSwitchAssignerControlViewModel();
            var scope = Scope(Unique("Panel"));
            button.BuildAssignerControl(scope, "Button");
            button.BuildAssignerControl(scope, "Button");

            Assert.True(button.DestroyAssignerControl());
            Assert.False(button.HasBuiltControl);
            Assert.Null(button.ControlId);
            Assert.False(button.DestroyAssignerControl());
            button.ActualOnCommand.Execute(null);
            Assert.True(new LedSwitchAssignerControlViewModel().BuildAssignerControl(scope, "Button"));
        }

        [Fact]
        public void AControlIsAssignedToAFunctionOnlyOnceItIsBuilt()
        {
            var assigner = s_assigner.Value;
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0, initialState: true);
            var led = new LedAssignerControlViewModel();

            Assert.False(led.AssignControlToFunction(new NetworkFunctionId(function.Id)));
            led.BuildAutomaticControlAndAssign(new NetworkFunctionId(function.Id));

            Assert.Equal(AssignerRegularity.PerAutomatic, led.ControlId.Regularity);
            Assert.True(led.EventAssignerControl.FunctionAssigned);
            Assert.True(led.BoolLedState);
        }

        [ScopeRegularity(AssignerRegularity.PerChan)]
        [ScopeNamePrefix("Strip.")]
        private sealed class Strip
        {
            [ScopeRegularSpecifierProperty]
            public int Channel { get; set; }
        }

        private sealed class Unscoped
        {
        }

        [Fact]
        public void AnnotatedObjectsMakeAndModifyScopes()
        {
            var strip = new Strip { Channel = 5 };
            var parent = new AssignerScope { Regularity = AssignerRegularity.PerConsole, Index = 2, NamePrefix = "Desk." };

            var generated = strip.GenerateScope();
            var modified = strip.ModifyScope(parent);

            Assert.Equal(new object[] { AssignerRegularity.PerChan, 5, 0, "Strip." }, new object[] { generated.Regularity, generated.Regular, generated.Index, generated.NamePrefix });
            Assert.Equal(new object[] { AssignerRegularity.PerChan, 5, 2, "Desk.Strip." }, new object[] { modified.Regularity, modified.Regular, modified.Index, modified.NamePrefix });
            Assert.Equal("Desk.", parent.NamePrefix);
            Assert.Throws<InvalidOperationException>(() => new Unscoped().GenerateScope());
        }

        [Fact]
        public void LoadingAContainerBuildsItsSectionsControlsAndUnloadingDestroysThem()
        {
            var prefix = Unique("Monitor");
            var section = new MonitorMuteOrSoloSectionViewModel("Mute", prefix);
            var root = new Container(new Container(section));
            var function = new ToggleSwitchFunction(Unique("Toggle"), AssignerRegularity.PerConsole, 0, 0, initialState: true);
            var sections = new List<MonitorMuteOrSoloSectionViewModel>();

            root.Load();
            s_assigner.Value.AssignById(section.Lfe.ControlId, function.Id);
            root.PerformTreeAction<MonitorMuteOrSoloSectionViewModel>(sections.Add);

            Assert.Equal(prefix + "MainMuteLFECtrl", section.Lfe.ControlId.Name);
            Assert.Equal(AssignerRegularity.PerConsole, section.L.ControlId.Regularity);
            Assert.True(section.Lfe.BoolLedState);
            Assert.Same(section, sections.Single());

            root.UnloadAllAssignerChildren();
            Assert.DoesNotContain(new[] { section.L, section.C, section.R, section.Lrs, section.Lfe, section.Rrs }, s => s.HasBuiltControl);
        }

        [Fact]
        public void IpSettingsShowTheAdapterAndSendOnlyAValidChange()
        {
            var settings = new IpAddressSettingsViewModel();
            settings.BuildAssignerControl(Scope(Unique("Network")), "Adapter");
            var function = AssignEcho(settings);
            function.SendToDisplays(new IpSettingsValueEventArgs { Mode = AdapterAddressMode.Dhcp, IpAddress = "10.0.0.7", SubnetMask = "255.0.0.0", Gateway = "10.0.0.1", ConnectionName = "LAN", ConfigurationErrorString = "" });

            Assert.Equal("10.0.0.7", settings.IpAddress);
            Assert.False(settings.AddressesEditable);
            settings.SendSettingsCommand.Execute(null);
            Assert.Empty(function.Inputs);

            settings.SetFixedCommand.Execute(null);
            Assert.True(settings.ModeIsChangingToFixed);
            Assert.Equal("192.168.1.253", settings.IpAddress);
            settings.IpAddress = "10.0.0.300";
            Assert.False(settings.IpAddressValid);
            settings.SendSettingsCommand.Execute(null);
            Assert.Empty(function.Inputs);

            settings.IpAddress = "10.0.0.8";
            settings.SendSettingsCommand.Execute(null);
            var sent = Assert.IsType<IpSettingsValueEventArgs>(function.Inputs.Single());
            Assert.Equal(new object[] { AdapterAddressMode.Fixed, "10.0.0.8", "255.255.255.0" }, new object[] { sent.Mode, sent.IpAddress, sent.SubnetMask });
            Assert.True(settings.SettingsChangeInProgress);
        }

        [Fact]
        public void IpSettingsDoNotSendTheReceivedGatewaySpelledAnotherWay()
        {
            var settings = new IpAddressSettingsViewModel();
            settings.BuildAssignerControl(Scope(Unique("Network")), "Adapter");
            var function = AssignEcho(settings);
            function.SendToDisplays(new IpSettingsValueEventArgs { Mode = AdapterAddressMode.Fixed, IpAddress = "10.0.0.7", SubnetMask = "255.0.0.0", Gateway = "10.0.0.1", ConnectionName = "LAN", ConfigurationErrorString = "" });

            settings.GatewayAddress = "10.0.0.001";
            settings.SendSettingsCommand.Execute(null);

            Assert.Equal("10.0.0.1", settings.GatewayAddress);
            Assert.Empty(function.Inputs);
        }

        private sealed class FileBrowser : FileBrowserAssignerViewModel
        {
            protected override void SendAssignerCommand(ValueEventArgs arg)
            {
                EventAssignerControl.Send(arg);
            }
        }

        [Fact]
        public void FileBrowserCommandsReachTheFunctionWithTheirPane()
        {
            var browser = new FileBrowser();
            browser.BuildAssignerControl(Scope(Unique("Files")), "Browser");
            var function = AssignEcho(browser);

            browser.SelectDisk(PRIRORA.UIFramework.FileBrowser.BrowserPaneType.RightPane, "D:\\");
            browser.SetUserTemplatesMode(PRIRORA.UIFramework.FileBrowser.BrowserPaneType.RightPane, false);
            browser.Rename(PRIRORA.UIFramework.FileBrowser.BrowserPaneType.LeftPane, "Shows", "Old.show", "New.show");

            var commands = function.Inputs.Cast<FileCmdAssignerArgs>().ToList();
            Assert.Equal(new[] { FileCommand.ChangeDisk, FileCommand.SetUserFilesMode, FileCommand.Rename }, commands.Select(c => c.FileCmd).ToArray());
            Assert.Equal(BrowserPaneType.RightPane, commands[1].PaneType);
            Assert.Equal(System.IO.Path.Combine("Shows", "Old.show"), commands[2].FirstArgument.Single());
            Assert.Equal("New.show", commands[2].SecondArgument);
        }

        [Fact]
        public void BusNavigationNamesItsPagesFromTheBusCountAndSelectsThem()
        {
            var full = new BusPageSetViewModel(8, 4, false);
            var dry = new BusPageSetViewModel(4, 2, true);
            var navigation = new BusNavigationViewModel(new[] { full, dry }, 64);
            var prefix = Unique("Buses");
            navigation.LoadInScope(Scope(prefix));
            var numRegulars = new EchoFunction(Unique("NumRegulars"));
            var selectable = new EchoFunction(Unique("PagesSelectable"));
            var paging = new EchoFunction(Unique("Paging"));
            s_assigner.Value.AssignById(new ControlId(prefix + "BusNavigationPanel.FullNumRegulars", AssignerRegularity.PerConsole, 0, 0), numRegulars.Id);
            s_assigner.Value.AssignById(new ControlId(prefix + "BusNavigationPanel.FullPagesSelectable", AssignerRegularity.PerConsole, 0, 0), selectable.Id);
            s_assigner.Value.AssignById(new ControlId(prefix + "BusNavigationPanel.FullAndDryPaging", AssignerRegularity.PerConsole, 0, 0), paging.Id);

            numRegulars.SendToDisplays(new IntValueEventArgs(20));
            selectable.SendToDisplays(new IntValueEventArgs(0b101));
            paging.SendToDisplays(new IntValueEventArgs(10));
            navigation.FullBusPageData[2].SelectCommand.Execute(null);

            Assert.Equal(new[] { "1-8", "9-16", "17-20", "" }, navigation.FullBusPageData.Select(p => p.Name).ToArray());
            Assert.Equal(new[] { true, true, true, false }, navigation.FullBusPageData.Select(p => p.Exists).ToArray());
            Assert.Equal(new[] { true, false, true, false }, navigation.FullBusPageData.Select(p => p.IsSelectable).ToArray());
            Assert.Equal(new[] { false, true, false, false }, navigation.FullBusPageData.Select(p => p.IsSelected).ToArray());
            Assert.Equal(17, ((IntValueEventArgs)paging.Inputs.Single()).IntValue);
        }

        [Fact]
        public void BusNavigationWithoutADrySetSelectsNoPageForADryFleetNumber()
        {
            var navigation = new BusNavigationViewModel(new[] { new BusPageSetViewModel(8, 4, false) }, 64);
            var prefix = Unique("Buses");
            navigation.LoadInScope(Scope(prefix));
            var numRegulars = new EchoFunction(Unique("NumRegulars"));
            var paging = new EchoFunction(Unique("Paging"));
            s_assigner.Value.AssignById(new ControlId(prefix + "BusNavigationPanel.FullNumRegulars", AssignerRegularity.PerConsole, 0, 0), numRegulars.Id);
            s_assigner.Value.AssignById(new ControlId(prefix + "BusNavigationPanel.FullAndDryPaging", AssignerRegularity.PerConsole, 0, 0), paging.Id);

            numRegulars.SendToDisplays(new IntValueEventArgs(20));
            paging.SendToDisplays(new IntValueEventArgs(10));
            paging.SendToDisplays(new IntValueEventArgs(70));

            Assert.Equal(new[] { false, false, false, false }, navigation.FullBusPageData.Select(p => p.IsSelected).ToArray());
        }

        [Fact]
        public void PathListChangesAreSentAsActions()
        {
            var paths = new ActivePathListAssignerControlViewModel();
            paths.BuildAssignerControl(Scope(Unique("Paths")), "Selection");
            var function = AssignEcho(paths);

            paths.AddPaths(new[] { new PathListValueEventArgs.PathId() });
            paths.ClearPaths();

            var actions = function.Inputs.Cast<ActionPathListValueEventArgs>().ToList();
            Assert.Equal(new[] { ActionPathListValueEventArgs.ValueAction.Add, ActionPathListValueEventArgs.ValueAction.Replace }, actions.Select(a => a.PathAction).ToArray());
            Assert.Equal(new[] { 1, 0 }, actions.Select(a => a.PathIds.Count).ToArray());
        }

        [Fact]
        public void AColourControlShowsTheFunctionsColourAndSendsTheChosenOne()
        {
            var colour = new ColourAssignerControlViewModel();
            colour.BuildAssignerControl(Scope(Unique("Colour")), "Picker");
            var function = AssignEcho(colour);

            function.SendToDisplays(EnumValueEventArgs<LedColourType>.GetEnumValueEventArgs(LedColourType.Red));
            colour.SendColour(LedColourType.Green);

            Assert.Equal(LedColourType.Red, colour.MainColour);
            Assert.Equal(LedColourType.Green, ((EnumValueEventArgs<LedColourType>)function.Inputs.Single()).EnumValue);
        }

        [Fact]
        public void AVersionTableRowOffersAnUpdateOnlyWhenAllowed()
        {
            var table = new VersionDataTable<string>();
            var data = new VersionData("Control", "1.0", "1.1", "Old", true);

            table.AddRow("first", data);
            table.AddRow("second", data, false);

            Assert.Equal(new object[] { true, false }, table.Rows.Cast<System.Data.DataRow>().Select(r => r["Update"]).ToArray());
            Assert.Equal("second", table.GetComponentAtRow(1));
        }

        [Fact]
        public void AnEnumValueNameControlListsTheNamesShowsTheValueAndSendsAValidChoice()
        {
            var chosen = new List<DelayMode>();
            var function = new EventEnumAssignerFunction<DelayMode>(Unique("Mode"), AssignerRegularity.PerConsole, 0, 0, DelayMode.DelayInSeconds, chosen.Add);
            var mode = new GenericEnumValueNameAssignerControlViewModel();
            mode.BuildAssignerControl(Scope(Unique("Delay")), "Mode");
            s_assigner.Value.AssignById(mode.ControlId, function.Id);

            function.SendEnumValueToDisplays(DelayMode.DelayInFrames);
            mode.RequestSetValue(mode.ValidValueNames[0]);
            mode.RequestSetValue("Not a mode");

            Assert.Equal(Enum.GetValues(typeof(DelayMode)).Length, mode.ValidValueNames.Count);
            Assert.True(mode.SelectionEnabled);
            Assert.Equal(EnumValueEventArgs<DelayMode>.GetEnumValueEventArgs(DelayMode.DelayInFrames).EnumValueName, mode.ValueName);
            Assert.Equal(new[] { DelayMode.DelayInSamples }, chosen.ToArray());
        }

        [Fact]
        public void ABusFeedAtTheDestinationsDefaultShowsTheEffectiveFeedPoint()
        {
            var feed = new BusFeedPointNameAssignerControlViewModel();
            feed.BuildAssignerControl(Scope(Unique("Bus")), "Feed");
            var function = AssignEcho(feed);

            function.SendToDisplays(new BusEffectiveFeedValueEventArgs(BusFeedPoint.UseDestDefault, BusFeedPoint.PreFader, default(BusFeedRelativeToFader)));

            Assert.Equal("Default (Pre Fader)", feed.ValueName);
            Assert.Equal("Default", feed.LastEnumValueEntryString);
        }

        [Fact]
        public void RoutedBusesChangeOnlyWhenTheListDoes()
        {
            var buses = new RoutedBusRegularListViewModel();
            buses.BuildAssignerControl(Scope(Unique("Routing")), "Buses");
            var function = AssignEcho(buses);
            var changes = 0;
            buses.RoutedBusRegularsChanged += (sender, e) => changes++;

            function.SendToDisplays(new IntListValueEventArgs(new List<int> { 3, 5 }));
            buses.EventAssignerControl.Display(new IntListValueEventArgs(new List<int> { 3, 5 }));

            Assert.Equal(new[] { 3, 5 }, buses.RoutedBusRegulars.Select(b => b.Regular).ToArray());
            Assert.Equal(1, changes);
        }
    }
}
