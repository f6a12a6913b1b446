/*
 * Wraps a PluginTableStubLoader built from the given DomainStreamStubLoader and mode. It forwards
 * this control's Prepare calls to NavigateDrive and its Display calls to LoadToolbox, unchanged,
 * so the control adds no logic beyond that routing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class ActivityOptionsStubLoader : AssignerControl
    {
        private readonly PluginTableStubLoader lastLine;

        public ActivityOptionsStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DomainStreamStubLoader userDataID,
            PluginTableStubLoader.TreeNodeConverterStubLoader categoryID = PluginTableStubLoader.TreeNodeConverterStubLoader.urlList)
            : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            // The mode defaults to TreeNodeConverterStubLoader.urlList when the caller omits it.
            lastLine = new PluginTableStubLoader(userDataID, categoryID);
        }

        public override void Prepare(PrepareEventArgs e)
        {
            lastLine.NavigateDrive(e);
        }

        public override void Display(ValueEventArgs e)
        {
            lastLine.LoadToolbox(e);
        }
    }
}
