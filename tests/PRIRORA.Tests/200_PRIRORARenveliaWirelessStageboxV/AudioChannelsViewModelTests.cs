using System;
using System.Collections.Generic;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.RenveliaWirelessStagebox.ViewModels;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.RenveliaWirelessStagebox.ViewModels
{
    public class AudioChannelsViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class NameFunction : AssignerFunction
        {
            public NameFunction(string name, int index)
                : base(name, AssignerRegularity.PerConsole, index, index, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        [Fact]
        public void AReceiverOutputShowsItsDefaultNameInItsChannelsScope()
        {
            var assigner = TheAssigner.TheAssigner ?? new TestAssigner();
            var device = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "ULXD4.Test." + Guid.NewGuid() + "." };
            var output = new ULXD4_AudioOutputChannelViewModel { ChannelNumber = 2 };
            var control = typeof(ULXD4_AudioOutputChannelViewModel).GetProperty(nameof(ULXD4_AudioOutputChannelViewModel.DefaultName)).GetCustomAttribute<AssignableControlAttribute>();
            var function = new NameFunction(control.FunctionName + "." + Guid.NewGuid(), 2);

            output.DefaultName.BuildAssignerControl(output.ModifyScope(device), control.ControlName);
            assigner.AssignById(output.DefaultName.ControlId, function.Id);
            function.SendToDisplays(new StringListValueEventArgs(new List<string> { "Out 2" }));

            Assert.Equal(device.NamePrefix + "Output.DefaultName", output.DefaultName.ControlId.Name);
            Assert.Equal(2, output.DefaultName.ControlId.Index);
            Assert.Equal("Out 2", output.DefaultName.Value);
            Assert.Null(output.ResetName);
        }
    }
}
