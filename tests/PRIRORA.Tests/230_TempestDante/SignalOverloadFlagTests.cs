using PRIRORA.TempestDante.IODevice.Construction;
using PRIRORA.TempestDante.Metering;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class SignalOverloadFlagTests
    {
        [Fact]
        public void OverloadSetsTheFlagAndARequestCannotSetIt()
        {
            var flag = new SignalOverloadFlagParameterFactory().Build(ParameterHost.Context("Overload"));

            ((IHandlesSignalOverload)flag).HandleOverload();
            Assert.True(flag.FormattedValue);

            Assert.False(flag.RequestSet(true));
        }
    }
}
