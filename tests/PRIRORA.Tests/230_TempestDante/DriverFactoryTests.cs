using System;
using PRIRORA.IODevice;
using PRIRORA.Severity;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    internal sealed class TestUnitClassification : PriroraDeviceClassification
    {
        public TestUnitClassification(string name) : base(name) { }
    }

    internal class TestUnitDriver : PriroraDanteDeviceDriver
    {
        private static readonly SeverityTraceSource s_trace = new SeverityTraceSource("Tests.TempestDanteIODevice.TestUnitDriver");

        public TestUnitDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { }

        public override SeverityTraceSource Trace => s_trace;

        public override SeverityTraceSource InfoTrace => s_trace;

        public string ManufacturerIdToMatch => CompatibleManufacturerId;
    }

    internal sealed class SecondTestUnitDriver : TestUnitDriver
    {
        public SecondTestUnitDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { }
    }

    internal sealed class TestUnitDriverFactory<TDriver> : DeviceDriverFactory where TDriver : TestUnitDriver
    {
        private readonly DanteDeviceClassification classification;
        private readonly Func<IHostsDevices, ushort, TDriver> create;

        public TestUnitDriverFactory(DanteDeviceClassification classification, Func<IHostsDevices, ushort, TDriver> create)
        {
            this.classification = classification;
            this.create = create;
        }

        public override DanteDeviceClassification DeviceClassification => classification;

        public override Type DeviceType => typeof(TDriver);

        protected override DeviceDriverBase CreateDevice(IHostsDevices host, ushort indexOnHost) => create(host, indexOnHost);
    }

    public class GlobalDanteDeviceDriversFactoryTests
    {
        [Fact]
        public void ARegisteredFactoryBuildsItsDriverWithTheFactorysClassification()
        {
            var classification = new TestUnitClassification("H230.TestUnit.Build");
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new TestUnitDriverFactory<TestUnitDriver>(classification, (h, i) => new TestUnitDriver(h, i)));

            Assert.Equal(typeof(TestUnitDriver), GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications[classification]);
            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(TestUnitDriver), DanteDevicesHost.Instance, 3) as TestUnitDriver;

            Assert.NotNull(driver);
            Assert.Same(classification, driver.DanteDeviceClassification);
            Assert.Equal((ushort)3, driver.IndexOnHost);
            Assert.NotNull(driver.ConMonDeviceHost);
            Assert.Equal("PRIRORA", driver.ManufacturerIdToMatch);
        }

        [Fact]
        public void ADriverTypeWithoutAFactoryBuildsNothing()
        {
            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(string), DanteDevicesHost.Instance, 1);

            Assert.Null(driver);
        }

        [Fact]
        public void RegisteringTheSameFactoryTwiceKeepsOneEntry()
        {
            var classification = new TestUnitClassification("H230.TestUnit.Twice");
            var factory = new TestUnitDriverFactory<SecondTestUnitDriver>(classification, (h, i) => new SecondTestUnitDriver(h, i));
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactories(factory, factory);

            Assert.Equal(typeof(SecondTestUnitDriver), GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications[classification]);
        }

        [Fact]
        public void AClassificationRegistersItselfOnceWithTheDevicesHost()
        {
            var classification = new TestUnitClassification("H230.TestUnit.Host");
            DanteDevicesHost.Instance.RegisterSupportedClassification(classification);

            Assert.Single(DanteDevicesHost.Instance.SupportedClassifications, c => ReferenceEquals(c, classification));
            Assert.True(classification.IsGeneric);
        }
    }
}
