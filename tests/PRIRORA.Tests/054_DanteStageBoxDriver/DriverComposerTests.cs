using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.DanteStageBox;
using PRIRORA.IODevice;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.TempestDante.IODevice;
using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.IODevice.Control;
using Xunit;

namespace PRIRORA.Tests.DanteStageBoxDriver
{
    public class DriverComposerTests
    {
        internal const string EightInOut = "8 I/O Dante Stage Box";
        internal const string CompensatedEightInOut = "8 I/O Dante Stage Box (Compensated)";
        internal const string SixteenIn = "16 In Dante Stage Box";
        internal const string CompensatedSixteenIn = "16 In Dante Stage Box (Compensated)";

        // The composer registers its factories, lookups and driver factories with process-wide
        // registries, which refuse a second registration, so it runs once for all tests here.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            Assert.NotNull(global::PRIRORA.Tests.TempestDanteIODevice.ParameterFactoryBuilderTests.bootstrap.Value);
            global::PRIRORA.DanteStageBox.Driver.DriverComposer.ComposeDriver();
            return true;
        });

        // A device is integrated into the program's environment: the net manager, the ConMon
        // client and the gateway of the console's own ConMon protocol, which the stage boxes speak.
        private static readonly Lazy<PRIRORA.Tests.IODevice.TestEnvironment> environment =
            new Lazy<PRIRORA.Tests.IODevice.TestEnvironment>(() =>
            {
                var bed = new PRIRORA.Tests.WelveZoDevice.DeviceBed(false);
                var testEnvironment = new PRIRORA.Tests.IODevice.TestEnvironment();
                testEnvironment.Services.Register(PRIRORA.Tests.WelveZoDevice.DeviceBed.Gateway);
                testEnvironment.Services.Register(bed.Client);
                return testEnvironment;
            });

        private static KeyValuePair<DanteDeviceClassification, Type> Registered(string classificationName)
        {
            Assert.True(composed.Value);
            var entry = GlobalDanteDeviceDriversFactory.Instance.SupportedClassifications
                .Single(pair => ((DanteDeviceClassification)pair.Key).Name == classificationName);
            return new KeyValuePair<DanteDeviceClassification, Type>((DanteDeviceClassification)entry.Key, entry.Value);
        }

        /// <summary>
        /// Builds the driver of a model through the composed global factory, as the program does for
        /// a device it finds, and integrates it; each test uses its own index on the shared host.
        /// </summary>
        internal static DanteDeviceDriver Integrate(string classificationName, int indexOnHost)
        {
            var driver = (DanteDeviceDriver)new DeviceBuilder(DanteDevicesHost.Instance).GetOrBuildDevice(
                indexOnHost, GlobalDanteDeviceDriversFactory.Instance, Registered(classificationName).Value, DeviceOrigin.Forced);
            Assert.True(driver.IntegrateIntoEnvironment(environment.Value));
            return driver;
        }

        [Fact]
        public void ComposeDriverRegistersAFactoryForEachOfTheFourStageBoxModels()
        {
            var eightInOut = Registered(EightInOut);
            var compensatedEightInOut = Registered(CompensatedEightInOut);
            var sixteenIn = Registered(SixteenIn);
            var compensatedSixteenIn = Registered(CompensatedSixteenIn);

            Assert.Equal("PRIRORA-NetIO-SBi8o8", eightInOut.Key.DefaultName);
            Assert.Equal("PRIRORA-NetIO-SBi8o8-Comp", compensatedEightInOut.Key.DefaultName);
            Assert.Equal("PRIRORA-NetIO-SBi16", sixteenIn.Key.DefaultName);
            Assert.Equal("PRIRORA-NetIO-SBi16-Comp", compensatedSixteenIn.Key.DefaultName);

            // Both 8 I/O models answer to one model id and both 16 input models to another.
            var eightInOutModel = new byte[] { 0, 0, 0, 0, 0, 0x0B, 0x17, 0x8B };
            var sixteenInModel = new byte[] { 0, 0, 0, 0, 0, 0x0B, 0x17, 0x8C };
            Assert.Equal(eightInOutModel, eightInOut.Key.ModelIds.Single().Bytes);
            Assert.Equal(eightInOutModel, compensatedEightInOut.Key.ModelIds.Single().Bytes);
            Assert.Equal(sixteenInModel, sixteenIn.Key.ModelIds.Single().Bytes);
            Assert.Equal(sixteenInModel, compensatedSixteenIn.Key.ModelIds.Single().Bytes);

            Assert.Equal(4, new[] { eightInOut.Value, compensatedEightInOut.Value, sixteenIn.Value, compensatedSixteenIn.Value }.Distinct().Count());
        }

        private sealed class OtherDeviceLookup : ParameterFactoryLookup<DeviceParameterId>
        {
            protected override Dictionary<DeviceParameterId, Type> ParameterFactories { get; } =
                new Dictionary<DeviceParameterId, Type>();
        }

        [Fact]
        public void ComposeDriverMakesTheIdsKnownToSnapshotsAndRegistersTheLookupsAndTheResetFactory()
        {
            Assert.True(composed.Value);

            var known = Snapshot.GetKnownTypes().ToArray();
            Assert.Contains(typeof(DeviceParameterId), known);
            Assert.Contains(typeof(AnalogueInputParameterId), known);
            Assert.Contains(typeof(GpiOutputParameterId), known);

            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherDeviceLookup()));

            // The inputs' gain compensation resets are built by the part's own factory, which the
            // builder finds only because the composer registers it.
            var inputParameters = ParameterRangeBuilder.Instance.BuildParameters<AnalogueInputParameterId>(
                new global::PRIRORA.Tests.TempestDanteIODevice.ParameterHost());
            Assert.IsType<ResetGainCompensationDeviceParameter<AnalogueInputParameterId>>(inputParameters[AnalogueInputParameterId.ResetMicGainCompensation]);
            Assert.IsType<ResetGainCompensationDeviceParameter<AnalogueInputParameterId>>(inputParameters[AnalogueInputParameterId.ResetLineGainCompensation]);
        }
    }
}
