using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.OSC;
using PRIRORA.SetupMenu.ViewModels.Live;
using PRIRORA.SetupMenu.ViewModels.Live.DawControl;
using PRIRORA.SetupMenu.ViewModels.Live.ExternalControl;
using PRIRORA.SetupMenu.ViewModels.Live.FunctionPanel;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.SolraLor.ViewModels.Remotes;
using PRIRORA.UIFramework.Assigner;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;
using ScreenPageMenuRootItem = PRIRORA.SetupMenu.ViewModels.Live.ScreenPageMenuRootItem;
using IoStyle = PRIRORA.NetworkTypes.RoutingAssignerArgs.IoStyle;

namespace PRIRORA.Tests.SetupMenu.ViewModels.Live
{
    /// <summary>
    /// The live setup menu's view models (193) on functions of the local assigner: the screen page
    /// menu, the bank selector, the tile, firmware, DAW protocol and Dante resource
    /// settings, the function panel legend and the OSC parameter editor.
    /// </summary>
    public class SetupMenuViewModelsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Takes what its controls send and displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public EchoFunction(string name, AssignerRegularity regularity = AssignerRegularity.PerConsole, int regular = 0, int index = 0)
                : base(name, regularity, regular, index, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly Lazy<TheAssigner> s_assigner = new Lazy<TheAssigner>(() => { lock (typeof(TheAssigner)) return TheAssigner.TheAssigner ?? new TestAssigner(); });

        private static int s_next;

        public SetupMenuViewModelsTests()
        {
            Assert.NotNull(s_assigner.Value);
        }

        private static string Unique(string name) => name + ".193." + System.Threading.Interlocked.Increment(ref s_next) + ".";

        private static AssignerScope Scope(string prefix) =>
            new AssignerScope { NamePrefix = prefix, Regularity = AssignerRegularity.PerConsole };

        private static EchoFunction Assign(AssignerControlViewModel viewModel)
        {
            var function = new EchoFunction(Unique("Echo"));
            s_assigner.Value.AssignById(viewModel.ControlId, function.Id);
            return function;
        }

        private static int Presses(EchoFunction function) =>
            function.Inputs.OfType<SwitchValueEventArgs>().Count(e => e.SwitchValue == SwitchEventType.Press);

        [Fact]
        public void TheScreenPageMenuRequestsChannelViewThroughItsRootFunctionAndShowsThePageItDisplays()
        {
            var menu = new ScreenPageMenuViewModel();
            menu.Load();
            var root = Assign(menu.SelectedRootItem);
            var setup = Assign(menu.SelectSetup);

            menu.SwitchToChannelView();
            root.SendToDisplays(EnumValueEventArgs<ScreenPageMenuRootItem>.GetEnumValueEventArgs(ScreenPageMenuRootItem.Setup));
            setup.SendToDisplays(LedStatus.On.ToLedValueEventArgs());

            Assert.Equal("SelectScreenPageMenuRootItem", menu.SelectedRootItem.ControlId.Name);
            Assert.Equal(AssignerRegularity.PerConsole, menu.SelectedRootItem.ControlId.Regularity);
            Assert.Equal(1, menu.PowerButtonPressHoldButton.ControlId.Regular);
            Assert.Equal(ScreenPageMenuRootItem.ChannelView,
                Assert.IsType<EnumValueEventArgs<ScreenPageMenuRootItem>>(Assert.Single(root.Inputs)).EnumValue);
            Assert.Equal(ScreenPageMenuRootItem.Setup, menu.SelectedRootItem.Value);
            Assert.True(menu.SelectSetup.BoolLedState);
        }

        /// <summary>The bank selector with its own controls and its bank panels loaded under test names.</summary>
        private static BankSelectorViewModel LoadBankSelector(out EchoFunction screenBank, out EchoFunction sendToScreen, out EchoFunction secondBank)
        {
            var selector = new BankSelectorViewModel();
            var prefix = Unique("BankSelector");
            Scope(prefix).BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { selector.CurrentScreenBank, "CurrentScreenBank" },
                { selector.BankSelectorSendBankToScreen, "BankSelectorSendBankToScreen" },
                { selector.BankSelectorCurrentTile, "BankSelectorCurrentTile" },
                { selector.BankSelectorTileList, "BankSelectorTileList" },
            });
            var regular = 1;
            foreach (var panel in selector.BankPanel)
            {
                panel.LoadInScope(new AssignerScope { NamePrefix = prefix + "BankSelectBankPanel.", Regularity = AssignerRegularity.PerBank, Regular = regular++ });
            }
            screenBank = Assign(selector.CurrentScreenBank);
            sendToScreen = Assign(selector.BankSelectorSendBankToScreen);
            secondBank = Assign(selector.BankPanel[1].SelectedButton);
            return selector;
        }

        [Fact]
        public void ABankChosenHereIsSentToTheScreenAndKeepsItsHighlightUntilTheScreenBankChangesElsewhere()
        {
            var selector = LoadBankSelector(out var screenBank, out var sendToScreen, out var secondBank);

            selector.BankPanel[1].Select();
            screenBank.SendToDisplays(new LayerPositionValueEventArgs("Layer 2", 1));
            var keptAfterOwnEcho = selector.BankPanel[1].ShowAsSelected;
            screenBank.SendToDisplays(new LayerPositionValueEventArgs("Layer 2", 1));
            var keptWhileUnchanged = selector.BankPanel[1].ShowAsSelected;
            screenBank.SendToDisplays(new LayerPositionValueEventArgs("Layer 3", 1));

            Assert.Equal(1, Presses(secondBank));
            Assert.Equal(1, Presses(sendToScreen));
            Assert.True(keptAfterOwnEcho);
            Assert.True(keptWhileUnchanged);
            Assert.False(selector.BankPanel[1].ShowAsSelected);
        }

        [Fact]
        public void TheBankSelectorNamesTheCurrentTileFromTheTileList()
        {
            var selector = new BankSelectorViewModel();
            var prefix = Unique("BankSelector");
            Scope(prefix).BuildAssignerControls(new Dictionary<IBuildsAssignerControl, string>
            {
                { selector.BankSelectorCurrentTile, "BankSelectorCurrentTile" },
                { selector.BankSelectorTileList, "BankSelectorTileList" },
            });
            var tiles = Assign(selector.BankSelectorTileList);
            var currentTile = Assign(selector.BankSelectorCurrentTile);

            tiles.SendToDisplays(new TileNamesValueEventArgs(new List<Tuple<int, string>> { Tuple.Create(5, "Tile A"), Tuple.Create(7, "Tile B") }));
            currentTile.SendToDisplays(new IntValueEventArgs(7));
            var named = selector.CurrentTileName;
            currentTile.SendToDisplays(new IntValueEventArgs(9));

            Assert.Equal("Tile B", named);
            Assert.Equal("Tile B", selector.CurrentTileName);
        }

        [Fact]
        public void TheTileSettingsSwitchesFollowTheirFunctions()
        {
            var tiles = new TileSetupViewModel();
            var prefix = Unique("Tiles");
            tiles.LoadInScope(Scope(prefix));
            var focusLock = Assign(tiles.FocusLockStatus);

            focusLock.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            tiles.FocusLockStatus.SendPress();

            Assert.Equal(prefix + "FocusLockMode", tiles.FocusLockStatus.ControlId.Name);
            Assert.Equal(prefix + "KeypadLockModeCtrl", tiles.KeypadLockStatus.ControlId.Name);
            Assert.True(tiles.FocusLockStatus.BoolLedState);
            Assert.Equal(1, Presses(focusLock));
        }

        [Fact]
        public void TheFirmwareSwitchWorksTheInternalCardFirmwareToggle()
        {
            var firmware = new FirmwareToggleViewModel();
            var toggle = new EchoFunction("ToggleInternal023CardFirmware");
            firmware.LoadInScope(Scope(Unique("Firmware")));

            toggle.SendToDisplays(LedStatus.On.ToLedValueEventArgs());
            firmware.ToggleFirmware.SendPress();

            Assert.True(firmware.ToggleFirmware.BoolLedState);
            Assert.Equal(1, Presses(toggle));
        }

        [Fact]
        public void ADawsProtocolSwitchFollowsItsFunction()
        {
            var protocol = new DawControlProtocolSelectionViewModel();
            var prefix = Unique("Protocol");
            protocol.LoadInScope(Scope(prefix));
            var hui = Assign(protocol.DawControlHui);

            hui.SendToDisplays(LedStatus.On.ToLedValueEventArgs());

            Assert.Equal(prefix + "Hui", protocol.DawControlHui.ControlId.Name);
            Assert.True(protocol.DawControlHui.BoolLedState);
        }

        [Fact]
        public void TheDanteReceiveAndTransmitResourcesShowTheirOwnCounts()
        {
            var reporting = new DualDomainRoutingReportingViewModel();
            var prefix = Unique("DualDomain");
            reporting.LoadInScope(Scope(prefix));
            var receive = Assign(reporting.DanteReceive.AllocatedUsage);
            var transmit = Assign(reporting.DanteTransmit.AllocatedUsage);

            receive.SendToDisplays(new IntValueEventArgs(40));
            transmit.SendToDisplays(new IntValueEventArgs(12));

            Assert.Equal(prefix + "DanteRx.AllocatedUsage", reporting.DanteReceive.AllocatedUsage.ControlId.Name);
            Assert.Equal(40, reporting.DanteReceive.AllocatedUsage.IntValue);
            Assert.Equal(12, reporting.DanteTransmit.AllocatedUsage.IntValue);
        }

        [Fact]
        public void TheFunctionPanelLegendCutsEachLabelToItsFieldsLength()
        {
            var legend = new FunctionPanelLegendViewModel();
            legend.Load();
            var knob = Assign(legend.KnobLabel);
            var top = Assign(legend.TopLabel);
            var texts = new List<string> { "EQ", "Low Freq", "Low Frequency" };

            knob.SendToDisplays(new StringListValueEventArgs(texts));
            top.SendToDisplays(new StringListValueEventArgs(texts));

            Assert.Equal(AssignerRegularity.PerSurface, legend.KnobLabel.ControlId.Regularity);
            Assert.Equal("Low Freq", legend.KnobLabel.Value);
            Assert.Equal("EQ", legend.TopLabel.Value);
        }

        private static OscDeviceParameterData Parameter(int id, string label, float max) =>
            new OscDeviceParameterData(label, "/ch/" + id, ParameterType.Real, OscDataType.FloatData, LedColourType.Green, 0, max, id);

        [Fact]
        public void OscParametersArriveInIdOrderAndOnlyAnEditIsPendingUntilClearedOrApplied()
        {
            var parameters = new OscParametersAssignerControlViewModel();
            parameters.BuildAssignerControl(Scope(Unique("Osc")), "Parameters");
            var device = Assign(parameters);

            device.SendToDisplays(new OscParameterValueEventArgs(new[] { Parameter(2, "Pan", 1), Parameter(1, "Gain", 10) }));
            var order = parameters.ParameterSettings.Select(p => p.Label).ToList();
            var pendingOnArrival = parameters.ChangesArePending;
            parameters.ParameterSettings[0].Max = 12;
            var pendingAfterEdit = parameters.ChangesArePending;
            parameters.ApplyParameterSettings.Execute(null);
            parameters.ClearPending.Execute(null);

            Assert.Equal(new[] { "Gain", "Pan" }, order);
            Assert.False(pendingOnArrival);
            Assert.True(pendingAfterEdit);
            var sent = Assert.IsType<OscParameterValueEventArgs>(Assert.Single(device.Inputs));
            Assert.Equal(12, sent.ParameterData[0].Max);
            Assert.Equal(10, parameters.ParameterSettings[0].Max);
            Assert.False(parameters.ChangesArePending);
        }
        [Fact]
        public void TheExternalControlPageListsTheOscDevicesInDisplayOrderAndSelectsTheOneOfTheSelectedIndex()
        {
            var page = new ExternalControlSetupViewModel();
            page.LoadInScope(Scope(Unique("ExternalControl")));
            var settings = Assign(page.OscDevicesIpSettings);
            var selectedIndex = Assign(page.SelectedDeviceIndex);

            selectedIndex.SendToDisplays(new IntValueEventArgs(5));
            var selectedBeforeList = page.DeviceIsSelected;
            settings.SendToDisplays(new OscDevicesIpSettingsValueEventArgs(new List<OscDeviceIpSettings>
            {
                new OscDeviceIpSettings(4, 3, "Lights", OscDeviceType.Generic, "10.0.0.4", "9000", "9001", true),
                new OscDeviceIpSettings(5, 1, "Show", OscDeviceType.Generic, "10.0.0.5", "9000", "9001", true),
                new OscDeviceIpSettings(6, 2, "Video", OscDeviceType.Generic, "10.0.0.6", "9000", "9001", false),
            }));

            Assert.EndsWith(".ExternalControl.OscDevicesIpSettings", page.OscDevicesIpSettings.ControlId.Name);
            Assert.False(selectedBeforeList);
            Assert.Equal(new[] { "Show", "Video", "Lights" }, page.OscDevices.Select(d => d.Name));
            Assert.Equal("Show", page.SelectedDevice.Name);
        }

        [Fact]
        public void TheExternalControlPageClearsTheSelectionWhenTheSelectedDeviceLeavesTheList()
        {
            var page = new ExternalControlSetupViewModel();
            page.LoadInScope(Scope(Unique("ExternalControl")));
            var settings = Assign(page.OscDevicesIpSettings);
            var selectedIndex = Assign(page.SelectedDeviceIndex);

            selectedIndex.SendToDisplays(new IntValueEventArgs(5));
            settings.SendToDisplays(new OscDevicesIpSettingsValueEventArgs(new List<OscDeviceIpSettings>
            {
                new OscDeviceIpSettings(5, 1, "Show", OscDeviceType.Generic, "10.0.0.5", "9000", "9001", true),
            }));
            var selectedWithDevice = page.DeviceIsSelected;
            settings.SendToDisplays(new OscDevicesIpSettingsValueEventArgs(new List<OscDeviceIpSettings>
            {
                new OscDeviceIpSettings(4, 1, "Lights", OscDeviceType.Generic, "10.0.0.4", "9000", "9001", true),
            }));

            Assert.True(selectedWithDevice);
            Assert.False(page.DeviceIsSelected);
            Assert.Null(page.SelectedDevice);
        }

        [Fact]
        public void TheDanteFocusShowsTheFocusedDevicesConnectedChannelCountsAndNoneWithoutADevice()
        {
            var host = new Host(new HostID(0x1930), "Stagebox");
            var audio = new SubHost(host, 1, "Audio");
            var stereo = new Io(new Slot(audio, 1, "Inputs"), 1, IoStyle.Input, "1", Signals.Audio, 1);
            new Component(stereo, 1, "L", Signals.Audio, 1).IsConnected = true;
            new Component(stereo, 2, "R", Signals.Audio, 1).IsConnected = true;
            var output = new Io(new Slot(audio, 2, "Outputs"), 1, IoStyle.Output, "1", Signals.Audio, 1);
            new Component(output, 1, "M", Signals.Audio, 1).IsConnected = true;
            var focus = new DanteFocusViewModel(null);

            focus.FocusedDevice = new RemoteDeviceViewModel(host);
            var inputs = focus.NumInputs.Value;
            var outputs = focus.NumOutputs.Value;
            focus.FocusedDevice = null;

            Assert.Equal(2, inputs);
            Assert.Equal(1, outputs);
            Assert.Equal(0, focus.NumInputs.Value);
            Assert.Equal(0, focus.NumOutputs.Value);
        }
    }
}
