/*
 * Passes real-valued display updates from an assigner control to a brightness setter given at
 * construction. Prepare events do nothing, and values of any other type are dropped.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DeviceManagement
{
    public class BrightnessAssignerControl : AssignerControl
    {
        public delegate void SetBrightnessFn(double brightness);

        private readonly SetBrightnessFn BrightnessFn;

        public BrightnessAssignerControl(SetBrightnessFn brightnessFn, string name, AssignerRegularity regularity, int regular, int index)
            : base(name, regularity, regular, index)
        {
            BrightnessFn = brightnessFn;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        public override void Display(ValueEventArgs e)
        {
            // Only real values reach the setter; integer, LED or other value types leave the
            // brightness unchanged.
            if (e is RealValueEventArgs realValue)
            {
                BrightnessFn(realValue.RealValue);
            }
        }
    }
}
