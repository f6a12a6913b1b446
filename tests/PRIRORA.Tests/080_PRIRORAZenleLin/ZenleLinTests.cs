using System.Linq;
using PRIRORA.IODevice.Behaviours;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.ZenleLin;
using PRIRORA.ZenleLin.Annotations;
using Xunit;

namespace PRIRORA.Tests.ZenleLin
{
    public class ZenleLinTests
    {
        [Fact]
        public void GpioAndOwnershipArriveWithContractTwoPointZero()
        {
            var histories = VersioningExtensions.GetVersionedActionHistories<DeviceParameterId>();

            Assert.Equal(new[] { ContractVersions.PreContractsImplicitVersion, ContractVersions.VersionOnePointZero, ContractVersions.VersionTwoPointZero },
                new ZenleLinDeviceContractsAttribute().Versions);
            Assert.True(histories[DeviceParameterId.Name].ResolveVersion(ContractVersions.PreContractsImplicitVersion));
            Assert.False(histories[DeviceParameterId.GpioFitted].ResolveVersion(ContractVersions.VersionOnePointZero));
            Assert.True(histories[DeviceParameterId.GpioFitted].ResolveVersion(ContractVersions.VersionTwoPointZero));
            Assert.False(GpiOutputParameterId.OwnerName.IsPresentInVersion(ContractVersions.VersionOnePointZero));
            Assert.True(GpiOutputParameterId.State.IsPresentInVersion(ContractVersions.VersionOnePointZero));
            Assert.Equal(VersionedAction.Deprecate, new DeprecatedInZenleLinVersionTwoPointZeroAttribute().Action);
        }

        [Fact]
        public void GpioParametersMapOntoTheVendorsGpioParametersAndGpioIsReportedFitted()
        {
            var deviceIds = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, ParameterIdAttribute>();
            var outputIds = AttributeHelpers.GetFromEnumEntries<GpiOutputParameterId, ParameterIdAttribute>();

            Assert.Equal(ParameterId.GpioFitted, deviceIds[DeviceParameterId.GpioFitted].ParameterId);
            Assert.True(AttributeHelpers.GetFromEnumEntries<DeviceParameterId, BoolValueAttribute>()[DeviceParameterId.GpioFitted].Value);
            Assert.Equal(ParameterId.GpiState, AttributeHelpers.GetFromEnumEntries<GpiInputParameterId, ParameterIdAttribute>()[GpiInputParameterId.State].ParameterId);
            Assert.Equal(ParameterId.GpoState, outputIds[GpiOutputParameterId.State].ParameterId);
            Assert.Equal(new[] { ParameterId.Owner, ParameterId.Owner },
                new[] { outputIds[GpiOutputParameterId.OwnerName].ParameterId, outputIds[GpiOutputParameterId.LocalOwnership].ParameterId });
            Assert.Equal(ParameterId.EventCount, AttributeHelpers.GetFromEnumEntries<DiagnosticEventParameterId, ParameterIdAttribute>()[DiagnosticEventParameterId.Count].ParameterId);
        }
    }
}
