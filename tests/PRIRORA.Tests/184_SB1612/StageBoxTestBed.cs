using System;
using System.Linq;
using PRIRORA.DanteDotNet;
using PRIRORA.IODevice;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Client = PRIRORA.DanteDotNet.ConMon.Client;
using ClientConfig = PRIRORA.DanteDotNet.ConMon.ClientConfig;
using VendorMessageHandlerCollection = PRIRORA.DanteDotNet.ConMon.VendorMessageHandlerCollection;

namespace PRIRORA.Tests.SB_16_12_Driver
{
    /// <summary>
    /// Builds a stage box driver through the global Dante driver factory, as the program does for
    /// a forced or offline device, and integrates it into an environment with the net manager, the
    /// RenraTro gateway and a ConMon client of the Dante stand-in, so that its IO is built.
    /// </summary>
    internal static class StageBoxTestBed
    {
        private static readonly Lazy<IEnvironment> environment = new Lazy<IEnvironment>(() =>
        {
            Assert(global::PRIRORA.Tests.TempestDanteIODevice.ParameterFactoryBuilderTests.bootstrap.Value != null);
            global::PRIRORA.Tests.DanteDotNet.DanteTestBed.Start();
            var testEnvironment = new global::PRIRORA.Tests.IODevice.TestEnvironment();
            testEnvironment.Services.Register(global::PRIRORA.Tests.WelveZoDevice.DeviceBed.Gateway);
            testEnvironment.Services.Register(new Client(new ClientConfig("stagebox-client", VendorMessageHandlerCollection.Instance, null),
                DapiEnvironmentAccessor.Instance.DapiEnvironment, DanteAPI.DanteRuntime));
            return testEnvironment;
        });

        private static void Assert(bool condition)
        {
            if (!condition)
                throw new InvalidOperationException();
        }

        public static Type DriverType(string classificationName) =>
            GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications.Single(pair => pair.Key.Name == classificationName).Value;

        public static DanteDeviceDriver Integrated(Lazy<bool> composed, string classificationName, int index)
        {
            Assert(composed.Value);
            var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance)
                .GetOrBuildDevice(index, GlobalDanteDeviceDriversFactory.Instance, DriverType(classificationName), DeviceOrigin.Forced);
            driver.IntegrateIntoEnvironment(environment.Value);
            return driver;
        }
    }
}
