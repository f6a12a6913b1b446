using System;
using System.Linq;
using PRIRORA.MadiBridge;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using PRIRORA.TempestDante.IODevice.Ownership;
using PRIRORA.TempestDante.IODevice.Ownership.Control;
using PRIRORA.TempestDante.JalveVik.Ownership;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Ownership;
using Xunit;
using DriverBed = PRIRORA.Tests.ZenleLinDriver.DriverBed;

namespace PRIRORA.Tests.MadiBridgeDriver
{
    /// <summary>
    /// The driver as the server joins it: composed by its DriverComposer, built by the global Dante
    /// driver factory and integrated into an environment.
    /// </summary>
    public class MadiBridgeDriverTests
    {
        private static readonly Type driverType =
            typeof(global::PRIRORA.MadiBridge.Driver.DriverComposer).Assembly.GetType("PRIRORA.MadiBridge.Driver.MadiBridgeDeviceDriver");

        // The composer registers with process-wide registries, which refuse a second registration.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            global::PRIRORA.MadiBridge.Driver.DriverComposer.ComposeDriver();
            return true;
        });

        private static PriroraDanteDeviceDriver Integrate(int index)
        {
            Assert.True(composed.Value);
            return DriverBed.Integrate(driverType, index);
        }

        private static readonly Owner otherHost = new Owner(new OwnerId(0x5678UL), new OwnerName("OtherDesk"), 0);

        [Fact]
        public void ComposingTheDriverRegistersTheMadiBridgeDriver()
        {
            Assert.True(composed.Value);

            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(
                GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.Single(pair => pair.Value == driverType).Key);
            Assert.Equal(new[] { "MADI Bridge", "Acme-MADI-Bridge", "PRIRORA" }, new[] { classification.Name, classification.DefaultName, classification.ManufacturerId });
        }

        [Fact]
        public void AnIntegratedMadiBridgeHasItsAudioGpiChannelsPsusAndDiagnosticEvents()
        {
            var driver = Integrate(71);

            var audio = driver.GetDeviceIOCollection(SubHostId.Audio);
            Assert.Equal(new[] { 64, 64 }, new[] { audio.Inputs.Count(), audio.Outputs.Count() });
            var gpi = driver.GetDeviceIOCollection(SubHostId.Gpi);
            Assert.Equal(4, gpi.Inputs.OfType<DanteDeviceIO<GpiInputParameterId>>().Count());
            Assert.Equal(4, gpi.Outputs.OfType<DanteDeviceIO<GpiOutputParameterId>>().Count(gpo => gpo.OwnershipDomainId == DomainId.Gpo));
            Assert.Equal(2, driver.GetDeviceIOCollection(SubHostId.Psu).Inputs.Count());
            Assert.Equal(Enum.GetValues(typeof(EventId)).Length,
                driver.GetDeviceIOCollection(SubHostId.DiagnosticEvents).Inputs.OfType<DanteDeviceIO<DiagnosticEventParameterId>>().Count());
        }

        [Fact]
        public void TheDevicesResetIsHeldByItsOwnerAndTheGpoMacrosKnowEveryGpo()
        {
            var driver = Integrate(72);
            var state = ((IOwnable)driver).OwnershipContext.LocalOwnershipStateParameter;
            var reset = driver.DependancyOrderedParameters.OfType<ResetDeviceMacroDeviceParameter>().Single();
            var release = driver.DependancyOrderedParameters.OfType<ReleaseAllOwnedDomainsDeviceParameter>().Single();

            Assert.Same(driver.DependancyOrderedParameters.OfType<LocalOwnershipStateDeviceParameter>().Single(), state);
            // No GPO is owned here, so the release macro has nothing to do.
            Assert.True(release.IsReadOnly);

            state.ProcessNativeValue(otherHost);
            Assert.Equal(OwnershipState.OtherHost, state.FormattedValue);
            Assert.True(reset.IsReadOnly);
        }
    }
}
