using System;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using PRIRORA.ZenleLin.ViewModels;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.ZenleLin.ViewModels
{
    public class GpiVmTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        [Fact]
        public void AGpiSwitchIsNamedInItsInputsScopeAndDrivesTheGpioInputStateFunction()
        {
            var assigner = TheAssigner.TheAssigner ?? new TestAssigner();
            var device = new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "ZenleLin.Test." + Guid.NewGuid() + "." };
            var gpi = new GpiVm { GpiNumber = 3 };
            var control = typeof(GpiVm).GetProperty(nameof(GpiVm.GpInput)).GetCustomAttribute<AssignableControlAttribute>();
            var function = new ToggleSwitchFunction(control.FunctionName + "." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 3);

            var scope = gpi.ModifyScope(device);
            gpi.GpInput.BuildAssignerControl(scope, control.ControlName);
            assigner.AssignById(gpi.GpInput.ControlId, function.Id);
            gpi.GpInput.ActualPressCommand.Execute(null);

            Assert.Equal("ZenleLin.GpioInput.State", control.FunctionName);
            Assert.Equal(device.NamePrefix + "Input.State", gpi.GpInput.ControlId.Name);
            Assert.Equal(3, gpi.GpInput.ControlId.Index);
            Assert.True(gpi.GpInput.BoolLedState);
        }
    }
}
