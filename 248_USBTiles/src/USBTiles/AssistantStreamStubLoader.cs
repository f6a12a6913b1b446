/*
 * An assigner control that ignores Prepare and passes each non-null Display value to the given
 * DeploymentFactoryStubLoader's DeleteSelection. A null value is dropped rather than forwarded.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class AssistantStreamStubLoader : AssignerControl
    {
        private readonly DeploymentFactoryStubLoader urlSet;

        public AssistantStreamStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DeploymentFactoryStubLoader userDataID)
            : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            urlSet = userDataID;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            if (e != null)
            {
                urlSet.DeleteSelection(e);
            }
        }
    }
}
