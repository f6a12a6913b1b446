using PRIRORA.UIFramework.Assigner;

namespace PRIRORA.Effects.ViewModels.Live
{
    /// <summary>
    /// The header of one effects rack: its number as its function shows it ("FXRack" and the rack
    /// number, then "RackNumber", as 109's FX strip controls name it). Written from its caller,
    /// 109's effects view, which reads the selected slot's host rack number from it.
    /// </summary>
    public class EffectRackHeaderViewModel : ContainerViewModel, ILoadsInAssignerScope
    {
        private readonly int rack;
        private readonly LabelDisplayViewModel rackNumber;

        public EffectRackHeaderViewModel(int rack)
        {
            this.rack = rack;
            AddChildren(rackNumber = new LabelDisplayViewModel());
        }

        /// <summary>The rack's number (its regular, from 1).</summary>
        public int Rack { get { return rack; } }

        public LabelDisplayViewModel RackNumber { get { return rackNumber; } }

        public void LoadInScope(AssignerScope assignerScope)
        {
            assignerScope.Extend("FXRack" + rack + ".").BuildAssignerControl(rackNumber, "RackNumber");
        }
    }
}
