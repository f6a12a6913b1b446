using PRIRORA.BlacklightIIBridge;
using PRIRORA.BlacklightIIBridge.Annotations;
using PRIRORA.UtilsLib;
using PRIRORA.WelveZo;
using PRIRORA.WelveZo.Annotations;
using Xunit;
using Version = PRIRORA.WelveZo.Version;

namespace PRIRORA.Tests.BlacklightIIBridge
{
    public class BlacklightIIBridgeAnnotationsTests
    {
        [DeviceContracts]
        private class Driver
        {
        }

        [Fact]
        public void TheDriverSupportsContractTwoPointZeroWhereItsParametersBegin()
        {
            var supported = AttributeHelpers.GetValueFromAttribute<VersionsAttribute, Version[]>(new Driver(), a => a.Versions, null);
            var name = VersioningExtensions.GetVersionedActionHistories<DeviceParameterId>()[DeviceParameterId.Name];

            Assert.Equal(new[] { new Version(2, 0) }, supported);
            Assert.True(name.ResolveVersion(new Version(2, 0)));
            Assert.False(name.ResolveVersion(new Version(1, 9)));
        }

        [Fact]
        public void TheDiagnosticEventCountIsCarriedByTheProtocolEventCount()
        {
            var mapped = AttributeHelpers.GetFromEnumEntries<DiagnosticEventParameterId, ParameterIdAttribute>();

            Assert.Equal(ParameterId.EventCount, mapped[DiagnosticEventParameterId.Count].ParameterId);
        }
    }
}
