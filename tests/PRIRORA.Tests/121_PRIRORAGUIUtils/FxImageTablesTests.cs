using PRIRORA.GUIUtils;
using PRIRORA.GUIUtils.Images;
using PRIRORA.NetworkTypes;
using Xunit;

namespace PRIRORA.Tests.GUIUtils
{
    /// <summary>
    /// The effect image tables that BitmapImageConverter reads for an effect type (its banner, icon
    /// and small-screen banner): each table holds one entry per type, and types that share an image
    /// family keep apart.
    /// </summary>
    public class FxImageTablesTests
    {
        [Fact]
        public void EachEffectTypeFindsItsOwnImageInEveryTable()
        {
            Assert.Equal("Delay/MultiTapDelay/MultiTapDelay/gui/img/MTDel-2-57.png", FxImageBanners.UriDictionary[EffectsRackType.Multi2TapDelay]);
            Assert.Equal("Delay/MultiTapDelay/MultiTapDelay/gui/img/MTDel-4-57.png", FxImageBanners.UriDictionary[EffectsRackType.Multi4TapDelay]);
            Assert.Equal("Automix/banner.png", FxImageBanners.UriDictionary[EffectsRackType.AutomixExpander]);
            Assert.Equal("", FxImageBanners.UriDictionary[EffectsRackType.NoType]);
            Assert.Equal("Delay\\MultiTapDelay\\MTDel-2-57.png", FxSmallScreenImageBanners.UriDictionary[EffectsRackType.Multi2TapDelay]);
            Assert.False(FxSmallScreenImageBanners.UriDictionary.ContainsKey(EffectsRackType.BusCompSidechain));
            Assert.True(FxImageMeters.UriMeterOnBackgroundDictionary.ContainsKey(EffectsRackType.BusCompDecode));

            // The live build (Options' file structure) takes the live icon map.
            Assert.Equal(@"Dynamics\DynamicEQ\DynEq-1-icon.png", FxImageIcons.UriDictionary[EffectsRackType.DynamicEQ1]);
            Assert.Equal(@"Tools\FuncGen\FncGen-ico-dropdown.png", FxImageIcons.UriDictionary[EffectsRackType.FuncGen]);
            Assert.False(FxImageIcons.UriDictionary.ContainsKey(EffectsRackType.FuncGenPlus));
        }
    }
}
