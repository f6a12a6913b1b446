using PRIRORA.DisplayUtils.DisplayNames;
using PRIRORA.NetworkTypes.Enums;
using Xunit;

namespace PRIRORA.Tests.DisplayUtils
{
    public class PathNumberingSchemeNamesTests
    {
        [Fact]
        public void ANumberingSchemeHasItsDisplayName()
        {
            Assert.Equal("Default", PathNumberingScheme.CountFormattedPaths.FullDisplayName());
            Assert.Equal("Auto-Renumber", PathNumberingScheme.CountPathLegs.FullDisplayName());
            Assert.Equal("Unknown", ((PathNumberingScheme)7).FullDisplayName());
        }
    }
}
