using System.ComponentModel;
using PRIRORA.UIFramework;
using Xunit;

namespace PRIRORA.Tests.UIFramework
{
    public class ScreenPageMenuItemTests
    {
        private enum Page
        {
            [Description("Channel Overview")]
            Overview,
            Effects
        }

        [Fact]
        public void AnItemIsNamedByItsPagesDescriptionElseByThePagesName()
        {
            Assert.Equal("Channel Overview", new ScreenPageMenuItemViewModel<Page>(Page.Overview).Name);
            Assert.Equal("Effects", new ScreenPageMenuItemViewModel<Page>(Page.Effects).Name);
        }
    }
}
