/*
 * Publishes the DSP hardware variant under the prefix plus DspHwVariant as a unique function. It
 * starts from a static unknown default shared by all instances, accepts no input and ignores any
 * input it receives.
 */
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Publishes the DSP hardware variant.
    /// </summary>
    class AssistantFactory: PRIRORA.AssignerLib.AssignerFunction
    {
        private static readonly EnumValueEventArgs<DspHardwareVariant> defaultVariant = new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.unknown);
        public AssistantFactory(string prefix): base(prefix + "DspHwVariant", AssignerRegularity.unique, 0, 0, DisplayAs.DspHardwareVariant, defaultVariant, InputValidity.none, OutputValidity.required, DisplayUnits.Raw, LedColourType.red, ignoreFirstState: true)
        {
        }
        protected override void Input(ValueEventArgs e)
        {
        }
    }
}
