using System.Linq;
using PRIRORA.AudioServer.IO;
using PRIRORA.DanteDotNet.Network;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.AudioServer
{
    /// <summary>
    /// The audio server's network adapter configuration provider, which the live server's core registrations hand
    /// 228's initialiser: off a console it names no adapters, so its specification is ready at once, and it offers
    /// the developers' configurations only in development mode.
    /// </summary>
    public class AudioServerNetworkAdapterConfigurationProviderTests
    {
        [Fact]
        public void Off_a_console_no_adapters_are_specified()
        {
            Assert.False(ProcessUtil.IsOnAConsole);
            using (var provider = new AudioServerNetworkAdapterConfigurationProvider())
            {
                Assert.Null(provider.GetSpecifiedNetworkAdapterNames());
                Assert.True(provider.SpecificationIsReady);
                Assert.Equal(ProcessUtil.IsInDevelopmentMode
                        ? new[] { ConfigurationMode.StandardConfigFile, ConfigurationMode.CmmDefaults }
                        : new ConfigurationMode[0],
                    provider.GetConfigurationModes().ToArray());
            }
        }
    }
}
