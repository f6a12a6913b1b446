/*
 * Adds a node-active LED switch to an equalizer band and binds it after the base band's controls,
 * under "BandIsNode" plus the band number, so band 5 gets "BandIsNode5".
 */
namespace PRIRORA.ViewModel.Effects.EQ
{
    using UIFramework.Assigner;

    public class NodeBandViewModel : BandViewModel
    {
        readonly LedSwitchAssignerControlViewModel nodeIsActive;

        public NodeBandViewModel(int number)
            : base(number)
        {
            this.AddChildren(
                this.nodeIsActive = new LedSwitchAssignerControlViewModel());
        }

        /// <summary>
        /// Without a number, the band is treated as band 1.
        /// </summary>
        public NodeBandViewModel()
            : this(1)
        {
        }

        public LedSwitchAssignerControlViewModel NodeIsActive
        {
            get { return this.nodeIsActive; }
        }

        public override void LoadInScope(AssignerScope assignerScope)
        {
            base.LoadInScope(assignerScope);
            this.NodeIsActive.BuildAssignerControl(
                assignerScope,
                this.BuildAssignerControlNameSuffix("BandIsNode"));
        }
    }
}
