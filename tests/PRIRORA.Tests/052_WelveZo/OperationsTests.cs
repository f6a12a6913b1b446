using System;
using System.Linq;
using System.Reflection;
using SolteRen;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Implementation;
using PRIRORA.WelveZo.Implementation.Operations;
using PRIRORA.WelveZo.Ownership;
using Xunit;
using Result = PRIRORA.WelveZo.Implementation.Operations.Result;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.Tests.WelveZoImplementation
{
    public class OperationsTests
    {
        [Fact]
        public void OperationsAreFoundByOpCodeAndByType()
        {
            Operation byCode;
            Operation byType;

            Assert.True(OperationContainer.Instance.TryGetOperation(3u, out byCode));
            Assert.True(OperationContainer.Instance.TryGetOperation(typeof(UpdateParameterOperation), out byType));
            Assert.Same(byType, byCode);
            Assert.True(byCode.SupportsMultiPartMessaging);
            Assert.False(OperationContainer.Instance.TryGetOperation(99u, out byCode));
            Assert.Equal(new uint[] { 0, 1, 2, 3, 4, 5, 6 }, OperationContainer.Instance.Select(op => op.OpCode).OrderBy(c => c));
        }

        [Fact]
        public void ParameterOperationsStateWhatTheirParcelsCarry()
        {
            Assert.False(new RequestParameterOperation().ContainsParameterData);
            Assert.Equal(Result.Get, new RequestParameterOperation().DefaultResult);
            Assert.True(new SetParameterOperation().ContainsParameterData);
            Assert.False(new SetParameterOperation().ContainsResultCode);
            Assert.True(new UpdateParameterOperation().ContainsResultCode);
        }

        [Fact]
        public void ArgumentsRejectMissingStatesForGetSetAndUpdate()
        {
            Assert.Throws<ArgumentNullException>(() => new Arguments(Result.Get, (ParameterStateCollection[])null));
            Assert.Throws<ArgumentException>(() => new Arguments(Result.Set,
                new[] { new ParameterStateCollection(ParameterId.MicGain, new ParameterData[] { null }) }));

            var none = new Arguments(Result.BadChecksum, (ParameterStateCollection[])null);
            Assert.Null(none.ParameterStates);
            Assert.Equal("Bad checksum.", none.ToString());
        }

        [Fact]
        public void ArgumentsRejectANullCollectionForSetAndUpdate()
        {
            Assert.Throws<ArgumentException>(() => new Arguments(Result.Set, new ParameterStateCollection[] { null }));
            Assert.Throws<ArgumentException>(() => new Arguments(Result.Update, new ParameterStateCollection[] { null }));
        }

        [Fact]
        public void ArgumentsHandOutACopyOfTheirStates()
        {
            var arguments = new Arguments(Result.Set, ParameterId.MicGain, 3.5f);
            var states = arguments.ParameterStates;
            states[0] = null;

            Assert.NotNull(arguments.ParameterStates[0]);
            Assert.Equal(3.5f, arguments.ParameterStates[0].States.Single().State);
        }
    }

    public class ParameterDataTests
    {
        [Fact]
        public void ComponentIdsFollowChannelOrOwnershipDomain()
        {
            var plain = new ParameterData(true).BuildComponentId(ParameterId.DeviceProtect);
            var channel = new ParameterChannelData(4u, 1.5f).BuildComponentId(ParameterId.MicGain);
            var noChannel = new ParameterChannelData((uint?)null, 1.5f).BuildComponentId(ParameterId.MicGain);
            var domain = new OwnershipDomainData(new Domain(DomainId.AnalogueInputChannel, 2, 1), null)
                .BuildComponentId(ParameterId.Owner);

            Assert.Equal(0u, plain.Channel);
            Assert.Equal(4u, channel.Channel);
            Assert.Equal(new ComponentId(ParameterId.MicGain), noChannel);
            Assert.True(domain.OwnershipDomainIdApplies);
            Assert.Equal(DomainId.AnalogueInputChannel, domain.OwnershipDomainId);
            Assert.Equal(2u, domain.Channel);
            Assert.NotEqual(new ComponentId(ParameterId.Owner, 2u), domain);
        }

        [Fact]
        public void CollectionsOfOneParameterMerge()
        {
            var first = new ParameterStateCollection(ParameterId.MicGain, new[] { new ParameterChannelData(1u, 1f) });
            var second = new ParameterStateCollection(ParameterId.MicGain, new[] { new ParameterChannelData(2u, 2f) });

            var merged = first.Merge(second);

            Assert.Equal(new object[] { 1f, 2f }, merged.States.Select(s => s.State));
            Assert.Same(first, first.Merge(new ParameterStateCollection(ParameterId.MicGain)));
            Assert.Null(first.Merge(new ParameterStateCollection(ParameterId.LineGain, second.States)));
        }
    }

    public class ProtocolVersioningTests
    {
        [Fact]
        public void TheProtocolVersionDecidesTheHeaderFields()
        {
            Assert.True(ProtocolVersioning.VersionHasLegacyParameterVersioning(ProtocolVersions.InitialVersion));
            Assert.False(ProtocolVersioning.VersionHasLegacyParameterVersioning(new Version(0, 1)));
            Assert.False(ProtocolVersioning.VersionHasDeviceContractVersioning(new Version(0, 9)));
            Assert.True(ProtocolVersioning.VersionHasDeviceContractVersioning(ProtocolVersions.VersionOne));
            Assert.True(ProtocolVersioning.VersionIsComprehensible(new Version(1, 9)));
            Assert.False(ProtocolVersioning.VersionIsComprehensible(new Version(2, 0)));
        }

        [Fact]
        public void CommsContractsCompareBothVersions()
        {
            var device = new Version(1, 2);
            var lowest = CommsContract.BuildWithLowestSupportedProtocolVersion(device);

            Assert.Equal(ProtocolVersions.InitialVersion, lowest.ProtocolVersion);
            Assert.Equal(ProtocolVersions.VersionOneDotFour,
                CommsContract.BuildWithHighestSupportedProtocolVersion(device).ProtocolVersion);
            Assert.Equal(new CommsContract(ProtocolVersions.InitialVersion, device), lowest);
            Assert.NotEqual(new CommsContract(device, ProtocolVersions.InitialVersion), lowest);
        }
    }

    public class OwnerIdExtensionsTests
    {
        [Fact]
        public unsafe void AnOwnerIdIsTheDanteDeviceIdReadBigEndian()
        {
            var native = new dante_instance_id { process_id = 9 };
            for (var i = 0; i < 8; i++)
            {
                native.device_id.data[i] = (byte)(i + 1);
            }
            var instanceId = (InstanceId)typeof(InstanceId)
                .GetConstructor(BindingFlags.NonPublic | BindingFlags.Instance, null, new[] { typeof(dante_instance_id) }, null)
                .Invoke(new object[] { native });

            Assert.Equal(new OwnerId(0x0102030405060708UL), instanceId.ToOwnerId());
            Assert.Null(((InstanceId)null).ToOwnerId());
        }
    }
}
