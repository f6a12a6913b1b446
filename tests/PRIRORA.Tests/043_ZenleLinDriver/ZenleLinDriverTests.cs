using System;
using System.Linq;
using System.Reflection;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using PRIRORA.ZenleLin;
using Xunit;

namespace PRIRORA.Tests.ZenleLinDriver
{
    /// <summary>
    /// Builds a Dante driver through the global driver factory, as the program does for a device it
    /// finds or is told of, and integrates it into the program's environment: the net manager, the
    /// messaging gateway its ConMon host builds its device with, and the local ConMon client
    /// (unconnected: the drivers stay offline).
    /// </summary>
    internal static class DriverBed
    {
        public static PriroraDanteDeviceDriver Integrate(Type driverType, int index)
        {
            Assert.NotNull(global::PRIRORA.Tests.TempestDanteIODevice.ParameterFactoryBuilderTests.bootstrap.Value);
            global::PRIRORA.Tests.DanteDotNet.DanteTestBed.Start();
            var environment = new global::PRIRORA.Tests.IODevice.TestEnvironment();
            environment.Services.Register(global::PRIRORA.Tests.WelveZoDevice.DeviceBed.Gateway);
            environment.Services.Register(new PRIRORA.DanteDotNet.ConMon.Client(
                new PRIRORA.DanteDotNet.ConMon.ClientConfig("driverbed-client-" + index, PRIRORA.DanteDotNet.ConMon.VendorMessageHandlerCollection.Instance, null),
                PRIRORA.DanteDotNet.DapiEnvironmentAccessor.Instance.DapiEnvironment, PRIRORA.DanteDotNet.DanteAPI.DanteRuntime));

            var driver = (PriroraDanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance)
                .GetOrBuildDevice(index, GlobalDanteDeviceDriversFactory.Instance, driverType, DeviceOrigin.Forced);
            Assert.True(driver.IntegrateIntoEnvironment(environment));
            return driver;
        }
    }

    /// <summary>
    /// The driver as the server joins it: composed by its DriverComposer, its drivers built by the
    /// global Dante driver factory and integrated into an environment.
    /// </summary>
    public class ZenleLinDriverTests
    {
        private static readonly Assembly driverAssembly = typeof(global::PRIRORA.ZenleLin.Driver.DriverComposer).Assembly;

        // The composer registers the driver factories and parameter lookups with process-wide
        // registries, which refuse a second registration; so the driver is composed once.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            global::PRIRORA.ZenleLin.Driver.DriverComposer.ComposeDriver();
            return true;
        });

        private static Type DriverType(string name) => driverAssembly.GetType("PRIRORA.ZenleLin.Driver." + name);

        private static PriroraDanteDeviceDriver Integrate(string driverName, int index)
        {
            Assert.True(composed.Value);
            return DriverBed.Integrate(DriverType(driverName), index);
        }

        private static DanteDeviceIO<GpiOutputParameterId>[] Gpos(PriroraDanteDeviceDriver driver) =>
            driver.GetDeviceIOCollection(SubHostId.Gpi).Outputs.Cast<DanteDeviceIO<GpiOutputParameterId>>().ToArray();

        [Fact]
        public void ComposingTheDriverRegistersTheZenleLinAndTheZenleLinSrcDrivers()
        {
            Assert.True(composed.Value);
            var classifications = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications;

            var zenleLin = Assert.IsAssignableFrom<DanteDeviceClassification>(classifications.Single(pair => pair.Value == DriverType("ZenleLinDeviceDriver")).Key);
            var src = Assert.IsAssignableFrom<DanteDeviceClassification>(classifications.Single(pair => pair.Value == DriverType("ZenleLinSrcDeviceDriver")).Key);

            Assert.Equal(new[] { "ZenleLin", "PRIRORA-SysT-ZenleLin", "PRIRORA" }, new[] { zenleLin.Name, zenleLin.DefaultName, zenleLin.ManufacturerId });
            Assert.Equal(new[] { "ZenleLin SRC", "PRIRORA-SysT-ZenleLin-SRC", "PRIRORA" }, new[] { src.Name, src.DefaultName, src.ManufacturerId });
            // One model id each, so a browsed device matches one of the two.
            Assert.Equal(new byte[] { 0, 0, 0, 0, 6, 45, 21, 17 }, zenleLin.ModelIds.Single().Bytes);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 6, 45, 147, 33 }, src.ModelIds.Single().Bytes);
        }

        [Fact]
        public void AnIntegratedZenleLinHasItsGpiChannelsPsusAndOneDiagnosticEventPerEventId()
        {
            var driver = Integrate("ZenleLinDeviceDriver", 61);

            var gpi = driver.GetDeviceIOCollection(SubHostId.Gpi);
            Assert.Equal(12, gpi.Inputs.OfType<DanteDeviceIO<GpiInputParameterId>>().Count());
            Assert.Equal(12, Gpos(driver).Length);
            Assert.Equal(2, driver.GetDeviceIOCollection(SubHostId.Psu).Inputs.Count());

            var events = driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents).Inputs.Cast<DanteDeviceIO<DiagnosticEventParameterId>>().ToArray();
            Assert.Equal(Enum.GetValues(typeof(EventId)).Length, events.Length);
            Assert.All(events, diagnosticEvent => Assert.IsType<EventCountDeviceParameter>(diagnosticEvent.GetDeviceParameter<EventCountDeviceParameter>(DiagnosticEventParameterId.Count)));
            Assert.Equal("unknown event", events[0].ToString());
        }

        [Fact]
        public void AnIntegratedZenleLinSrcHasItsGpiChannelsButNoDiagnosticEvents()
        {
            var driver = Integrate("ZenleLinSrcDeviceDriver", 62);

            Assert.Equal(12, Gpos(driver).Length);
            Assert.Null(driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents));
        }

        [Fact]
        public void TheGpioFittedSwitchConnectsTheGpiSubHostUnlessItIsEnabledAndOff()
        {
            var driver = Integrate("ZenleLinSrcDeviceDriver", 63);
            var gpioFitted = driver.DependancyOrderedParameters.OfType<SwitchDeviceParameter>().Single();
            var gpiSubHost = driver.GetDeviceIOCollection(SubHostId.Gpi).SubHost;

            // The offline device has told no contract version, so its 2.0 switch is not enabled yet.
            Assert.False(gpioFitted.IsEnabled);
            Assert.True(gpioFitted.ProcessNativeValue((object)false, false));
            Assert.True(gpiSubHost.IsConnected);

            gpioFitted.IsEnabled = true;
            Assert.False(gpiSubHost.IsConnected);

            Assert.True(gpioFitted.ProcessNativeValue((object)true, false));
            Assert.True(gpiSubHost.IsConnected);
        }

        [Fact]
        public void EveryGpoIsOwnableAndTheGpoOwnershipMacrosActOnAllOfThem()
        {
            var driver = Integrate("ZenleLinDeviceDriver", 64);
            var gpos = Gpos(driver);
            var release = driver.DependancyOrderedParameters.OfType<ReleaseAllOwnedDomainsDeviceParameter>().Single();

            Assert.All(gpos, gpo => Assert.Equal(DomainId.Gpo, gpo.OwnershipDomainId));
            // Nothing is owned here, so releasing has nothing to do; the macros know every GPO.
            Assert.True(release.IsReadOnly);

            var otherHost = new Owner(new OwnerId(0x4321UL), new OwnerName("OtherDesk"), 0);
            var state = ((IOwnable)gpos[5]).OwnershipContext.LocalOwnershipStateParameter;
            Assert.Same(gpos[5].GetDeviceParameter<LocalOwnershipStateDeviceParameter>(GpiOutputParameterId.LocalOwnership), state);
            state.ProcessNativeValue(otherHost);

            Assert.Equal(OwnershipState.OtherHost, state.FormattedValue);
            Assert.True(gpos[5].GetDeviceParameter<SwitchDeviceParameter>(GpiOutputParameterId.State).IsReadOnly);
        }
    }
}
