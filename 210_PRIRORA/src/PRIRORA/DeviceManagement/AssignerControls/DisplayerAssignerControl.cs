/*
 * Passes the assigner's prepare and display requests straight to the supplied IDisplayer, so the
 * displayer alone decides how values appear.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement.AssignerControls
{
    public class DisplayerAssignerControl : AssignerControl
    {
        private readonly IDisplayer displayer;

        public DisplayerAssignerControl(string name, AssignerRegularity regularity, int regular, int index, IDisplayer displayer)
            : base(name, regularity, regular, index)
        {
            this.displayer = displayer;
        }

        public override void Prepare(PrepareEventArgs e)
        {
            displayer.RequestPrepare(e);
        }
        
        public override void Display(ValueEventArgs e)
        {
            // The same fixed false and null arguments go with every value sent from this control.
            displayer.RequestDisplayValue(e, false, null);
        }
    }
}
