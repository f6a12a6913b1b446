using System;
using System.ComponentModel.Composition.Hosting;
using System.Linq;
using PRIRORA.CmdInterp;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Diagnostics;
using PRIRORA.Tests.CmdInterp;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    /// <summary>
    /// The supported classifications command as the Dante I/O diagnostics level takes it (an exported
    /// device command), added to a level of the tests' own interpreter.
    /// </summary>
    [Collection("Console")]
    public class SupportedClassificationsCommandTests
    {
        private static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            var commandType = typeof(DanteDevicesHost).Assembly.GetType("PRIRORA.TempestDante.IODevice.Diagnostics.SupportedClassificationsCommand");
            var container = new CompositionContainer(new TypeCatalog(commandType));
            var command = container.GetExportedValues<IDeviceCommand>().Single();
            Singleton<Interp>.Instance.FindOrAddLevel("H230TEST", "The Dante I/O device commands under test.").AddCmd(command.BuildCmd());
            return true;
        });

        [Fact]
        public void ListsEachRegisteredClassificationWithTheNamespaceOfItsDriver()
        {
            var classification = new TestUnitClassification("H230.TestUnit.Supported");
            GlobalDanteDeviceDriversFactory.Instance.RegisterDeviceDriverFactory(new TestUnitDriverFactory<SupportedTestUnitDriver>(classification, (h, i) => new SupportedTestUnitDriver(h, i)));
            Assert.True(composed.Value);

            var output = InterpTests.RunLines(interp => interp.CmdInterpLoop(), "H230TEST.SUPportedCLaSsifications");

            Assert.Contains("\"H230.TestUnit.Supported\" = PRIRORA.Tests.TempestDanteIODevice", output);
        }

        // A driver type of its own: the factories are found by driver type, and another test registers TestUnitDriver.
        private sealed class SupportedTestUnitDriver : TestUnitDriver
        {
            public SupportedTestUnitDriver(IHostsDevices host, ushort indexOnHost) : base(host, indexOnHost) { }
        }
    }

    public class ParameterFactoryLookupBuilderTests
    {
        private static readonly Lazy<ParameterFactoryLookupBuilder> bootstrap =
            new Lazy<ParameterFactoryLookupBuilder>(() => new ParameterFactoryLookupBuilder());

        [Fact]
        public void TheBootstrapRegistersTheFanPsuAndTemperatureLookupsSoAnotherForTheFanIsRefused()
        {
            Assert.NotNull(bootstrap.Value);

            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new FanLookup()));
        }

        private sealed class FanLookup : ParameterFactoryLookup<FanParameterId>
        {
            protected override System.Collections.Generic.Dictionary<FanParameterId, Type> ParameterFactories { get; } =
                new System.Collections.Generic.Dictionary<FanParameterId, Type>();
        }
    }
}
