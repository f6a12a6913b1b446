using System;
using System.Collections.Generic;
using PRIRORA.Routing.ViewModels;
using Xunit;

namespace PRIRORA.Tests.RoutingViewModels
{
    public class ServiceClientContextTests
    {
        [Fact]
        public void ProviderNamesTheCallerWithItsServiceClientContext()
        {
            IServiceClientContextProvider provider = new ServiceClientContextProvider("IoSetup");

            Assert.Equal("RecorderRoutingViewModel [IoSetup]", provider.GetServiceClientContext("RecorderRoutingViewModel").ToString());
        }

        [Fact]
        public void UserFormatTakesCallerThenServiceContext()
        {
            Assert.Equal("IoSetup/Caller", new ServiceClientContext("IoSetup", "Caller", "{1}/{0}").ToString());
            Assert.Equal("Caller [IoSetup]", new ServiceClientContext("IoSetup", "Caller", string.Empty).ToString());
        }
    }

    public class RoutingHelpersTests
    {
        [Fact]
        public void LongLabelIsShortenedAroundAnEllipsisKeepingItsLastWord()
        {
            Assert.Equal("Stage Box In… Left", "Stage Box Input Channel Left".ShortenDisplayString(16));
            Assert.Equal("Short label", "Short label".ShortenDisplayString(30));
        }

        [Fact]
        public void LongLabelWithoutSpaceIsCutAtTheEllipsis()
        {
            Assert.Equal("ABCDEF…", "ABCDEFGHIJKLMNOP".ShortenDisplayString(10));
        }

        [Fact]
        public void LabelIsMadeUniqueOnItsShortenedForm()
        {
            var labels = new List<string> { "Mic", "Mic(1)" };

            Assert.Equal("Mic(2)", RoutingHelpers.EnsureUniqueWithinCollection("Mic", labels));
            Assert.Equal("Guitar", RoutingHelpers.EnsureUniqueWithinCollection("Guitar", labels));
        }

        [Fact]
        public void TrailingSpacesAreRemoved()
        {
            Assert.Equal("Vox  1", RoutingHelpers.RemoveTrailingSpaces("Vox  1   "));
        }
    }
}
