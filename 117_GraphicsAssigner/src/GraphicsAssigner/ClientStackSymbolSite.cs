/*
 * Serves as the layer-selector function for one select switch, created by FileServiceSymbolSite
 * with the same FunctionId. Prepare data given to DeployConfig is cloned and kept, then returned
 * by CollatePrepareData instead of the base data. Every input value is passed straight back to the
 * owning switch's UncheckAssembly.
 */
using PRIRORA.AssignerLib;
using PRIRORA.GraphicsAssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    internal class ClientStackSymbolSite : AssignerFunction
    {
        private readonly FileServiceSymbolSite selectSwitch;

        private PrepareEventArgs storedPrepareData;


        public ClientStackSymbolSite(FunctionId functionId, FileServiceSymbolSite selectSwitch)
            : base(functionId, DisplayAs.LayerSelector, null)
        {
            this.selectSwitch = selectSwitch;
        }

        public void DeployConfig(PrepareEventArgs args)
        {
            // Keeps a clone rather than the caller's instance.
            storedPrepareData = args.Clone() as PrepareEventArgs;
            PrepareAgain();
        }

        protected override void CollatePrepareData()
        {
            // Until DeployConfig has stored data, the base behaviour supplies PrepareData.
            if (storedPrepareData == null)
            {
                base.CollatePrepareData();
            }
            else
            {
                PrepareData = storedPrepareData;
            }
        }

        protected override void Input(ValueEventArgs e)
        {
            selectSwitch.UncheckAssembly(e);
        }
    }
}
