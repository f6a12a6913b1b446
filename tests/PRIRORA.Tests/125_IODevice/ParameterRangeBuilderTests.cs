using System;
using System.Collections.Generic;
using System.ComponentModel;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.IODevice.Control;
using PRIRORA.IODevice.Parameter;
using Xunit;

namespace PRIRORA.Tests.IODevice
{
    public class ParameterRangeBuilderTests
    {
        public sealed class BitFactory : ParameterFactory
        {
            private ushort m_next;

            protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
            {
                return new OneBitDeviceParameter((IParameterBitField)context.Host, m_next++, context.Name, false);
            }
        }

        public sealed class ReadOnlyBitFactory : ParameterFactory
        {
            protected override DeviceParameter Build(ParameterContext context, object[] behaviours)
            {
                return new ReadOnlyOneBitDeviceParameter((IParameterBitField)context.Host, 0, context.Name);
            }
        }

        public enum LookedUpParameters
        {
            [Factory(typeof(BitFactory))]
            Gain,

            [Factory(typeof(BitFactory))]
            Pad,
        }

        private sealed class PadLookup : ParameterFactoryLookup<LookedUpParameters>
        {
            protected override Dictionary<LookedUpParameters, Type> ParameterFactories { get; } =
                new Dictionary<LookedUpParameters, Type> { { LookedUpParameters.Pad, typeof(ReadOnlyBitFactory) } };
        }

        public enum TestParameters
        {
            [Factory(typeof(BitFactory))]
            Mute,

            [Factory(typeof(BitFactory)), ReadOnly(true)]
            Phantom,

            NoFactory,
        }

        public enum SnapshottedParameters
        {
            [Factory(typeof(BitFactory)), ReadOnly(false), Snapshotted]
            Level,
        }

        static ParameterRangeBuilderTests()
        {
            ParameterFactoryRepository.Instance.RegisterParameterFactories(new BitFactory(), new ReadOnlyBitFactory());
            ParameterFactoryRepository.Instance.RegisterParameterFactoryLookup(new PadLookup());
        }

        [Fact]
        public void BuildsOneParameterPerAttributedMemberWithItsBehaviours()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-r");

            var parameters = ParameterRangeBuilder.Instance.BuildParameters<TestParameters>(driver);

            Assert.Equal(3, parameters.Count);
            Assert.Equal(typeof(TestParameters) + ".Mute", parameters[TestParameters.Mute].Name);
            Assert.False(parameters[TestParameters.Mute].IsReadOnly);
            Assert.True(parameters[TestParameters.Phantom].IsReadOnly);
            Assert.Null(parameters[TestParameters.NoFactory]);
        }

        [Fact]
        public void RegisteredLookupReplacesTheFactoryNamedByTheAttribute()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-l");

            var parameters = ParameterRangeBuilder.Instance.BuildParameters<LookedUpParameters>(driver);

            Assert.IsType<OneBitDeviceParameter>(parameters[LookedUpParameters.Gain]);
            Assert.IsType<ReadOnlyOneBitDeviceParameter>(parameters[LookedUpParameters.Pad]);
        }

        [Fact]
        public void BuiltParametersCanBeCopiedIntoAList()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-c");

            var parameters = ParameterRangeBuilder.Instance.BuildParameters<TestParameters>(driver);
            var copied = new List<KeyValuePair<TestParameters, DeviceParameter>>(parameters);

            Assert.Equal(3, copied.Count);
            Assert.Same(parameters[TestParameters.Mute], copied.Find(p => p.Key == TestParameters.Mute).Value);
        }

        [Fact]
        public void ReadOnlyFalseDoesNotStopASnapshottedParameterFromBeingBuilt()
        {
            var driver = new TestDriver(new TestHost(), 0, "dev-s");

            var parameters = ParameterRangeBuilder.Instance.BuildParameters<SnapshottedParameters>(driver);

            Assert.True(parameters[SnapshottedParameters.Level].IsSnapshottable);
            Assert.False(parameters[SnapshottedParameters.Level].IsReadOnly);
        }
    }
}
