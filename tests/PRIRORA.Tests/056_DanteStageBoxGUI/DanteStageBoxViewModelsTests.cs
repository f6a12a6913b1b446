using System;
using System.Collections.Generic;
using System.Linq;
using System.Reflection;
using PRIRORA.AssignerLib;
using PRIRORA.DanteStageBoxGUI.ViewModels;
using PRIRORA.NetworkTypes;
using PRIRORA.NetworkTypes.IODevice;
using PRIRORA.TempestDante.IODevice.ViewModels;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner.Annotations;
using Xunit;
using TheAssigner = PRIRORA.AssignerLib.Assigner;

namespace PRIRORA.Tests.DanteStageBoxGUI.ViewModels
{
    public class DanteStageBoxViewModelsTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        /// <summary>Displays what the test gives it.</summary>
        private sealed class EchoFunction : AssignerFunction
        {
            public EchoFunction(string name)
                : base(name, AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsString, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
            }
        }

        /// <summary>A device on the stage boxes' base with no controls of its own (theirs need WPF).</summary>
        [DeviceClassification("Test Box")]
        private sealed class TestDevice : DanteDeviceViewModel
        {
        }

        private static TheAssigner Assigner()
        {
            lock (typeof(TheAssigner))
                return TheAssigner.TheAssigner ?? new TestAssigner();
        }

        private static AssignerScope Device() =>
            new AssignerScope { Regularity = AssignerRegularity.PerConsole, NamePrefix = "DanteStageBox.Test." + Guid.NewGuid() + "." };

        [Fact]
        public void AGpoOfTheRangeIsNamedInItsOutputsScopeAndDrivesTheGpioOutputStateFunction()
        {
            var assigner = Assigner();
            var device = Device();
            var range = new GpioRangeVm();
            var gpo = (GpoVm)range.Gpos[1];
            var control = typeof(GpoVm).GetProperty(nameof(GpoVm.GpOutput)).GetCustomAttribute<AssignableControlAttribute>();
            var function = new ToggleSwitchFunction(control.FunctionName + "." + Guid.NewGuid(), AssignerRegularity.PerConsole, 0, 2);

            var scope = gpo.ModifyScope(range.ModifyScope(device));
            gpo.GpOutput.BuildAssignerControl(scope, control.ControlName);
            assigner.AssignById(gpo.GpOutput.ControlId, function.Id);
            gpo.GpOutput.ActualPressCommand.Execute(null);

            Assert.Equal(new[] { 1, 2, 3, 4 }, range.Gpis.Cast<GpiVm>().Select(gpi => gpi.GpiNumber).ToArray());
            Assert.Equal("DanteStageBox.GpioOutput.State", control.FunctionName);
            Assert.Equal(device.NamePrefix + "Output.State", gpo.GpOutput.ControlId.Name);
            Assert.Equal(2, gpo.GpOutput.ControlId.Index);
            Assert.True(gpo.GpOutput.BoolLedState);
        }

        [Fact]
        public void TheOwnershipActionLabelOffersWhatTheDevicesLocalOwnershipAllows()
        {
            var assigner = Assigner();
            var ownership = new DeviceOwnershipViewModel();
            var label = new OwnershipActionLabelViewModel(ownership.LocalOwnership);
            var control = typeof(DeviceOwnershipViewModel).GetProperty(nameof(DeviceOwnershipViewModel.LocalOwnership)).GetCustomAttribute<AssignableControlAttribute>();
            var function = new EchoFunction(control.FunctionName + "." + Guid.NewGuid());
            ownership.LocalOwnership.BuildAssignerControl(Device(), control.ControlName);
            assigner.AssignById(ownership.LocalOwnership.ControlId, function.Id);
            var offered = new List<string> { label.Value };

            foreach (var state in new[] { OwnershipState.Unowned, OwnershipState.OtherHost, OwnershipState.LocalHost })
            {
                function.SendToDisplays(EnumValueEventArgs<OwnershipState>.GetEnumValueEventArgs(state));
                offered.Add(label.Value);
            }

            Assert.Equal("DanteStageBox.Device.LocalOwnership", control.FunctionName);
            Assert.Equal(new[] { string.Empty, "Own", "Take", "Release" }, offered.ToArray());
        }

        [Fact]
        public void ADeviceIsValidWhileItsFunctionDisplaysAName()
        {
            var assigner = Assigner();
            var device = new TestDevice();
            var function = new EchoFunction("DanteStageBox.Test.DeviceName." + Guid.NewGuid());
            device.Name.BuildAssignerControl(Device(), "Name");
            assigner.AssignById(device.Name.ControlId, function.Id);
            var changes = 0;
            device.IsValidChanged += (sender, e) => changes++;
            device.Load();

            function.SendToDisplays(new TextValueEventArgs("A1"));
            var named = device.IsValid;
            var displayName = device.DisplayName;
            function.SendToDisplays(new TextValueEventArgs(string.Empty));

            Assert.True(named);
            Assert.Equal("Net I/O Test Box - A1", displayName);
            Assert.False(device.IsValid);
            Assert.Equal(2, changes);
        }
    }
}
