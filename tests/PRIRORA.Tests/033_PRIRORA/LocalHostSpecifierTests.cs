using System.ComponentModel.Composition.Hosting;
using System.Reflection;
using PRIRORA.ConsoleIO;
using PRIRORA.IODevice;
using PRIRORA.SolraLor;
using PRIRORA.SolraLor.Domains;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.ConsoleIO
{
    /// <summary>
    /// The local host environment the console exports for the device parts that import it (062's TDM sample
    /// rate change handler among them): composed as the program composes it, it names the local host and
    /// the console's sample rate status (which reads the program's settings viewer, made as 143's tests make it).
    /// </summary>
    [Collection("Routing engine")]
    public class LocalHostSpecifierTests
    {
        private sealed class TestLocalHost : IProvidesLocalHost
        {
            public Host LocalHost { get; set; }
        }

        [Fact]
        public void ExportedEnvironmentNamesTheLocalHostAndTheConsoleSampleRate()
        {
            object viewerBefore = PRIRORA.Tests.LocalIOGenericControl.InternalIOBootstrapTests.ProgramSettings();
            var manager = Singleton<LocalHostProviderManager>.Instance;
            var formerProvider = manager.LocalHostProvider;
            var host = new Host(new HostID(0x3304), "Console");
            manager.RegisterLocalHostProvider(new TestLocalHost { LocalHost = host });
            try
            {
                using (var container = new CompositionContainer(new TypeCatalog(typeof(LocalHostSpecifier))))
                {
                    var environment = container.GetExportedValue<ISpecifiesLocalHostEnvironment>();

                    Assert.Equal(host.Address.HostID, environment.LocalHostId);
                    Assert.Same(ConsoleSampleRateStatus.Instance, environment.SampleRateStatus);
                    Assert.Same(environment, container.GetExportedValue<ISpecifiesLocalHostEnvironment>());
                }
            }
            finally
            {
                typeof(LocalHostProviderManager).GetField("localHostProvider", BindingFlags.NonPublic | BindingFlags.Instance).SetValue(manager, formerProvider);
                PRIRORA.Tests.LocalIOGenericControl.InternalIOBootstrapTests.ViewerField.SetValue(null, viewerBefore);
            }
        }
    }
}
