using System;
using System.Collections.Generic;
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;
using PRIRORA.TempestDante.ViewModels;
using Xunit;

namespace PRIRORA.Tests.TempestDante.ViewModels
{
    public class ServiceDiscoveryViewModelTests
    {
        private sealed class TestAssigner : LocalAssigner
        {
            public TestAssigner() : base(100, 100) { }
        }

        private sealed class RefreshFunction : AssignerFunction
        {
            public readonly List<ValueEventArgs> Inputs = new List<ValueEventArgs>();

            public RefreshFunction()
                : base("RefreshDanteDevices", AssignerRegularity.PerConsole, 0, 0, DisplayAs.DisplayAsSwitch, null, InputValidity.InputValid, OutputValidity.OutputValid)
            {
            }

            protected override void Input(ValueEventArgs e)
            {
                Inputs.Add(e);
            }
        }

        private static readonly Lazy<Assigner> s_assigner = new Lazy<Assigner>(() => { lock (typeof(Assigner)) return Assigner.TheAssigner ?? new TestAssigner(); });

        [Fact]
        public void LoadingBuildsTheRefreshSwitchAndItsPressReachesTheRefreshFunction()
        {
            Assert.NotNull(s_assigner.Value);
            var function = new RefreshFunction();
            var viewModel = new ServiceDiscoveryViewModel();

            viewModel.Load();
            viewModel.RefreshDevices.ActualPressCommand.Execute(null);

            Assert.Equal("RefreshDanteDevices", viewModel.RefreshDevices.ControlId.Name);
            Assert.NotEmpty(function.Inputs);
        }
    }
}
