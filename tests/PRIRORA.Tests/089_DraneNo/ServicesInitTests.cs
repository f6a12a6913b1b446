using System;
using System.Threading.Tasks;
using PRIRORA.TempestDante.IODevice.OfflineSetup.NetworkUIClient;
using PRIRORA.TempestDante.IODevice.OfflineSetup.Remote;
using PRIRORA.TempestDante.IODevice.OfflineSetup.ViewModels;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestDanteOfflineSetupNetworkUIClient
{
    public class ServicesInitTests
    {
        /// <summary>
        /// The front panel starts it once: on its background thread it hands the offline setup view models the
        /// service's callback and the connection to the offline setup service built on that callback.
        /// </summary>
        [Fact]
        public void TheOfflineSetupViewModelsGetTheConnectionToTheServiceWithItsCallback()
        {
            var ready = new TaskCompletionSource<Container>();
            Imports.Instance.CallWhenReady(components => ready.TrySetResult(components));

            new ServicesInit();

            Assert.True(ready.Task.Wait(TimeSpan.FromSeconds(30)));
            Assert.NotNull(ready.Task.Result.Get<OfflineSetupServiceCallback>());
            Assert.NotNull(ready.Task.Result.Get<IAccessesService<IOfflineSetupService>>());
        }
    }
}
