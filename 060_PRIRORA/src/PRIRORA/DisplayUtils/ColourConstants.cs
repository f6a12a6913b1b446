using System.Collections.Generic;
using PRIRORA.NetworkTypes;

namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// The colour tables of the displays. No file gives a colour to any regularity, so the table of
    /// default colours of master regularities is empty, and every regularity takes the default that
    /// its caller asks for.
    /// </summary>
    public static class ColourConstants
    {
        /// <summary>
        /// The colours the aux, stem and master paths' paging is shown in.
        /// </summary>
        public const LedColourType AuxColour = LedColourType.Cyan;
        public const LedColourType StemColour = LedColourType.Green;
        public const LedColourType MasterColour = LedColourType.Red;

        /// <summary>
        /// The colour a bank of paths of a master regularity is shown in, keyed by the regularity.
        /// </summary>
        public static readonly IDictionary<AssignerRegularity, LedColourType> MasterRegularityDefaultColours =
            new Dictionary<AssignerRegularity, LedColourType>();

        /// <summary>
        /// The colours of the DAW control setup block and its HUI and MCU type switches: no file gives
        /// them, so they take the displays' own default.
        /// </summary>
        public static readonly LedColourType DawControlSetupColour = LedColourType.NotSet;
        public static readonly LedColourType DawControlHuiColour = LedColourType.NotSet;
        public static readonly LedColourType DawControlMcuColour = LedColourType.NotSet;

        /// <summary>
        /// The colour the paths of a regularity are shown in (its master regularity's default colour);
        /// NotSet, the displays' own default, for a regularity with none.
        /// </summary>
        public static LedColourType GetRegularityColour(AssignerRegularity regularity)
        {
            LedColourType colour;
            return MasterRegularityDefaultColours.TryGetValue(regularity, out colour) ? colour : LedColourType.NotSet;
        }
    }
}
