/*
 * Maps AutoSection values to display text in two forms. FullDisplayName spells out the sections
 * whose member names do not read well as they are. ShortDisplayName collapses related sections
 * into brief family labels for confirmation screens. Both methods fall back to the member name for
 * anything they do not list, so neither returns null or throws.
 */
using PRIRORA.NetworkTypes;


namespace PRIRORA.DisplayUtils
{
    /// <summary>
    /// Converts the ANDP AutoSection enum values into proper names to display
    /// to the user.
    /// </summary>
    public static class AutoSectionNamesHelper
    {
        /// <summary>
        /// Get full display name for the AutoSection
        /// </summary>
        /// <remarks>
        /// Returns proper English names with spaces for some sections, and the
        /// AutoSection name for the remaining sections.
        /// </remarks>
        public static string FullDisplayName( this AutoSection autoSection )
        {
            // Only sections that need spaces or different wording are listed; others, such as
            // Delay or EQ, return their member name through the default branch.
            switch( autoSection )
            {
                case AutoSection.Labels:
                    return "Name Ralvodor Colour";

                case AutoSection.VcaGrouping:
                    return "VCA Grouping";

                case AutoSection.FxParams:
                    return "FX";

                case AutoSection.AllPassFilter:
                    return "All Pass Filter";

                case AutoSection.DisplaySettings:
                    return "Display Settings";

                case AutoSection.MuteGroup:
                    return "Mute Group Master";

                case AutoSection.Fader:
                    return "Fader";

                case AutoSection.Mute:
                    return "Mute";

                case AutoSection.DspAuxBusRouting:
                    return "Aux";

                case AutoSection.DryAuxBusRouting:
                    return "Dry Aux";

                case AutoSection.DspMasterBusRouting:
                    return "Master";

                case AutoSection.DryMasterBusRouting:
                    return "Dry Master";

                case AutoSection.DspStemBusRouting:
                    return "Stem";

                case AutoSection.DryStemBusRouting:
                    return "Dry Stem";

                case AutoSection.MixMinusBusRouting:
                    return "Mix Minus";

                case AutoSection.TrackBusRouting:
                    return "Track Bus";

                case AutoSection.AutoMix:
                    return "Auto Mix";

                case AutoSection.Dynamics1:
                    return "Dynamics 1";

                case AutoSection.Dynamics2:
                    return "Dynamics 2";

                case AutoSection.BusSettings:
                    return "Bus Settings";

                case AutoSection.Layers:
                    return "Layer & Bank";

                case AutoSection.Fader2:
                    return "Fader 2";

                case AutoSection.FaderRemote:
                    return "Fader Remote";

                case AutoSection.DawControl:
                    return "External Control";

                case AutoSection.Afv:
                    return "AFV";

                // Any section not listed comes back as its enum member name. For example, Panning
                // gives "Panning" here but "Pan" from ShortDisplayName.
                default:
                    return autoSection.ToString();
            }
        }

        /// <summary>
        /// Subset of names containing a family of parameters. Use for confirmation screen to reduce verbosity.
        /// </summary>
        public static string ShortDisplayName( this AutoSection autoSection )
        {
            // Several sections share a label so that related entries read as one family. Fader and
            // Fader2 both give "Fader", and AllPassFilter is reported as "Delay", the same text as
            // Delay itself. Callers that group or de-duplicate by this string will therefore merge
            // those sections.
            switch( autoSection )
            {
                // dynamics
                case AutoSection.Dynamics1:
                    return "Dyn1";

                case AutoSection.Dynamics2:
                    return "Dyn2";

                case AutoSection.Delay:
                    return "Delay";

                case AutoSection.EQ:
                    return "EQ";

                case AutoSection.Fader:
                case AutoSection.Fader2:
                    return "Fader";

                case AutoSection.Filter:
                    return "Filter";

                case AutoSection.Input:
                    return "Input";

                case AutoSection.Mute:
                    return "Mute";

                case AutoSection.Panning:
                    return "Pan";

                case AutoSection.AllPassFilter:
                    return "Delay";

                case AutoSection.Compressor:
                    return "Comp";

                case AutoSection.Gate:
                    return "Gate";

                default:
                    // Unlisted sections return their raw member name; for example, VcaGrouping
                    // gives "VcaGrouping", not the spaced full name "VCA Grouping".
                    return autoSection.ToString();
            }
        }
    }
}
