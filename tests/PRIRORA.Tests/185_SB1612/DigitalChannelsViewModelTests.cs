using System;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.SB_16_12.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.SB_16_12.ViewModels
{
    public class DigitalChannelsViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void TheRensaviaChannelsAreNumberedFromOneAndPairedByPositionLeavingAnOddLastChannelOut()
        {
            var channels = new DigitalChannelsViewModel(5, 4);
            channels.SelectFirstAvailableChannel(true, false);

            Assert.Equal(new[] { 1, 2, 3, 4, 5 }, channels.RensaviaInputs.Select(c => c.ChannelNumber).ToArray());
            Assert.Equal(2, channels.RensaviaInputPairs.Count);
            var second = (DigitalInputChannelPairViewModel)channels.RensaviaInputPairs[1];
            Assert.Equal(2, second.Index);
            Assert.Same(channels.RensaviaInputs[2], second.First);
            Assert.Same(channels.RensaviaInputs[3], second.Second);
            Assert.Same(channels.RensaviaOutputs[3], channels.RensaviaOutputPairs[1].Second);
            Assert.Same(channels.RensaviaInputs[0], channels.SelectedInputChannel);
            Assert.Null(channels.SelectedOutputChannel);
        }

        [Fact]
        public void ADigitalInputsMuteIsNamedInItsChannelsScopeAndTogglesItsFunction()
        {
            var assigner = TheAssigner.TheAssigner ?? new TestAssigner();
            var device = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "SB1612.Test." + Guid.NewGuid() + "." };
            var channel = (DigitalInputChannelViewModel)new DigitalChannelsViewModel(4, 0).RensaviaInputs[2];
            var control = typeof(DigitalInputChannelViewModel).GetProperty(nameof(DigitalInputChannelViewModel.Mute)).GetCustomAttribute<AssignableControlAttribute>();
            var function = new ToggleSwitchFunction(control.FunctionName + "." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 3);

            channel.Mute.BuildAssignerControl(channel.ModifyScope(device), control.ControlName);
            assigner.AssignById(channel.Mute.ControlId, function.Id);
            channel.Mute.ActualPressCommand.Execute(null);

            Assert.Equal("SB_16_12.DigitalInput.Mute", control.FunctionName);
            Assert.Equal(device.NamePrefix + "DigitalInput.Mute", channel.Mute.ControlId.Name);
            Assert.Equal(3, channel.Mute.ControlId.Index);
            Assert.True(channel.Mute.BoolLedState);
        }
    }
}
