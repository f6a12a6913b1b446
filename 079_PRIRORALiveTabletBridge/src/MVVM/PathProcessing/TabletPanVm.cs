/*
 * Wraps a PanVm created with the name "Pan." and the tablet's instance prefix; Load runs the base
 * load and then the PanVm's own load, which is the only binding this class does.
 */
using PRIRORA.NetworkTypes;
using PRIRORA.SmallScreen.Shared.Data.PathDetails;
using PRIRORA.UIFramework.Assigner;
using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.LiveTabletBridge.MVVM.PathProcessing
{
    public class TabletPanVm : ContainerViewModel
    {
        public const AssignerRegularity Regularity = AssignerRegularity.PerConsole;
        #region Properties

        public PanVm PanViewModel { get; private set; }

        #endregion
        public TabletPanVm(string instancePrefix)
        {
            PanViewModel = new PanVm("Pan.")
            {
                OptionalInstancePrefix = instancePrefix
            };
        }

        public override void Load()
        {
            base.Load();

            PanViewModel.Load();
        }
    }
}
