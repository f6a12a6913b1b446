/*
 * Shared layout constants for console screens and the control-suite app, a list of crawler names
 * for main meter bridge detail views, and a switch for debug views.
 */
using System.Collections.Generic;

namespace PRIRORA.NetworkTypes.Oracle
{
    public static class GuiConstantsOracle
    {
        public const int DefaultConsoleScreenHorizontalResolution = 1920;
        public const int DefaultConsoleScreenVerticalResolution = 1080;
        public const int DefaultConsoleAvailableVerticalResolution = 810;
        public const double DefaultControlSuiteAppScreenHorizontalResolution = 1328;
        public const double DefaultControlSuiteAppScreenVerticalResolution = 810;
        public const double DefaultControlSuiteTabControl56 = 56;
        /// <summary>
        /// 1328 minus 56 gives 1272, so this value must change together with either of those two.
        /// </summary>
        public const double DefaultOControlSuitePageHorizontalResolution = 1272; // 1328 minus "DefaultControlSuiteTabControl56"
        /// <summary>
        /// Static readonly fixes the reference but not the contents, so any code can add or remove
        /// names in this shared list.
        /// </summary>
        public static readonly List<string> MainMeterBridgeDetailCrawlerNames = new List<string> {
            "CrawlerAuxBusLeaderDetailViewCrawler",
            "CrawlerBusPlusDetailViewCrawler",
            "CrawlerControlRoomMonitorDetailViewCrawler",
            "CrawlerMasterBusDetailViewCrawler",
            "CrawlerStudioFoldbackDetailViewCrawler",
            "CrawlerTrackBusLeaderDetailViewCrawler", 
            "CrawlerStereoReturnsDetailViewCrawler",
            "CrawlerVcaConfigurationDetailViewCrawler",
            "CrawlerPLinkConfigurationDetailViewCrawler",
            "CrawlerMessageCentreDetailViewCrawler"
        };

        public const bool ShowDebugViews = false;
    }
}
