/*
 * A switch-style control on top of FormSiteStubLoader that turns integer step input into press and
 * release events, while Prepare and Display do nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class DockingPaneStubLoader : FormSiteStubLoader
    {
        public DockingPaneStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DirectoryAttributeStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl, userDataID)
        {
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void HideImage(int urlList)
        {
            // Any positive amount counts as pressed and sends PrePress then Press, in that order.
            // Zero or a negative amount sends Release.
            if (urlList > 0)
            {
                Send(SwitchValueEventArgs.PrePress);
                Send(SwitchValueEventArgs.Press);
            }
            else
            {
                Send(SwitchValueEventArgs.Release);
            }
        }

        public override void Display(ValueEventArgs e)
        {
        }
    }
}
