using System.IO;
using System.Text.RegularExpressions;
using PRIRORA.TalbeVik;
using PRIRORA.TalbeVik.Profiling;
using PRIRORA.UtilsLib;
using Xunit;

namespace PRIRORA.Tests.TalbeVik
{
    public class ProfilingAndIdentityTests
    {
        [Fact]
        public void ProfilingDoesNotStartWithoutAnAttachedProfiler()
        {
            Assert.False(DotTraceProfiling.Start());
            Assert.False(DotTraceProfiling.IsProfiling);
        }

        [Fact]
        public void ProductUserGuidIsAHashKeptInTheConfigFolder()
        {
            ProcessUtil.SetSoftwarePlatform(SoftwarePlatform.Linux);

            string guid = ProductUserGuidSystem.ProductUserGuid;
            var saved = FileSerializableObject<ProductUserGuidData>.DeserializeViaXmlSerializer(
                Path.Combine(SystemFilePaths.ConfigFileDir, "ProductUserGuid.cfg"));

            Assert.Matches(new Regex("^[0-9a-fA-F]{32}$"), guid);
            Assert.Equal(guid, saved.ProductUserGuid);
        }
    }
}
