/*
 * Holds a single settable BrowseForSdps flag with no logic, which is false until set.
 */
namespace PRIRORA.DanteDotNet.Browsing
{
    public class BrowserConfig
    {
        private bool browseForSdps;

        public BrowserConfig() { }

        public bool BrowseForSdps
        {
            get { return browseForSdps; }
            set { browseForSdps = value; }
        }
    }
}
