using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.ANI22;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using Xunit;
using Ani22DeviceDriver = PRIRORA.ANI22.Driver.DeviceDriver;

namespace PRIRORA.Tests.ANI22Driver
{
    public class DriverComposerTests
    {
        private sealed class OtherAnalogueInputLookup : ParameterFactoryLookup<AnalogueInputParameterId>
        {
            protected override Dictionary<AnalogueInputParameterId, Type> ParameterFactories { get; } =
                new Dictionary<AnalogueInputParameterId, Type>();
        }

        [Fact]
        public void TheComposerRegistersTheAni22DriverItsParameterLookupsAndSnapshotTypes()
        {
            // The program's MEF container creates the early bootstrap component once.
            new PRIRORA.ANI22.Driver.DriverComposer();

            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => pair.Value == typeof(Ani22DeviceDriver));
            var classification = Assert.IsAssignableFrom<DanteDeviceClassification>(entry.Key);
            Assert.Equal("ANI22", classification.Name);
            Assert.Equal("Renvelia-ANI22", classification.DefaultName);
            Assert.Equal(new byte[] { 0, 0, 0, 0, 0, 0, 0, 20 }, classification.ModelIds.Single().Bytes);

            var driver = ((ICreatesDeviceDrivers)GlobalDanteDeviceDriversFactory.Instance)
                .CreateDeviceDriver(typeof(Ani22DeviceDriver), DanteDevicesHost.Instance, 31);
            Assert.IsType<Ani22DeviceDriver>(driver);
            // Without a connection address there is no configuration to save.
            Assert.False(((Ani22DeviceDriver)driver).HasConfigData);

            Assert.Contains(typeof(AnalogueInputParameterId), Snapshot.GetKnownTypes());
            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherAnalogueInputLookup()));
        }
    }
}
