using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_32_24.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SB_32_24.ViewModels
{
    public class DigitalChannelsViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void EachRensaviaInputPairTakesItsChannelSwitchAndMapsPastTheAnalogueInputs()
        {
            var switches = new ChannelSwitchesViewModel(2);
            var channels = new DigitalChannelsViewModel(4, 2, switches);

            var second = (DigitalInputChannelPairViewModel)channels.RensaviaInputPairs[1];
            Assert.Equal(2, second.Index);
            Assert.Same(switches.Inputs[1], second.Switch);
            Assert.Same(channels.RensaviaInputs[2], second.First);
            Assert.Equal(27, second.SwitchMappedFirstAnalogueChannel);
            Assert.Equal(28, second.SwitchMappedSecondAnalogueChannel);
            Assert.Single(channels.RensaviaOutputPairs);
        }

        [Fact]
        public void AChannelSwitchIsNamedInItsInputsScopeAndTogglesItsFunction()
        {
            var assigner = TheAssigner.TheAssigner ?? new TestAssigner();
            var device = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "SB3224.Test." + Guid.NewGuid() + "." };
            var input = (ChannelSwitchInputViewModel)new ChannelSwitchesViewModel(2).Inputs[1];
            var control = typeof(ChannelSwitchInputViewModel).GetProperty(nameof(ChannelSwitchInputViewModel.Enabled)).GetCustomAttribute<AssignableControlAttribute>();
            var function = new ToggleSwitchFunction(control.FunctionName + "." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 2);

            input.Enabled.BuildAssignerControl(input.ModifyScope(device), control.ControlName);
            assigner.AssignById(input.Enabled.ControlId, function.Id);
            input.Enabled.ActualPressCommand.Execute(null);

            Assert.Equal(device.NamePrefix + "ChannelSwitchInput.Enabled", input.Enabled.ControlId.Name);
            Assert.Equal(2, input.Enabled.ControlId.Index);
            Assert.True(input.Enabled.BoolLedState);
        }
    }
}
