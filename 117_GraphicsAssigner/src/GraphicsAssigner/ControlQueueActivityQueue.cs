/*
 * Output-only function named after its owner with a ".SelectedIndex" suffix. Its input is marked
 * invalid and Input discards everything, while writing PublishResource sends the integer out as
 * IntValueEventArgs.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace GraphicsAssigner
{
    //NOLINTNEXTLINE(misra-c2012-2.3)
    internal class ControlQueueActivityQueue : AssignerFunction
    {
        public ControlQueueActivityQueue(string name) : base(name + ".SelectedIndex", AssignerRegularity.Regularity1_3, 0, 0, DisplayAs.Month, null, InputValidity.InputInvalid, OutputValidity.OutputValid, DisplayUnits.NotApplicable, LedColourType.NoColours)
        { }

        public int PublishResource
        {
            set
            {
                SendToDisplays(new IntValueEventArgs(value));
            }
        }

        protected override void Input(ValueEventArgs e)
        { }
    }
}
