using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.MixedFormatStageBox.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.MixedFormatStageBox.ViewModels
{
    public class StageBoxViewModelsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        // Builds the switch in the scope its owner gives it, assigns it to a toggle function and presses it.
        private static AssignableControlAttribute PressThroughAssigner(object owner, string property, AssignerScope device, int regular)
        {
            var assigner = TheAssigner.TheAssigner ?? new TestAssigner();
            var control = owner.GetType().GetProperty(property).GetCustomAttribute<AssignableControlAttribute>();
            var led = (LedSwitchAssignerControlViewModel)owner.GetType().GetProperty(property).GetValue(owner);
            var function = new ToggleSwitchFunction(control.FunctionName + "." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, regular);
            led.BuildAssignerControl(owner.ModifyScope(device), control.ControlName);
            assigner.AssignById(led.ControlId, function.Id);
            led.ActualPressCommand.Execute(null);
            Assert.True(led.BoolLedState);
            return control;
        }

        private static AssignerScope NewDeviceScope()
        {
            return new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "MixedFormatStageBox.Test." + Guid.NewGuid() + "." };
        }

        [Fact]
        public void TheGpioRangeNumbersAndLabelsItsGpisAndGposAndAGpiSwitchDrivesTheGpioInputState()
        {
            var gpio = new GpioViewModel(2, 3, false, (number, isInput) => (isInput ? "In " : "Out ") + number);
            var range = gpio.GpioAll;
            Assert.Equal(new[] { 1, 2 }, range.Gpis.Cast<GpioInputViewModel>().Select(g => g.GpiNumber));
            Assert.Equal(new[] { "In 1", "In 2" }, range.Gpis.Cast<GpioInputViewModel>().Select(g => g.Label));
            Assert.Equal(new[] { "Out 1", "Out 2", "Out 3" }, range.Gpos.Cast<GpioOutputWithoutOwnershipViewModel>().Select(g => g.Label));
            Assert.False(gpio.HasOwnership);
            Assert.True(new GpioViewModel(0, 1).HasOwnership);

            var device = NewDeviceScope();
            var gpi = (GpioInputViewModel)range.Gpis[1];
            var control = PressThroughAssigner(gpi, nameof(GpioInputViewModel.GpInput), device, 2);
            Assert.Equal("MixedFormatStageBox.GpioInput.State", control.FunctionName);
            Assert.Equal(device.NamePrefix + "Input.State", gpi.GpInput.ControlId.Name);
            Assert.Equal(2, gpi.GpInput.ControlId.Index);
        }

        [Fact]
        public void DigitalChannelsArePairedInOrderAndAPairsSourceSwitchDrivesItsFunction()
        {
            var channels = new DigitalChannelsViewModel(5, 4);
            Assert.Equal(2, channels.RensaviaInputPairs.Count);
            Assert.Same(channels.RensaviaInputs[2], channels.RensaviaInputPairs[1].First);
            Assert.Same(channels.RensaviaInputs[3], channels.RensaviaInputPairs[1].Second);
            Assert.All(channels.RensaviaInputs, c => Assert.IsAssignableFrom<IInputChannelVm>(c));
            Assert.All(channels.RensaviaOutputPairs, p => Assert.IsAssignableFrom<IOutputChannelPairVm>(p));

            var device = NewDeviceScope();
            var pair = (DigitalInputChannelPairViewModel)channels.RensaviaInputPairs[1];
            var control = PressThroughAssigner(pair, nameof(DigitalInputChannelPairViewModel.SrcInput), device, 2);
            Assert.Equal("MixedFormatStageBox.DigitalInputPair.SrcInput", control.FunctionName);
            Assert.Equal(device.NamePrefix + "DigitalInputPair.SrcInput", pair.SrcInput.ControlId.Name);
        }

        [Fact]
        public void AnalogueChannelsWithoutMicOrLineGainArePlainInputsInChannelOrderAndAnOutputMutesThroughItsFunction()
        {
            var channels = new AnalogueChannelsViewModel(3, 2);
            Assert.Equal(new[] { 1, 2, 3 }, channels.Inputs.Select(c => c.ChannelNumber));
            Assert.All(channels.Inputs, c => Assert.IsType<AnalogueInputChannelWithoutMicViewModel>(c));
            channels.SelectedOutputChannel = channels.Outputs[0];
            channels.SetSelectedChannel(false, true, false);
            Assert.Same(channels.Outputs[0], channels.SelectedOutputChannel);
            channels.SetSelectedChannel(false, true, true);
            Assert.Null(channels.SelectedOutputChannel);

            var device = NewDeviceScope();
            var output = (AnalogueOutputChannelViewModel)channels.Outputs[1];
            var control = PressThroughAssigner(output, nameof(AnalogueOutputChannelViewModel.Mute), device, 2);
            Assert.Equal("MixedFormatStageBox.AnalogueOutput.Mute", control.FunctionName);
            Assert.Equal(device.NamePrefix + "AnalogueOutput.Mute", output.Mute.ControlId.Name);
            Assert.Equal(2, output.Mute.ControlId.Index);
        }

        [Fact]
        public void TheDeviceOwnershipSwitchesNameTheDevicesOwnershipMacros()
        {
            var ownership = new DeviceOwnershipWithGposViewModel();
            var device = NewDeviceScope();
            var control = PressThroughAssigner(ownership, nameof(DeviceOwnershipWithGposViewModel.OwnAllUnownedGpos), device, 0);
            Assert.Equal("MixedFormatStageBox.Device.OwnAllUnownedGpos", control.FunctionName);
            Assert.Equal("MixedFormatStageBox.Device.LocalOwnership.Switch",
                typeof(DeviceOwnershipWithGposViewModel).GetProperty(nameof(DeviceOwnershipWithGposViewModel.LocalOwnershipSwitch)).GetCustomAttribute<AssignableControlAttribute>().FunctionName);
        }
    }
}
