using System.Linq;
using PRIRORA.MadiBridge;
using PRIRORA.MadiBridge.Annotations;
using PRIRORA.TempestDante.JalveVik.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using Xunit;

namespace PRIRORA.Tests.MadiBridge
{
    public class MadiBridgeTests
    {
        [Fact]
        public void OwnershipArrivesWithContractOnePointZeroWhileTheResetPredatesContracts()
        {
            var histories = VersioningExtensions.GetVersionedActionHistories<DeviceParameterId>();
            var gpoMacros = AttributeHelpers.GetFromEnumEntries<DeviceParameterId, GpoOwnershipMacroAttribute>()
                .Where(entry => entry.Value != null).Select(entry => entry.Key).OrderBy(id => id).ToArray();

            Assert.Equal(new[] { ContractVersions.PreContractsImplicitVersion, ContractVersions.VersionOnePointZero },
                new MadiBridgeDeviceContractsAttribute().Versions);
            Assert.False(histories[DeviceParameterId.OwnerName].ResolveVersion(ContractVersions.PreContractsImplicitVersion));
            Assert.True(histories[DeviceParameterId.OwnerName].ResolveVersion(ContractVersions.VersionOnePointZero));
            Assert.True(histories[DeviceParameterId.DeviceReset].ResolveVersion(ContractVersions.PreContractsImplicitVersion));
            Assert.False(DiagnosticEventParameterId.Count.IsPresentInVersion(ContractVersions.PreContractsImplicitVersion));
            Assert.Equal(new[] { DeviceParameterId.OwnAllUnownedGpos, DeviceParameterId.OwnOrTakeAllGpos, DeviceParameterId.ReleaseAllOwnedGpos }, gpoMacros);
            Assert.Equal(VersionedAction.Deprecate, new DeprecatedInMadiBridgeVersionOnePointZeroAttribute().Action);
        }

        [Fact]
        public void GpoStateAndOwnershipMapOntoTheVendorsGpoAndOwnerParameters()
        {
            var ids = AttributeHelpers.GetFromEnumEntries<GpiOutputParameterId, ParameterIdAttribute>();

            Assert.Equal(ParameterId.GpoState, ids[GpiOutputParameterId.State].ParameterId);
            Assert.Equal(ParameterId.Owner, ids[GpiOutputParameterId.OwnerName].ParameterId);
            Assert.Equal(ParameterId.Owner, ids[GpiOutputParameterId.LocalOwnership].ParameterId);
            Assert.NotNull(AttributeHelpers.GetFromEnumEntries<GpiOutputParameterId, SubjectToOwnershipAttribute>()[GpiOutputParameterId.State]);
            Assert.Equal(ParameterId.GpiState, AttributeHelpers.GetFromEnumEntries<GpiInputParameterId, ParameterIdAttribute>()[GpiInputParameterId.State].ParameterId);
        }
    }
}
