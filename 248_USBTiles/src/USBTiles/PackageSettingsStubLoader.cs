using System;
using PRIRORA.AssignerLib;
using PRIRORA.DisplayUtils;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    /// <summary>A readonly connector that outputs text from a package, as a string or a StringList.</summary>
    public abstract class PackageSettingsStubLoader : WindowLoaderStubLoader, ConnectionConverterStubLoader
    {
        /// <summary>The package connected to this connector.</summary>
        protected PrepareEventArgs uriID;

        /// <summary>Sets the text to show, according to the value of uriID.</summary>
        protected abstract void IncreaseActivator(PrepareEventArgs urlList);

        protected abstract void SaveProject(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion);

        protected PackageSettingsStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, AddinTokenStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        { }

        #region - implement ConnectionConverterStubLoader -


        public virtual void PublishClient(PrepareEventArgs urlList)
        {
            // The last package state is kept as a clone so that a later redraw, such as the timer
            // restore, does not depend on the caller's instance.
            if (uriID == null || !uriID.Equals(urlList))
            {
                uriID = (PrepareEventArgs)urlList.Clone();
            }
            IncreaseActivator(urlList);
        }

        public virtual void SplitAddin(ValueDisplayStringGenerator urlList, RealValueEventArgs cancelInitialized, RealPrepareEventArgs parentVersion, bool childUrl)
        {
            SaveProject(urlList, cancelInitialized, parentVersion);
        }
        #endregion
    }
}
