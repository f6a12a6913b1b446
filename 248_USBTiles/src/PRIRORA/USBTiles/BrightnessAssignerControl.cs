/*
 * Routes assigner values to a brightness callback: Display passes the real value of a
 * RealValueEventArgs to the delegate given at construction, while Prepare does nothing.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace PRIRORA.USBTiles
{
    public class BrightnessAssignerControl : AssignerControl
    {
        public delegate void SetBrightnessFn(double brightness);

        private readonly SetBrightnessFn m_SetBrightnessFn;

        public BrightnessAssignerControl(SetBrightnessFn brightnessFn, string name, AssignerRegularity regularity, int regular, int index) : base(name, regularity, regular, index)
        {
            m_SetBrightnessFn = brightnessFn;
        }

        public override void Prepare(PrepareEventArgs e)
        {
        }

        /// <summary>
        /// Values of any other event type, or null, are ignored, so the callback only ever receives
        /// real numbers.
        /// </summary>
        public override void Display(ValueEventArgs e)
        {
            var brightness = e as RealValueEventArgs;
            if (brightness != null)
            {
                m_SetBrightnessFn(brightness.RealValue);
            }
        }
    }
}
