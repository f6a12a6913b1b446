using System;
using System.Collections.Generic;
using System.Linq;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Snapshotting;
using PRIRORA.MixedFormatStageBox;
using Xunit;

namespace PRIRORA.Tests.MixedFormatStageBoxDriver
{
    public class DriverComposerTests
    {
        // The composer registers its lookups with the process-wide repository, which refuses a
        // second registration, so it runs once for all tests here.
        internal static readonly Lazy<bool> composed = new Lazy<bool>(() =>
        {
            global::PRIRORA.MixedFormatStageBox.Driver.DriverComposer.ComposeDriver();
            return true;
        });

        private sealed class OtherGpioInputLookup : ParameterFactoryLookup<GpioInputParameterId>
        {
            protected override Dictionary<GpioInputParameterId, Type> ParameterFactories { get; } =
                new Dictionary<GpioInputParameterId, Type>();
        }

        private sealed class OtherAnalogueInputWithMicLookup : ParameterFactoryLookup<AnalogueInputWithMicParameterId>
        {
            protected override Dictionary<AnalogueInputWithMicParameterId, Type> ParameterFactories { get; } =
                new Dictionary<AnalogueInputWithMicParameterId, Type>();
        }

        [Fact]
        public void ComposeDriverMakesTheParameterIdsKnownToSnapshotsAndRegistersTheirFactoryLookups()
        {
            Assert.True(composed.Value);

            var known = Snapshot.GetKnownTypes().ToArray();
            Assert.Contains(typeof(DeviceParameterId), known);
            Assert.Contains(typeof(AnalogueInputWithMicParameterId), known);
            Assert.Contains(typeof(GpioOutputWithoutOwnershipParameterId), known);

            // The GPIO input and mic input ids already have the driver's lookups, so another one is refused.
            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherGpioInputLookup()));
            Assert.Throws<ArgumentException>(() =>
                ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new OtherAnalogueInputWithMicLookup()));
        }
    }
}
