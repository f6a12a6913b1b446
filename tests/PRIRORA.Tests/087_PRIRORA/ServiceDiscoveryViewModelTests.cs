using System.Threading.Tasks;
using PRIRORA.TempestDante.ViewModels;
using PRIRORA.Tests.TempestDanteGenericControl;
using Xunit;

namespace PRIRORA.Tests.TempestDante.ViewModels
{
    [Collection("Console")]
    public class ServiceDiscoveryViewModelTests
    {
        /// <summary>
        /// The panel's refresh switch is assigned to the "Refresh Dante" function that the program
        /// composes (071): pressing it browses for Dante services.
        /// </summary>
        [Fact]
        public async Task LoadingBuildsTheRefreshSwitchAndItsPressReachesTheRefreshFunction()
        {
            Assert.NotNull(RefreshDanteTests.composed.Value);
            var viewModel = new ServiceDiscoveryViewModel();

            viewModel.Load();
            var browsed = await RefreshDanteTests.Browse(() => viewModel.RefreshDevices.ActualPressCommand.Execute(null));

            Assert.Equal("RefreshDanteDevices", viewModel.RefreshDevices.ControlId.Name);
            Assert.Contains("_netaudio-arc._udp", browsed.Item2);
        }
    }
}
