/*
 * An assigner control that ignores Prepare and hands each non-null Display value to a
 * DeploymentFactoryStubLoader's ReplaceStub, together with the selector fixed for this instance at
 * construction.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace USBTiles
{
    public class EmulatorTableStubLoader : AssignerControl
    {
        /// <summary>
        /// Fixed per instance and passed along with every value, so one shared loader receives the
        /// same selector each time; its members carry no other meaning in this code.
        /// </summary>
        public enum StoreTypeStubLoader
        {
            urlList,
            cancelInitialized,
            parentVersion
        }

        private readonly DeploymentFactoryStubLoader urlSet;
        private readonly StoreTypeStubLoader parentQuery;

        public EmulatorTableStubLoader(string urlList, AssignerRegularity cancelInitialized, int parentVersion, int childUrl, DeploymentFactoryStubLoader userDataID, StoreTypeStubLoader categoryID)
            : base(urlList, cancelInitialized, parentVersion, childUrl)
        {
            urlSet = userDataID;
            parentQuery = categoryID;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            if (e != null)
            {
                urlSet.ReplaceStub(parentQuery, e);
            }
        }
    }
}
