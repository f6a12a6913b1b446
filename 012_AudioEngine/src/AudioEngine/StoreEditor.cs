/*
 * Exposes a DspHwVariant assigner function whose value starts as DspHardwareVariant.Unknown, taken
 * from one static options object that every instance shares. Input discards each incoming value,
 * so edits never change any state here.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    /// <summary>
    /// Implements an editable enum assigner function.
    /// </summary>
    internal class StoreEditor : AssignerFunction
    {
        private static readonly EnumValueEventArgs<DspHardwareVariant> currentOptions = new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.Unknown);

        public StoreEditor()
            : base("DspHwVariant", AssignerRegularity.ReadWrite, 0, 0, DisplayAs.Decimal, currentOptions, InputValidity.Editable, OutputValidity.DisplayOnly, DisplayUnits.MicroSeconds, LedColourType.DefaultLock, true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
            return;
        }
    }
}
