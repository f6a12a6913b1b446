using System.Collections.Generic;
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

        [Fact]
        public void AnItemStartsEnabledAndTellsOnlyOfRealChanges()
        {
            var item = new ScreenPageMenuItemViewModel<Page>(Page.Effects);
            var changes = new List<string>();
            item.PropertyChanged += (sender, e) => changes.Add(e.PropertyName);

            item.Enabled = true;
            item.Checked = false;
            item.Enabled = false;
            item.Checked = true;

            Assert.Equal(new[] { "Enabled", "Checked" }, changes);
        }
    }
}
