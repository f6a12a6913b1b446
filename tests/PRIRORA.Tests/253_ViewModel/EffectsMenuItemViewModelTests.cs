using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;
using PRIRORA.ViewModel.Effects;
using Xunit;

namespace PRIRORA.Tests.ViewModel
{
    public class EffectsMenuItemViewModelTests
    {
        [Fact]
        public void AMenuEntryOpensOnItsChildrenAndItsEffectGoesToTheRecentList()
        {
            var delay = new EffectsMenuItemViewModel("Delay", new EffectCategoryMenuItemContainer(EffectCategory.Delay));
            Assert.False(delay.HasSubMenu);
            var tape = new EffectsMenuItemViewModel("Tape", new EffectTypeMenuItemContainer(EffectsRackType.TapeEcho), delay)
                {Effect = new RackEffect {RackType = EffectsRackType.TapeEcho, ChannelMode = ChannelModes.Stereo}};
            delay.SubMenuItems.Add(tape);
            Assert.True(delay.HasSubMenu);

            tape.SelectAncestors();
            Assert.True(delay.IsSelected);

            Assert.Null(delay.MakeAsRecentMenuItem());
            var recent = tape.MakeAsRecentMenuItem();
            Assert.Equal(ChannelModesUtilities.GetChannelModeDescription(ChannelModes.Stereo) + ":" + System.Environment.NewLine +
                         EffectsRackTypeNames.FullDisplayName(EffectsRackType.TapeEcho), recent.DisplayString);
            Assert.Same(tape.Effect, recent.Effect);
        }
    }
}
