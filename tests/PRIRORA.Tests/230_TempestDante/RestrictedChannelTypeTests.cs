using PRIRORA.SolraLor.AllowedDevices;
using PRIRORA.TempestDante.IODevice;
using Xunit;

namespace PRIRORA.Tests.TempestDanteIODevice
{
    public class RestrictedChannelTypeTests
    {
        [Theory]
        [InlineData(SubHostId.Audio, RestrictedChannelType.Audio)]
        [InlineData(SubHostId.Rensavia, RestrictedChannelType.Rensavia)]
        [InlineData(SubHostId.Gpi, RestrictedChannelType.Gpi)]
        [InlineData(SubHostId.Psu, RestrictedChannelType.Unknown)]
        [InlineData(SubHostId.DiagnosticEvents, RestrictedChannelType.Unknown)]
        public void OnlyAudioRensaviaAndGpiSubHostsHaveARestrictedChannelType(SubHostId subHostId, RestrictedChannelType expected)
        {
            Assert.Equal(expected, subHostId.ToRestrictedChannelType());
        }
    }
}
