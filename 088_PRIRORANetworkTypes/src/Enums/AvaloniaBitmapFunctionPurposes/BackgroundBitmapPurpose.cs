/*
 * Names the purpose of each background bitmap, covering strip sections, meters, bus areas, detail
 * containers and overlays. Values are implicit and follow declaration order, so Unknown is 0 and
 * the default, MainBottomFoldbackBackground is 71, and DefaultOControlBackground is 91. Adding a
 * member anywhere except the end shifts every later value, which matters wherever these purposes
 * are stored or compared as numbers.
 */
namespace PRIRORA.NetworkTypes.Enums.AvaloniaBitmapFunctionPurposes
{
    public enum BackgroundBitmapPurpose
    {
            Unknown,
            SideBarTopDefault,
            SideBarMiddleDefault,
            SideBarBottomDefault,
            SideBarBottomParameter,
            SideBarVcaContainer,
            TopSectionBackground,
            TopSectionForeground,
            TopSectionHighlight,
            PathNumberOverlayBackground,
            PathNumberOverlayHighlight,
            MiddleSectionBackground,
            MiddleSectionExtendedBackground,
            MiddleSectionHighlight,
            MiddleSectionExtendedHighlight,
            ChanInStripForeground,
            ChanInStripForegroundWithLpf,
            AuxStripForeground,
            AuxPairForeground,
            EqStripForeground,
            DynStripForeground,
            LargeFaderStripForeground,
            SmallFaderStripForeground,
            RoutingStripForeground,
            VcaChannelStripLeftBackground,
            VcaChannelStripRightBackground,
            RightSideBarProcLink,
            BottomSectionChnLabelBackground,
            BottomSectionChnLabelForeground,
            BottomSectionChnLabelHighlight,
            AllSectionBlankBackground,
            AllSectionHiddenBackground,
            TopMiddleHiddenBackground,
            MiddleBottomHiddenBackground,
            AllSectionQuickLinkOverlay,
            AllSectionBlankHighlight,
            AllSectionHiddenHighlight,
            TopMiddleHiddenHighlight,
            MiddleBottomHiddenHighlight,
            TopHiddenBackground,
            TopHiddenHighlight,
            MiddleHiddenBackground,
            MiddleHiddenHighlight,
            BottomHiddenBackground,
            BottomHiddenHighlight,
            BottomQuickLinkOverlay,
            /// <summary>
            /// Meter backgrounds and overlays take the values 46 to 53, with VuMeterScale at 53.
            /// </summary>
            LargeFaderMeterBackground,
            SmallFaderMeterBackground,
            VuMeterOnBackground,
            VuMeterOffBackground,
            VuMeterOnOverlay,
            VuMeterOffOverlay,
            VuMeterSelected,
            VuMeterScale,
            InfoBarBackground,
            MenuSectionBackground,
            MenuSectionPriroraLogo,
            OracleSignSectionBackground,
            SelectOnFocusBackground,
            SelectOnFocusShrunkBackground,
            /// <summary>
            /// Each main bus area has a normal and a Shrunk variant next to each other, for example
            /// MainBusBackground at 60 and MainBusShrunkBackground at 61.
            /// </summary>
            MainBusBackground,
            MainBusShrunkBackground,
            MainAuxMonoBusBackground,
            MainAuxMonoBusShrunkBackground,
            MainAuxStereoBusBackground,
            MainAuxStereoBusShrunkBackground,
            MainBottomScaleStereoReturnBackground,
            MainBottomScaleStereoReturnShrunkBackground,
            MainBottomTrackBusMeterBackground,
            MainBottomTrackBusMeterShrunkBackground,
            MainBottomMonitorBackground,
            MainBottomFoldbackBackground,

            /// <summary>
            /// Detail container purposes take the values 72 to 83, starting with
            /// MasterBusDetailContainer at 72.
            /// </summary>
            MasterBusDetailContainer,
            BusPlusDetailContainer,
            AuxLeaderDetailContainer,
            AuxLeaderDetail1To4Overlay,
            AuxLeaderDetail5To8Overlay,
            AuxLeaderDetail9To10Overlay,
            TrackBusLeaderDetailContainer,
            StudioFoldbackBusesDetailContainer,
            StereoReturnBusesDetailContainer,
            ControlRoomMonitorDetailContainer,
            VcaConfigurationDetailContainer,
            PLinkConfigurationDetailContainer,

            /// <summary>
            /// The overlay, side area, EQ frequency range and image width purposes follow, at 84 to
            /// 89.
            /// </summary>
            TrackBusLeaderDetailOverlay,
            MainMeterBridgeBottomSectionSideArea,
            BusPlusShelfEqFrequencyRange,
            BusPlusLinearEqFrequencyRange,
            BusPlusBellEqFrequencyRange,
            StereoReturnImageControlWidthBackground,

            /// <summary>
            /// MessageCentreDetail is 90 and the last member, DefaultOControlBackground, is 91, so
            /// a member appended after it would be 92.
            /// </summary>
            MessageCentreDetail,
            DefaultOControlBackground
        }
}
