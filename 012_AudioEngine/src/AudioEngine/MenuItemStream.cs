/*
 * Exposes a DSP hardware-variant combo list named prefix + "DspHwVariant" with SoundCard_D403 as
 * its default. Input is empty, so selections sent to it change nothing here.
 */
using PRIRORA.AssignerLib;
using PRIRORA.NetworkTypes;

namespace AudioEngine
{
    internal class MenuItemStream : AssignerFunction
    {
        public MenuItemStream(string prefix)
            : base(prefix + "DspHwVariant",
                   AssignerRegularity.Dsp,
                   0,
                   0,
                   DisplayAs.ComboList,
                   defaultValue,
                   InputValidity.Constrained,
                   OutputValidity.Valid,
                   DisplayUnits.LocalisedText,
                   LedColourType.None,
                   true)
        {
        }

        protected override void Input(ValueEventArgs e)
        {
        }

        /// <summary>
        /// Static, so every instance shares this one default argument object.
        /// </summary>
        private static readonly EnumValueEventArgs<DspHardwareVariant> defaultValue
            = new EnumValueEventArgs<DspHardwareVariant>(DspHardwareVariant.SoundCard_D403);
    }
}
