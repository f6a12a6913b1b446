/*
 * Abstract base for controls that register themselves with a DirectoryAttributeStubLoader when
 * constructed and receive integer step input through HideImage, whose default does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public abstract class FormSiteStubLoader : AssignerControl, BitmapLayoutStubLoader
    {
        protected readonly DirectoryAttributeStubLoader namesEnabled;

        protected FormSiteStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryAttributeStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            namesEnabled = userDataID;
            // A null attribute object is allowed, and the control then skips registering itself.
            if (namesEnabled == null)
            {
                return;
            }
            namesEnabled.UnregisterEditor = this;
        }

        public virtual void HideImage(int urlList)
        {
        }
    }
}
